// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, an in-memory drawing database
// with only what StadtCAD calls. Drawings are read and written as ASCII DXF (Dxf.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public enum DwgVersion { AC1009 = 16, AC1015 = 23, AC1018 = 25, AC1021 = 27, AC1024 = 29, AC1027 = 31, AC1032 = 33, Current = 33, Newest = 33 }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public bool IsNull => Value == 0;
        public override string ToString() { return Value.ToString("X"); }
    }

    public struct ObjectId : IComparable<ObjectId>
    {
        internal ObjectId(Database db, long handle) { _db = db; _handle = handle; }
        readonly Database _db;
        readonly long _handle;

        public static ObjectId Null => default(ObjectId);
        public Database Database => _db;
        public Handle Handle => new Handle(_handle);
        public bool IsNull => _db == null || _handle == 0;
        public bool IsValid => !IsNull && _db.Lookup(_handle) != null;
        internal DBObject Object => IsNull ? null : _db.Lookup(_handle);
        public bool IsErased { get { DBObject o = Object; return o != null && o.IsErased; } }
        public bool IsEffectivelyErased
        {
            get
            {
                for (DBObject o = Object; o != null; o = o.OwnerId.Object)
                    if (o.IsErased) return true;
                return false;
            }
        }
        public RXClass ObjectClass { get { DBObject o = Object; return o == null ? null : o.GetRXClass(); } }
        /// <summary>
        /// OldIdPtr here carries the handle value, not the address of a native object as in
        /// AutoCAD, so it cannot be handed to native code.
        /// </summary>
        public IntPtr OldIdPtr => IsNull ? IntPtr.Zero : new IntPtr(_handle);
        public DBObject GetObject(OpenMode mode) { return GetObject(mode, false); }
        /// <summary>
        /// GetObject needs no transaction here, unlike AutoCAD, where ObjectId.GetObject throws
        /// eNoActiveTransactions when the database has no top transaction.
        /// </summary>
        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            DBObject o = Object;
            if (o == null) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (o.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            o.Open(mode);
            return o;
        }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.IsNull ? b.IsNull : (a._db == b._db && a._handle == b._handle); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !(a == b); }
        public override bool Equals(object o) { return o is ObjectId id && id == this; }
        public override int GetHashCode() { return IsNull ? 0 : _handle.GetHashCode(); }
        public int CompareTo(ObjectId other) { return _handle.CompareTo(other._handle); }
        public override string ToString() { return "(" + _handle + ")"; }
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        readonly List<ObjectId> _ids = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { _ids.AddRange(ids); }
        public int Count => _ids.Count;
        public ObjectId this[int i] { get { return _ids[i]; } set { _ids[i] = value; } }
        public int Add(ObjectId id) { _ids.Add(id); return _ids.Count - 1; }
        public void Insert(int i, ObjectId id) { _ids.Insert(i, id); }
        public bool Contains(ObjectId id) { return _ids.Contains(id); }
        public int IndexOf(ObjectId id) { return _ids.IndexOf(id); }
        public void Remove(ObjectId id) { _ids.Remove(id); }
        public void RemoveAt(int i) { _ids.RemoveAt(i); }
        public void Clear() { _ids.Clear(); }
        public void CopyTo(ObjectId[] arr, int i) { _ids.CopyTo(arr, i); }
        public void Dispose() { }
        public IEnumerator<ObjectId> GetEnumerator() { return _ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString()
        {
            return "(" + TypeCode + "," + System.Convert.ToString(Value, CultureInfo.InvariantCulture) + ")";
        }
        public override bool Equals(object o) { return o is TypedValue tv && tv.TypeCode == TypeCode && Equals(tv.Value, Value); }
        public override int GetHashCode() { return TypeCode ^ (Value == null ? 0 : Value.GetHashCode()); }
        public static bool operator ==(TypedValue a, TypedValue b) { return a.Equals(b); }
        public static bool operator !=(TypedValue a, TypedValue b) { return !a.Equals(b); }
    }

    public class ResultBuffer : DisposableWrapper, IEnumerable<TypedValue>
    {
        readonly List<TypedValue> _values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { _values.AddRange(values); }
        public void Add(TypedValue value) { _values.Add(value); }
        public void Add(object value) { _values.Add((TypedValue)value); }
        public TypedValue[] AsArray() { return _values.ToArray(); }
        public IEnumerator<TypedValue> GetEnumerator() { return _values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public override string ToString() { return "(" + string.Concat(_values.Select(v => v.ToString())) + ")"; }
        public override bool Equals(object o) { return o is ResultBuffer rb && rb._values.SequenceEqual(_values); }
        public override int GetHashCode() { return _values.Count; }
    }

    public enum DxfCode
    {
        Invalid = -9999, XDictionary = -6, PReactors = -5, Operator = -4, XDataStart = -3, HeaderId = -2, FirstEntityId = -2, End = -1,
        Start = 0, Text = 1, XRefPath = 1, ShapeName = 2, AttributeTag = 2, SymbolTableName = 2, BlockName = 2, MlineStyleName = 2,
        SymbolTableRecordName = 2, AttributePrompt = 3, DimStyleName = 3, LinetypeProse = 3, TextFontFile = 3, Description = 3,
        DimPostString = 3, TextBigFontFile = 4, DimensionAlternativePrefixSuffix = 4, CLShapeName = 4, SymbolTableRecordComments = 4,
        Handle = 5, DimensionBlock = 5, LinetypeName = 6, DimBlk1 = 6, TextStyleName = 7, DimBlk2 = 7, LayerName = 8, CLShapeText = 9,
        XCoordinate = 10, YCoordinate = 20, ZCoordinate = 30, Real = 40, TxtSize = 40, ViewportHeight = 40, TxtStyleXScale = 41,
        ViewWidth = 41, ViewportAspect = 41, TxtStylePSize = 42, ViewLensLength = 42, ViewFrontClip = 43, ViewBackClip = 44,
        ShapeXOffset = 44, ShapeYOffset = 45, ViewHeight = 45, ShapeScale = 46, PixelScale = 47, LinetypeScale = 48, DashLength = 49,
        MlineOffset = 49, LinetypeElement = 49, Angle = 50, ViewportSnapAngle = 50, ViewportTwist = 51, Visibility = 60,
        LayerLinetype = 61, Color = 62, HasSubentities = 66, ViewportVisibility = 67, ViewportActive = 68, ViewportNumber = 69,
        Int16 = 70, Int32 = 90, ViewMode = 71, Subclass = 100, ControlString = 102, SoftPointerId = 330, HardPointerId = 340,
        SoftOwnershipId = 350, HardOwnershipId = 360, LineWeight = 370, PlotStyleNameType = 380, PlotStyleNameId = 390,
        ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataControlString = 1002,
        ExtendedDataLayerName = 1003, ExtendedDataBinaryChunk = 1004, ExtendedDataHandle = 1005, ExtendedDataXCoordinate = 1010,
        ExtendedDataWorldXCoordinate = 1011, ExtendedDataWorldXDisp = 1012, ExtendedDataWorldXDir = 1013,
        ExtendedDataYCoordinate = 1020, ExtendedDataZCoordinate = 1030, ExtendedDataReal = 1040, ExtendedDataDist = 1041,
        ExtendedDataScale = 1042, ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071, Comment = 999, Int64 = 160,
        Bool = 290, ExtendedDataWorldYCoordinate = 1021, ExtendedDataWorldZCoordinate = 1031, LayoutName = 410, PolylineFlag = 70,
        Elevation = 38, Thickness = 39
    }

    public class DBObjectCollection : DisposableWrapper, IEnumerable<DBObject>
    {
        readonly List<DBObject> _l = new List<DBObject>();
        public DBObjectCollection() { }
        public int Count => _l.Count;
        public DBObject this[int i] { get { return _l[i]; } set { _l[i] = value; } }
        public int Add(DBObject o) { _l.Add(o); return _l.Count - 1; }
        public void Insert(int i, DBObject o) { _l.Insert(i, o); }
        public bool Contains(DBObject o) { return _l.Contains(o); }
        public int IndexOf(DBObject o) { return _l.IndexOf(o); }
        public void Remove(DBObject o) { _l.Remove(o); }
        public void RemoveAt(int i) { _l.RemoveAt(i); }
        public void Clear() { _l.Clear(); }
        public void CopyTo(DBObject[] a, int i) { _l.CopyTo(a, i); }
        public IEnumerator<DBObject> GetEnumerator() { return _l.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class DBObject : GraphicsInterface.Drawable
    {
        internal Database _db;
        internal long _handle;
        internal long _owner;
        internal long _xdict;
        OpenMode _mode = OpenMode.ForRead;
        internal ResultBuffer _xdata;

        public ObjectId ObjectId => _db == null ? ObjectId.Null : new ObjectId(_db, _handle);
        public Handle Handle => new Handle(_handle);
        public Database Database => _db;
        public ObjectId OwnerId { get { return _db == null || _owner == 0 ? ObjectId.Null : new ObjectId(_db, _owner); } }
        public void SetOwnerId(ObjectId id) { _owner = id.Handle.Value; }
        public ObjectId ExtensionDictionary => _db == null || _xdict == 0 ? ObjectId.Null : new ObjectId(_db, _xdict);
        public bool IsErased { get; internal set; }
        /// <summary>
        /// The open mode is only recorded and no member here checks it, so writing to an object
        /// opened ForRead succeeds, unlike AutoCAD, which throws eNotOpenForWrite.
        /// </summary>
        public bool IsWriteEnabled => _mode == OpenMode.ForWrite;
        public bool IsReadEnabled => true;
        public bool IsNewObject { get; internal set; }
        internal void Open(OpenMode mode) { _mode = mode; }
        public void UpgradeOpen() { _mode = OpenMode.ForWrite; }
        public void DowngradeOpen() { _mode = OpenMode.ForRead; }
        /// <summary>
        /// Close does nothing in this stub, whereas AutoCAD's Close ends an object's open made
        /// outside a transaction and commits its changes.
        /// </summary>
        public void Close() { }

        public void CreateExtensionDictionary()
        {
            if (_xdict != 0) return;
            if (_db == null) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            DBDictionary d = new DBDictionary { HardOwner = true };
            _db.Add(d, _handle);
            _xdict = d._handle;
        }
        public void ReleaseExtensionDictionary() { _xdict = 0; }

        public void Erase() { Erase(true); }
        public virtual void Erase(bool erasing) { IsErased = erasing; }

        public ResultBuffer XData
        {
            get { return _xdata == null || !_xdata.Any() ? null : new ResultBuffer(_xdata.AsArray()); }
            set
            {
                // AutoCAD replaces the xdata of each application named in value, and keeps the others;
                // xdata begins with an application name (1001) and holds only the groups 1000 to 1071
                TypedValue[] arr = value == null ? new TypedValue[0] : value.AsArray();
                if (arr.Length > 0 && arr[0].TypeCode != 1001 || arr.Any(tv => tv.TypeCode < 1000 || tv.TypeCode > 1071))
                    throw new Runtime.Exception(ErrorStatus.BadDxfSequence, "eBadDxfSequence");
                // numbers are kept as the group's type, as AutoCAD returns them (1070 short, 1071 int, 1040-1042 double)
                value = new ResultBuffer(arr.Select(tv => DxfTypes.Normalize(DxfTypes.Check(tv))).ToArray());
                List<TypedValue> lst = _xdata == null ? new List<TypedValue>() : _xdata.ToList();
                foreach (var app in XDataApps(value))
                {
                    if (_db != null && !_db.HasRegApp(app.Key))
                        throw new Runtime.Exception(ErrorStatus.RegappIdNotFound, "eRegappIdNotFound: " + app.Key);
                    lst = XDataRemove(lst, app.Key);
                    if (app.Value.Count > 1) lst.AddRange(app.Value);
                }
                _xdata = new ResultBuffer(lst.ToArray());
            }
        }
        public ResultBuffer GetXDataForApplication(string app)
        {
            foreach (var kv in XDataApps(_xdata))
                if (string.Equals(kv.Key, app, StringComparison.OrdinalIgnoreCase)) return new ResultBuffer(kv.Value.ToArray());
            return null;
        }
        internal static IEnumerable<KeyValuePair<string, List<TypedValue>>> XDataApps(ResultBuffer rb)
        {
            List<TypedValue> cur = null; string name = null;
            if (rb == null) yield break;
            foreach (TypedValue tv in rb)
            {
                if (tv.TypeCode == 1001)
                {
                    if (cur != null) yield return new KeyValuePair<string, List<TypedValue>>(name, cur);
                    name = tv.Value.ToString(); cur = new List<TypedValue> { tv };
                }
                else if (cur != null) cur.Add(tv);
            }
            if (cur != null) yield return new KeyValuePair<string, List<TypedValue>>(name, cur);
        }
        static List<TypedValue> XDataRemove(List<TypedValue> lst, string app)
        {
            var res = new List<TypedValue>();
            foreach (var kv in XDataApps(new ResultBuffer(lst.ToArray())))
                if (!string.Equals(kv.Key, app, StringComparison.OrdinalIgnoreCase)) res.AddRange(kv.Value);
            return res;
        }

        internal abstract string DxfName { get; }
        internal abstract string ClassName { get; }
        public RXClass GetRXClass() { return ClassOf(GetType()); }

        // the runtime classes by AutoCAD's names, each with its parent
        static readonly Dictionary<Type, RXClass> _classes = new Dictionary<Type, RXClass>();
        static readonly Dictionary<Type, string[]> _abstract = new Dictionary<Type, string[]>
        {
            { typeof(DBObject), new[] { "AcDbObject", "" } }, { typeof(Entity), new[] { "AcDbEntity", "" } }, { typeof(Curve), new[] { "AcDbCurve", "" } },
            { typeof(SymbolTable), new[] { "AcDbSymbolTable", "" } }, { typeof(SymbolTableRecord), new[] { "AcDbSymbolTableRecord", "" } },
            { typeof(Vertex), new[] { "AcDbVertex", "" } }, { typeof(AbstractViewTableRecord), new[] { "AcDbAbstractViewTableRecord", "" } },
        };
        internal static RXClass ClassOf(Type t)
        {
            lock (_classes)
            {
                RXClass c;
                if (_classes.TryGetValue(t, out c)) return c;
                if (!typeof(DBObject).IsAssignableFrom(t)) return _classes[t] = new RXClass(t == typeof(RXObject) ? "AcRxObject" : t.Name);
                string[] names;
                if (!_abstract.TryGetValue(t, out names))
                {
                    DBObject o = (DBObject)Activator.CreateInstance(t, true);
                    names = new[] { o.ClassName, o.DxfName };
                }
                c = _classes[t] = new RXClass(names[0]) { DxfName = names[1] };
                c.MyParent = ClassOf(t == typeof(DBObject) ? typeof(RXObject) : t.BaseType);
                return c;
            }
        }

        /// <summary>A copy outside the database, with the xdata, as AutoCAD's Clone gives it.</summary>
        public override object Clone()
        {
            DBObject o = (DBObject)MemberwiseClone();
            o._db = null; o._handle = 0; o._owner = 0; o._xdict = 0; o.IsErased = false; o.IsNewObject = false;
            o._xdata = _xdata == null ? null : new ResultBuffer(_xdata.AsArray());
            o.CloneFixup();
            return o;
        }
        /// <summary>Deep-copies what a clone must not share.</summary>
        internal virtual void CloneFixup() { }
        /// <summary>Called when the object has been added to a database.</summary>
        internal virtual void OnAdded() { }
        // DXF: the subclass data after the common part (handle, owner, extension dictionary)
        internal virtual void DxfOut(DxfWriter w) { }
        internal virtual void DxfIn(int code, string value, DxfReader r) { }
        internal virtual void DxfInEnd(DxfReader r) { }
        // DXF: what follows the object and its xdata (a polyline's VERTEXes and SEQEND)
        internal virtual void DxfOutFollowers(DxfWriter w) { }
    }

    public class DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
        public string m_key => Key;
        public ObjectId m_value => Value;
    }

    public class DbDictionaryEnumerator : IEnumerator<DBDictionaryEntry>
    {
        readonly List<DBDictionaryEntry> _entries;
        int _i = -1;
        internal DbDictionaryEnumerator(List<DBDictionaryEntry> entries) { _entries = entries; }
        public DBDictionaryEntry Current => _entries[_i];
        object IEnumerator.Current => Current;
        public bool MoveNext() { return ++_i < _entries.Count; }
        public void Reset() { _i = -1; }
        public void Dispose() { }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        // keys compare case-insensitive as in AutoCAD, and keep their order of insertion
        internal readonly List<KeyValuePair<string, long>> _entries = new List<KeyValuePair<string, long>>();
        internal bool HardOwner = true;
        internal override string DxfName => "DICTIONARY";
        internal override string ClassName => "AcDbDictionary";

        IEnumerable<KeyValuePair<string, long>> Live => _entries.Where(e => { DBObject o = _db?.Lookup(e.Value); return o != null && !o.IsErased; });
        int Find(string key) { return _entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) && !(_db?.Lookup(e.Value)?.IsErased ?? true)); }

        public int Count => Live.Count();
        public bool Contains(string key) { return Find(key) >= 0; }
        public bool Contains(ObjectId id) { return Live.Any(e => e.Value == id.Handle.Value); }
        public ObjectId this[string key] => GetAt(key);
        public ObjectId GetAt(string key)
        {
            int i = Find(key);
            if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            return new ObjectId(_db, _entries[i].Value);
        }
        public ObjectId SetAt(string key, DBObject value)
        {
            if (_db == null) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (value._db == null) _db.Add(value, _handle);
            else value._owner = _handle;
            int i = Find(key);
            if (i >= 0) _entries[i] = new KeyValuePair<string, long>(_entries[i].Key, value._handle);
            else _entries.Add(new KeyValuePair<string, long>(key, value._handle));
            return value.ObjectId;
        }
        /// <summary>
        /// Remove by key returns nothing here, while AutoCAD's DBDictionary.Remove(string) returns
        /// the ObjectId of the entry it took out.
        /// </summary>
        public void Remove(string key) { int i = Find(key); if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound); _entries.RemoveAt(i); }
        public void Remove(ObjectId id) { _entries.RemoveAll(e => e.Value == id.Handle.Value); }
        public string NameAt(ObjectId id)
        {
            foreach (var e in _entries) if (e.Value == id.Handle.Value && id.Database == _db) return e.Key;
            throw new Runtime.Exception(ErrorStatus.KeyNotFound);
        }
        public DbDictionaryEnumerator GetEnumerator() { return new DbDictionaryEnumerator(Live.Select(e => new DBDictionaryEntry(e.Key, new ObjectId(_db, e.Value))).ToList()); }
        IEnumerator<DBDictionaryEntry> IEnumerable<DBDictionaryEntry>.GetEnumerator() { return GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal override void DxfOut(DxfWriter w)
        {
            w.Write(100, "AcDbDictionary");
            if (HardOwner) w.Write(280, 1);
            w.Write(281, 1);
            foreach (var e in Live) { w.Write(3, e.Key); w.Write(HardOwner ? 360 : 350, e.Value.ToString("X")); }
        }
        string _key;
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            if (code == 280) HardOwner = value.Trim() == "1";
            else if (code == 3) _key = value;
            else if ((code == 350 || code == 360) && _key != null) { _entries.Add(new KeyValuePair<string, long>(_key, DxfReader.ParseHandle(value))); _key = null; }
        }
    }

    public class Xrecord : DBObject
    {
        List<TypedValue> _data = new List<TypedValue>();
        internal override string DxfName => "XRECORD";
        internal override string ClassName => "AcDbXrecord";
        public ResultBuffer Data
        {
            get { return _data.Count == 0 ? null : new ResultBuffer(_data.ToArray()); }
            set { _data = value == null ? new List<TypedValue>() : value.Select(tv => DxfTypes.Check(tv)).ToList(); }
        }
        public bool XlateReferences { get; set; } = true;
        internal override void DxfOut(DxfWriter w)
        {
            w.Write(100, "AcDbXrecord");
            w.Write(280, 1);
            foreach (TypedValue tv in _data) w.WriteTyped(tv);
        }
        bool _inData;
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            if (!_inData && (code == 100 || code == 280)) { _inData = code == 280; return; }
            _inData = true;
            _data.Add(r.ToTyped(code, value));
        }
    }
}
