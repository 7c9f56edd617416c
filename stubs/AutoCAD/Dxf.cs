// Stand-in for AutoCAD's .NET API: reads and writes the stand-in's drawings as ASCII DXF
// (HEADER variables, the LTYPE, LAYER, APPID and BLOCK_RECORD tables, BLOCKS, ENTITIES, OBJECTS with dictionaries and Xrecords, xdata).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DxfTypes
    {
        public enum Kind { String, Point, Double, Short, Int, Long, Bool, Handle, Id, Binary }
        public static Kind Of(int c)
        {
            if (c < 0) return Kind.String;
            if (c <= 9) return Kind.String;
            if (c >= 10 && c <= 18 || c >= 110 && c <= 112 || c >= 1010 && c <= 1013) return Kind.Point;
            if (c >= 19 && c <= 59 || c >= 110 && c <= 149 || c >= 210 && c <= 239 || c >= 460 && c <= 469 || c >= 1014 && c <= 1059) return Kind.Double;
            if (c >= 60 && c <= 79 || c >= 170 && c <= 179 || c >= 270 && c <= 289 || c >= 370 && c <= 389 || c >= 400 && c <= 409 || c >= 1060 && c <= 1070) return Kind.Short;
            if (c >= 90 && c <= 99 || c >= 420 && c <= 429 || c >= 440 && c <= 449 || c == 1071) return Kind.Int;
            if (c >= 160 && c <= 169 || c >= 450 && c <= 459) return Kind.Long;
            if (c >= 290 && c <= 299) return Kind.Bool;
            if (c == 105 || c >= 320 && c <= 329 || c == 1005) return Kind.Handle;
            if (c >= 330 && c <= 369 || c >= 390 && c <= 399 || c >= 480 && c <= 481) return Kind.Id;
            if (c >= 310 && c <= 319 || c == 1004) return Kind.Binary;
            return Kind.String;
        }
        public static TypedValue Normalize(TypedValue tv)
        {
            switch (Of(tv.TypeCode))
            {
                case Kind.Short: return tv.Value is short ? tv : new TypedValue(tv.TypeCode, System.Convert.ToInt16(tv.Value));
                case Kind.Int: return tv.Value is int ? tv : new TypedValue(tv.TypeCode, System.Convert.ToInt32(tv.Value));
                case Kind.Double: return tv.Value is double ? tv : new TypedValue(tv.TypeCode, System.Convert.ToDouble(tv.Value));
            }
            return tv;
        }
        // AutoCAD refuses a value whose type does not fit its group code
        public static TypedValue Check(TypedValue tv)
        {
            object v = tv.Value;
            bool ok;
            switch (Of(tv.TypeCode))
            {
                case Kind.Point: ok = v is Point3d || v is Point2d || v is double; break;
                case Kind.Double: ok = v is double || v is int || v is short || v is float; break;
                case Kind.Short: ok = v is short || v is int || v is bool; break;
                case Kind.Int: ok = v is int || v is short || v is long; break;
                case Kind.Long: ok = v is long || v is int; break;
                case Kind.Bool: ok = v is bool || v is short || v is int; break;
                case Kind.Id: ok = v is ObjectId; break;
                default: ok = v == null || v is string || v is byte[]; break;
            }
            if (!ok) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidDxfCode, "Gruppencode " + tv.TypeCode + ": " + (v == null ? "null" : v.GetType().Name));
            return tv;
        }
    }

    internal class DxfWriter
    {
        readonly Database _db;
        readonly StringBuilder _sb = new StringBuilder();
        readonly int _precision;
        public DxfWriter(Database db, int precision) { _db = db; _precision = precision <= 0 ? 16 : precision; }
        /// <summary>Release 12 (AC1009): no handles, owners, subclass markers, lineweights or transparency.</summary>
        public bool R12;
        static readonly HashSet<int> _notR12 = new HashSet<int> { 5, 100, 102, 105, 290, 330, 340, 350, 360, 370, 390, 420, 440 };

        public void Write(int code, object value)
        {
            if (R12 && _notR12.Contains(code)) return;
            _sb.Append(code.ToString().PadLeft(3)).Append("\r\n");
            string s;
            if (value is double d) s = D(d);
            else if (value is bool b) s = b ? "1" : "0";
            else s = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            _sb.Append(s).Append("\r\n");
        }
        string D(double d)
        {
            string s = Math.Round(d, Math.Min(_precision, 15)).ToString("R", CultureInfo.InvariantCulture);
            return s.Contains(".") || s.Contains("E") ? s : s + ".0";
        }
        public void WritePoint(int code, Point3d p) { Write(code, p.X); Write(code + 10, p.Y); Write(code + 20, p.Z); }
        public void WritePoint(int code, Point2d p) { Write(code, p.X); Write(code + 10, p.Y); }
        public void WriteTyped(TypedValue tv)
        {
            object v = tv.Value;
            switch (DxfTypes.Of(tv.TypeCode))
            {
                case DxfTypes.Kind.Point:
                    if (v is Point3d p3) WritePoint(tv.TypeCode, p3);
                    else if (v is Point2d p2) WritePoint(tv.TypeCode, p2);
                    else Write(tv.TypeCode, System.Convert.ToDouble(v));
                    break;
                case DxfTypes.Kind.Id: Write(tv.TypeCode, ((ObjectId)v).IsNull ? "0" : ((ObjectId)v).Handle.ToString()); break;
                case DxfTypes.Kind.Binary: Write(tv.TypeCode, v is byte[] bytes ? string.Concat(bytes.Select(x => x.ToString("X2"))) : v); break;
                default: Write(tv.TypeCode, v ?? ""); break;
            }
        }

        void Common(DBObject o, bool withXdict = true)
        {
            Write(0, R12 && o is Polyline ? "POLYLINE" : o.DxfName);
            Write(5, o.Handle.ToString());
            if (withXdict && !o.ExtensionDictionary.IsNull)
            {
                Write(102, "{ACAD_XDICTIONARY"); Write(360, o.ExtensionDictionary.Handle.ToString()); Write(102, "}");
            }
            Write(330, o.OwnerId.IsNull ? "0" : o.OwnerId.Handle.ToString());
        }
        internal void Object(DBObject o)
        {
            Common(o);
            o.DxfOut(this);
            if (o._xdata != null) foreach (TypedValue tv in o._xdata) WriteTyped(tv);
            o.DxfOutFollowers(this);
        }

        public void Write(string fileName)
        {
            Write(0, "SECTION"); Write(2, "HEADER");
            Write(9, "$ACADVER"); Write(1, R12 ? "AC1009" : "AC1015");
            if (!R12) { Write(9, "$HANDSEED"); Write(5, _db._nextHandle.ToString("X")); }
            if (_db.Clayer.Object is LayerTableRecord cl) { Write(9, "$CLAYER"); Write(8, cl.Name); }
            foreach (var kv in _db._header.Where(kv => kv.Key != "$ACADVER" && kv.Key != "$HANDSEED" && kv.Key != "$CLAYER" && kv.Value is TypedValue[] && !R12))
            {
                Write(9, kv.Key);
                foreach (TypedValue tv in (TypedValue[])kv.Value) WriteTyped(tv);
            }
            Write(0, "ENDSEC");

            Write(0, "SECTION"); Write(2, "TABLES");
            // Only these tables are written, while AutoCAD's DXF output also holds the STYLE,
            // VIEW, UCS, VPORT and DIMSTYLE tables and a CLASSES section.
            foreach (long h in R12 ? new[] { _db._linetypeTable, _db._layerTable, _db._regAppTable } : new[] { _db._linetypeTable, _db._layerTable, _db._regAppTable, _db._blockTable })
            {
                SymbolTable t = (SymbolTable)_db.Lookup(h);
                Write(0, "TABLE"); Write(2, t.TableName); Write(5, t.Handle.ToString());
                if (!t.ExtensionDictionary.IsNull) { Write(102, "{ACAD_XDICTIONARY"); Write(360, t.ExtensionDictionary.Handle.ToString()); Write(102, "}"); }
                Write(330, "0");
                t.DxfOut(this);
                foreach (ObjectId id in t)
                    if (!(R12 && t is LinetypeTable && ((SymbolTableRecord)id.Object).Name.StartsWith("By", StringComparison.OrdinalIgnoreCase))) Object(id.Object);
                Write(0, "ENDTAB");
            }
            Write(0, "ENDSEC");

            BlockTable bt = (BlockTable)_db.BlockTableId.Object;
            Write(0, "SECTION"); Write(2, "BLOCKS");
            foreach (ObjectId id in bt)
            {
                BlockTableRecord r = (BlockTableRecord)id.Object;
                if (R12 && r.IsLayout) continue;
                Write(0, "BLOCK"); Write(330, r.Handle.ToString()); Write(100, "AcDbEntity"); Write(8, "0"); Write(100, "AcDbBlockBegin");
                Write(2, r.Name); Write(70, r.BlockFlags); WritePoint(10, r.Origin); Write(3, r.Name); Write(1, r.PathName);
                if (!r.IsLayout) foreach (ObjectId e in r) Object(e.Object);
                Write(0, "ENDBLK"); Write(330, r.Handle.ToString()); Write(100, "AcDbEntity"); Write(8, "0"); Write(100, "AcDbBlockEnd");
            }
            Write(0, "ENDSEC");

            Write(0, "SECTION"); Write(2, "ENTITIES");
            foreach (string n in new[] { BlockTableRecord.ModelSpace, BlockTableRecord.PaperSpace })
                foreach (ObjectId e in (BlockTableRecord)bt[n].Object) Object(e.Object);
            Write(0, "ENDSEC");

            if (!R12)
            {
                Write(0, "SECTION"); Write(2, "OBJECTS");
                Object(_db.NamedObjectsDictionaryId.Object);
                foreach (DBObject o in _db._order)
                    if (!o.IsErased && !(o is SymbolTable) && !(o is SymbolTableRecord) && !(o is Entity) && o._handle != _db._nod && !o.ObjectId.IsEffectivelyErased)
                        Object(o);
                Write(0, "ENDSEC");
            }
            Write(0, "EOF");
            // Written as UTF-8, whereas AutoCAD writes AC1009 and AC1015 DXF in the drawing's code
            // page and uses UTF-8 only for later versions.
            File.WriteAllText(fileName, _sb.ToString(), new UTF8Encoding(false));
        }
    }

    internal class DxfReader
    {
        class Item { public DBObject Obj; public long Handle, Owner, XDict; public Item Container, Parent; public bool IsNod; }
        readonly Database _db;
        readonly List<Item> _items = new List<Item>();
        readonly List<Action> _later = new List<Action>();
        List<KeyValuePair<int, string>> _pairs;
        int _pos;

        public DxfReader(Database db) { _db = db; }
        public void Later(Action a) { _later.Add(a); }

        public static long ParseHandle(string s) { long h; return long.TryParse(s.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h) ? h : 0; }
        public static short ParseShort(string s) { return (short)Math.Round(ParseDouble(s)); }
        public static double ParseDouble(string s) { double d; return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0; }

        // value of one pair as AutoCAD hands it in a ResultBuffer; point coordinates follow as codes +10 and +20
        public TypedValue ToTyped(int code, string value)
        {
            switch (DxfTypes.Of(code))
            {
                case DxfTypes.Kind.Point:
                    double x = ParseDouble(value), y = 0, z = 0;
                    if (Peek(code + 10)) y = ParseDouble(_pairs[_pos++].Value);
                    if (Peek(code + 20)) z = ParseDouble(_pairs[_pos++].Value);
                    return new TypedValue(code, new Point3d(x, y, z));
                case DxfTypes.Kind.Double: return new TypedValue(code, ParseDouble(value));
                case DxfTypes.Kind.Short: return new TypedValue(code, ParseShort(value));
                case DxfTypes.Kind.Int: return new TypedValue(code, (int)ParseDouble(value));
                case DxfTypes.Kind.Long: return new TypedValue(code, (long)ParseDouble(value));
                case DxfTypes.Kind.Bool: return new TypedValue(code, ParseShort(value) != 0);
                case DxfTypes.Kind.Id: return new TypedValue(code, ParseHandle(value) == 0 ? ObjectId.Null : new ObjectId(_db, ParseHandle(value)));
                default: return new TypedValue(code, value);
            }
        }
        public bool Peek(int code) { return _pos < _pairs.Count && _pairs[_pos].Key == code; }
        public Point3d ReadPoint(string x) { return (Point3d)ToTyped(10, x).Value; }
        public Point3d ReadPoint(int code, string x) { return (Point3d)ToTyped(code, x).Value; }

        public void Read(string fileName)
        {
            // Read as UTF-8, so a DXF file that AutoCAD saved in a code page for these versions
            // may have its non-ASCII characters read wrongly here.
            string[] lines = File.ReadAllLines(fileName, Encoding.UTF8);
            _pairs = new List<KeyValuePair<int, string>>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
                _pairs.Add(new KeyValuePair<int, string>(int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1].TrimEnd('\r')));
            _pos = 0;
            Item table = null, block = null, polyline = null, insert = null;
            string section = null;
            Dictionary<string, Item> blockRecords = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
            while (_pos < _pairs.Count)
            {
                var p = _pairs[_pos++];
                if (p.Key != 0) continue;
                string type = p.Value.Trim();
                if (type == "SECTION") { section = _pairs[_pos++].Value.Trim(); if (section == "HEADER") ReadHeader(); continue; }
                if (type == "ENDSEC" || type == "EOF" || type == "ENDTAB") { if (type == "ENDTAB") table = null; continue; }
                DBObject obj = Create(section, type, table);
                // the VERTEXes of a POLYLINE and the ATTRIBs of an INSERT follow it up to SEQEND
                if (type == "VERTEX" && polyline == null || type == "ATTRIB" && insert == null || type == "SEQEND") obj = null;
                if (obj is Polyline2d p2) p2._seqend = -1;
                if (type == "SEQEND" && polyline != null)
                    for (int k = _pos; k < _pairs.Count && _pairs[k].Key != 0; k++) if (_pairs[k].Key == 5) ((Polyline2d)polyline.Obj)._seqend = ParseHandle(_pairs[k].Value);
                if (type == "SEQEND" && insert != null)
                    for (int k = _pos; k < _pairs.Count && _pairs[k].Key != 0; k++) if (_pairs[k].Key == 5) ((BlockReference)insert.Obj)._attSeqend = ParseHandle(_pairs[k].Value);
                Item it = new Item { Obj = obj, Parent = type == "VERTEX" ? polyline : type == "ATTRIB" ? insert : null };
                ReadObject(it, type);
                if (type != "VERTEX") polyline = obj is Polyline2d ? it : null;
                if (type != "ATTRIB") insert = obj is BlockReference ? it : null;
                if (it.Parent != null) { if (obj != null) _items.Add(it); continue; }
                if (section == "TABLES" && type == "TABLE") { table = it; }
                else if (section == "TABLES" && obj != null) { it.Container = table; if (obj is BlockTableRecord) blockRecords[((BlockTableRecord)obj).Name] = it; }
                else if (section == "BLOCKS" && type == "BLOCK")
                {
                    BlockTableRecord b = (BlockTableRecord)obj;
                    Item rec;
                    if (blockRecords.TryGetValue(b.Name, out rec))
                    {
                        BlockTableRecord r = (BlockTableRecord)rec.Obj;
                        r.BlockFlags = b.BlockFlags; r.PathName = b.PathName; r.Origin = b.Origin;
                        block = rec; continue;
                    }
                    it.Handle = 0; it.Owner = 0; it.Container = null;
                    block = blockRecords[b.Name] = it;
                }
                else if (section == "BLOCKS" && type == "ENDBLK") { block = null; continue; }
                else if (obj is Entity) it.Container = section == "BLOCKS" ? block : null;
                else if (section == "OBJECTS" && obj is DBDictionary && it.Owner == 0 && !_items.Any(i => i.IsNod)) it.IsNod = true;
                if (obj != null) _items.Add(it);
            }
            Link();
        }

        void ReadHeader()
        {
            while (_pos < _pairs.Count && _pairs[_pos].Key != 0)
            {
                var p = _pairs[_pos++];
                if (p.Key != 9) continue;
                string var = p.Value.Trim();
                List<TypedValue> vals = new List<TypedValue>();
                while (_pos < _pairs.Count && _pairs[_pos].Key != 9 && _pairs[_pos].Key != 0) { var v = _pairs[_pos++]; vals.Add(ToTyped(v.Key, v.Value)); }
                _db._header[var] = vals.ToArray();
            }
        }

        DBObject Create(string section, string type, Item table)
        {
            if (section == "TABLES")
            {
                if (type == "TABLE")
                {
                    string name = _pairs[_pos].Key == 2 ? _pairs[_pos].Value.Trim() : "";
                    // Any table other than these four is dropped, including the DIMSTYLE, STYLE,
                    // UCS, VIEW and VPORT tables that AutoCAD reads.
                    switch (name)
                    {
                        case "LAYER": return new LayerTable();
                        case "LTYPE": return new LinetypeTable();
                        case "APPID": return new RegAppTable();
                        case "BLOCK_RECORD": return new BlockTable();
                        default: return null;
                    }
                }
                if (table == null || table.Obj == null) return null;
                switch (type)
                {
                    case "LAYER": return new LayerTableRecord();
                    case "LTYPE": return new LinetypeTableRecord();
                    case "APPID": return new RegAppTableRecord();
                    case "BLOCK_RECORD": return new BlockTableRecord();
                    default: return null;
                }
            }
            if (section == "BLOCKS" && type == "BLOCK") return new BlockTableRecord();
            if (section == "BLOCKS" || section == "ENTITIES") return Entity.Create(type);
            // Only dictionaries, Xrecords and visual styles are read from OBJECTS, and every other
            // object type gives null and is skipped, while AutoCAD reads all of them.
            if (section == "OBJECTS")
            {
                if (type == "DICTIONARY") return new DBDictionary();
                if (type == "XRECORD") return new Xrecord();
                if (type == "VISUALSTYLE") return new DBVisualStyle();
            }
            return null;
        }

        void ReadObject(Item it, string type)
        {
            bool common = true, inGroup = false, inXdict = false;
            List<TypedValue> xdata = null;
            while (_pos < _pairs.Count && _pairs[_pos].Key != 0)
            {
                var p = _pairs[_pos++];
                if (it.Obj == null) continue;
                if (p.Key == 102) { inGroup = p.Value.StartsWith("{"); inXdict = p.Value.Trim() == "{ACAD_XDICTIONARY"; continue; }
                if (inGroup) { if (inXdict && p.Key == 360) it.XDict = ParseHandle(p.Value); continue; }
                if (p.Key == 5 || p.Key == 105) { it.Handle = ParseHandle(p.Value); continue; }
                if (common && p.Key == 330) { it.Owner = ParseHandle(p.Value); continue; }
                if (p.Key == 100) common = false;
                if (p.Key >= 1000) { if (xdata == null) xdata = new List<TypedValue>(); xdata.Add(ToTyped(p.Key, p.Value)); continue; }
                if (type == "BLOCK" && it.Obj is BlockTableRecord b)
                {
                    if (p.Key == 2) b.Name = p.Value; else if (p.Key == 70) b.BlockFlags = ParseShort(p.Value);
                    else if (p.Key == 1) b.PathName = p.Value; else if (p.Key == 10) b.Origin = ReadPoint(p.Value);
                    continue;
                }
                it.Obj.DxfIn(p.Key, p.Value, this);
            }
            if (xdata != null) it.Obj._xdata = new ResultBuffer(xdata.ToArray());
        }

        void Link()
        {
            foreach (Item it in _items.Where(i => i.Handle != 0)) _db.Add(it.Obj, 0, it.Handle);
            foreach (Item it in _items.Where(i => i.Handle == 0)) _db.Add(it.Obj, 0);
            foreach (Item it in _items)
            {
                DBObject o = it.Obj;
                o._owner = it.Container != null ? it.Container.Obj._handle : it.Owner;
                o._xdict = it.XDict;
                if (o is LayerTable) _db._layerTable = o._handle;
                else if (o is LinetypeTable) _db._linetypeTable = o._handle;
                else if (o is RegAppTable) _db._regAppTable = o._handle;
                else if (o is BlockTable) _db._blockTable = o._handle;
                if (it.IsNod) _db._nod = o._handle;
                if (o is SymbolTableRecord && it.Container != null) ((SymbolTable)it.Container.Obj)._records.Add(o._handle);
                if (it.Parent != null)
                {
                    o._owner = it.Parent.Obj._handle;
                    if (it.Parent.Obj is BlockReference br) br._attribs.Add((AttributeReference)o);
                    else ((Polyline2d)it.Parent.Obj)._verts.Add((Vertex2d)o);
                }
                else if (o is Entity) ((BlockTableRecord)(it.Container?.Obj ?? null) ?? null)?._entities.Add(o._handle);
            }
            if (_db._blockTable == 0) _db._blockTable = _db.Add(new BlockTable(), 0)._handle;
            if (_db._layerTable == 0) _db._layerTable = _db.Add(new LayerTable(), 0)._handle;
            if (_db._linetypeTable == 0) _db._linetypeTable = _db.Add(new LinetypeTable(), 0)._handle;
            if (_db._regAppTable == 0) _db._regAppTable = _db.Add(new RegAppTable(), 0)._handle;
            if (_db._nod == 0) _db._nod = _db.Add(new DBDictionary(), 0)._handle;
            // blocks read from BLOCKS without a BLOCK_RECORD entry (R12), and the entities of model and paper space
            BlockTable bt = (BlockTable)_db.BlockTableId.Object;
            foreach (Item it in _items.Where(i => i.Obj is BlockTableRecord && !bt._records.Contains(i.Obj._handle)))
            {
                it.Obj._owner = bt._handle; bt._records.Add(it.Obj._handle);
            }
            _db.BuildDefaults();
            foreach (Item it in _items.Where(i => i.Obj is Entity && i.Container == null && i.Parent == null))
            {
                Entity e = (Entity)it.Obj;
                BlockTableRecord space = (BlockTableRecord)bt[e.PaperSpace ? BlockTableRecord.PaperSpace : BlockTableRecord.ModelSpace].Object;
                e._owner = space._handle; space._entities.Add(e._handle);
            }
            foreach (Item it in _items) it.Obj.DxfInEnd(this);
            foreach (Action a in _later) a();
            foreach (DBObject o in _db._order) o.IsNewObject = false;
            object clayer;
            if (_db._header.TryGetValue("$CLAYER", out clayer) && clayer is TypedValue[] cl && cl.Length > 0)
            {
                LayerTable lt = (LayerTable)_db.LayerTableId.Object;
                if (lt.Has(cl[0].Value.ToString())) _db.Clayer = lt[cl[0].Value.ToString()];
            }
            if (_db._header.TryGetValue("$HANDSEED", out object seed) && seed is TypedValue[] hs && hs.Length > 0)
                _db._nextHandle = Math.Max(_db._nextHandle, ParseHandle(hs[0].Value.ToString()));
            foreach (Polyline2d p in _items.Select(i => i.Obj).OfType<Polyline2d>().Where(p => p._seqend <= 0)) p._seqend = _db._nextHandle++;
        }
    }
}
