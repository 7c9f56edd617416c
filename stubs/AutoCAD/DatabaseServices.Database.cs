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
            return obj;
        }
        internal bool HasRegApp(string name) { return ((RegAppTable)RegAppTableId.Object).Has(name); }

        public ObjectId BlockTableId => new ObjectId(this, _blockTable);
        public ObjectId LayerTableId => new ObjectId(this, _layerTable);
        public ObjectId LinetypeTableId => new ObjectId(this, _linetypeTable);
        public ObjectId RegAppTableId => new ObjectId(this, _regAppTable);
        public ObjectId NamedObjectsDictionaryId => new ObjectId(this, _nod);
        public ObjectId CurrentSpaceId => ((BlockTable)BlockTableId.Object)[BlockTableRecord.ModelSpace];
        public ObjectId Clayer { get; set; }
        public TransactionManager TransactionManager => _tm;
        public string Filename { get; internal set; } = "";
        public LayerStateManager LayerStateManager => new LayerStateManager(this);
        public Handle Handseed => new Handle(_nextHandle);

        public ObjectId GetObjectId(bool createIfNotFound, Handle handle, int reserved)
        {
            return Lookup(handle.Value) != null ? new ObjectId(this, handle.Value) : ObjectId.Null;
        }

        public void ReadDxfFile(string fileName)
        {
            _objects.Clear(); _order.Clear(); _header.Clear(); _nextHandle = 0x20;
            _blockTable = _layerTable = _linetypeTable = _regAppTable = _nod = 0;
            new DxfReader(this).Read(fileName);
            Filename = fileName;
        }

        public void DxfOut(string fileName, int precision, DwgVersion version)
        {
            new DxfWriter(this, precision).Write(fileName);
        }
        public void DxfOut(string fileName, int precision, bool saveThumbnailImage) { DxfOut(fileName, precision, DwgVersion.Current); }
    }

    public class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        public string UserRegistryProductRootKey => @"Software\Autodesk\AutoCAD\R24.1\ACAD-5101:407";
        public string MachineRegistryProductRootKey => UserRegistryProductRootKey;
        public string Program => "acad";
        public string Product => "AutoCAD";
    }
}
