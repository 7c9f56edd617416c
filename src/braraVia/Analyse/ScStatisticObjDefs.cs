using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

using braraVia.StadtCAD;
using Convert = braraVia.Common.Convert;

namespace braraVia.Analyse
{
    //============================================================================
    /// <summary>Die Objektdefinition (Profil und Schlüssel) der StadtCAD-Objekte in der Statistik, mit ihrer Anzahl</summary>
    public class ScStatisticObjDef : ScObjData
    {
        /// <summary>
        /// Stays null when the entity carries no profile id; IsOld depends on exactly that.
        /// </summary>
        private string _XDataProfile = null;

        /// <summary>Liest Schlüssel und Profil des Objekts und die Definition aus der Objektdatenbank</summary>
        public ScStatisticObjDef(Entity oEnt)
        {
            // The raw profile from the entity is kept apart from Profile, because Profile may hold
            // the active profile instead.
            _XDataProfile = ScObj.GetScProf(oEnt);
            CheckData(_XDataProfile, ScObj.GetScCode(oEnt));
            ReadFromDatabase();
        }

        public string Code { get { return ScData.Code; } }
        public string Comb { get { return ScData.Comb; } }
        /// <summary>Kennung des Profils (bei Objekten ohne Profilkennung die des aktiven Profils)</summary>
        public string Profile { get { return ScData.Prof; } }
        public string ProfileName { get { return ScData.ProfName; } }
        public string Typus { get { return Name; } }
        public int Count { get { return ScData.Count; } }
        /// <summary>Geometrietyp der Definition</summary>
        public GeometryType GeomDef { get { return Topology; } }
        public string TextGeomType { get { return IsValid ? GeometryTypeReader.DisplayName(Topology) : ""; } }
        public bool HasSymb { get { return HasSymbol; } }
        public bool SearchForIslands { get { return IslandDetection; } }
        /// <summary>Objekt aus einer alten Version: ohne Profilkennung</summary>
        public bool IsOld { get { return _XDataProfile == null; } }
        public ScDataState ErrorCode { get { return ValidationState; } }

        /// <summary>
        /// Matching uses the raw entity profile, not Profile, so objects without a profile id do
        /// not merge with objects that carry the active profile explicitly.
        /// </summary>
        internal bool IsFor(string strComb, string strXDataProfile)
        {
            return Comb == strComb && _XDataProfile == strXDataProfile;
        }
    }

    //============================================================================
    /// <summary>Die verwendeten Objektdefinitionen einer Zeichnung</summary>
    public class ScStatisticObjDefs : List<ScStatisticObjDef>
    {
        //--------------------------------------------------------------------------
        /// <summary>Die Definition des Objekts: eine schon vorhandene zählt eins weiter, sonst kommt sie neu dazu</summary>
        public ScStatisticObjDef Add(Entity oEnt)
        {
            string strProf = ScObj.GetScProf(oEnt);
            string strComb = new ScCode(strProf, ScObj.GetScCode(oEnt)).Comb;
            // A definition already in the list only has its count raised, so each profile and code
            // pair appears once.
            ScStatisticObjDef oDef = Find(oItem => oItem.IsFor(strComb, strProf));
            if (oDef != null)
                oDef.ScData.Increase();
            else
            {
                oDef = new ScStatisticObjDef(oEnt);
                base.Add(oDef);
            }
            return oDef;
        }

        //--------------------------------------------------------------------------
        /// <summary>Ein Objekt der Definition weniger; die Definition ohne Objekte entfällt</summary>
        public bool Remove(string strProf, string strCode)
        {
            // Lookup here goes by Profile and Code, not by the raw entity profile as in Add.
            ScStatisticObjDef oDef = Find(oItem => oItem.Profile == strProf && oItem.Code == strCode);
            if (oDef == null)
                return false;
            // Decrease returns the remaining count; a definition is dropped only when it reaches
            // zero.
            if (oDef.ScData.Decrease() == 0)
                base.Remove(oDef);
            return true;
        }

        //--------------------------------------------------------------------------
        /// <summary>Sortiert nach der Spalte der Übersicht: 1 Schlüssel, 2 Profil, 3 Bezeichnung, 4 Anzahl; 0 nach Profil und Schlüssel</summary>
        public void Sort(int nColumn, bool isAscending)
        {
            // Comb is the tie-breaker for every column and the order for column 0 or any unknown
            // column.
            Comparison<ScStatisticObjDef> oByComb = (o1, o2) => Convert.CompareTo(o1.Comb, o2.Comb, false);
            Comparison<ScStatisticObjDef> oCompare;
            switch (nColumn)
            {
                case 1: oCompare = (o1, o2) => Convert.CompareTo(o1.Code, o2.Code, false); break;
                case 2: oCompare = (o1, o2) => Convert.CompareTo(o1.ProfileName, o2.ProfileName, true); break;
                case 3: oCompare = (o1, o2) => Convert.CompareTo(o1.Typus, o2.Typus, true); break;
                case 4: oCompare = (o1, o2) => o1.Count.CompareTo(o2.Count); break;
                default: oCompare = oByComb; break;
            }
            // Descending only negates the column comparison; ties always fall back to Comb in
            // ascending order.
            base.Sort((o1, o2) =>
            {
                int nRes = isAscending ? oCompare(o1, o2) : -oCompare(o1, o2);
                return nRes != 0 ? nRes : oByComb(o1, o2);
            });
        }
    }
}
