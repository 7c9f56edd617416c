// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): drawing entities, with what StadtCAD calls.
// The curves (Polyline, Polyline2d, Line) stand in DatabaseServices.Curves.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }

    public abstract class Entity : DBObject
    {
        static readonly Dictionary<string, Func<Entity>> _types = new Dictionary<string, Func<Entity>>
        {
            { "LWPOLYLINE", () => new Polyline() }, { "POLYLINE", () => new Polyline2d() }, { "VERTEX", () => new Vertex2d() },
            { "POINT", () => new DBPoint() }, { "INSERT", () => new BlockReference() }, { "LINE", () => new Line() },
            { "ATTRIB", () => new AttributeReference() }, { "ATTDEF", () => new AttributeDefinition() },
        };
        internal static Entity Create(string dxfName) { Func<Entity> f; return _types.TryGetValue(dxfName, out f) ? f() : null; }

        string _layer = "0";
        public string Layer { get { return _layer; } set { _layer = value; } }
        public ObjectId LayerId
        {
            get { LayerTable t = (LayerTable)_db?.LayerTableId.Object; return t != null && t.Has(_layer) ? t[_layer] : ObjectId.Null; }
            set { _layer = ((LayerTableRecord)value.Object).Name; }
        }
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public int ColorIndex { get { return Color.ColorIndex; } set { Color = Color.FromColorIndex(ColorMethod.ByAci, (short)value); } }
        public string Linetype { get; set; } = "ByLayer";
        public ObjectId LinetypeId
        {
            get { LinetypeTable t = (LinetypeTable)_db?.LinetypeTableId.Object; return t != null && t.Has(Linetype) ? t[Linetype] : ObjectId.Null; }
            set { Linetype = ((LinetypeTableRecord)value.Object).Name; }
        }
        public double LinetypeScale { get; set; } = 1.0;
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public Transparency Transparency { get; set; }
        public bool Visible { get; set; } = true;
        internal bool PaperSpace;
        public ObjectId BlockId => OwnerId;
        public string BlockName => (OwnerId.Object as BlockTableRecord)?.Name ?? "";
        /// <summary>
        /// This stub copies only the current layer onto the entity, unlike AutoCAD, whose
        /// SetDatabaseDefaults also applies the database's current color, linetype, linetype scale,
        /// lineweight and other defaults.
        /// </summary>
        public void SetDatabaseDefaults() { if (_db != null && _db.Clayer.Object is LayerTableRecord l) _layer = l.Name; }
        public void SetDatabaseDefaults(Database db) { if (db.Clayer.Object is LayerTableRecord l) _layer = l.Name; }

        // ---------- geometry ----------
        /// <summary>The points that bound the entity (for curves: vertices and the arcs' extreme points).</summary>
        internal virtual List<Point3d> ExtentPoints() { return new List<Point3d>(); }
        /// <summary>Points along the entity, arcs at most 5° apart (for transformed extents and window tests of blocks).</summary>
        internal virtual List<Point3d> SamplePoints() { return ExtentPoints(); }
        internal bool HasExtents => ExtentPoints().Count > 0;
        /// <summary>The entity's lines and arcs in the XY plane (a point is a path of one vertex), for window and crossing tests.</summary>
        internal virtual List<Path2d> Paths() { return ExtentPoints().Select(p => new Path2d(new[] { p.Convert2d() }, null, false)).ToList(); }
        public Extents3d GeometricExtents
        {
            get
            {
                List<Point3d> pts = ExtentPoints();
                if (pts.Count == 0) throw new Runtime.Exception(ErrorStatus.InvalidExtents, "eInvalidExtents");
                Extents3d e = new Extents3d(pts[0], pts[0]);
                foreach (Point3d p in pts) e.AddPoint(p);
                return e;
            }
        }
        /// <summary>
        /// In this stub, any entity type that does not override TransformBy throws
        /// NotImplementedYet, unlike AutoCAD, which transforms entities in general.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform) { throw new Runtime.Exception(ErrorStatus.NotImplementedYet, "TransformBy " + GetType().Name); }

        /// <summary>
        /// In this stub, intersection yields nothing unless both entities are curves, only lines
        /// are extended, and every point takes this curve's Z. AutoCAD also intersects non-curve
        /// entities, extends other curve types, and computes true 3D points.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            Curve a = this as Curve, b = entityPointer as Curve;
            if (a == null || b == null) return;
            bool x1 = intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth, x2 = intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth;
            foreach (Point2d p in Path2d.Intersect(a.Path, b.Path, x1 && a is Line, x2 && b is Line)) points.Add(new Point3d(p.X, p.Y, a.Z));
        }
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            // This stub ignores the projection plane, unlike AutoCAD, which projects both entities
            // onto that plane before intersecting them.
            IntersectWith(entityPointer, intersectType, points, thisGraphicSystemMarker, otherGraphicSystemMarker);
        }

        /// <summary>The value of a DXF group as a selection filter sees it, null if the entity has none.</summary>
        internal virtual object FilterValue(int code)
        {
            switch (code)
            {
                case 0: return DxfName;
                case 8: return _layer;
                case 6: return Linetype;
                case 62: return Color.ColorIndex;
                case 60: return (short)(Visible ? 0 : 1);
                case 67: return (short)(PaperSpace ? 1 : 0);
                case 410: return PaperSpace ? "Layout1" : "Model";
                case 370: return (short)LineWeight;
                case 48: return LinetypeScale;
            }
            return null;
        }
        // the common properties, for a new entity made from this one (offset curves)
        internal T CopyPropertiesTo<T>(T e) where T : Entity
        {
            e._layer = _layer; e.Color = Color; e.Linetype = Linetype; e.LinetypeScale = LinetypeScale; e.LineWeight = LineWeight;
            e.Transparency = Transparency; e.Visible = Visible;
            return e;
        }

        internal override void DxfOut(DxfWriter w)
        {
            w.Write(100, "AcDbEntity");
            if (PaperSpace) w.Write(67, 1);
            w.Write(8, _layer);
            if (!string.Equals(Linetype, "ByLayer", StringComparison.OrdinalIgnoreCase)) w.Write(6, Linetype);
            if (!Color.IsByLayer) w.Write(62, Color.ColorIndex);
            if (LineWeight != LineWeight.ByLayer) w.Write(370, (short)LineWeight);
            if (LinetypeScale != 1.0) w.Write(48, LinetypeScale);
            if (!Visible) w.Write(60, 1);
            if (!Transparency.IsByLayer) w.Write(440, Transparency.ToDxf());
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            switch (code)
            {
                case 8: _layer = value; break;
                case 62: Color = Color.FromColorIndex(ColorMethod.ByAci, DxfReader.ParseShort(value)); break;
                case 6: Linetype = value; break;
                case 67: PaperSpace = DxfReader.ParseShort(value) == 1; break;
                case 60: Visible = DxfReader.ParseShort(value) == 0; break;
                case 370: LineWeight = (LineWeight)DxfReader.ParseShort(value); break;
                case 48: LinetypeScale = DxfReader.ParseDouble(value); break;
                case 440: Transparency = Transparency.FromDxf((int)DxfReader.ParseDouble(value)); break;
            }
        }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }
        public void AddExtents(Extents3d e) { AddPoint(e.MinPoint); AddPoint(e.MaxPoint); }
        public void Set(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public override string ToString() { return "(" + MinPoint + "," + MaxPoint + ")"; }
    }

    public class DBPoint : Entity
    {
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        internal override string DxfName => "POINT";
        internal override string ClassName => "AcDbPoint";
        public Point3d Position { get; set; }
        public double Thickness { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double EcsRotation { get; set; }
        internal override List<Point3d> ExtentPoints() { return new List<Point3d> { Position }; }
        /// <summary>
        /// This stub moves only Position and leaves Normal and EcsRotation unchanged, unlike
        /// AutoCAD, which transforms the point's normal along with it.
        /// </summary>
        public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); }
        internal override object FilterValue(int code)
        {
            if (code == 10) return Position;
            if (code == 39) return Thickness;
            return base.FilterValue(code);
        }
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            w.Write(100, "AcDbPoint");
            w.WritePoint(10, Position);
            if (Thickness != 0) w.Write(39, Thickness);
            if (Normal != Vector3d.ZAxis) w.WritePoint(210, new Point3d(Normal.X, Normal.Y, Normal.Z));
            if (EcsRotation != 0) w.Write(50, EcsRotation * 180 / Math.PI);
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            if (code == 10) Position = r.ReadPoint(value);
            else if (code == 39) Thickness = DxfReader.ParseDouble(value);
            else if (code == 210) Normal = r.ReadPoint(210, value).GetAsVector();
            else if (code == 50) EcsRotation = DxfReader.ParseDouble(value) * Math.PI / 180;
            else base.DxfIn(code, value, r);
        }
    }

    // attributes and dynamic blocks: DatabaseServices.Attributes.cs
    public partial class BlockReference : Entity
    {
        internal ObjectId _block;
        string _name;
        internal BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; _block = blockTableRecord; }
        internal override string DxfName => "INSERT";
        internal override string ClassName => "AcDbBlockReference";
        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public ObjectId BlockTableRecord { get { return _block; } set { _block = value; } }
        public string Name => (_block.Object as BlockTableRecord)?.Name ?? _name ?? "";
        /// <summary>
        /// This stub builds the transform from position, rotation, scale and block origin only,
        /// ignoring Normal, unlike AutoCAD, whose BlockTransform also includes the coordinate
        /// system given by the normal.
        /// </summary>
        public Matrix3d BlockTransform
        {
            get
            {
                Point3d origin = (_block.Object as BlockTableRecord)?.Origin ?? Point3d.Origin;
                return Matrix3d.Displacement(Position - Point3d.Origin) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)
                    * Matrix3d.Scaling(ScaleFactors, Point3d.Origin) * Matrix3d.Displacement(Point3d.Origin - origin);
            }
        }
        internal override List<Path2d> Paths()
        {
            List<Path2d> res = new List<Path2d>();
            if (!(_block.Object is BlockTableRecord b)) return base.Paths();
            Matrix3d m = BlockTransform;
            // rotation, uniform scale and mirror keep arcs; any other scaling takes the arcs as short chords
            bool similar = Math.Abs(Math.Abs(m[0, 0]) - Math.Abs(m[1, 1])) < 1e-9 && Math.Abs(Math.Abs(m[0, 1]) - Math.Abs(m[1, 0])) < 1e-9;
            bool mirror = m.Det2 < 0;
            foreach (ObjectId id in b)
                foreach (Path2d p in (id.Object as Entity)?.Paths() ?? new List<Path2d>())
                {
                    Path2d src = similar ? p : new Path2d(p.Samples(Math.PI / 36), null, p.Closed);
                    res.Add(new Path2d(src.Pts.Select(q => new Point3d(q.X, q.Y, 0).TransformBy(m).Convert2d()), src.Bulges.Select(x => mirror ? -x : x), src.Closed));
                }
            return res.Count > 0 ? res : base.Paths();
        }
        internal override List<Point3d> ExtentPoints()
        {
            List<Point3d> pts = new List<Point3d>();
            if (_block.Object is BlockTableRecord b)
            {
                Matrix3d m = BlockTransform;
                foreach (ObjectId id in b) if (id.Object is Entity e) pts.AddRange(e.SamplePoints().Select(p => p.TransformBy(m)));
            }
            if (pts.Count == 0) pts.Add(Position);
            return pts;
        }
        /// <summary>
        /// This stub updates position, rotation and scale only and leaves Normal unchanged, unlike
        /// AutoCAD, which transforms the normal too.
        /// </summary>
        public override void TransformBy(Matrix3d m)
        {
            double s = m.Scale2;
            Position = Position.TransformBy(m);
            Rotation = Path2d.Norm(Rotation + m.Angle2);
            ScaleFactors = new Scale3d(ScaleFactors.X * s * Math.Sign(m.Det2), ScaleFactors.Y * s, ScaleFactors.Z * s);
        }
        internal override object FilterValue(int code)
        {
            switch (code)
            {
                case 2: return Name;
                case 66: return (short)(HasAttributes ? 1 : 0);
                case 10: return Position;
                case 41: return ScaleFactors.X;
                case 42: return ScaleFactors.Y;
                case 43: return ScaleFactors.Z;
                case 50: return Rotation;
            }
            return base.FilterValue(code);
        }
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            w.Write(100, "AcDbBlockReference");
            if (HasAttributes) w.Write(66, 1);
            w.Write(2, Name);
            w.WritePoint(10, Position);
            if (ScaleFactors.X != 1) w.Write(41, ScaleFactors.X);
            if (ScaleFactors.Y != 1) w.Write(42, ScaleFactors.Y);
            if (ScaleFactors.Z != 1) w.Write(43, ScaleFactors.Z);
            if (Rotation != 0) w.Write(50, Rotation * 180 / Math.PI);
            if (Normal != Vector3d.ZAxis) w.WritePoint(210, new Point3d(Normal.X, Normal.Y, Normal.Z));
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            switch (code)
            {
                case 2: _name = value; break;
                case 10: Position = r.ReadPoint(value); break;
                case 41: ScaleFactors = new Scale3d(DxfReader.ParseDouble(value), ScaleFactors.Y, ScaleFactors.Z); break;
                case 42: ScaleFactors = new Scale3d(ScaleFactors.X, DxfReader.ParseDouble(value), ScaleFactors.Z); break;
                case 43: ScaleFactors = new Scale3d(ScaleFactors.X, ScaleFactors.Y, DxfReader.ParseDouble(value)); break;
                case 50: Rotation = DxfReader.ParseDouble(value) * Math.PI / 180; break;
                case 210: Normal = r.ReadPoint(210, value).GetAsVector(); break;
                default: base.DxfIn(code, value, r); break;
            }
        }
        internal override void DxfInEnd(DxfReader r)
        {
            r.Later(() => { BlockTable t = (BlockTable)_db.BlockTableId.Object; if (_name != null && t.Has(_name)) _block = t[_name]; });
        }
    }
}
