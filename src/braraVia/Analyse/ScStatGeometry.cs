using System;
using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;
using braraVia.StadtCAD;

namespace braraVia.Analyse
{
    //============================================================================
    /// <summary>Geometrie eines StadtCAD-Objekts für die Statistik: Grundlage von Punkt, Block, Linie und Fläche</summary>
    public class ScStatGeometry
    {
        /// <summary>
        /// Stays Undefined unless a derived class sets it; this constructor never does.
        /// </summary>
        protected GeometryType _Type = GeometryType.Undefined;
        private ObjectId _ObjectId = ObjectId.Null;
        private string _Handle = "";
        private string _Layer = "";
        private string _Layout = "";
        private string _ObjName = "";
        private string _SpecialTypus = "";
        private bool _Visible = true;

        /// <summary>Geometrietyp des Objekts (Undefined, wenn es weder Punkt, Block, Linie noch Fläche ist)</summary>
        public GeometryType Type { get { return _Type; } }
        public ObjectId ObjectId { get { return _ObjectId; } }
        /// <summary>Handle hexadezimal</summary>
        public string Handle { get { return _Handle; } }
        /// <summary>Layer (Ebene) des Objekts</summary>
        public string Layer { get { return _Layer; } internal set { _Layer = value; } }
        /// <summary>Bereich des Objekts: "Model" für den Modellbereich, sonst der Name seines Blocks</summary>
        public string Layout { get { return _Layout; } }
        /// <summary>AutoCAD-Objektname (z. B. AcDbPolyline)</summary>
        public string ObjName { get { return _ObjName; } }
        /// <summary>Sondertypus des Objekts; leer, wenn er nicht gelesen wird (Statistic.ReadSonder) oder keiner da ist</summary>
        public string SpecialTypus { get { return _SpecialTypus; } }
        /// <summary>Ist das Objekt (und damit sein Schlüssel) in der Zeichnung sichtbar: "ja" oder "nein"</summary>
        public string TextVisible { get { return _Visible ? "ja" : "nein"; } }

        public ScStatGeometry(Entity oEnt)
        {
            _ObjectId = oEnt.ObjectId;
            _Handle = _ObjectId.Handle.Value.ToString("X");
            _Layer = oEnt.Layer;
            // Model space is matched ignoring case; any other owner block keeps its name as
            // stored.
            _Layout = string.Equals(oEnt.BlockName, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase) ? "Model" : oEnt.BlockName;
            _ObjName = oEnt.GetRXClass().Name;

            Autodesk.AutoCAD.DatabaseServices.TransactionManager oTM = oEnt.Database.TransactionManager;
            // Reuses the caller's top transaction when one is active and disposes only a
            // transaction it started itself, so the caller's transaction stays open.
            bool bOwn = oTM.NumberOfActiveTransactions == 0;
            Transaction oTrans = bOwn ? oTM.StartOpenCloseTransaction() : oTM.TopTransaction;
            try
            {
                LayerTableRecord oLayer = oEnt.LayerId.IsNull ? null : oTrans.GetObject(oEnt.LayerId, OpenMode.ForRead) as LayerTableRecord;
                // A missing layer counts as on and thawed; the entity is visible only if both its
                // own flag and its layer allow it.
                _Visible = oEnt.Visible && (oLayer == null || !oLayer.IsOff && !oLayer.IsFrozen);
                if (Statistic.ReadSonder)
                    _SpecialTypus = LData.SpecialTypeGet(oTrans, oEnt) ?? "";
            }
            finally
            {
                if (bOwn) oTrans.Dispose();
            }
        }
    }
}
