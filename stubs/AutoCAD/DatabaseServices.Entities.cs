// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): drawing entities, with what StadtCAD calls.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class Entity : DBObject
    {
        static readonly Dictionary<string, Func<Entity>> _types = new Dictionary<string, Func<Entity>>();
        internal static Entity Create(string dxfName) { Func<Entity> f; return _types.TryGetValue(dxfName, out f) ? f() : null; }

        string _layer = "0";
        public string Layer { get { return _layer; } set { _layer = value; } }
        public ObjectId LayerId
        {
            get { LayerTable t = (LayerTable)_db?.LayerTableId.Object; return t != null && t.Has(_layer) ? t[_layer] : ObjectId.Null; }
            set { _layer = ((LayerTableRecord)value.Object).Name; }
        }
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public short ColorIndex { get { return Color.ColorIndex; } set { Color = Color.FromColorIndex(ColorMethod.ByAci, value); } }
        public string Linetype { get; set; } = "ByLayer";
        public bool Visible { get; set; } = true;
        internal bool PaperSpace;
        public ObjectId BlockId => OwnerId;
        public string BlockName => (OwnerId.Object as BlockTableRecord)?.Name ?? "";
        public void SetDatabaseDefaults() { if (_db != null && _db.Clayer.Object is LayerTableRecord l) _layer = l.Name; }
        public void SetDatabaseDefaults(Database db) { if (db.Clayer.Object is LayerTableRecord l) _layer = l.Name; }

        internal override void DxfOut(DxfWriter w)
        {
            w.Write(100, "AcDbEntity");
            if (PaperSpace) w.Write(67, 1);
            w.Write(8, _layer);
            if (!Color.IsByLayer) w.Write(62, Color.ColorIndex);
            if (!string.Equals(Linetype, "ByLayer", StringComparison.OrdinalIgnoreCase)) w.Write(6, Linetype);
            if (!Visible) w.Write(60, 1);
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
            }
        }
    }
}
