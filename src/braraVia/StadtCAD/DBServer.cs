/*
 * Wraps one shared late-bound COM server object, found through a ProgID built from the product
 * name and main release, and forwards table operations to it by reflection. CreateInstance first
 * attaches to a running server and otherwise starts a new one, and Available probes the link by
 * reading a property. OpenDb and OpenDbEx return per-table COM objects, and the remaining static
 * methods navigate, read and write such a table by name through Do, Get and Set, which all go
 * through Invoke. Invoke turns every failure into a boxed false, so callers detect errors by
 * testing for a true Boolean or an expected result type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using braraVia.Common;
using braraVia.Forms;
using braraVia.Properties;

namespace braraVia.StadtCAD
{
    public static class DBServer
    {
        //------------------------------------------------------------------------------
        // Eine ActiveX-Objekt mit System.Runtime.InteropServices.Marshal kapseln 
        //------------------------------------------------------------------------------

        //------------------------------------------------------------------------------
        // ProgID of the dBase object
        //------------------------------------------------------------------------------
        private static string _DBServer = Properties.Version.Name + ".DBServer.Application." + Properties.Version.MainRelease;
        /// <summary>
        /// Resolved once during static initialization from the ProgID; CreateInstance uses it only
        /// when no running server could be attached.
        /// </summary>
        private static Type
            ScInstanceType = OS.GetTypeFromProgID(_DBServer);
        //------------------------------------------------------------------------------
        // Instance of the dbase object
        //------------------------------------------------------------------------------
        private static Object Instance = null;

        /// <summary>
        /// When true, DestroyInstance keeps the shared server object, so the finally blocks in
        /// ObjectProfiles.Rebuild and CreateIndex do not release it between calls.
        /// </summary>
        private static Boolean _AvoidDestroy = false;

        public static Boolean Available
        {
            get
            {
                Boolean bResult = false;

                // The link counts as available only if Instance is set and reading
                // FullNameDirectory yields a string. A failed read comes back from Invoke as false
                // and therefore reads as unavailable.
                if (Instance != null)
                {
                    try
                    {
                        Object Result = Get(Instance, "FullNameDirectory");
                        bResult = (Result is String);
                    }
                    catch(Exception ex)
                    {
                        String strErr = ex.Message;
                        // finish
                        if (Instance != null)
                            DestroyInstance();
                    }
                }
                return bResult;
            }
        }

        public static bool AvoidDestroy
        {
            get { return _AvoidDestroy; }
            set { DBServer._AvoidDestroy = value; }
        }

        //------------------------------------------------------------------------------
        // Try to link with a running instance of the database server of StadtCAD
        //------------------------------------------------------------------------------
        public static Boolean CreateInstance()
        {
            // still not create
            if (!Available)
            {
                // try first for an already existing instance or a new object
                try
                {
                    // GetActiveObject attaches to a server already running under the ProgID; if
                    // none is running it throws, and the next block starts a new one.
                    Instance = Marshal.GetActiveObject(_DBServer);
                }
                catch (Exception ex)
                {
                    String strErr = ex.Message;
                }
                // if above fails, try create new instance
                try
                {
                    // Available is checked again so that a server attached above is not replaced.
                    // If creation throws, the user is told to run NetCfg.exe with administrator
                    // rights.
                    if (!Available)
                        Instance = Activator.CreateInstance(ScInstanceType);
                }
                catch
                {
                    MsgBox.ShowError("Ich kann kein Objekt der Klasse \"" + _DBServer + "\" instanzieren, " +
                        ScProduct.ScUserName + "!\nBitte führen Sie die NetCfg.exe im Installationsverzeichnis " +
                        ScProduct.ScProductPath + " aus.\nFür diesen Vorgang sind Administratorrechte erforderlich.", 
                        "Fehler beim Zugriff auf die Datenbanken");
                }
            }
            return Available;
        }

        //------------------------------------------------------------------------------
        // Open a dbase file
        //------------------------------------------------------------------------------
        public static Object OpenDb(String strFile)
        {
            try
            {
                if (System.IO.File.Exists(strFile))
                {
                    // Do answers a failed call, including one made with a null Instance, with
                    // false rather than null. The Used check therefore rejects both failures and
                    // tables the server did not open. Whatever came back is then passed to Close
                    // and null is returned; a missing file also gives null.
                    Object oDb = DBServer.Do(DBServer.Instance, "OpenDB", strFile);
                    if (oDb != null && DBServer.Used(oDb))
                        return oDb;
                    DBServer.Close(oDb);
                    return null;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        //------------------------------------------------------------------------------
        // Open a dbase file
        //------------------------------------------------------------------------------
        public static Object OpenDbEx(String strFile)
        {
            try
            {
                if (System.IO.File.Exists(strFile))
                {
                    // Settings:
                    //   Access; see modOpenDatabase.cs
                    //   Share; see modOpenDatabase.cs
                    //   Driver; only "DBFCDX" will work with StadtCAD's interface, 
                    //           because the INDEX options will be defined.
                    Object oDb = DBServer.Do(DBServer.Instance, "OpenDBEx", strFile, false, false, "DBFCDX");
                    // Applies the same checks as OpenDb; the two false arguments and the driver
                    // name go straight to the server's OpenDBEx.
                    if (oDb != null && DBServer.Used(oDb))
                        return oDb;
                    DBServer.Close(oDb);
                    return null;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        //------------------------------------------------------------------------------
        // destroy the reference to the dataBase object
        //------------------------------------------------------------------------------
        public static void DestroyInstance()
        {
            // Rebuild and CreateIndex call this in their finally blocks; with AvoidDestroy set,
            // the shared Instance stays linked across those calls.
            if (!DBServer.AvoidDestroy)
            {
                DestroyComObject(Instance);
                Instance = null;
            }
        }

        //------------------------------------------------------------------------------
        // destroy the reference to the dataBase object
        //------------------------------------------------------------------------------
        public static void DestroyComObject(Object ComObject)
        {
            if (ComObject != null)
            {
                try
                {
                    // ReleaseComObject drops this wrapper's reference to the COM object. The null
                    // assignment below clears only the local parameter, so callers must clear
                    // their own variable, as DestroyInstance does with Instance.
                    if (Marshal.IsComObject(ComObject))
                        Marshal.ReleaseComObject(ComObject);
                }
                finally
                {
                    ComObject = null;
                }
            }
        }

        //------------------------------------------------------------------------------
        // check boolean value returned by the database server
        //------------------------------------------------------------------------------
        public static Boolean IsTrue(Object oRes)
        {
            // Only a boxed Boolean true counts; the boxed false that Invoke returns on failure,
            // numbers and strings all give false. A null argument throws NullReferenceException.
            return (oRes.GetType() == typeof(Boolean) && (Boolean)oRes == true);
        }

        //------------------------------------------------------------------------------
        // get value as integer
        //------------------------------------------------------------------------------
        public static Int32 ToInt(Object oRes)
        {
            // The type must match exactly: an Int16 or Double result gives 0 instead of being
            // converted, e.g. a boxed short 5 returns 0.
            if (oRes.GetType() == typeof(Int32))
                return System.Convert.ToInt32(oRes);
            else
                return 0;
        }
        //------------------------------------------------------------------------------
        // get value as Double
        //------------------------------------------------------------------------------
        public static Double ToDouble(Object oRes)
        {
            if (oRes.GetType() == typeof(Double))
                return System.Convert.ToDouble(oRes);
            else
                return 0.0;
        }
        //------------------------------------------------------------------------------
        // get value as String (usefule for dBase functions (left, right, ...)
        //------------------------------------------------------------------------------
        public static String ToString(Object oRes)
        {
            // Trims surrounding blanks. Any non-string, including the false of a failed call,
            // gives an empty string.
            if (oRes.GetType() == typeof(String))
                return oRes.ToString().Trim();
            else
                return "";
        }
        //------------------------------------------------------------------------------
        // get value of a field as integer
        //------------------------------------------------------------------------------
        public static Int32 ToInt(Object oDb, string strField)
        {
            // Goes through ValueGet, so the server value is first converted by field type; even
            // then it counts only if it is exactly an Int32.
            Object oVal = DBServer.ValueGet(oDb, strField);
            if (oVal.GetType() == typeof(Int32))
                return System.Convert.ToInt32(oVal);
            else
                return 0;
        }
        //------------------------------------------------------------------------------
        // get value of a field as Double
        //------------------------------------------------------------------------------
        public static Double ToDouble(Object oDb, string strField)
        {
            Object oVal = DBServer.ValueGet(oDb, strField);
            if (oVal.GetType() == typeof(Double))
                return System.Convert.ToDouble(oVal);
            else
                return 0.0;
        }
        //------------------------------------------------------------------------------
        // get value of a fieldas String 
        // (usefule for dBase functions (left, right, ...)
        //------------------------------------------------------------------------------
        public static String ToString(Object oDb, string strField)
        {
            Object oVal = DBServer.ValueGet(oDb, strField);
            if (oVal.GetType() == typeof(String))
                return oVal.ToString().Trim();
            else
                return "";
        }
        //------------------------------------------------------------------------------
        // get value as System.DateTime
        //------------------------------------------------------------------------------
        public static DateTime ToDateTime(Object oDb, string DateField, string TimeField = "")
        {
            DateTime dt;
            // A null date value leaves dt at the default DateTime value, DateTime.MinValue.
            Object oVal = DBServer.ValueGet(oDb, DateField);
            if (oVal != null)
                dt = System.Convert.ToDateTime(oVal);
            else
                dt = new DateTime();

            // Zeitfeld angegeben ?
            if (TimeField != null && TimeField != "")
            {
                // The time field is read as text and split on colons, so "14:30" gives h=14, m=30,
                // s=0 and "08:05:09" fills all three; only the date part of dt is kept. An
                // out-of-range part, such as hour 25, makes the DateTime constructor throw.
                string sTime = ToString(oDb, TimeField);
                string[] parts = sTime.Split(new char[] { ':' });
                int h = 0;
                int m = 0;
                int s = 0;
                if (parts.Length > 0)
                {
                    h = Common.Convert.ToInt(parts[0]);
                    if (parts.Length > 1)
                    {
                        m = Common.Convert.ToInt(parts[1]);
                        if (parts.Length > 2)
                            s = Common.Convert.ToInt(parts[2]);
                    }
                }
                dt = new DateTime(dt.Year, dt.Month, dt.Day, h, m, s);
            }
            return dt;
        }

        //------------------------------------------------------------------------------
        // central invoker for functions of the database server
        //------------------------------------------------------------------------------
        private static Object Invoke(Object oObj, string strMember, BindingFlags nFlags,
            Binder oBinder, params object[] arrParams)
        {
            try
            {
                // Type.InvokeMember on a COM object binds late by member name, so a misspelt
                // member only fails at run time.
                return oObj.GetType().InvokeMember(strMember, nFlags, null, oObj, arrParams);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                string msg = ex.InnerException.Message;
                return false;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                return false;
            }
        }
        // Methods
        public static Boolean Append(Object oDb)
        {
            return (IsTrue(DBServer.Do(oDb, "Append")));
        }
        public static bool Append(object oDb, DataRecord lstValues)
        {
            // Short-circuits: if appending fails no values are written, and if any value fails
            // GoTop is skipped. On success the record pointer ends up on the first record.
            if (Append(oDb) && ValueSet(oDb, lstValues) && GoTop(oDb))
                return true;
            else
                return false;
        }
        public static void Close(Object oDb)
        {
            if (oDb!=null)
            { 
                // The table is asked to close before its COM wrapper is released; a null table is
                // ignored.
                DBServer.Do(oDb, "Close");
                DBServer.DestroyComObject(oDb);
            }
        }
        public static Int32 Count(Object oDb)
        {
            Object oVal = DBServer.Do(oDb, "Count");
            // A failed call returns a boxed false, which is not an Int32 and so counts as 0.
            if (oVal.GetType() == typeof(Int32))
                return System.Convert.ToInt32(oVal);
            else
                return 0;
        }
        public static Boolean Delete(Object oDb)
        {
            return (IsTrue(Do(oDb, "Delete")));
        }
        public static Boolean Deleted(Object oDb)
        {
            return (IsTrue(Get(oDb, "Deleted")));
        }
        public static Object Do(Object oDb, string strMethod, params object[] arrParams)
        {
            // Returns whatever the server method returns, or a boxed false if the call fails.
            return DBServer.Invoke(oDb, strMethod, BindingFlags.InvokeMethod, 
                                    null, arrParams);
        }
        public static void Error(System.Exception ex)
        {
        }
        public static DataRecords FieldInfo(Object oDb)
        {
            DataRecords recRes = new DataRecords();
            // Field numbers are 1-based. FieldInfo codes 1 to 4 return name, type, length and
            // decimals, giving one record per field, e.g. three records for a table with three
            // fields.
            Int32 nCount = System.Convert.ToInt16(DBServer.Do(oDb, "FCount"));
            for (Int32 i = 1; i <= nCount; i++)
            {
                DataRecord rec=new DataRecord();
                rec.Add("NAME", DBServer.Do(oDb, "FieldInfo", 1, i));
                rec.Add("TYPE", DBServer.Do(oDb, "FieldInfo", 2, i));
                rec.Add("LEN", DBServer.Do(oDb, "FieldInfo", 3, i));
                rec.Add("DEC", DBServer.Do(oDb, "FieldInfo", 4, i));
                recRes.Add(rec);
            }
            return recRes;
        }
        public static string FieldName(Object oDb, Int32 nField)
        {
            return DBServer.Do(oDb, "FieldInfo", 1, nField).ToString();
        }
        public static Object Get(Object oDb, string strProp, params object[] arrParams)
        {
            return DBServer.Invoke(oDb, strProp, BindingFlags.GetProperty, null, arrParams);
        }
        public static Boolean GoTop(Object oDb)
        {
                return (IsTrue(DBServer.Do(oDb, "GoTop")));
        }
        public static Boolean NotEOF(Object oDb)
        {
                return !IsTrue(Get(oDb, "EOF"));
        }
        public static Object Query(Object oDb, string SearchField, 
                                          Object Condition, string[] Fields)
        {
            // Arguments reach OvQueryEx in the order Fields, SearchField, Condition, which differs
            // from this method's parameter order.
            return Do(oDb, "OvQueryEx", Fields, SearchField, Condition);
        }
        public static Boolean Save(Object oDb)
        {
            return (IsTrue(DBServer.Do(oDb, "SaveRecord")));
        }
        public static Boolean Seek(Object oDb, string strValue)
        {
            // A single space is appended to the key before seeking, so "ABC" is looked up as "ABC
            // ".
            return (IsTrue(DBServer.Do(oDb, "Seek", strValue + " ")));
        }
        public static Object Set(Object oDb, string strProp, params object[] arrParams)
        {
            return DBServer.Invoke(oDb, strProp, BindingFlags.SetProperty, null, arrParams);
        }
        public static Boolean Skip(Object oDb)
        {
            return (DBServer.IsTrue(Do(oDb, "Skip")));
        }
        public static Boolean SetOrder(Object oDb, string strIndexName)
        {
            // Unlike IsTrue, Convert.ToBoolean accepts any convertible result here. GoTop moves
            // the pointer to the first record in the new order whether or not SetOrder succeeded.
            Object o=Do(oDb, "SetOrder", strIndexName);
            GoTop(oDb);
            return (System.Convert.ToBoolean(o));
        }
        public static Boolean SetFilter(Object oDb, string strFilter)
        {
            // GoTop runs whether or not the filter was accepted.
            Object o=Do(oDb, "SetFilter", strFilter);
            GoTop(oDb);
            return (DBServer.IsTrue(o));
        }
        public static Boolean Used(Object oDb)
        {
            Object o=Get(oDb, "Used");
            // Convert.ToBoolean turns the false of a failed call into false, and a null result
            // converts to false as well.
            return (System.Convert.ToBoolean(o));
        }
        public static Object ValueGet(Object oDb, string strField)
        {
            Object val=DBServer.Do(oDb, "Fieldget", strField);
            // FieldInfo code 2 gives the type letter and code 4 the number of decimals. C and M
            // values are trimmed to strings, and L is unboxed as Boolean. N becomes an integer
            // with 0 decimals, otherwise a Double parsed from its text, e.g. 12.50 with 2 decimals
            // gives 12.5; other types pass through unchanged.
            string strType =DBServer.Do(oDb, "FieldInfo", 2, strField).ToString();
            string strLen =DBServer.Do(oDb, "FieldInfo", 4, strField).ToString();
            if (strType == "C" || strType == "M")
                val = val.ToString().Trim();
            else if (strType == "L")
                val = (Boolean)val;
            else if (strType == "N")
            {
                if (strLen == "0")
                    val = Common.Convert.ToInt(val);
                else
                    val = System.Convert.ToDouble(val.ToString());
            }
            return val;
        }
        public static bool ValueSet(Object oDb, string strField, Object oValue)
        {
            bool bRes;
            Object o;
            // Int16 values are widened to Int32 before Fieldput; a null value throws on GetType.
            if (oValue.GetType()==typeof(Int16))
                o=DBServer.Do(oDb, "Fieldput", strField, System.Convert.ToInt32(oValue));
            else
                o=DBServer.Do(oDb, "Fieldput", strField, oValue);
            // The write succeeds when the server answers true or echoes back a value that
            // Common.Convert.IsEqual treats as equal to the one written.
            bRes = ((o!=null) 
                && ((o.GetType()==typeof(Boolean) && (Boolean)o) 
                     || Common.Convert.IsEqual(oValue,o)));
            return bRes;
        }
        public static Boolean ValueSet(Object oDb, DataRecord lstValues)
        {
            Boolean bRes = true;
            // Every field is attempted even after a failure, and the result is false if any single
            // write failed.
            foreach (KeyValuePair<string,object> kvp in lstValues)
                if (!DBServer.ValueSet(oDb, kvp.Key.ToString(), kvp.Value))
                    bRes = false;
            return bRes;
        }
    }
}
