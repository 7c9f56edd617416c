// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): symbol tables and their records, transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal readonly List<long> _records = new List<long>();
        internal abstract string TableName { get; }
        internal override string DxfName => "TABLE";
        IEnumerable<SymbolTableRecord> Live => _records.Select(h => _db.Lookup(h) as SymbolTableRecord).Where(r => r != null && !r.IsErased);
        public bool Has(string name) { return Live.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public bool Has(ObjectId id) { return Live.Any(r => r.ObjectId == id); }
        public ObjectId this[string name]
        {
            get
            {
                SymbolTableRecord r = Live.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (r == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
                return r.ObjectId;
            }
        }
        public ObjectId Add(SymbolTableRecord rec)
        {
            if (string.IsNullOrEmpty(rec.Name) || Has(rec.Name)) throw new Runtime.Exception(ErrorStatus.DuplicateKey, rec.Name);
            if (rec._db == null) _db.Add(rec, _handle); else rec._owner = _handle;
            _records.Add(rec._handle);
            return rec.ObjectId;
        }
        public IEnumerator<ObjectId> GetEnumerator() { return Live.Select(r => r.ObjectId).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        internal override void DxfOut(DxfWriter w) { w.Write(100, "AcDbSymbolTable"); w.Write(70, Live.Count()); }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
        public bool IsDependent => Name.Contains("|");
        /// <summary>
        /// Always true in this stub, whereas AutoCAD reports whether an xref-dependent record is
        /// resolved, which can be false for an unresolved external reference.
        /// </summary>
        public bool IsResolved => true;
        internal short Flags;
        internal override void DxfOut(DxfWriter w)
        {
            w.Write(100, "AcDbSymbolTableRecord");
            w.Write(100, ClassName);
            w.Write(2, Name);
            w.Write(70, Flags);
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            if (code == 2) Name = value;
            else if (code == 70) Flags = DxfReader.ParseShort(value);
        }
    }

    public class LayerTable : SymbolTable
    {
        internal override string TableName => "LAYER";
        internal override string ClassName => "AcDbLayerTable";
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        internal override string DxfName => "LAYER";
        internal override string ClassName => "AcDbLayerTableRecord";
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public ObjectId LinetypeObjectId { get; set; }
        public bool IsOff { get; set; }
        public bool IsFrozen { get { return (Flags & 1) != 0; } set { Flags = (short)(value ? Flags | 1 : Flags & ~1); } }
        public bool IsLocked { get { return (Flags & 4) != 0; } set { Flags = (short)(value ? Flags | 4 : Flags & ~4); } }
        public bool IsPlottable { get; set; } = true;
        public bool IsHidden { get; set; }
        public string Description { get; set; } = "";
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            w.Write(62, (short)(IsOff ? -Math.Abs((int)Color.ColorIndex) : Color.ColorIndex));
            w.Write(6, LinetypeObjectId.Object is LinetypeTableRecord lt ? lt.Name : "Continuous");
            if (!IsPlottable) w.Write(290, 0);
            w.Write(370, (short)LineWeight);
        }
        string _ltype;
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            base.DxfIn(code, value, r);
            if (code == 62) { short c = DxfReader.ParseShort(value); IsOff = c < 0; Color = Color.FromColorIndex(ColorMethod.ByAci, Math.Abs(c)); }
            else if (code == 6) _ltype = value;
            else if (code == 290) IsPlottable = value.Trim() != "0";
            else if (code == 370) LineWeight = (LineWeight)DxfReader.ParseShort(value);
        }
        internal override void DxfInEnd(DxfReader r) { r.Later(() => { var t = (LinetypeTable)_db.LinetypeTableId.Object; if (_ltype != null && t.Has(_ltype)) LinetypeObjectId = t[_ltype]; }); }
    }

    public enum LineWeight
    {
        ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1, LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9, LineWeight013 = 13,
        LineWeight015 = 15, LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30, LineWeight035 = 35,
        LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70, LineWeight080 = 80,
        LineWeight090 = 90, LineWeight100 = 100, LineWeight106 = 106, LineWeight120 = 120, LineWeight140 = 140, LineWeight158 = 158,
        LineWeight200 = 200, LineWeight211 = 211
    }

    public class LinetypeTable : SymbolTable
    {
        internal override string TableName => "LTYPE";
        internal override string ClassName => "AcDbLinetypeTable";
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
        internal override string DxfName => "LTYPE";
        internal override string ClassName => "AcDbLinetypeTableRecord";
        public string AsciiDescription { get; set; } = "";
        public string Comments { get => AsciiDescription; set => AsciiDescription = value; }
        public double PatternLength { get; set; }
        internal readonly List<double> _dashes = new List<double>();
        public int NumDashes => _dashes.Count;
        public double DashLengthAt(int i) { return _dashes[i]; }
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            w.Write(3, AsciiDescription);
            w.Write(72, 65);
            w.Write(73, _dashes.Count);
            w.Write(40, PatternLength);
            foreach (double d in _dashes) { w.Write(49, d); w.Write(74, 0); }
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            base.DxfIn(code, value, r);
            if (code == 3) AsciiDescription = value;
            else if (code == 40) PatternLength = DxfReader.ParseDouble(value);
            else if (code == 49) _dashes.Add(DxfReader.ParseDouble(value));
        }
    }

    public class RegAppTable : SymbolTable
    {
        internal override string TableName => "APPID";
        internal override string ClassName => "AcDbRegAppTable";
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
        internal override string DxfName => "APPID";
        internal override string ClassName => "AcDbRegAppTableRecord";
    }

    public class BlockTable : SymbolTable
    {
        internal override string TableName => "BLOCK_RECORD";
        internal override string ClassName => "AcDbBlockTable";
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal override string DxfName => "BLOCK_RECORD";
        internal override string ClassName => "AcDbBlockTableRecord";
        internal readonly List<long> _entities = new List<long>();
        public bool IsFromExternalReference => (BlockFlags & 4) != 0;
        public bool IsFromOverlayReference => (BlockFlags & 8) != 0;
        public bool IsAnonymous => (BlockFlags & 1) != 0 || Name.StartsWith("*U", StringComparison.OrdinalIgnoreCase);
        public bool IsLayout => Name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);
        public bool HasAttributeDefinitions => (BlockFlags & 2) != 0;
        public string PathName { get; set; } = "";
        public string Comments { get; set; } = "";
        internal short BlockFlags;
        public Geometry.Point3d Origin { get; set; }
        public ObjectId AppendEntity(Entity ent)
        {
            ent.PaperSpace = string.Equals(Name, PaperSpace, StringComparison.OrdinalIgnoreCase);
            if (ent._db == null) _db.Add(ent, _handle); else ent._owner = _handle;
            _entities.Add(ent._handle);
            return ent.ObjectId;
        }
        public IEnumerator<ObjectId> GetEnumerator()
        {
            return _entities.Select(h => _db.Lookup(h)).Where(o => o != null && !o.IsErased).Select(o => o.ObjectId).ToList().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        public Geometry.Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public Geometry.Point3d Target { get; set; }
        public Geometry.Vector3d ViewDirection { get; set; } = Geometry.Vector3d.ZAxis;
        public double ViewTwist { get; set; }
    }

    /// <summary>A view; the editor's current view is one (Editor.GetCurrentView), not kept in a table here.</summary>
    public class ViewTableRecord : AbstractViewTableRecord
    {
        internal override string DxfName => "VIEW";
        internal override string ClassName => "AcDbViewTableRecord";
    }

    public class Transaction : DisposableWrapper
    {
        readonly TransactionManager _tm;
        internal Transaction(TransactionManager tm) { _tm = tm; }
        public TransactionManager TransactionManager => _tm;
        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.GetObject(mode, false); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return id.GetObject(mode, openErased); }
        /// <summary>
        /// The forceOpenOnLockedLayer argument is ignored here, while AutoCAD uses it to let an
        /// entity on a locked layer be opened for write.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) { return id.GetObject(mode, openErased); }
        /// <summary>
        /// Only clears IsNewObject, and the add flag is ignored; AutoCAD registers the object with
        /// the transaction so that an abort removes it again.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { obj.IsNewObject = false; }
        public virtual void Commit() { _tm.End(this); }
        /// <summary>
        /// Abort, like Commit and Dispose, only takes the transaction off the stack and undoes
        /// nothing, whereas AutoCAD rolls back every change made under an aborted or uncommitted,
        /// disposed transaction.
        /// </summary>
        public virtual void Abort() { _tm.End(this); }
        public override void Dispose() { _tm.End(this); }
    }

    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionManager tm) : base(tm) { }
    }

    public class TransactionManager : DisposableWrapper
    {
        readonly List<Transaction> _stack = new List<Transaction>();
        internal TransactionManager() { }
        public Transaction StartTransaction() { Transaction t = new Transaction(this); _stack.Add(t); return t; }
        public OpenCloseTransaction StartOpenCloseTransaction() { return new OpenCloseTransaction(this); }
        public Transaction TopTransaction => _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        public int NumberOfActiveTransactions => _stack.Count;
        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.GetObject(mode); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return id.GetObject(mode, openErased); }
        /// <summary>
        /// An empty body in this stub: nothing is registered and IsNewObject stays set, unlike
        /// Transaction.AddNewlyCreatedDBObject above and unlike AutoCAD, which hands the object to
        /// the top transaction.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        /// <summary>
        /// Both graphics calls do nothing here, while AutoCAD queues and redraws changed entities
        /// on screen.
        /// </summary>
        public void QueueForGraphicsFlush() { }
        public void FlushGraphics() { }
        internal void End(Transaction t) { _stack.Remove(t); }
    }

    [Flags]
    public enum LayerStateMasks
    {
        None = 0, On = 1, Frozen = 2, Locked = 4, Plot = 8, NewViewport = 16, Color = 32, LineType = 64, LineWeight = 128,
        PlotStyle = 256, CurrentViewport = 512, Transparency = 1024, All = 2047, Hidden = 32768
    }

    public class LayerStateManager : DisposableWrapper
    {
        readonly Database _db;
        public LayerStateManager(Database db) { _db = db; }
        public ObjectId LayerStatesDictionaryId(bool createIfNotPresent)
        {
            LayerTable lt = (LayerTable)_db.LayerTableId.Object;
            if (lt.ExtensionDictionary.IsNull)
            {
                if (!createIfNotPresent) return ObjectId.Null;
                lt.CreateExtensionDictionary();
            }
            DBDictionary x = (DBDictionary)lt.ExtensionDictionary.Object;
            if (x.Contains("ACAD_LAYERSTATES")) return x["ACAD_LAYERSTATES"];
            return createIfNotPresent ? x.SetAt("ACAD_LAYERSTATES", new DBDictionary()) : ObjectId.Null;
        }
        public bool HasLayerState(string name)
        {
            ObjectId id = LayerStatesDictionaryId(false);
            return !id.IsNull && ((DBDictionary)id.Object).Contains(name);
        }
        // a layer state is an Xrecord: 1 name, 91 mask, 301 description, then per layer 8 name, 90 flags, 62 color, 6 linetype
        public void SaveLayerState(string name, LayerStateMasks mask, ObjectId viewport)
        {
            // The viewport argument is ignored in this stub, so no viewport-specific layer
            // overrides are saved as AutoCAD does, and all listed properties are stored whatever
            // the mask says.
            DBDictionary d = (DBDictionary)LayerStatesDictionaryId(true).Object;
            Xrecord x = d.Contains(name) ? (Xrecord)d[name].Object : new Xrecord();
            ResultBuffer rb = new ResultBuffer(new TypedValue(1, name), new TypedValue(91, (int)mask), new TypedValue(301, Description(x)));
            foreach (ObjectId id in (LayerTable)_db.LayerTableId.Object)
            {
                LayerTableRecord l = (LayerTableRecord)id.Object;
                int flags = (l.IsOff ? 1 : 0) | (l.IsFrozen ? 2 : 0) | (l.IsLocked ? 4 : 0) | (l.IsPlottable ? 8 : 0);
                rb.Add(new TypedValue(8, l.Name)); rb.Add(new TypedValue(90, flags)); rb.Add(new TypedValue(62, l.Color.ColorIndex));
                rb.Add(new TypedValue(6, l.LinetypeObjectId.Object is LinetypeTableRecord lt ? lt.Name : "Continuous"));
            }
            x.Data = rb;
            if (!d.Contains(name)) d.SetAt(name, x);
        }
        static string Description(Xrecord x)
        {
            return x.Data?.AsArray().Where(tv => tv.TypeCode == 301).Select(tv => tv.Value.ToString()).FirstOrDefault() ?? "";
        }
        public void SetLayerStateDescription(string name, string description)
        {
            DBDictionary d = (DBDictionary)LayerStatesDictionaryId(true).Object;
            Xrecord x = (Xrecord)d[name].Object;
            x.Data = new ResultBuffer(x.Data.AsArray().Select(tv => tv.TypeCode == 301 ? new TypedValue(301, description) : tv).ToArray());
        }
        public string GetLayerStateDescription(string name)
        {
            return Description((Xrecord)((DBDictionary)LayerStatesDictionaryId(true).Object)[name].Object);
        }
    }
}
