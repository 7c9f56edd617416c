/*
 * Wraps one drawing entity, or a bare profile/code pair, with its StadtCAD classification read
 * from the entity's XData. The XData holds the object code, profile, number and overlay key. The
 * static helpers read single XData strings straight from entities. The overlay key, from "-1" up
 * to "3", drives the island/overlay properties, the offset direction and the display texts.
 * FromObjList builds wrappers for many objects in one pass, then hands back the wrappers and the
 * collected base data, both sorted by ScData.Comb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.StadtCAD
{
    public class ScObj : ScObjData
    {
        public string DisplayName
        {
            // Falls back to the base name when no special type name was read, including when it is
            // an empty string.
            get { return String.IsNullOrEmpty(_SpecialName) ? base.Name : _SpecialName; }
        }
        public string Handle
        {
            // The handle is shown as uppercase hex, so a handle value of 42 becomes "2A".
            get { return _ObjectId.Handle.Value.ToString("X"); }
        }
        public bool IsBlock
        {
            get { return ObjectName == "AcDbBlockReference"; }
        }
        public bool IsExclusion
        {
            get { return _IsExclusion; }
        }
        public bool IsHatch
        {
            get { return ObjectName == "AcDbHatch"; }
        }
        public bool IsForPresentation
        {
            // A presentation object is a block reference whose topology is Polygon and which has a
            // symbol.
            get { return IsBlock && Topology == GeometryType.Polygon && HasSymbol; }
        }
        public bool IsPoint
        {
            get { return ObjectName == "AcDbPoint"; }

        }
        public bool IsPolyline
        {
            get { return ObjectName == "AcDbPolyline" || ObjectName == "AcDb2dPolyline"; }
        }
        public bool IsSymbol
        {
            get { return IsBlock || IsPoint; }
        }
        public bool IsValidSymbolOrPPO
        {
            // && binds tighter than ||, so this is a Block-topology symbol, or else any
            // presentation object.
            get { return _Topology == GeometryType.Block && IsSymbol || IsForPresentation; }
        }
        public bool IsValidSymbol
        {
            get { return _Topology == GeometryType.Block && IsSymbol; }
        }
        public string Number
        {
            get { return _Number == null ? "" : _Number; }
        }
        public ObjectId ObjectId
        {
            get { return _ObjectId; }
        }
        public string ObjectName
        {
            get { return _ObjectName; }
        }
        public bool OvlSubtractFromIsland
        {
            // Key 2 counts for both this and OvlSubtractFromOverlay, while key 3 counts only
            // there. For example, a polygon with key 0 is subtracted from islands only.
            get { return _Topology == GeometryType.Polygon && (_OvlType == -1 || _OvlType == 0 || _OvlType == 2); }
        }
        public bool OvlSubtractFromOverlay
        {
            get { return _Topology == GeometryType.Polygon && _OvlType >= 1; }
        }
        public int OvlType
        {
            get { return _OvlType; }
        }
        public string SpecialName
        {
            get { return _SpecialName; }
        }
        private string _ObjectName = "";
        private string _Number = "";
        /// <summary>
        /// Stays null unless read from a drawing object, which lets DisplayName tell it apart from
        /// a set name.
        /// </summary>
        private string _SpecialName = null;
        /// <summary>
        /// -1 marks "no valid overlay key". Only polygons read from the drawing with a key of "0"
        /// to "3" get another value.
        /// </summary>
        private int _OvlType = -1;
        private bool _IsExclusion = false;
        private static string[] _OvlAllowed = { "0", "1", "2", "3" };
        private ObjectId _ObjectId = ObjectId.Null;

        /// <summary>
        /// Both readers return the first group 1000 string of the named application's XData.
        /// </summary>
        public static string GetScProf(Entity oEnt)
        {
            return braraVia.AutoCAD.EED.FirstGC1000(oEnt, "StadtCAD_OP");
        }
        public static string GetScCode(Entity oEnt)
        {
            return braraVia.AutoCAD.EED.FirstGC1000(oEnt, "StadtCAD_NT");
        }
        public static ScCode GetScCode(ObjectId nObject)
        {
            // Null or invalid ids give null rather than an empty code.
            if (!nObject.IsNull && nObject.IsValid)
            {
                ResultBuffer oXData = null;
                ResultBuffer oXData2 = null;
                DBObject oObj;
                using (Transaction oTrans = nObject.Database.TransactionManager.StartTransaction())
                {
                    oObj = oTrans.GetObject(nObject, OpenMode.ForRead);
                    oXData = oObj.GetXDataForApplication("StadtCAD_NT");
                    oXData2 = oObj.GetXDataForApplication("StadtCAD_OP");
                    oObj.Dispose();
                    oTrans.Commit();
                }
                string strCode = braraVia.AutoCAD.EED.FirstGC1000(oXData);
                string strProf = braraVia.AutoCAD.EED.FirstGC1000(oXData2);
                if (oXData != null) oXData.Dispose();
                if (oXData2 != null) oXData2.Dispose();
                // A missing profile string falls back to the active profile, and a missing code
                // becomes "", so the returned code never holds a null code string.
                if (strProf == null) strProf = ObjectProfiles.ActiveProfileID;
                return new ScCode(strProf, strCode == null ? "" : strCode);
            }
            else
                return null;
        }
        /// <summary>
        /// Keys 2 and 3 flip the usual direction. A clockwise curve with key "1" gives 1, but with
        /// key "2" it gives -1.
        /// </summary>
        public static int GetOffsetDir(Curve oCurve)
        {
            int nOffsetDir = 0;
            int nOvl = GetOvlType(oCurve);
            bool bClockwise = braraVia.AutoCAD.Pline.IsClockwise(oCurve);
            if (nOvl > 1)
                nOffsetDir = bClockwise ? -1 : 1;
            else
                nOffsetDir = bClockwise ? 1 : -1;
            return nOffsetDir;
        }
        public static int GetOvlType(Entity oEnt)
        {
            int nOvl = 0;
            string sOvl = braraVia.AutoCAD.EED.FirstGC1000(oEnt, "UEBERL");
            // Null, empty or multi-character values give -1. A single character other than "1" to
            // "3", such as "0" or "x", gives 0. The constructor differs here: for a polygon tagged
            // "x" it keeps -1.
            if (sOvl == null || sOvl == "" || sOvl.Length > 1)
                nOvl = -1;
            else
                switch (sOvl)
                {
                    case "1":
                        nOvl = 1;
                        break;
                    case "2":
                        nOvl = 2;
                        break;
                    case "3":
                        nOvl = 3;
                        break;
                    default:
                        nOvl = 0;
                        break;
                }
            return nOvl;
        }
        public static string GetOvlText(int nKey)
        {
            switch (nKey)
            {
                case -1:
                    return "Insel (Standard)";
                case 0:
                    return "Insel";
                case 1:
                    return "Überlagerung";
                case 2:
                    return "Absolute Insel";
                case 3:
                    return "Ausschlussfläche";
                default:
                    return "";
            }
        }
        public static string GetOvlText(string sKey)
        {
            int nKey = -2; //Um eine 0 zu unterscheiden
            try
            {
                // System.Convert turns a null string into 0, so null yields the key 0 text.
                nKey = Convert.ToInt32(sKey);
                return GetOvlText(nKey);
            }
            catch
            {
                // Text that is not a number, or does not fit an int, gives an empty text, the same
                // as an unknown key.
                return "";
            }
        }
        public static bool HasCode(Entity oEnt)
        {
            return braraVia.AutoCAD.EED.Has(oEnt, "StadtCAD_NT");
        }
        public static List<ScObj> FromObjList(IEnumerable<ObjectId> lstObjects, out ScObjDatas lstScCodes)
        {
            List<ScObj> lstData = new List<ScObj>();
            // UseList stays switched on while the objects are read, and is switched off again only
            // after ReadedData has been copied into lstScCodes.
            UseList = true;
            // The previous AvoidDestroy value is saved so the finally block can put it back even
            // if reading fails.
            bool bDestroy = DBServer.AvoidDestroy;
            DBServer.AvoidDestroy = true;
            try
            {
                using (ProgressMeter oPM = new ProgressMeter())
                {
                    oPM.SetLimit(lstObjects.Count());
                    oPM.Start("Ich lese die Daten aus der Datenbank...");
                    foreach (ObjectId nObject in lstObjects)
                    {
                        oPM.MeterProgress();
                        // Each object is read in its own transaction by the ScObj(ObjectId)
                        // constructor.
                        lstData.Add(new ScObj(nObject));
                    }
                    oPM.Stop();
                }
            }
            finally
            {
                DBServer.AvoidDestroy = bDestroy;
                // DestroyInstance runs after the flag is restored, whether or not reading
                // succeeded.
                DBServer.DestroyInstance();
            }
            lstScCodes = new ScObjDatas(ReadedData.Values);
            UseList = false;
            // Both lists are sorted by the same Comb key, so wrappers and collected data come back
            // in the same order of codes.
            lstScCodes.Sort(delegate (ScObjData o1, ScObjData o2) { return o1.ScData.Comb.CompareTo(o2.ScData.Comb); });
            lstData.Sort(delegate (ScObj o1, ScObj o2) { return o1.ScData.Comb.CompareTo(o2.ScData.Comb); });
            return lstData;
        }

        /// <summary>
        /// A null profile is passed on to the base with the code.
        /// </summary>
        public ScObj(string strCode) : this(null, strCode) { }
        public ScObj(string strProf, string strCode)
            : base(strProf, strCode)
        {
        }
        public ScObj(ScCode oScCode)
            : base(oScCode)
        {
        }
        /// <summary>
        /// Null or invalid ids leave only _ObjectId set. Everything else keeps its default, such as
        /// an empty object name and an overlay key of -1.
        /// </summary>
        public ScObj(ObjectId nObj)
        {
            ResultBuffer oXData = null;
            ResultBuffer oXData2 = null;
            ResultBuffer oXData3 = null;
            ResultBuffer oXData4 = null;
            _ObjectId = nObj;
            if (!nObj.IsNull && nObj.IsValid)
            {
                DBObject oObj;
                using (Transaction oTrans = nObj.Database.TransactionManager.StartTransaction())
                {
                    // All four XData buffers, the RX class name and the special type are read
                    // inside one read-only transaction.
                    oObj = oTrans.GetObject(nObj, OpenMode.ForRead);
                    oXData = oObj.GetXDataForApplication("StadtCAD_NT");
                    oXData2 = oObj.GetXDataForApplication("StadtCAD_OP");
                    oXData3 = oObj.GetXDataForApplication("SC_NUMMER");
                    oXData4 = oObj.GetXDataForApplication("UEBERL");
                    // The RX class name, such as "AcDbPolyline", feeds the IsBlock, IsPoint,
                    // IsHatch and IsPolyline checks.
                    _ObjectName = oObj.GetRXClass().Name;
                    _SpecialName = braraVia.AutoCAD.LData.SpecialTypeGet(oTrans, oObj);
                    oObj.Dispose();
                    oTrans.Commit();
                }
                // The profile string goes first and the code second, the reverse of the order the
                // buffers were read in. _Topology, tested just below, is only read after these two
                // base calls have run.
                base.CheckData(braraVia.AutoCAD.EED.FirstGC1000(oXData2), braraVia.AutoCAD.EED.FirstGC1000(oXData));
                base.ReadFromDatabase();
                string sOvl = braraVia.AutoCAD.EED.FirstGC1000(oXData4);
                // Only polygons take an overlay key. For other geometry the overlay key stays -1
                // and the overlay and exclusion flags are not set here.
                if (_Topology == GeometryType.Polygon)
                {
                    if (sOvl != null && _OvlAllowed.Contains(sOvl))
                        _OvlType = Common.Convert.ToInt(sOvl);
                    _IsOverlayObject = (sOvl != null && (sOvl == "1" || sOvl == "3"));
                    // Key "3" sets both flags, "1" only the overlay flag and "2" only the
                    // exclusion flag.
                    _IsExclusion = (sOvl != null && (sOvl == "2" || sOvl == "3"));
                }
                _Number = braraVia.AutoCAD.EED.FirstGC1000(oXData3);
                if (_Number == null)
                    _Number = "";
                // The buffers are disposed only after all their strings have been extracted.
                if (oXData != null) oXData.Dispose();
                if (oXData2 != null) oXData2.Dispose();
                if (oXData3 != null) oXData3.Dispose();
                if (oXData4 != null) oXData4.Dispose();
            }
        }
    }
}
