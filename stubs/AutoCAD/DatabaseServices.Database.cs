// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): the drawing database and the host services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Database : DisposableWrapper
    {
        internal readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        internal readonly List<DBObject> _order = new List<DBObject>();
        internal long _nextHandle = 0x20;
        internal long _blockTable, _layerTable, _linetypeTable, _regAppTable, _nod;
        readonly TransactionManager _tm = new TransactionManager();
        internal readonly Dictionary<string, object> _header = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Database() : this(true, false) { }
        /// <summary>
        /// The noDocument argument is ignored here. In AutoCAD it decides whether the new database
        /// is tied to a document.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (!buildDefaultDrawing) return;
            _blockTable = Add(new BlockTable(), 0, 1)._handle;
            _layerTable = Add(new LayerTable(), 0, 2)._handle;
            _linetypeTable = Add(new LinetypeTable(), 0, 5)._handle;
            _regAppTable = Add(new RegAppTable(), 0, 9)._handle;
            _nod = Add(new DBDictionary(), 0, 0xC)._handle;
            BuildDefaults();
        }

        // the records every drawing has; a drawing read from DXF gets those it lacks
        internal void BuildDefaults()
        {
            LinetypeTable lts = (LinetypeTable)LinetypeTableId.Object;
            foreach (string n in new[] { "ByBlock", "ByLayer", "Continuous" })
                if (!lts.Has(n)) lts.Add(new LinetypeTableRecord { Name = n, AsciiDescription = n == "Continuous" ? "Solid line" : "" });
            LayerTable lay = (LayerTable)LayerTableId.Object;
            if (!lay.Has("0")) lay.Add(new LayerTableRecord { Name = "0", LinetypeObjectId = lts["Continuous"] });
            BlockTable bt = (BlockTable)BlockTableId.Object;
            foreach (string n in new[] { BlockTableRecord.ModelSpace, BlockTableRecord.PaperSpace })
                if (!bt.Has(n)) bt.Add(new BlockTableRecord { Name = n });
            RegAppTable ra = (RegAppTable)RegAppTableId.Object;
            if (!ra.Has("ACAD")) ra.Add(new RegAppTableRecord { Name = "ACAD" });
            if (Clayer.IsNull) Clayer = lay["0"];
        }

        internal DBObject Lookup(long handle) { DBObject o; return _objects.TryGetValue(handle, out o) ? o : null; }
        internal DBObject Add(DBObject obj, long owner, long handle = 0)
        {
            if (handle == 0) handle = _nextHandle++;
            else if (handle >= _nextHandle) _nextHandle = handle + 1;
            obj._db = this; obj._handle = handle; obj._owner = owner; obj.IsNewObject = true;
            _objects[handle] = obj;
            _order.Add(obj);
            obj.OnAdded();
            return obj;
        }
        internal bool HasRegApp(string name) { return ((RegAppTable)RegAppTableId.Object).Has(name); }

        public ObjectId BlockTableId => new ObjectId(this, _blockTable);
        public ObjectId LayerTableId => new ObjectId(this, _layerTable);
        public ObjectId LinetypeTableId => new ObjectId(this, _linetypeTable);
        public ObjectId RegAppTableId => new ObjectId(this, _regAppTable);
        public ObjectId NamedObjectsDictionaryId => new ObjectId(this, _nod);
        /// <summary>
        /// This always gives model space. AutoCAD's CurrentSpaceId gives the block of the active
        /// layout, which is a paper space block while paper space is current.
        /// </summary>
        public ObjectId CurrentSpaceId => ((BlockTable)BlockTableId.Object)[BlockTableRecord.ModelSpace];
        public ObjectId Clayer { get; set; }
        public TransactionManager TransactionManager => _tm;
        public string Filename { get; internal set; } = "";
        public LayerStateManager LayerStateManager => new LayerStateManager(this);
        public Handle Handseed => new Handle(_nextHandle);

        public ObjectId GetObjectId(bool createIfNotFound, Handle handle, int reserved)
        {
            // This stub ignores createIfNotFound and throws for an unknown handle even when that
            // flag is true. In that case AutoCAD creates an id for the handle instead of throwing.
            if (Lookup(handle.Value) == null) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.UnknownHandle);
            return new ObjectId(this, handle.Value);
        }

        public void ReadDxfFile(string fileName)
        {
            _objects.Clear(); _order.Clear(); _header.Clear(); _nextHandle = 0x20;
            _blockTable = _layerTable = _linetypeTable = _regAppTable = _nod = 0;
            new DxfReader(this).Read(fileName);
            Filename = fileName;
        }

        /// <summary>Writes ASCII DXF: AC1009 as Release 12 (POLYLINE for LWPOLYLINE, no handles, no OBJECTS), else as Release 2000.</summary>
        public void DxfOut(string fileName, int precision, DwgVersion version)
        {
            new DxfWriter(this, precision) { R12 = version == DwgVersion.AC1009 }.Write(fileName);
        }
        /// <summary>
        /// The saveThumbnailImage flag is ignored, and this overload always writes at the current
        /// version.
        /// </summary>
        public void DxfOut(string fileName, int precision, bool saveThumbnailImage) { DxfOut(fileName, precision, DwgVersion.Current); }

        /// <summary>The extents of model space.</summary>
        public Point3d Extmin => ModelExtents()?.MinPoint ?? new Point3d(1e20, 1e20, 1e20);
        public Point3d Extmax => ModelExtents()?.MaxPoint ?? new Point3d(-1e20, -1e20, -1e20);
        internal Extents3d? ModelExtents()
        {
            Extents3d? ext = null;
            foreach (ObjectId id in (BlockTableRecord)((BlockTable)BlockTableId.Object)[BlockTableRecord.ModelSpace].Object)
            {
                Entity e = id.Object as Entity;
                if (e == null || !e.HasExtents) continue;
                Extents3d x = e.GeometricExtents;
                if (ext == null) ext = x; else { Extents3d y = ext.Value; y.AddExtents(x); ext = y; }
            }
            return ext;
        }

        /// <summary>A new database with copies of the entities (and the layers, linetypes, applications and blocks they use) in
        /// its model space, moved so that basePoint becomes the origin.</summary>
        public Database Wblock(ObjectIdCollection outObjIds, Point3d basePoint)
        {
            Database db = new Database(true, true);
            BlockTableRecord ms = (BlockTableRecord)((BlockTable)db.BlockTableId.Object)[BlockTableRecord.ModelSpace].Object;
            foreach (ObjectId id in outObjIds)
            {
                if (!(id.Object is Entity e) || e.IsErased) continue;
                Entity c = db.CopyIn(e);
                ms.AppendEntity(c);
                if (basePoint != Point3d.Origin) c.TransformBy(Matrix3d.Displacement(Point3d.Origin - basePoint));
            }
            return db;
        }
        /// <summary>A copy of the whole drawing: its tables and blocks, and the entities of model space.</summary>
        public Database Wblock()
        {
            // AutoCAD's parameterless Wblock copies the entire database. This version leaves out
            // the entities of paper space, the layouts and the contents of the named objects
            // dictionary.
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (ObjectId id in (BlockTableRecord)CurrentSpaceId.Object) ids.Add(id);
            Database db = Wblock(ids, Point3d.Origin);
            foreach (ObjectId id in (LinetypeTable)LinetypeTableId.Object) db.CopyLinetype(((LinetypeTableRecord)id.Object).Name, this);
            foreach (ObjectId id in (LayerTable)LayerTableId.Object) db.CopyLayer(((LayerTableRecord)id.Object).Name, this);
            foreach (ObjectId id in (RegAppTable)RegAppTableId.Object) db.CopyRegApp(((RegAppTableRecord)id.Object).Name);
            foreach (ObjectId id in (BlockTable)BlockTableId.Object) if (!((BlockTableRecord)id.Object).IsLayout) db.CopyBlock((BlockTableRecord)id.Object);
            if (Clayer.Object is LayerTableRecord cl) db.Clayer = ((LayerTable)db.LayerTableId.Object)[cl.Name];
            return db;
        }
        // a clone of an entity of another database, with what it refers to copied into this one
        Entity CopyIn(Entity e)
        {
            Entity c = (Entity)e.Clone();
            c.PaperSpace = false;
            CopyLayer(e.Layer, e._db);
            CopyLinetype(e.Linetype, e._db);
            foreach (var app in XDataApps(e._xdata)) CopyRegApp(app.Key);
            if (c is BlockReference br && e is BlockReference src && src.BlockTableRecord.Object is BlockTableRecord b) br._block = CopyBlock(b);
            return c;
        }
        static IEnumerable<KeyValuePair<string, List<TypedValue>>> XDataApps(ResultBuffer rb) { return DBObject.XDataApps(rb); }
        void CopyRegApp(string name)
        {
            RegAppTable t = (RegAppTable)RegAppTableId.Object;
            if (!t.Has(name)) t.Add(new RegAppTableRecord { Name = name });
        }
        void CopyLinetype(string name, Database from)
        {
            LinetypeTable t = (LinetypeTable)LinetypeTableId.Object, ft = (LinetypeTable)from?.LinetypeTableId.Object;
            if (t.Has(name) || ft == null || !ft.Has(name)) return;
            LinetypeTableRecord r = (LinetypeTableRecord)ft[name].Object, n = new LinetypeTableRecord { Name = r.Name, AsciiDescription = r.AsciiDescription, PatternLength = r.PatternLength };
            n._dashes.AddRange(r._dashes);
            t.Add(n);
        }
        void CopyLayer(string name, Database from)
        {
            LayerTable t = (LayerTable)LayerTableId.Object, ft = (LayerTable)from?.LayerTableId.Object;
            if (t.Has(name) || ft == null || !ft.Has(name)) return;
            LayerTableRecord r = (LayerTableRecord)ft[name].Object;
            string lt = r.LinetypeObjectId.Object is LinetypeTableRecord ltr ? ltr.Name : "Continuous";
            CopyLinetype(lt, from);
            t.Add(new LayerTableRecord
            {
                Name = r.Name, Color = r.Color, IsOff = r.IsOff, IsFrozen = r.IsFrozen, IsLocked = r.IsLocked, IsPlottable = r.IsPlottable,
                Description = r.Description, LineWeight = r.LineWeight, LinetypeObjectId = ((LinetypeTable)LinetypeTableId.Object)[lt],
            });
        }
        ObjectId CopyBlock(BlockTableRecord b)
        {
            BlockTable t = (BlockTable)BlockTableId.Object;
            if (t.Has(b.Name)) return t[b.Name];
            BlockTableRecord n = new BlockTableRecord { Name = b.Name, Origin = b.Origin, PathName = b.PathName, Comments = b.Comments, BlockFlags = b.BlockFlags };
            ObjectId id = t.Add(n);
            foreach (ObjectId e in b) n.AppendEntity(CopyIn((Entity)e.Object));
            return id;
        }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetLinetypeContinuousId(Database db) { return ((LinetypeTable)db.LinetypeTableId.Object)["Continuous"]; }
        public static ObjectId GetLinetypeByLayerId(Database db) { return ((LinetypeTable)db.LinetypeTableId.Object)["ByLayer"]; }
        public static ObjectId GetLinetypeByBlockId(Database db) { return ((LinetypeTable)db.LinetypeTableId.Object)["ByBlock"]; }
        public static ObjectId GetLayerZeroId(Database db) { return ((LayerTable)db.LayerTableId.Object)["0"]; }
        public static ObjectId GetBlockModelSpaceId(Database db) { return ((BlockTable)db.BlockTableId.Object)[BlockTableRecord.ModelSpace]; }
        public static ObjectId GetBlockPaperSpaceId(Database db) { return ((BlockTable)db.BlockTableId.Object)[BlockTableRecord.PaperSpace]; }
    }

    public class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        /// <summary>
        /// This is a fixed value. AutoCAD returns the registry root of the product and locale that
        /// are actually running.
        /// </summary>
        public string UserRegistryProductRootKey => @"Software\Autodesk\AutoCAD\R24.1\ACAD-5101:407";
        public string MachineRegistryProductRootKey => UserRegistryProductRootKey;
        public string Program => "acad";
        public string Product => "AutoCAD";
    }
}
