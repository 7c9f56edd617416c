/*
 * Detects an installed Excel through the Windows registry and drives it by late-bound COM
 * automation. Detection runs lazily on the first read of any public property, fills the static
 * fields, and ReInit repeats it. Every automation call goes through Do, Get and Set into one
 * reflection-based Invoke, which returns false on failure instead of throwing. Helpers fetch
 * intermediate COM objects such as columns, ranges and borders, change them and pass each to
 * Release; objects they return are left for the caller to release.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;
using System.IO;

namespace braraVia.Office
{   public static class Excel
    {   static private bool _IsInitialized = false;
        /// <summary>
        /// Set true only when the whole registry chain resolves and the server executable exists on
        /// disk.
        /// </summary>
        static private bool _IsInstalled = false;
        /// <summary>
        /// Placeholder text kept until detection succeeds.
        /// </summary>
        static private string _Name = "Nicht installiert";
        static private double _Release = 0;
        static private string _Exec = "Nicht installiert";
        static private string _Class = "";
        static private string _ProgID = "";
        /// <summary>
        /// Type resolved from the versioned ProgID; GetOrCreateInstance uses it to start a new
        /// instance.
        /// </summary>
        static private Type _Excel = null;

        /// <summary>
        /// Walks HKCR from Excel.Application via CurVer to the versioned ProgID, then via CLSID to
        /// LocalServer32, and returns whether Excel was found.
        /// </summary>
        private static bool Init()
        {   RegistryKey rc = Registry.ClassesRoot;
            _IsInstalled = false;
            Object obj;
            String sBaseProgID = "Excel.Application";

            String sRelease = null;
            String sProgID = null;
            String sClass = null;
            String sExec = null;

            // Each key is closed as soon as its value is read, so any missing key or value simply
            // ends the chain with _IsInstalled left false.
            RegistryKey root = rc.OpenSubKey(sBaseProgID);
            if (root != null)
            {   RegistryKey cv = root.OpenSubKey("CurVer");
                root.Close();
                if (cv != null)
                {   obj = cv.GetValue("");
                    cv.Close();
                    if (obj != null)
                    {   sProgID = obj.ToString();
                        // Expects the versioned form Excel.Application.N; for Excel.Application.16
                        // the release string is 16.
                        sRelease = sProgID.Substring(sBaseProgID.Length + 1);
                        root = rc.OpenSubKey(sProgID);
                        if (root != null)
                        {   cv = root.OpenSubKey("CLSID");
                            root.Close();
                            if (cv != null)
                            {   obj = cv.GetValue("");
                                cv.Close();
                                if (obj != null)
                                {   sClass = obj.ToString();
                                    root = rc.OpenSubKey(@"CLSID\" + sClass + @"\LocalServer32");
                                    if (root != null)
                                    {   obj = root.GetValue("");
                                        root.Close();
                                        if (obj != null)
                                        {   string s = obj.ToString();
                                            // The LocalServer32 command line may carry switches
                                            // and quotes; for "X.EXE" /automation, the split at "
                                            // /" keeps "X.EXE" and the quote trim leaves X.EXE.
                                            s = s.Split(new string[] { " /" }, StringSplitOptions.None)[0].Trim();
                                            sExec = s.Trim(new char[] { '"' });
                                            if (File.Exists(sExec))
                                            {   _Exec = sExec;
                                                _Excel = braraVia.Common.OS.GetTypeFromProgID(sProgID);
                                                _ProgID = sProgID;
                                                _Class = sClass;
                                                _IsInstalled = true;
                                                _Release = braraVia.Common.Convert.ToNumber(sRelease);
                                                _Name = "Excel ";
                                                // Maps release numbers to display names; 14 is below
                                                // 15 and yields Excel 2010, while 16 falls through
                                                // and yields Excel 16.
                                                if (_Release < 8)  _Name += "95"; else
                                                if (_Release < 9)  _Name += "97"; else
                                                if (_Release < 10) _Name += "2000"; else
                                                if (_Release < 11) _Name += "XP"; else
                                                if (_Release < 12) _Name += "2003"; else
                                                if (_Release < 13) _Name += "2007"; else
                                                if (_Release < 15) _Name += "2010"; else _Name += sRelease;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Marked initialized even on failure, so properties do not repeat the registry walk;
            // only ReInit runs it again.
            _IsInitialized = true;
            return _IsInstalled;
        }

        // Middleware um alle Methoden/Properties gleichermaßen behandeln zu können
        private static object Invoke(object oObj, string strMember, BindingFlags nFlags, Binder oBinder, params object[] arrParams)
        {   try { return oObj.GetType().InvokeMember(strMember, nFlags, oBinder, oObj, arrParams); }
            catch (TargetInvocationException e) { String s = e.InnerException.Message; }
            catch (Exception e) { String s = e.Message; }
            // Any failure ends here, so callers receive a boxed false where they expected a COM
            // object or value.
            return false;
        }

        /// <summary>
        /// Each property triggers detection on its first use, so no explicit setup call is needed.
        /// </summary>
        public static bool IsInstalled
        {   get
            {   if(!_IsInitialized) Init();
                return _IsInstalled;
            }
        }
        public static string ProductName
        {   get
            {   if(!_IsInitialized) Init();
                return _Name;
            }
        }
        public static double ProductRelease
        {   get
            {   if(!_IsInitialized) Init();
                return _Release;
            }
        }
        public static string ProgID
        {   get
            {   if(!_IsInitialized) Init();
                return _ProgID;
            }
        }
        public static string ProgGUID
        {   get
            {   if(!_IsInitialized) Init();
                return _Class;
            }
        }
        public static string Executable
        {   get
            {   if(!_IsInitialized) Init();
                return _Exec;
            }
        }

        /// <summary>
        /// Adds a workbook through the Workbooks collection and releases the collection; the caller
        /// owns and must release the returned workbook.
        /// </summary>
        public static object AddWorkbook(object oExcel)
        {
            object oBooks = Get(oExcel, "Workbooks");
            object ret = Do(oBooks, "Add", 1);
            Release(oBooks);
            return ret;
        }

        /// <summary>
        /// Column indices are 1-based and inclusive; nStart 2 and nEnd 4 fit columns 2, 3 and 4,
        /// while nStart 0 or nEnd below nStart fits nothing.
        /// </summary>
        public static void AutoFitColumns(object oRange, int nStart, int nEnd)
        {   object oCols = Get(oRange, "Columns");
            if (nStart > 0 && nEnd >= nStart)
            {   int i;
                for (i = nStart; i <= nEnd; i++)
                {   object oCol = Get(oCols, "Item", i);
                    Do(oCol, "Autofit");
                    Release(oCol);
                }
            }
            Release(oCols);
        }

        public static void AutoFitRange(object oRange)
        {
            object oCols = Get(oRange, "Columns");
            object oCnt = Get(oCols, "Count");
            // When Count fails, Invoke returns a boxed bool, so the int type check skips the loop
            // rather than misreading the failure as a count.
            if (oCnt != null && oCnt.GetType() == typeof(int))
            {   int n = Convert.ToInt32(oCnt);
                for (int i = 1; i <= n; i++)
                {   object oCol = Get(oCols, "Item", i);
                    Do(oCol, "AutoFit");
                    Release(oCol);
                }
            }
            Release(oCols);
        }

        public static object Do(object oObj, string strMethod, params object[] arrParams)
        {   return Invoke(oObj, strMethod, BindingFlags.InvokeMethod, null, arrParams);
        }

        /// <summary>
        /// Builds the font property table that SetCellContent applies, with each key used as a Font
        /// property name.
        /// </summary>
        public static Hashtable FormatOptions(double nSize = 10, bool isBold = false)
        {   Hashtable lst = new Hashtable();
            lst.Add("Size", nSize);
            lst.Add("Bold", isBold);
            return lst;
        }

        public static object GetOrCreateInstance()
        {   if (IsInstalled)
            {   object oXcl = null;
                // Attaches to a running instance first; a failed lookup leaves oXcl null and falls
                // through to creating a new one.
                try { oXcl = Marshal.GetActiveObject(_ProgID); } catch (Exception e) { String s = e.Message; }
                if (oXcl == null) oXcl = Activator.CreateInstance(_Excel);
                // The instance is made visible whether it was found or created.
                if (oXcl != null) Set(oXcl, "Visible", true);
                return oXcl;
            }
            return null;
        }

        /// <summary>
        /// Always adds a new workbook, trims it to exactly one sheet, optionally renames that
        /// sheet, and returns it for the caller to release.
        /// </summary>
        public static object GetOrCreateSingleWorksheet(object oExcel, string strName = null)
        {   object oBooks = AddWorkbook(oExcel);
            object oSheets = Get(oBooks, "Worksheets");
            object oCnt = Get(oSheets, "Count");
            if (oCnt != null && oCnt.GetType() == typeof (int))
            {   int n = Convert.ToInt32(oCnt);
                if (n > 0)
                {   for (int i = 1; i < n; i++)
                    {   object oDel = Get(oSheets, "Item", 2);
                        Do(oDel, "Delete");
                        Release(oDel);
                    }
                }
                object oSheet;
                if (n == 0) oSheet = Do(oSheets, "Add");
                    else oSheet = Get(oSheets, "Item", 1);
                if(strName != null) Set(oSheet, "Name", strName);
                Release(oSheets);
                Release(oBooks);
                return oSheet;
            }
            else
            {   Release(oSheets);
                Release(oBooks);
                return null;
            }
        }

        public static object Get(object oObj, string strProp, params object[] arrParams)
        {   return Invoke(oObj, strProp, BindingFlags.GetProperty, null, arrParams);
        }

        public static bool ReInit()
        {   return Init();
        }

        /// <summary>
        /// Non-COM and null values are ignored, and exceptions from releasing are swallowed so
        /// cleanup never throws.
        /// </summary>
        public static void Release(object oObj)
        {   if (oObj != null && Marshal.IsComObject(oObj))
            {   try
                {   Marshal.ReleaseComObject(oObj);
                }
                catch
                {
                }
                finally
                {   oObj = null;
                }
            }
        }

        public static object Set(object oObj, string strProp, params object[] arrParams)
        {   return Invoke(oObj, strProp, BindingFlags.SetProperty, null, arrParams);
        }

        /// <summary>
        /// Numeric arguments are passed unchanged to Borders.Item, LineStyle, Weight and
        /// ColorIndex; the trailing comment names typical constants for them.
        /// </summary>
        public static void SetCellBorder(object oCells, int nRow, int nCol, int nBorder, int nLine, int nWdt, int nColorIndex) // xlEdgeTop xlLineStyleNone xlThin xlColorIndexAutomatic
        {   object oRange = Get(oCells, "Item", nRow, nCol);
            object oBorders = Get(oRange, "Borders");
            object oBorder = Get(oBorders, "Item", nBorder);
            Set(oBorder, "LineStyle", nLine);
            Set(oBorder, "Weight", nWdt);
            Set(oBorder, "ColorIndex", nColorIndex);
            // Objects are released in reverse order of acquisition.
            Release(oBorder);
            Release(oBorders);
            Release(oRange);
        }

        /// <summary>
        /// uValue must be non-null because its runtime type selects the format and write path.
        /// </summary>
        public static object SetCellContent(object oCells, int nRow, int nCol, object uValue, int nFlags = 1, Hashtable lstProps = null)
        {   object oRange = Get(oCells, "Item", nRow, nCol);
            Type typ = uValue.GetType();

            // Flag bit 2 picks the format from the value type, and bit 4 applies the currency
            // format only when bit 2 is clear; with nFlags 3 an int gets format 0.
            if ((nFlags & 2) == 2)
            {   if (typ == typeof (int) || typ == typeof (short) || typ == typeof (byte) || typ == typeof (long)) 
                    Set(oRange, "NumberFormat", "0");
                else if (typ == typeof (double) || typ == typeof (decimal) || typ == typeof (float)) 
                    Set(oRange, "NumberFormat", "0.00");
                else 
                    Set(oRange, "NumberFormat", "@");
            }
            else if ((nFlags & 4) == 4) 
                Set(oRange, "NumberFormat", "#,##0.00 €");
            
            // A string longer than one character that begins with = is written to Value2, so it is
            // entered as a formula.
            if (typ == typeof (string) && uValue.ToString().Length > 1 && uValue.ToString().Substring(0, 1) == "=") 
                Set(oRange, "Value2", uValue);
            else
            {   if (typ == typeof (string) || typ == typeof (int) || typ == typeof (double))
                    Set(oRange, "Value", uValue);
                else
                    Set(oRange, "Value", uValue.ToString());
            }

            if (lstProps != null && lstProps.Count > 0)
            {   object oFont = Get(oRange, "Font");
                foreach (DictionaryEntry p in lstProps)
                    Set(oFont, p.Key.ToString(), p.Value);
                Release(oFont);
            }
            // With bit 1 set the range is released and true is returned; otherwise the caller
            // receives the range and must release it.
            if ((nFlags & 1) == 1)
            {   Release(oRange);
                return true;
            }
            return oRange;
        }

        /// <summary>
        /// Applies a caller-supplied format string to one cell and releases the cell range.
        /// </summary>
        public static void SetCellNumberFormat(object oCells, int nRow, int nCol, string strFormat)
        {   object oRange = Get(oCells, "Item", nRow, nCol);
            Set(oRange, "NumberFormat", strFormat);
            Release(oRange);
        }

        /// <summary>
        /// Same as SetCellNumberFormat but for a whole column taken from a Columns collection by
        /// its 1-based index.
        /// </summary>
        public static void SetColNumberFormat(object oCols, int nCol, string strFormat)
        {   object oCol = Get(oCols, "Item", nCol);
            Set(oCol, "NumberFormat", strFormat);
            Release(oCol);
        }
    }
}
