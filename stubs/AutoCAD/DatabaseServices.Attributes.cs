// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): attributes of block references and their definitions
// (DXF ATTRIB after an INSERT up to SEQEND, ATTDEF in a block), and what makes a block reference a dynamic one: its anonymous
// block (*U) names the dynamic block it stands for in the xdata AcDbBlockRepBTag (1005 handle), as AutoCAD writes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct Extents2d
    {
        public Extents2d(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
        public Extents2d(double minX, double minY, double maxX, double maxY) : this(new Point2d(minX, minY), new Point2d(maxX, maxY)) { }
        public Point2d MinPoint { get; private set; }
        public Point2d MaxPoint { get; private set; }
        public void AddPoint(Point2d p)
        {
            MinPoint = new Point2d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y));
            MaxPoint = new Point2d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y));
        }
        public void AddExtents(Extents2d e) { AddPoint(e.MinPoint); AddPoint(e.MaxPoint); }
        public void Set(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
        public override string ToString() { return "(" + MinPoint + "," + MaxPoint + ")"; }
    }

    /// <summary>What attributes and their definitions share with a text: position, height, rotation, text.</summary>
    public abstract class AttributeBase : Entity
    {
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public string TextString { get; set; } = "";
        public string TextStyleName { get; set; } = "Standard";
        public string Tag { get; set; } = "";
        public bool Invisible { get; set; }
        public bool Constant { get; set; }
        public bool Verifiable { get; set; }
        public bool Preset { get; set; }
        internal short AttFlags => (short)((Invisible ? 1 : 0) | (Constant ? 2 : 0) | (Verifiable ? 4 : 0) | (Preset ? 8 : 0));

        internal override List<Point3d> ExtentPoints()
        {
            // the text's box, as wide as its characters at about the height each
            Vector3d x = new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0), y = new Vector3d(-Math.Sin(Rotation), Math.Cos(Rotation), 0);
            // This is only an estimate from the character count, whereas AutoCAD measures the
            // glyphs of the text style, and the box always starts at Position whatever
            // AlignmentPoint holds. For example, "ABC" at height 2.5 and width factor 1 gives a
            // box 7.5 long along the rotated x axis and 2.5 high. An empty text still counts as
            // one character.
            double w = Math.Max(TextString.Length, 1) * Height * WidthFactor;
            return new List<Point3d> { Position, Position + x * w, Position + x * w + y * Height, Position + y * Height };
        }
        public override void TransformBy(Matrix3d m)
        {
            Position = Position.TransformBy(m);
            AlignmentPoint = AlignmentPoint.TransformBy(m);
            Rotation = Path2d.Norm(Rotation + m.Angle2);
            Height *= m.Scale2;
        }
        internal override object FilterValue(int code)
        {
            switch (code)
            {
                case 1: return TextString;
                case 2: return Tag;
                case 10: return Position;
                case 40: return Height;
                case 50: return Rotation;
                case 70: return AttFlags;
            }
            return base.FilterValue(code);
        }
        internal void TextOut(DxfWriter w)
        {
            w.Write(100, "AcDbText");
            w.WritePoint(10, Position);
            w.Write(40, Height);
            w.Write(1, TextString);
            if (Rotation != 0) w.Write(50, Rotation * 180 / Math.PI);
            if (WidthFactor != 1) w.Write(41, WidthFactor);
            if (TextStyleName != "Standard") w.Write(7, TextStyleName);
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            switch (code)
            {
                case 10: Position = r.ReadPoint(value); break;
                case 11: AlignmentPoint = r.ReadPoint(11, value); break;
                case 40: Height = DxfReader.ParseDouble(value); break;
                case 41: WidthFactor = DxfReader.ParseDouble(value); break;
                case 50: Rotation = DxfReader.ParseDouble(value) * Math.PI / 180; break;
                case 1: TextString = value; break;
                case 2: Tag = value; break;
                case 7: TextStyleName = value; break;
                case 70:
                    short f = DxfReader.ParseShort(value);
                    Invisible = (f & 1) != 0; Constant = (f & 2) != 0; Verifiable = (f & 4) != 0; Preset = (f & 8) != 0;
                    break;
                default: base.DxfIn(code, value, r); break;
            }
        }
    }

    /// <summary>An attribute of a block reference (DXF ATTRIB), owned by the reference.</summary>
    public class AttributeReference : AttributeBase
    {
        public AttributeReference() { }
        /// <summary>
        /// The style argument is ignored here, so TextStyleName stays "Standard", unlike AutoCAD,
        /// where this constructor gives the attribute that text style.
        /// </summary>
        public AttributeReference(Point3d position, string text, string tag, ObjectId style) { Position = position; TextString = text; Tag = tag; }
        internal override string DxfName => "ATTRIB";
        internal override string ClassName => "AcDbAttribute";
        /// <summary>Takes tag, text, flags and placement of the definition, placed by the block reference's transform.</summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag; TextString = definition.TextString; Height = definition.Height; Rotation = definition.Rotation;
            WidthFactor = definition.WidthFactor; TextStyleName = definition.TextStyleName; Layer = definition.Layer;
            Invisible = definition.Invisible; Constant = definition.Constant; Verifiable = definition.Verifiable; Preset = definition.Preset;
            Position = definition.Position; AlignmentPoint = definition.AlignmentPoint;
            TransformBy(blockTransform);
        }
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            TextOut(w);
            w.Write(100, "AcDbAttribute");
            w.Write(2, Tag);
            w.Write(70, AttFlags);
        }
    }

    /// <summary>The definition of an attribute in a block (DXF ATTDEF).</summary>
    public class AttributeDefinition : AttributeBase
    {
        public AttributeDefinition() { }
        /// <summary>
        /// As with AttributeReference, the style argument is ignored here and TextStyleName stays
        /// "Standard", whereas AutoCAD's constructor takes the given text style.
        /// </summary>
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style) { Position = position; TextString = text; Tag = tag; Prompt = prompt; }
        internal override string DxfName => "ATTDEF";
        internal override string ClassName => "AcDbAttributeDefinition";
        public string Prompt { get; set; } = "";
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            TextOut(w);
            w.Write(100, "AcDbAttributeDefinition");
            w.Write(3, Prompt);
            w.Write(2, Tag);
            w.Write(70, AttFlags);
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            if (code == 3) Prompt = value;
            else base.DxfIn(code, value, r);
        }
    }

    /// <summary>The attributes of a block reference, as ObjectIds.</summary>
    public class AttributeCollection : RXObject, IEnumerable
    {
        readonly BlockReference _ref;
        internal AttributeCollection(BlockReference blockReference) { _ref = blockReference; }
        List<AttributeReference> Live => _ref._attribs.Where(a => !a.IsErased).ToList();
        public int Count => Live.Count;
        public ObjectId this[int index] => Live[index].ObjectId;
        /// <summary>Adds the attribute to the reference (and to its drawing, where the reference is in one).</summary>
        public ObjectId AppendAttribute(AttributeReference attributeToAdd)
        {
            _ref._attribs.Add(attributeToAdd);
            if (_ref._db != null && attributeToAdd._db == null) { _ref._db.Add(attributeToAdd, _ref._handle); _ref.AttribsAdded(); }
            return attributeToAdd.ObjectId;
        }
        public IEnumerator GetEnumerator() { return Live.Select(a => a.ObjectId).ToList().GetEnumerator(); }
    }

    public partial class BlockReference
    {
        internal List<AttributeReference> _attribs = new List<AttributeReference>();
        internal long _attSeqend;

        public AttributeCollection AttributeCollection => new AttributeCollection(this);
        internal bool HasAttributes => _attribs.Any(a => !a.IsErased);

        /// <summary>The block the reference stands for: for a dynamic block's anonymous block (*U) the dynamic block itself.</summary>
        public ObjectId DynamicBlockTableRecord
        {
            get
            {
                BlockTableRecord b = _block.Object as BlockTableRecord;
                if (b == null) return _block;
                foreach (var app in XDataApps(b._xdata))
                    if (string.Equals(app.Key, "AcDbBlockRepBTag", StringComparison.OrdinalIgnoreCase))
                        foreach (TypedValue tv in app.Value.Where(v => v.TypeCode == 1005))
                        {
                            long h = DxfReader.ParseHandle(tv.Value.ToString());
                            if (_db.Lookup(h) is BlockTableRecord dyn) return dyn.ObjectId;
                        }
                return _block;
            }
        }
        /// <summary>Is the reference one of a dynamic block (its block stands for one, or has dynamic parameters)?</summary>
        public bool IsDynamicBlock
        {
            get
            {
                if (DynamicBlockTableRecord != _block) return true;
                BlockTableRecord b = _block.Object as BlockTableRecord;
                DBDictionary x = b == null ? null : b.ExtensionDictionary.Object as DBDictionary;
                return x != null && x._entries.Any(e => string.Equals(e.Key, "ACAD_ENHANCEDBLOCK", StringComparison.OrdinalIgnoreCase));
            }
        }

        internal void AttribsAdded() { if (_attSeqend == 0 && _db != null) _attSeqend = _db._nextHandle++; }
        internal override void OnAdded()
        {
            foreach (AttributeReference a in _attribs) if (a._db == null) _db.Add(a, _handle);
            if (_attribs.Count > 0) AttribsAdded();
        }
        internal override void CloneFixup() { _attribs = _attribs.Where(a => !a.IsErased).Select(a => (AttributeReference)a.Clone()).ToList(); _attSeqend = 0; }
        // DXF: the ATTRIBs and their SEQEND follow the INSERT (which says so with 66 = 1)
        internal override void DxfOutFollowers(DxfWriter w)
        {
            if (!HasAttributes) return;
            foreach (AttributeReference a in _attribs.Where(x => !x.IsErased)) w.Object(a);
            AttribsAdded();
            w.Write(0, "SEQEND"); w.Write(5, _attSeqend.ToString("X")); w.Write(330, Handle.ToString()); w.Write(100, "AcDbEntity"); w.Write(8, Layer);
        }
    }
}
