/*
 * Holds one object profile: its ID, name, table, number, description, two legend texts and three
 * value texts, plus the table file path built from the table name. The path also fixes the index
 * file, which is the same path with the cdx extension, and IndexExists checks for that file on
 * disk. CreateIndex builds the index through DBServer when it is missing, DeleteIndex removes the
 * file, and ForceCreateIndex runs the two in order to rebuild it. Activate stores the profile's ID
 * and name through ScProduct.
 */
using System;
using System.IO;

namespace braraVia.StadtCAD
{
	public class ObjectProfile
    {
        // IDs of standard profiles
        public const string IdHannover_BLP = "7D40716071E0F2420004";
        public const string IdMünchen_BP = "7D4050E103A332E7135EB6000";
        public const string IdMünchen_FNP = "7D407160831103B90002";
        public const string IdNRW_LP = "7D40716071E1F1860005";
        public const string IdStadtCAD_BP = "7D40716071D2F7D0002";
        public const string IdStadtCAD_OP = "7D40716071D3A2510003";
        public const string IdSonstiges = "7D4071A09101F1570003";
        public const string IdStadtCAD6 = "7D408100B381F29F0008";
        public const string IdKöln_BLP = "7D6060E0D38113A000E";
        public const string IdBerlin = "7D6041A0B033A11031B86000B";
        public const string IdSpielgeräte_KOMPAN = "7D8051C071C28232000E";

        /// <summary>
        /// Fields default to empty, so a profile from the parameterless constructor has no path;
        /// its Index is null and IndexExists is false.
        /// </summary>
        private string _Name = "";
        private string _ID = "";
        private string _Table = "";
        private int _Number = 0;
        private string _Desc = "";
        private string _Leg1 = "";
        private string _Leg2 = "";
        private string _Wert1 = "";
        private string _Wert2 = "";
        private string _Wert3 = "";
        private string _FullPath = "";

        public ObjectProfile()
        {
        }
        
        public ObjectProfile(string sName, string sID, string sTable, int nNumber, string sDesc, string sLeg1, string sLeg2, string sWert1, string sWert2, string sWert3)
        {
            this._Name = sName;
            this._ID = sID;
            this._Table = sTable;
            this._Number = nNumber;
            this._Desc = sDesc;
            this._Leg1 = sLeg1;
            this._Leg2 = sLeg2;
            this._Wert1 = sWert1;
            this._Wert2 = sWert2;
            this._Wert3 = sWert3;
            // The parts are joined as plain text, so ScProductDb must already end with a
            // separator; table BP gives ScProductDb + "BP.dbf".
            _FullPath = ScProduct.ScProductDb + sTable + ".dbf";
        }

        public string ID
        {
            get
            {
                return this._ID;
            }
        }
        
        public string Table
        {
            get
            {
                return this._Table;
            }
        }
        
        public string Desc
        {
            get
            {
                return this._Desc;
            }
        }

        public string FullPath
        {
            get
            {
                return this._FullPath;
            }
        }

        public string Index
        {
            get
            {
                // Swaps the extension, so ...\BP.dbf becomes ...\BP.cdx; an empty or null path
                // yields null.
                string str = this.FullPath;
                if (str != null && str != "")
                    str = Path.ChangeExtension(str, "cdx");
                else
                    str = null;
                return str;
            }
        }

        public bool IndexExists
        {
            get
            {
                string index = this.Index;
                if (index != null)
                    return this.Index != "" && File.Exists(index);
                else return false;
            }
        }

        public string Leg1
        {
            get
            {
                return this._Leg1;
            }
        }
        
        public string Leg2
        {
            get
            {
                return this._Leg2;
            }
        }
        
        public string Name
        {
            get
            {
                return this._Name;
            }
        }
        
        public int Number
        {
            get
            {
                return this._Number;
            }
        }

        public string Wert1
        {
            get
            {
                return this._Wert1;
            }
        }
        
        public string Wert2
        {
            get
            {
                return this._Wert2;
            }
        }
        
        public string Wert3
        {
            get
            {
                return this._Wert3;
            }
        }

        public void Activate()
        {
            ScProduct.ScSubKeyValueSet("", "CurrentProfileID", ID);
            ScProduct.ScSubKeyValueSet("", "CurrentProfile", Name);
        }

        public bool CreateIndex()
        {
            // An existing index file is kept and reported as success without opening the table.
            bool bRes = this.IndexExists;
            if (!bRes)
            {
                object oDb = null;
                // If no DBServer instance can be created, nothing is built and false is returned.
                if (DBServer.CreateInstance())
                {
                    try
                    {
                        oDb = DBServer.OpenDbEx(this.FullPath);
                        // Three orders go into the index file, all on upper-cased keys: by code,
                        // by type, and by parent ID followed by code, which groups each parent's
                        // children sorted by code.
                        DBServer.Do(oDb, "CreateOrder", "CODE_NR", this.Index, "upper(code_nr)");
                        DBServer.Do(oDb, "CreateOrder", "TYPUS", this.Index, "UPPER(TYPUS)");
                        DBServer.Do(oDb, "CreateOrder", "PARENTID", this.Index, "upper(parent_id)+upper(code_nr)");
                        DBServer.Do(oDb, "ClearIndex");
                    }
                    catch (Exception ex)
                    {
                        // Failures are passed to DBServer.Error and not rethrown; the result below
                        // is read from disk rather than from these calls.
                        DBServer.Error(ex);
                    }
                    finally
                    {
                        // The table is closed only if it was opened, and the instance is released
                        // in every case once it was created.
                        if (oDb != null)
                            DBServer.Close(oDb);
                        DBServer.DestroyInstance();
                    }
                    bRes = this.IndexExists;
                }
            }
            return bRes;
        }

        public bool DeleteIndex()
        {
            // A missing index file counts as success at once.
            bool bRes = !this.IndexExists;
            if (!bRes)
            {
                try
                {
                    // A delete error is swallowed; the disk check that follows decides the result,
                    // so a file that could not be removed gives false.
                    File.Delete(this.Index);
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                }
                bRes = !this.IndexExists;
            }
            return bRes;
        }

        public bool ForceCreateIndex()
        {
            bool bRes = false;
            // Rebuilds only when the old index is gone; if deletion fails, the existing index is
            // left as it is and false is returned.
            if (this.DeleteIndex())
                bRes = this.CreateIndex();
            return bRes;
        }
	}
}
