/*
 * Keeps the list of object profiles read from the product's Objprof.dbf table, with one static
 * shared list built when the class is first used. Rebuild opens the table through DBServer, walks
 * it in PNAME order and creates one ObjectProfile per record. CreateIndex, DeleteIndex and
 * ForceCreateIndex maintain the .cdx file that supplies that order. The static Active properties
 * resolve the current profile from a stored ID with fallbacks, and lookups by ID or name ignore
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using braraVia.Common;
using braraVia.Forms;

namespace braraVia.StadtCAD
{
    public class ObjectProfiles : List<ObjectProfile>
    {
        /// <summary>
        /// Built during static initialization, so the first use of this class already contacts the
        /// database server.
        /// </summary>
        private static ObjectProfiles _Installed = new ObjectProfiles(true);
        private static string _StandardBauleitplanung = Properties.Version.Name + " Bauleitplanung";

        private static String ProfilesTable
        {
            get
            {
                return (ScProduct.ScProductDb + "Objprof.dbf");
            }
        }

        private static String ProfilesIndex
        {
            get
            {
                // Both index tags live in one file next to the table, named Objprof.cdx.
                return Path.ChangeExtension(ProfilesTable, "cdx");
            }
        }

        private static bool IndexExists
        {
            get
            {
                return File.Exists(ProfilesIndex);
            }
        }

        public static string ActiveProfileID
        {
            get
            {
                // Resolution order is: the stored CurrentProfileID if that ID is installed; then
                // the profile named Version.Name plus " Bauleitplanung", ignoring case; then the
                // first installed profile. The result is null only when a rebuild still finds no
                // profiles.
                Object oID = ScProduct.ScSubKeyValueGet("", "CurrentProfileID");
                if (Installed.Count == 0) Installed.Rebuild();
                if (Installed.Count == 0) return null;
                else if (oID != null && (oID.ToString() != "") && Installed[oID.ToString()]!=null)
                        return oID.ToString();
                else if (Installed.Any(oProfile => oProfile.Name.ToUpper() == _StandardBauleitplanung.ToUpper()))
                    return Installed.ItemByName(_StandardBauleitplanung).ID; 
                else
                    return Installed[0].ID;
            }
            set
            {
                // An unknown ID is ignored, because Activate returns false without changing
                // anything.
                Activate(value);
            }
        }

        public static ObjectProfile ActiveProfile
        {
            get
            {
                return Installed[ActiveProfileID];
            }
            set
            {
                // A null value throws NullReferenceException.
                value.Activate();
            }
        }

        public static string ActiveProfileName
        {
            get
            {
                return ActiveProfile?.Name;
            }
            set
            {
                // Matching ignores case; a null name throws inside ItemByName, and an unknown name
                // does nothing.
                ObjectProfile oProfile = Installed.ItemByName(value);
                if (oProfile != null)
                    oProfile.Activate();
            }
        }

        public static string ActiveProfileTable
        {
            get
            {
                return ActiveProfile?.Table;
            }
        }

        public static ObjectProfiles Installed
        {
            get
            {
                return ObjectProfiles._Installed;
            }
        }
        private static Object OpenProfilesDb()
        {
            return DBServer.OpenDb(ProfilesTable);
        }

        public static Boolean Activate(string ProfID)
        {
            ObjectProfile oProfile = Installed[ProfID];
            if (oProfile == null) return false;
            oProfile.Activate();
            return true;
        }

        public static Boolean CreateIndex()
        {
            // Nothing is built when the .cdx file already exists; ForceCreateIndex deletes it
            // first.
            Boolean bRes = ObjectProfiles.IndexExists;
            if (!bRes)
            {
                Object oDb = null;
                if (DBServer.CreateInstance())
                {
                    try
                    {
                        // Both tags are written to the same .cdx file with upper-cased keys, and
                        // then ClearIndex is called on the table. Return values are not checked,
                        // so success is judged only by whether the file exists afterwards.
                        oDb = DBServer.OpenDbEx(ProfilesTable);
                        Object oVal = DBServer.Do(oDb, "CreateOrder", "UNIQUEID", ProfilesIndex, "UPPER(UNIQUEID)");
                        oVal = DBServer.Do(oDb, "CreateOrder", "PNAME", ProfilesIndex, "UPPER(PNAME)");
                        oVal = DBServer.Do(oDb, "ClearIndex");
                    }
                    catch (Exception ex)
                    {
                        DBServer.Error(ex);
                    }
                    finally
                    {
                        // Closing and destroying also run after an exception; DestroyInstance
                        // keeps the server when AvoidDestroy is set.
                        if (oDb != null)
                            DBServer.Close(oDb);
                        DBServer.DestroyInstance();
                    }
                    bRes = IndexExists;
                }
            }
            return bRes;
        }

        public static Boolean DeleteIndex()
        {
            // True means no index file remains; a failed delete is swallowed and shows up as
            // false.
            Boolean bRes = !ObjectProfiles.IndexExists;
            if (!bRes)
            {
                try
                {
                    File.Delete(ObjectProfiles.ProfilesIndex);
                }
                catch (Exception ex)
                {
                    String strErr = ex.Message;
                }
                bRes = !ObjectProfiles.IndexExists;
            }
            return bRes;
        }

        public static bool Exists(string ProfID)
        {
            ObjectProfile oProfile = Installed[ProfID];
            if (oProfile == null) return false;
            return true;
        }

        public static Boolean ForceCreateIndex()
        {
            Boolean bRes = false;
            // If the old file cannot be removed, no new index is attempted and false is returned.
            if (DeleteIndex())
                bRes = CreateIndex();
            return bRes;
        }

        public static Boolean HasIndex(string ProfID)
        {
            return (Exists(ProfID) && Installed[ProfID].IndexExists);
        }

        public static string NameOf(string ProfID)
        {
            // Null or empty gives "", an unknown ID gives a German missing-profile text with the
            // ID appended, and a known ID gives the profile's name.
            if (ProfID == null || ProfID == "")
                return "";
            else if (!Exists(ProfID))
                return "Nicht vorhandenes Objektprofil " + ProfID;
            else
                return Installed[ProfID].Name;
        }

        public static ObjectProfile Select(ObjectProfile oProfile, bool doActivate = false)
        {
            // Runs the modal ScProfSelect dialog, preselecting oProfile when one is given. Only OK
            // returns a profile, and doActivate activates it before returning.
            ScProfSelect f = new ScProfSelect();
            if (oProfile != null)
                f.SelectedProfile = oProfile;
            DialogResult dlgRes = f.ShowDialog();
            if (dlgRes == DialogResult.OK)
            {
                if (doActivate) f.SelectedProfile.Activate();
                return f.SelectedProfile;
            }
            else return null;
        }

        public static string Select(string strProfId, bool doActivate = false)
        {
            // An unknown or null ID simply opens the dialog without a preselection.
            ObjectProfile oProfile = Select(Installed[strProfId], doActivate);
            if (oProfile != null)
                return oProfile.ID;
            else
                return null;
        }

        public ObjectProfiles()
        { }

        public ObjectProfiles(Boolean isRebuild)
        {
            if (isRebuild)
                Rebuild();
        }

        public ObjectProfile this[string ProfID]
        {
            get
            {
                return ItemById(ProfID);
            }
        }

        public Int32 Rebuild()
        {
            // The list is emptied first, so if the server cannot be reached Rebuild returns 0 and
            // leaves no profiles.
            Clear();
            Object oDb = null;
            if (DBServer.CreateInstance())
            {
                try
                {
                    oDb = ObjectProfiles.OpenProfilesDb();
                    if (oDb != null)
                    {
                        // The PNAME order comes from the index built by CreateIndex. The loop
                        // reads the current record, then Skip moves on, until EOF is reached.
                        DBServer.SetOrder(oDb, "PNAME");
                        while (DBServer.NotEOF(oDb))
                        {
                            ObjectProfile p = new ObjectProfile(
                                                DBServer.ToString(oDb, "PNAME"),
                                                DBServer.ToString(oDb, "UNIQUEID"),
                                                DBServer.ToString(oDb, "DATEI"),
                                                DBServer.ToInt(oDb, "NR"),
                                                DBServer.ToString(oDb, "INFO"),
                                                DBServer.ToString(oDb, "LEG1"),
                                                DBServer.ToString(oDb, "LEG2"),
                                                DBServer.ToString(oDb, "WERT1"),
                                                DBServer.ToString(oDb, "WERT2"),
                                                DBServer.ToString(oDb, "WERT3")
                                                );
                            Add(p);
                            DBServer.Skip(oDb);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DBServer.Error(ex);
                }
                finally
                {
                    // Close accepts the null left by a failed open.
                    DBServer.Close(oDb);
                    DBServer.DestroyInstance();
                }
                // Sorting by Name through Common.Convert.CompareTo fixes the final order whether
                // or not the PNAME order was applied.
                SortByName();
            }
            return Count;
        }

        public void Reindex(bool ForceReindex = false)
        {
            if (ForceReindex)
                ForEach(oProfile => oProfile.ForceCreateIndex());
            else
                ForEach(oProfile => oProfile.CreateIndex());
        }

        public void SortByName()
        {
            if (Count > 0)
                this.Sort((Profile1, Profile2) =>
                {
                    return Common.Convert.CompareTo(Profile1.Name,Profile2.Name,true);
                });
        }

        public ObjectProfile ItemById(string ProfID)
        {
            // Both sides are compared upper-cased, so "abc" finds ID "ABC"; a null ProfID matches
            // nothing.
            return this.Where(Profile => (Profile.ID.ToUpper() == ProfID?.ToUpper())).FirstOrDefault();
        }

        public ObjectProfile ItemByName(string ProfName)
        {
            // Ignores case like ItemById, but a null name throws NullReferenceException.
            return this.Where(Profile => (Profile.Name.ToUpper() == ProfName.ToUpper())).FirstOrDefault();
        }

        public DataRecords GetRecordsets(IEnumerable<String> lstProps)
        {
            // A null or empty property list falls back to NAME only.
            if (lstProps == null || lstProps.Count() == 0)
                lstProps = new String[] { "NAME" };

            DataRecords lstRecsRetVal = null;
            DataRecord    lstRec = null;
            // An empty profile list returns null rather than an empty DataRecords.
            if (Count > 0)
            {
                lstRecsRetVal = new DataRecords();
                foreach (ObjectProfile oProfile in this)
                {
                    lstRec = new DataRecord();
                    // Names are matched exactly and case-sensitively, and unknown names are
                    // skipped. Keys are added in this fixed order whatever the order of lstProps,
                    // e.g. {"ID","NAME"} yields NAME then ID. FILE maps to FullPath, NUM to Number
                    // and DESC to Desc.
                    if (lstProps.Contains("NAME"))
                        lstRec.Add("NAME", oProfile.Name);
                    if (lstProps.Contains("ID"))
                        lstRec.Add("ID", oProfile.ID);
                    if (lstProps.Contains("TABLE"))
                        lstRec.Add("TABLE", oProfile.Table);
                    if (lstProps.Contains("FILE"))
                        lstRec.Add("FILE", oProfile.FullPath);
                    if (lstProps.Contains("NUM"))
                        lstRec.Add("NUM", oProfile.Number);
                    if (lstProps.Contains("DESC"))
                        lstRec.Add("DESC", oProfile.Desc);
                    if (lstProps.Contains("LEG1"))
                        lstRec.Add("LEG1", oProfile.Leg1);
                    if (lstProps.Contains("LEG2"))
                        lstRec.Add("LEG2", oProfile.Leg2);
                    if (lstProps.Contains("WERT1"))
                        lstRec.Add("WERT1", oProfile.Wert1);
                    if (lstProps.Contains("WERT2"))
                        lstRec.Add("WERT2", oProfile.Wert2);
                    if (lstProps.Contains("WERT3"))
                        lstRec.Add("WERT3", oProfile.Wert3);
                    lstRecsRetVal.Add(lstRec);
                }
                return lstRecsRetVal;
            }
            else
                return null;
        }

    }
}
