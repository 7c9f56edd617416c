using System;
using System.IO;
using System.Collections.Generic;
using braraVia.Common;
using braraVia.StadtCAD;
using Convert = braraVia.Common.Convert; // !!! ohne diese Zeile wird die Methode ToString nicht gefunden

namespace braraVia.StadtCAD
{
    /// <summary>
    /// <c>ObjectManager</c> soll in der nächsten Version des StadtCAD geändert werden.
    /// Diese Klasse ist nur für die Übergangszeit da, damit bereits erstellte Applikationn
    /// nicht geändert werden müssen. Weitere Änderungen sollten nur in <see cref="ObjectManagerDb"/> durchgeführt werden.
    /// oder schon in SC-Version 12.0.10023 in <see cref="ScDb"/>
    /// </summary>
	public static class ObjectManager
	{
        #region Private Variablen
        private static Comparison<ScDbObj> mCompObj = null;
		#endregion

		#region Public Eigenschaften
 		/// <summary>
 		/// A new array on every call, so callers cannot change the list. "" is included, so an
 		/// empty PARENT_ID counts as a root.
 		/// </summary>
 		public static string[] RootList
		{
			get { return new string[] {"0000000000", "0", "", "ROOT", "SCNT_ROOT", "SCNTROOT"}; }
		}
		#endregion

		#region Public Funktionen
		/// <summary>
		/// Hängt einen neuen Datensatz an oder ändert einen vorhandenen Datensatz
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="lstArgs"><see cref="DataRecord"/> mit den Werten des Datensatzes. Kann null sein</param>
		/// <returns>true wenn der Datensatz erstellt wurde</returns>
		public static bool AppendOrUpdate(string ProfID, DataRecord lstArgs)
		{
            // A null profile falls back to the active profile. "" does not, so nothing is written.
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            bool bRes = false;
            if (lstArgs != null)
            {
                // CODE_NR is required both to find an existing record and to find a newly appended
                // one again.
                if ((lstArgs.Count > 0) && lstArgs.ContainsKey("CODE_NR"))
                {
                    if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID))
                    {
                        // DB öffnen
                        object oDb = null;
                        try
                        {
                            if (DBServer.CreateInstance()) {
                                oDb = Open(ProfID);
                                if (oDb != null)
                                {
                                    // SetOrder's result tells Seek whether the CODE_NR index is
                                    // usable. Without it Seek falls back to Locate from the top of
                                    // the table.
                                    bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                                    if (Seek(oDb, lstArgs["CODE_NR"].ToString(), bIndex)) {
                                        // The key is removed so the update does not rewrite
                                        // CODE_NR. This changes the caller's DataRecord.
                                        lstArgs.Remove("CODE_NR");
                                        // bRes is true only if the write and the move back to the
                                        // first record both succeed.
                                        bRes = DBServer.ValueSet(oDb, lstArgs) && DBServer.GoTop(oDb);
                                    }
                                    else {
                                        // After Append, success is confirmed by seeking the new
                                        // code, which is still present in lstArgs on this branch.
                                        if (DBServer.Append(oDb, lstArgs)) bRes = Seek(oDb, lstArgs["CODE_NR"].ToString(), bIndex);
                                    }
                                }
                            }
                        }
                        catch (Exception e) {
                            DBServer.Error(e);
                        }
                        finally {
                            // Runs on every path, including when CreateInstance returned false or
                            // Open failed and oDb is still null.
                            DBServer.Close(oDb);
                            DBServer.DestroyInstance();
                        }
                    }
                }
            }
            return bRes;
		}

        /// <summary>
        /// Only strings are trimmed, and other values pass through unchanged. oVal must not be
        /// null, because GetType is called on it.
        /// </summary>
        static object ChkString(object oVal)
        {
            if (oVal.GetType() == typeof(string))   return oVal.ToString().Trim();
            else                                    return oVal;
        }
		/// <summary>
		/// Löscht einen Datensatz
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="CodeID">Code des Datensatzes (Index).</param>
		/// <returns>true wenn der Datensatz gelöscht wurde</returns>
		public static bool Delete(string ProfID, string CodeID)
		{
            bool bRes = false;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            // Both a known profile and a non-empty code are required. Otherwise false is returned
            // without opening the database.
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID) && (CodeID != null) && (CodeID != "")) {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            if (Seek(oDb, CodeID, bIndex)) bRes = DBServer.Delete(oDb);
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
			return bRes;
		}

		/// <summary>
		/// Löscht eine Kategorie
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="CodeID">Code des Datensatzes (Index).</param>
		/// <returns>true wenn der Datensatz gelöscht wurde</returns>
		public static bool DeleteCategory(string ProfID, string CodeID)
		{
			bool bRes = false;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID) && (CodeID != null) && (CodeID != ""))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            if (Seek(oDb, CodeID, bIndex)) {
                                // Übergeordnenten Code bestimmen
                                string sParent = DBServer.ValueGet(oDb, "PARENT_ID").ToString();
                                // untergeordnete Objekte korrigieren
                                DBServer.GoTop(oDb);
                                // Full table scan: every record whose parent is the deleted
                                // category is moved up to that category's own parent. For example,
                                // deleting B with parent A re-parents B's children to A, so none
                                // of them points to a deleted code.
                                while (DBServer.NotEOF(oDb)) {
                                    if (DBServer.ValueGet(oDb, "PARENT_ID").ToString() == CodeID) DBServer.ValueSet(oDb, "PARENT_ID", sParent);
                                    DBServer.Skip(oDb);
                                }
                                // Kategorie löschen
                                DBServer.GoTop(oDb);
                                if (Seek(oDb, CodeID, bIndex)) bRes = DBServer.Delete(oDb);
                            }
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
			return bRes;
		}

		/// <summary>
		/// Prüft ob ein Datensatz vorhanden ist
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="CodeID">Code des Datensatzes (Index).</param>
		/// <returns>true wenn der Datensatz vorhanden ist</returns>
		public static bool Exists(string ProfID, string CodeID)
		{
			bool bRes = false;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID) && (CodeID != null) && (CodeID != ""))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            // Only checks the CODE_NR key. The result is false whenever the
                            // database cannot be opened, so a missing record and a failed open
                            // look the same.
                            bRes = Seek(oDb, CodeID, bIndex);
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
			return bRes;
		}

		/// <summary>
		/// Ermittelt Informationen über die einzelnen Felder
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <returns><see cref="DataRecords"/> mit den Infos</returns>
		public static DataRecords FieldInfo(string ProfID)
		{
            DataRecords lstInfo = null;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            // Returns null if the profile does not exist or the database cannot be
                            // opened.
                            lstInfo = DBServer.FieldInfo(oDb);
                        }
                    }
                  }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
            return lstInfo;
		}

        /// <summary>
        /// Ermittelt die Beschreibungen der Felder in der Codetabelle
        /// </summary>
        /// <returns>SortedList mit dem Feldnamen und der Beschreibung</returns>
        public static SortedList<string, string> FieldDescriptions()
        {
            // Returns an empty list, never null, when STRUCTURE.DBF is missing or cannot be read.
            SortedList<string, string> lstDesc = new SortedList<string, string>();
            // ScProductDb is joined by plain concatenation, so it must end with a path separator.
            string sStructPath = ScProduct.ScProductDb + "STRUCTURE.DBF";
            if (File.Exists(sStructPath))
            {
                object oDb = null;
                try {
                    if (DBServer.CreateInstance()) {
                        oDb = DBServer.OpenDb(sStructPath);
                        if (oDb != null)
                        {
                            DBServer.SetOrder(oDb, "NR");
                            DBServer.GoTop(oDb);
                            while (DBServer.NotEOF(oDb))
                            {
                                object oNr = DBServer.ValueGet(oDb, "NR");
                                // Only rows with NR "1" are taken. A duplicate NAME makes
                                // SortedList.Add throw, which the catch reports; the entries read
                                // so far are still returned.
                                if (oNr.ToString() == "1") 
                                    lstDesc.Add(DBServer.ValueGet(oDb, "NAME").ToString(), DBServer.ValueGet(oDb, "INFO").ToString());
                                DBServer.Skip(oDb);
                            }
                            DBServer.Close(oDb);
                        }
                    }
                } 
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    if (oDb != null) DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
            return lstDesc;
        }

		/// <summary>
		/// Liefert einen Wert aus einem Datensatz
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="CodeID">Code des Datensatzes (Index).</param>
		/// <param name="Field">Feldname aus der Datenbank.</param>
		/// <returns>Das Object mit dem Wert des Feldeintrags</returns>
		public static object FieldGet(string ProfID, string CodeID, string Field)
		{
			object oVal = null;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID) && (CodeID != null) && (CodeID != ""))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            // null means the code was not found, but also comes back when the
                            // field itself holds null.
                            if (Seek(oDb, CodeID, bIndex)) oVal = DBServer.ValueGet(oDb, Field);
                        }
                    }
                }
               catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
			return oVal;
		}
		/// <summary>
		/// Liefert alle Werte aus einem Datensatz
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="CodeID">Code des Datensatzes (Index).</param>
		/// <returns>Eine <see cref="DataRecord"/> mit allen Feldern des Datensatzes</returns>
		public static DataRecord FieldsGet(string ProfID, string CodeID)
		{
            // null means the code was not found or the profile is invalid; an empty record is
            // never returned.
            DataRecord lstRes = null;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID) && (CodeID != null) && (CodeID != ""))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            if (Seek(oDb, CodeID, bIndex)) {
                                lstRes = new DataRecord();
                                // Field numbers run from 1 to FCount. The count is converted with
                                // ToInt16, so it must fit in that range.
                                int iFields = System.Convert.ToInt16(DBServer.Do(oDb, "FCount"));
                                string sName;
                                for (int i = 1; i<= iFields; i++) {
                                    sName = DBServer.FieldName(oDb, i);
                                    lstRes.Add(sName, DBServer.ValueGet(oDb, sName));
                                }
                            }
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
			return lstRes;
		}

		/// <summary>
		/// Liefert die angegebenen Werte aus einem Datensatz
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="CodeID">Code des Datensatzes (Index).</param>
		/// <param name="Fields">Array von Feldnamen die zu bestimmen sind</param>
		/// <returns>Eine <see cref="DataRecord"/> den Werten</returns>
		public static DataRecord FieldsGet(string ProfID, string CodeID, params string[] Fields)
		{
            DataRecord lstRes = null;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID) && (CodeID != null) && (CodeID != ""))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            if (Seek(oDb, CodeID, bIndex)) {
                                lstRes = new DataRecord();
                                // The record holds the requested names in the given order, even
                                // for fields the table may not contain.
                                for (int i = 0; i < Fields.Length; i++) lstRes.Add(Fields[i], DBServer.ValueGet(oDb, Fields[i]));
                            }
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
			return lstRes;
		}
		/// <summary>
		/// Schreibt die Werte aus der Liste in die Felder das angegebenen Datensatzes
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="CodeID">Code des Datensatzes (Index).</param>
		/// <param name="lstArgs"><see cref="DataRecord"/> mit Feldnamen und den zugehörigen Werten</param>
		/// <returns>true wenn die Werte geschrieben werden konnten</returns>
		public static bool FieldPut(string ProfID, string CodeID, DataRecord lstArgs)
		{
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            bool bRes = false;
            // An empty or null record writes nothing and returns false without opening the
            // database.
            if ((lstArgs != null) && (lstArgs.Count > 0))
            {
                if ((ProfID != null) && (ProfID != "") && (CodeID != null) && (CodeID != "") && ObjectProfiles.Exists(ProfID))
                {
                    // DB öffnen
                    object oDb = null;
                    try
                    {
                        if (DBServer.CreateInstance()) {
                            oDb = Open(ProfID);
                            if (oDb != null)
                            {
                                bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                                if (Seek(oDb, CodeID, bIndex)) bRes = DBServer.ValueSet(oDb, lstArgs);
                            }
                        }
                      }
                    catch (Exception e) {
                        DBServer.Error(e);
                    }
                    finally {
                        DBServer.Close(oDb);
                        DBServer.DestroyInstance();
                    }
                }
            }
			return bRes;
		}
		/// <summary>
		/// Schreibt einen Wert in das angegebenen Feld das angegebenen Datensatzes
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <param name="CodeID">Code des Datensatzes (Index).</param>
		/// <param name="Field">Feldname in der Tabelle</param>
		/// <param name="Value">Wert der in den Datensatz geschrieben wird</param>
		/// <returns>true wenn die Wert geschrieben werden konnte</returns>
		public static bool FieldPut(string ProfID, string CodeID, string Field, object Value)
		{
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            bool bRes = false;
            // A null Value rejects the call, so a field cannot be set to null through this
            // overload.
            if ((ProfID != null) && (ProfID != "") && (CodeID != null) && (CodeID != "") && (Field != null) && (Field != "") && (Value != null) && ObjectProfiles.Exists(ProfID))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            if (Seek(oDb, CodeID, bIndex)) bRes = DBServer.ValueSet(oDb, Field, Value);
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
			return bRes;
		}

		/// <summary>
		/// Erzeugt für die angegebene <see cref="ObjectProfile"/> einen <see cref="ScCodes"/>
		/// </summary>
		/// <param name="strProfile"></param>
		/// <param name="strParentCode"></param>
		/// <returns>Der neus erzeugte Code</returns>
		public static string GetNewCode(string strProfile, string strParentCode)
		{
			ObjectProfile oProf;
            // An empty or unknown profile falls back to the active profile instead of failing.
            if ((strProfile == null) || (strProfile == "") || !ObjectProfiles.Exists(strProfile)) oProf = ObjectProfiles.ActiveProfile;
			else oProf = ObjectProfiles.Installed[strProfile];

			// Loads every object of the profile on each call to find the next code under
			// strParentCode.
			ScDbObjs oColl = Query(oProf);
			return oColl.GetNext(strParentCode);
		}

		static string GetString(object oVal)
		{
			// Turns null into "" so ScDbObj always gets non-null, trimmed strings.
			if (oVal == null) return "";
			else return oVal.ToString().Trim();
		}

		/// <summary>
		/// Liefert einen Datensatz mit den Standardwerten aller Felder der Codetabelle
		/// </summary>
		/// <returns><see cref="DataRecord"/> mit Feldnamen und Standardwerten</returns>
		public static DataRecord GetTemplate()
		{
            DataRecord lstRes = new DataRecord();
            string sStructPath = ScProduct.ScProductDb + "STRUCTURE.DBF";
            if (File.Exists(sStructPath))
            {
                object oDb = null;
                object oTypes = null;
                object oDefaults = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = DBServer.OpenDb(sStructPath);
                        // The NR=1 filter selects the same rows that FieldDescriptions reads.
                        if ((oDb != null) && DBServer.SetFilter(oDb, "NR=1"))
                        {
                            // Both lookups come from the same filtered table with the same
                            // arguments, so row iRow in each array describes the same field.
                            // Column 1 holds the name and column 2 the value.
                            oTypes = DBServer.Do(oDb, "GetLookupTable", new object[] { 500, "Name", "Type", 1 });
                            oDefaults = DBServer.Do(oDb, "GetLookupTable", new object[] { 500, "Name", "Default", 1 });
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
                // If either lookup failed, the template is returned empty rather than null.
                if ((oTypes != null) && (oDefaults != null))
                {
                    object[,] arrTypes = oTypes as object[,];
                    object[,] arrDefaults = oDefaults as object[,];
                    for (int iRow = arrTypes.GetLowerBound(0); iRow <= arrTypes.GetUpperBound(0); iRow++)
                    {
                        string sName = arrTypes[iRow, 1].ToString().Trim();
                        string sType = arrTypes[iRow, 2].ToString().Trim();
                        string sDefault = arrDefaults[iRow, 2].ToString().Trim();
                        // Follows the dBase field types: N becomes a number, C and M stay text, L
                        // is true only for ".T.", and any other type keeps the default as text.
                        if (sType == "N") lstRes.Add(sName, Convert.ToNumber(sDefault));
                        else if ((sType == "C") || (sType == "M")) lstRes.Add(sName, sDefault);
                        else if (sType == "L") lstRes.Add(sName, sDefault == ".T.");
                        else lstRes.Add(sName, sDefault);
                    }
                }
            }
            return lstRes;
		}

		/// <summary>
		/// Prüft ob der angegebene Code ein Wurzelcode ist
		/// </summary>
		/// <param name="strParent">Zu prüfender Code</param>
		/// <returns>true wenn der Code in <see cref="RootList"/> enthalten ist</returns>
		public static bool IsRoot(string strParent)
		{
			// An exact, case-sensitive match against RootList. null never matches.
			return Array.IndexOf<string>(RootList, strParent) >= 0;
		}

		/// <summary>
		/// Liefert die Codes aller Datensätze
		/// </summary>
		/// <param name="ProfID">ProfileID</param>
		/// <returns>Liste mit den Codes</returns>
		public static List<string> List(string ProfID)
		{
            // null means the profile or database was unavailable; an empty list means the table
            // has no records.
            List<string> lstRes = null;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            lstRes = new List<string>();
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            // Collects the codes from the current record to EOF, in CODE_NR order
                            // when SetOrder succeeded.
                            while (DBServer.NotEOF(oDb)) {
                                lstRes.Add(DBServer.ValueGet(oDb, "CODE_NR").ToString());
                                DBServer.Skip(oDb);
                            }
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
			return lstRes;
		}

		static object Open(string ProfId)
		{
            if (ProfId == null) ProfId = ObjectProfiles.ActiveProfileID;
            // Open does not check that the profile exists; every caller checks
            // ObjectProfiles.Exists before calling it.
            return DBServer.OpenDb(ObjectProfiles.Installed[ProfId].FullPath);
		}

		/// <summary>
		/// Liefert alle Objekte eines Profils
		/// </summary>
		/// <param name="oProf">Das Profil</param>
		/// <returns><see cref="ScDbObjs"/> mit den Objekten</returns>
		public static ScDbObjs Query(ObjectProfile oProf)
		{
			ScDbObjs oColl = new ScDbObjs();
			oColl.Fill(oProf);
			return oColl;
		}

		/// <summary>
		/// Liefert die Datensätze zu den angegebenen Codes
		/// </summary>
		/// <param name="lstCodes">Die Codes, nach Profilen gruppiert</param>
		/// <param name="lstFields">Die zu liefernden Felder. Bei null oder leer werden alle Felder geliefert</param>
		/// <returns><see cref="DataRecords"/> mit den Datensätzen</returns>
		public static DataRecords Query(ScCodes lstCodes, List<string> lstFields = null)
		{
            DataRecords lstRet = new DataRecords();
            string[] arrFields = null;
            // A null or empty field list means all fields. In that case the names are read again
            // for every profile, because each profile has its own table.
            bool bAllFields = (lstFields == null) || (lstFields.Count == 0);
            if (!bAllFields) arrFields = lstFields.ToArray();
            if (lstCodes.Count > 0)
            {
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        // Each profile's table is opened and closed in turn. oDb is reset to null
                        // afterwards so finally does not close it a second time.
                        foreach (string sProf in lstCodes.Profiles)
                        {
                            if (ObjectProfiles.Exists(sProf))
                            {
                                oDb = Open(sProf);
                                if (oDb != null)
                                {
                                    DBServer.GoTop(oDb);
                                    // GoTop runs before SetOrder here, unlike the other methods;
                                    // every record is found through Seek anyway.
                                    bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                                    if (bAllFields) {
                                        int iFields = System.Convert.ToInt16(DBServer.Do(oDb, "FCount"));
                                        arrFields = new string[iFields];
                                        for (int i = 0; i < iFields; i++) arrFields[i] = DBServer.FieldName(oDb, i + 1);
                                    }
                                    foreach (ScCode oCode in lstCodes[sProf])
                                    {
                                        DataRecord rec = new DataRecord();
                                        // A code that is not found still produces a record holding
                                        // only PROF_ID and CODE_NR. The result therefore has
                                        // exactly one record per requested code, in input order.
                                        if (Seek(oDb, oCode.Code, bIndex)) {
                                            foreach (string sField in arrFields) rec.Add(sField, DBServer.ValueGet(oDb, sField));
                                        }
                                        rec.Add("PROF_ID", sProf);
                                        if (!rec.ContainsKey("CODE_NR")) rec.Add("CODE_NR", oCode.Code);
                                        lstRet.Add(rec);
                                    }
                                }
                                DBServer.Close(oDb);
                                oDb = null;
                            }
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    if (oDb != null) DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
            return lstRet;
		}

		/// <summary>
		/// Füllt die Sammlung mit allen Objekten eines Profils, sortiert nach Code
		/// </summary>
		/// <param name="oColl">Die zu füllende Sammlung</param>
		/// <param name="oProf">Das Profil</param>
		public static void Query(ScDbObjs oColl, ObjectProfile oProf)
		{
            object oRet = null;
            // An existing collection is emptied first, so its previous content is replaced rather
            // than extended.
            if (oColl == null) oColl = new ScDbObjs();
            else oColl.Clear();
            if (ObjectProfiles.Exists(oProf.ID))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(oProf.ID);
                        if (oDb != null)
                        {
                            DBServer.SetOrder(oDb, "CODE_NR");
                            // Reads only the four columns needed to build each ScDbObj.
                            oRet = DBServer.Query(oDb, "CODE_NR", "*", new string[] { "CODE_NR", "TYPUS", "PARENT_ID", "FLAECHE" });
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
            if (oRet != null && oRet.GetType().IsArray)
            {
                object[,] arr = oRet as object[,];
                if (arr != null)
                {
                    int iRows = arr.GetLength(0);
                    // Rows run from 1 to GetLength(0), so the query result is expected to be
                    // 1-based. Columns 1 to 4 follow the order requested above.
                    for (int iRow = 1; iRow <= iRows; iRow++)
                        oColl.Add(new ScDbObj(GetString(arr[iRow, 1]), GetString(arr[iRow, 2]), GetString(arr[iRow, 3]), arr[iRow, 4]));
                }
            }
            // Sorted after loading, so the order does not depend on the table's index or on
            // whether SetOrder succeeded.
            if (oColl.Count > 1) oColl.Sort(new Comparison<ScDbObj>((ScDbObj o1, ScDbObj o2) => Convert.CompareTo(o1.Code, o2.Code, false)));
		}

		/// <summary>
		/// Liefert eine Auswahl an Objekten aus einer Tabelle.
		/// </summary>
        /// Diese Funktion ist nur für die Übergangszeit da, damit bereits erstellte Applikationn
        /// nicht geändert werden müssen.
        /// Weitere Änderungen sollten nur in <see cref="ScDb"/> durchgeführt werden.
		/// <param name="ProfID">ProfileID</param>
		/// <param name="strSearchField">Feldname des zu suchenden Feldes</param>
		/// <param name="oCondition">Liefert alle Datensätze bei denen das obige Feld diese Bedingung erfüllen</param>
		/// <param name="arrFields">Liefert die angegebenen Felder</param>
		/// <returns><see cref="DataRecords"/> mit den Datensätzen</returns>
		public static DataRecords Query(string ProfID, string strSearchField, object oCondition, string[] arrFields)
		{
            object oRet = null;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            oRet = DBServer.Query(oDb, strSearchField, oCondition, arrFields);
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
            // Returns null, not an empty list, when the profile is missing, the query fails or no
            // array comes back.
            if (oRet != null && oRet.GetType().IsArray)
            {
                object[,] arr = oRet as object[,];
                if (arr != null)
                {
                    int iRows = arr.GetLength(0);
                    // The column count comes from arrFields, not from the array, so the result
                    // must hold exactly the requested columns in that order.
                    int iCols = arrFields.Length;
                    DataRecords lstRet = new DataRecords();
                    for (int iRow = 0; iRow < iRows; iRow++)
                    {
                        DataRecord rec = new DataRecord();
                        // The result array is indexed from 1 in both dimensions, while rows and
                        // field names here start at 0.
                        for (int iCol = 1; iCol <= iCols; iCol++) rec.Add(arrFields[iCol - 1], ChkString(arr[iRow + 1, iCol]));
                        lstRet.Add(rec);
                    }
                    return lstRet;
                }
                else return null;
            }
            else return null;
		}

    	/// <summary>
		/// Liefert alle angegebenen Felder die dem Suchkriterium entsprechen
		/// </summary>
        /// Diese Funktion ist nur für die Übergangszeit da, damit bereits erstellte Applikationn
        /// nicht geändert werden müssen.
        /// Weitere Änderungen sollten nur in <see cref="ScDb"/> durchgeführt werden.
		/// <param name="ProfID">ProfileID</param>
		/// <param name="strSearchField">Feldname des zu suchenden Feldes</param>
		/// <param name="oCondition">Liefert alle Datensätze bei denen das obige Feld diese Bedingung erfüllen</param>
		/// <param name="strGetField">Feldname des zu liefernden Feldes</param>
		/// <returns>Das aus der Tabbelle zu liefernde Feld</returns> 
		public static object[] Query(string ProfID, string strSearchField, object oCondition, string strGetField)
		{
            object oRet = null;
            if (ProfID == null) ProfID = ObjectProfiles.ActiveProfileID;
            if ((ProfID != null) && (ProfID != "") && ObjectProfiles.Exists(ProfID))
            {
                // DB öffnen
                object oDb = null;
                try
                {
                    if (DBServer.CreateInstance()) {
                        oDb = Open(ProfID);
                        if (oDb != null)
                        {
                            bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                            oRet = DBServer.Query(oDb, strSearchField, oCondition, new string[] { strGetField });
                        }
                    }
                }
                catch (Exception e) {
                    DBServer.Error(e);
                }
                finally {
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
            }
            if (oRet != null && oRet.GetType().IsArray)
            {
                object[,] arr = oRet as object[,];
                int iRows;
                // When the result is not a 2-D array, the cast gives null and GetLength throws.
                // That case is treated as zero rows and returns null.
                try {
                    iRows = arr.GetLength(0);
                } catch {
                    iRows = 0;
                }
                if (iRows > 0)
                {
                    object[] arrRet = new object[iRows];
                    int iRow = 0;
                    // Runs over the array's actual bounds, whatever its lower bound, and fills the
                    // 0-based result in the same row order.
                    for (int iRow0 = arr.GetLowerBound(0); iRow0 <= arr.GetUpperBound(0); iRow0++)
                    {
                        // Only the first column is read, since only strGetField was requested.
                        arrRet[iRow] = ChkString(arr[iRow0, 1]);
                        iRow++;
                    }
                    return arrRet;
                }
                else return null;
            }
            else return null;
		}
        /// <summary>
        /// Liefert den Wurzelcode des Zweiges in der der angegebene Code liegt
        /// </summary>
        /// <param name="strProf"></param>
        /// <param name="strCode"></param>
        /// <returns></returns>
		public static string RootOf(string strProf, string strCode)
		{
            if (strProf == null) strProf = ObjectProfiles.ActiveProfileID;
            if (!ObjectProfiles.Exists(strProf)) return null;
            if ((strCode == null) || (strCode == "")) return null;
			string strParent = null;

			object oDb = null;
            try
            {
                if (DBServer.CreateInstance()) {
                    oDb = Open(strProf);
                    if (oDb != null)
                    {
                        bool bIndex = DBServer.SetOrder(oDb, "CODE_NR");
                        if (Seek(oDb, strCode, bIndex)) {
                            // ValueGet must not return null here, because ToString is called on it
                            // directly.
                            strParent = DBServer.ValueGet(oDb, "PARENT_ID").ToString();

                            // A record whose parent is already a root code is itself the root of
                            // its branch, so the loop below is skipped.
                            if (IsRoot(strParent)) {
                                strParent = strCode;
                                strCode = null;
                            }
                            else strCode = strParent;

                            // Walks up one parent per pass until a record is reached whose
                            // PARENT_ID is a root code. For example, C → B → A → "ROOT" returns A.
                            while (strCode != null && !IsRoot(strCode)) {
                                if (Seek(oDb, strCode, bIndex)) {
                                    strParent = DBServer.ValueGet(oDb, "PARENT_ID").ToString();
                                    if (IsRoot(strParent)) {
                                        strParent = strCode;
                                        strCode = null;
                                        break;
                                    }
                                    else strCode = strParent;
                                }
                                else {
                                    // When a parent code has no record of its own, the walk stops
                                    // and that missing code is returned as the root.
                                    strParent = strCode;
                                    strCode = null;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                DBServer.Error(e);
            }
            finally {
                DBServer.Close(oDb);
                DBServer.DestroyInstance();
            }
			// Returns null if the code is empty or not found. An unknown profile returns null
			// before the database is opened.
			return strParent;
		}
        public static bool Seek(object oDb, string strCode, bool UseIndex)
        {
            // An indexed seek relies on CODE_NR being the active order, which every caller sets
            // with SetOrder first.
            if (UseIndex) return DBServer.Seek(oDb, strCode);
            else {
                DBServer.GoTop(oDb);
                // Without the index, the search restarts at the first record and Locate matches
                // CODE_NR against strCode placed between single quotes.
                bool bRet = DBServer.IsTrue(DBServer.Do(oDb, "Locate", new object[] { "CODE_NR='" + strCode + "' " }));
        	    return bRet;
            }
        }
		/// <summary>
		/// Erlaubt die Auswahl eines neuen Codes im Sachdatenkatalog
		/// </summary>
        /// <param name="strProfile">ProfileID</param>
        /// <param name="strCode">Parentcode unter dem der neue Code eingeordnet wird</param>
        /// <param name="doAllowProfileSelection">True wenn eine Änderung des Profils zulässig ist</param>
		/// <returns>Array mit zwei Strings: ProfileID und Code</returns>
        public static string[] SelectNewCode(string strProfile, string strCode, bool doAllowProfileSelection = true)
        {
            // An invalid or empty profile silently falls back to the active profile.
            if ((strProfile == null) || (strProfile == "") || !ObjectProfiles.Exists(strProfile)) strProfile = ObjectProfiles.ActiveProfileID;
            if (strCode == null) strCode = "";
            string[] strRet = null;
            braraVia.Forms.ScNewCode frmCode = new braraVia.Forms.ScNewCode();
            frmCode.ParentCode = strCode;
            frmCode.Profile = strProfile;
            frmCode.AllowChangeProfile = doAllowProfileSelection;
            // Returns null on cancel.
            if (frmCode.ShowDialog() == System.Windows.Forms.DialogResult.OK) strRet = frmCode.SelectedObject;
            frmCode.Dispose();
            return strRet;
        }
        /// <summary>
        /// Auswahl eines Codeobjektes in einer <see cref="braraVia.Controls.ScObjSelector"/> 
        /// </summary>
        /// <param name="strProf">Profile der Auswahl</param>
        /// <param name="strCode">Der vorbelegte Code</param>
        /// <param name="nFilter">Der Type auf dem die Auswahl eingeschränkt werden soll</param>
        /// <returns>Die vom Benutzer ausgewählten Parameter</returns>
        public static string[] SelectObject(string strProf, string strCode, GeometryType nFilter = GeometryType.None)
        {
            string[] strRet;
            braraVia.Forms.ScObjSelect frmSel = new braraVia.Forms.ScObjSelect();
	        frmSel.Profile = strProf;
            frmSel.Code = strCode;
            // None leaves AllowedType at the form's own setting, which means no restriction is
            // passed in.
            if (nFilter != GeometryType.None) frmSel.AllowedType = nFilter;
	        if (frmSel.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
	            strRet = new string[2];
		        strRet[0] = frmSel.Profile;
		        strRet[1] = frmSel.Code;
	        }
	        else strRet = new string[0];
			frmSel.Dispose();
            frmSel = null;
			return strRet;
        }
        public static bool UseDotNetForQuery
        {
            // Getter and setter must use the same value name exactly as written. Any stored value
            // other than 1 reads as false.
            get { return Convert.ToInt(ScProduct.ScSubKeyValueGet("Planzeichenkatalog", "UseDortNetForQuery")) == 1; }
            set { ScProduct.ScSubKeyValueSet("Planzeichenkatalog", "UseDortNetForQuery", value ? 1 : 0); }
        }
		#endregion
	}
}
