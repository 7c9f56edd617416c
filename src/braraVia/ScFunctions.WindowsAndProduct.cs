/*
 * Exposes Windows helpers, product settings, a progress display, manager status queries and
 * polyline tools to AutoLISP as LispFunction methods, plus three AutoCAD commands. Nearly every
 * Lisp entry point first logs its name and arguments through WriteLog. It then turns the
 * ResultBuffer into a TypedValue array and checks the argument count and LISP type codes. Only
 * then does it hand off to helpers in Windows, FileSystem, ScProduct, Progress or ScManager.
 * Arguments that fail these checks generally lead to nil, false or a default value rather than an
 * exception, and many query functions accept only a call with no arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.StadtCAD;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        /// <summary>
        /// Plays a Windows system sound chosen by one argument: a keyword (OK, INFO, WARNING,
        /// ERROR, QUESTION) or a small integer code. A wrong argument count, an unknown keyword or
        /// a value that is neither text nor integer falls back to the plain beep, and LISP always
        /// receives nil.
        /// </summary>
        [LispFunction("windows_playsound")]
        public static void LispScWindowsPlaySound(ResultBuffer rb)
        {
            WriteLog("windows_playsound", rb);

            if (braraVia.AutoCAD.Convert.Count(rb) == 1)
            {
                // The argument is tried as text first; when Nth yields null for that type, the
                // else branch retries it as a 16-bit integer.
                object val = braraVia.AutoCAD.Convert.Nth(rb, 0, LispDataType.Text);

                if (val != null)
                {
                    switch (val.ToString())
                    {
                        // OK and any unrecognised keyword both give Beep, so only INFO, WARNING,
                        // ERROR and QUESTION produce distinct sounds.
                        case "OK":
                            System.Media.SystemSounds.Beep.Play();
                            break;
                        case "INFO":
                            System.Media.SystemSounds.Asterisk.Play();
                            break;
                        case "WARNING":
                            System.Media.SystemSounds.Exclamation.Play();
                            break;
                        case "ERROR":
                            System.Media.SystemSounds.Hand.Play();
                            break;
                        case "QUESTION":
                            System.Media.SystemSounds.Question.Play();
                            break;
                        default:
                            System.Media.SystemSounds.Beep.Play();
                            break;
                    }
                }
                else
                {
                    val = braraVia.AutoCAD.Convert.Nth(rb, 0, LispDataType.Int16);

                    if (val != null)
                    {
                        // For example (windows_playsound 3) plays the Question sound, while 0 or 5
                        // reach the default Beep.
                        switch (System.Convert.ToInt16(val))
                        {
                            case 1: // MB_ICONEXCLAMATION
                                System.Media.SystemSounds.Exclamation.Play();
                                break;
                            case 2: // MB_ICONASTERISK
                                System.Media.SystemSounds.Asterisk.Play();
                                break;
                            case 3: // MB_ICONQUESTION
                                System.Media.SystemSounds.Question.Play();
                                break;
                            case 4: // MB_ICONSTOP
                                System.Media.SystemSounds.Hand.Play();
                                break;
                            default:
                                System.Media.SystemSounds.Beep.Play();
                                break;
                        }

                    }
                    else
                    {
                        System.Media.SystemSounds.Beep.Play();
                    }
                }
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Opens a URL passed as the only, string argument through Windows.OpenURL and returns that
        /// call's success flag; no argument or any other shape gives nil.
        /// </summary>
        [LispFunction("windows_navigatetourl")]
        public static bool LispScWindowsNavigateToUrl(ResultBuffer rb)
        {
            WriteLog("windows_navigatetourl", rb);

            if (rb == null)
            {
                return false;
            }
            else
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length == 1 && tvs[0].TypeCode == (int)LispDataType.Text)
                {
                    return Windows.OpenURL(tvs[0].Value.ToString());
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns a new GUID in the default hyphenated 36-character form; calling it with any
        /// argument returns nil instead.
        /// </summary>
        [LispFunction("windows_newguid")]
        public static string LispScWindowsNewGUID(ResultBuffer rb)
        {
            WriteLog("windows_newguid", rb);

            if (rb == null)
                return Guid.NewGuid().ToString();
            else
                return null;
        }

        /// <summary>
        /// Returns the lines of a text file as one LISP list. The accepted forms are (file), (file
        /// start) and (file start end), where end may also be nil; anything else returns nil. Start
        /// and end default to 0 when omitted.
        /// </summary>
        [LispFunction("windows_readtextfile")]
        public static ResultBuffer LispScWindowsReadTextFile(ResultBuffer rb)
        {
            if (rb == null)
            {
                return null;
            }

            ResultBuffer rbl = null;
            TypedValue[] tvs = rb.AsArray();

            int iLen = tvs.Length;

            if ((iLen == 1 && tvs[0].TypeCode == (int)LispDataType.Text) ||
				(iLen == 2 && tvs[0].TypeCode == (int)LispDataType.Text && tvs[1].TypeCode == (int)LispDataType.Int16) ||
				(iLen == 3 && tvs[0].TypeCode == (int)LispDataType.Text && tvs[1].TypeCode == (int)LispDataType.Int16 && (tvs[2].TypeCode == (int)LispDataType.Int16 || tvs[2].TypeCode == (int)LispDataType.Nil)))
            {
                int iStart = 0;
                if (iLen >= 2)
                    iStart = System.Convert.ToInt32(tvs[1].Value);

                int iEnd = 0;
                if (iLen == 3)
					iEnd = System.Convert.ToInt32(tvs[2].Value);

                // The end value goes to ReadTextFile with a start of 0, and the leading lines are
                // dropped afterwards with Skip. If ReadTextFile returns a, b, c, d, then a start
                // of 2 yields ("c" "d"), and a start past the last line yields an empty list.
                List<string> lstStrings = FileSystem.ReadTextFile(tvs[0].Value.ToString(), 0, iEnd).Skip(iStart).ToList();

                rbl = new ResultBuffer();

                // Each line is added as a text item between ListBegin and ListEnd, so the caller
                // gets a single list rather than loose atoms.
                braraVia.AutoCAD.Convert.ListBegin(rbl);

                foreach (string str in lstStrings)
                {
                    rbl.Add(new TypedValue((int)LispDataType.Text, str));
                }

                braraVia.AutoCAD.Convert.ListEnd(rbl);
            }

            return rbl;
        }

        /// <summary>
        /// Passes the single string argument to Windows.WindowToTop and returns its result; no
        /// argument or any other shape gives nil.
        /// </summary>
        [LispFunction("windows_setforgroundwindow")]
        public static bool LispScWindowToTop(ResultBuffer rb)
        {
            WriteLog("windows_setforgroundwindow", rb);

            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.GetLength(0) == 1 && tvs[0].TypeCode == (int)LispDataType.Text)
                {
                    return Windows.WindowToTop(tvs[0].Value.ToString());
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Opens a file in an editor through Windows.OpenNotepad. The path must be the only
        /// argument and must already exist, otherwise nil is returned and nothing is started.
        /// </summary>
        [LispFunction("windows_starteditor")]
        public static bool LispScWindowsStartEditor(ResultBuffer rb)
        {
            WriteLog("windows_starteditor", rb);

            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length == 1 && tvs[0].TypeCode == (int)LispDataType.Text && System.IO.File.Exists(tvs[0].Value.ToString()))
                {
                    return Windows.OpenNotepad(tvs[0].Value.ToString());
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Same checks as windows_starteditor, but the existing file is handed to Windows.OpenFile
        /// instead of the editor.
        /// </summary>
        [LispFunction("windows_startfile")]
        public static bool LispScWindowsStartFile(ResultBuffer rb)
        {
            WriteLog("windows_startfile", rb);

            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length == 1 && tvs[0].TypeCode == (int)LispDataType.Text && System.IO.File.Exists(tvs[0].Value.ToString()))
                {
                    return Windows.OpenFile(tvs[0].Value.ToString());
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Lower-cases a single string argument using the current culture, since String.ToLower is
        /// called without a culture. Any other argument shape returns nil.
        /// </summary>
        [LispFunction("windows_string_tolower")]
        public static string LispScWindowsStringToLower(ResultBuffer rb)
        {
            WriteLog("windows_string_tolower", rb);

            if (rb == null)
            {
                return null;
            }

            TypedValue[] tvs = rb.AsArray();

            if (tvs.Length == 1 && tvs[0].TypeCode == (int)LispDataType.Text)
            {
                if (tvs[0].Value.ToString() == "")
                    return "";        // nil waere nicht ok, sonst "." in result-buffer
                else
                    return tvs[0].Value.ToString().ToLower();
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the string produced by FileSystem.CreateThumbnailImage for a file. Three shapes
        /// are accepted: (file), (file size) and (file text size). The size defaults to 100, and in
        /// the three-argument form the size comes last while the middle text becomes the third
        /// parameter. Any other shape returns nil.
        /// </summary>
        [LispFunction("windows_thumbnail")]
        public static string LispScWindowsThumbnail(ResultBuffer rb)
        {
            WriteLog("windows_thumbnail", rb);

            if (rb == null)
            {
                return null;
            }
            else
            {
                TypedValue[] tvs = rb.AsArray();

                int iCount = tvs.Length;

                if (iCount == 1 && tvs[0].TypeCode == (int)LispDataType.Text)
                {
                    return FileSystem.CreateThumbnailImage(tvs[0].Value.ToString(), 100, null);
                }

                if (iCount == 2 && tvs[0].TypeCode == (int)LispDataType.Text && (tvs[1].TypeCode == (int)LispDataType.Int16 || tvs[1].TypeCode == (int)LispDataType.Int32))
                {
                    return FileSystem.CreateThumbnailImage(tvs[0].Value.ToString(), System.Convert.ToInt32(tvs[1].Value), null);
                }

                if (iCount == 3 && tvs[0].TypeCode == (int)LispDataType.Text && tvs[1].TypeCode == (int)LispDataType.Text && (tvs[2].TypeCode == (int)LispDataType.Int16 || tvs[2].TypeCode == (int)LispDataType.Int32))
                {
                    return FileSystem.CreateThumbnailImage(tvs[0].Value.ToString(), System.Convert.ToInt32(tvs[2].Value), tvs[1].Value.ToString());
                }

                return null;
            }

        }

        /// <summary>
        /// Blocks the calling thread, and with it AutoCAD, for the given number of milliseconds.
        /// Because the value must be a 16-bit integer, the longest accepted wait is 32767 ms, about
        /// 33 seconds.
        /// </summary>
        [LispFunction("windows_wait")]
        public static bool LispScWindowsWait(ResultBuffer rb)
        {
            WriteLog("windows_wait", rb);

            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length == 1 && tvs[0].TypeCode == (int)LispDataType.Int16)
                {
                    System.Threading.Thread.Sleep(System.Convert.ToInt32(tvs[0].Value));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes text to a file. The arguments are (file encoding text), where text is either one
        /// string or a LISP list of strings. The meaning of the encoding code is left to
        /// FileSystem.WriteTextFile.
        /// </summary>
        [LispFunction("windows_writetextfile")]
        public static bool LispScWindowsWriteTextFile(ResultBuffer rb)
        {
            WriteLog("windows_writetextfile", rb);

            if (rb == null)
            {
                return false;
            }
            else
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length >= 3 && tvs[0].TypeCode == (int)LispDataType.Text && tvs[1].TypeCode == (int)LispDataType.Int16 && (tvs[2].TypeCode == (int)LispDataType.Text || tvs[2].TypeCode == (int)LispDataType.ListBegin))
                {
                    string fileName = tvs[0].Value.ToString();
                    int encoding = braraVia.Common.Convert.ToInt(tvs[1].Value);
                    string[] text = null;
                    
                    // Codes outside 0 to 4 are forced to 0, so for example 7 and -1 both behave
                    // like 0.
                    if (encoding < 0 || encoding > 4)
                        encoding = 0;

                    // A lone string is wrapped in a one-element list. Any other input, including a
                    // list, is gathered from index 2 onward by GetArrayOfStrings, and an empty
                    // result returns nil without touching the file.
                    if (tvs.Length == 3 && tvs[2].TypeCode == (int)LispDataType.Text)
                    {
                        List<string> l = new List<string>();
                        
                        l.Add(tvs[2].Value.ToString());

                        return FileSystem.WriteTextFile(fileName, encoding, l);
                    }
                    else
                    {
                        text = braraVia.AutoCAD.Convert.GetArrayOfStrings(tvs, 2);

                        if (text != null && text.Length > 0)
                            return FileSystem.WriteTextFile(fileName, encoding, text);
                        else
                            return false;
                    }
                }
                else
                    return false;
            }

        }

        /// <summary>
        /// Only when called without arguments, passes the product name and main release, joined by
        /// a space, to AcadApp.SetAcadCaption; LISP receives nil in every case.
        /// </summary>
        [LispFunction("stadtcad_product_caption")]
        public static void LispScProductCaption(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_caption", rb);

            if (rb == null)
                braraVia.AutoCAD.AcadApp.SetAcadCaption(Properties.Version.Name + " " + Properties.Version.MainRelease);
        }

        /// <summary>
        /// Reports whether a path is on the network. The path is the single string argument, or the
        /// product data path when no argument or a differently shaped one is given.
        /// </summary>
        [LispFunction("stadtcad_product_dataonnetwork")]
        public static bool LispScProductDataOnNetwork(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_dataonnetwork", rb);

            string _strPath;

            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length == 1 && tvs[0].TypeCode == (int)LispDataType.Text)
                    _strPath = tvs[0].Value.ToString();
                else
                    _strPath = ScProduct.ScProductDataPath;
            }
            else
                _strPath = ScProduct.ScProductDataPath;

            // A path starting with two backslashes, such as \\host\share, counts as network
            // without querying any drive. The length must exceed 2, so two bare backslashes do not
            // qualify.
            bool _bln = (_strPath.Length > 2 && _strPath.Substring(0, 2) == @"\\");     // UNC-Pfad testen

            if (!_bln)
            {
                System.IO.DirectoryInfo _di = new System.IO.DirectoryInfo(_strPath);
                String drive = _di.Root.FullName;

                // For all other paths the DriveInfo type decides, and only DriveType.Network
                // returns true.
                _bln = new System.IO.DriveInfo(_strPath).DriveType == System.IO.DriveType.Network;
            }

            return _bln;
        }

        /// <summary>
        /// Returns ScProduct.ScProductDb when called with no arguments; any argument gives nil.
        /// </summary>
        [LispFunction("stadtcad_product_db")]
        public static string LispScProductDb(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_db", rb);

            if (rb == null)
                return ScProduct.ScProductDb;
            else
                return null;
        }

        /// <summary>
        /// Returns the help value held by ScHelp.ScProductHelp when called with no arguments; any
        /// argument gives nil.
        /// </summary>
        [LispFunction("stadtcad_product_help")]
        public static string LispScProductHelp(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_help", rb);

            if (rb == null)
                return braraVia.Forms.ScHelp.ScProductHelp;
            else
                return null;
        }

        /// <summary>
        /// Builds a registry key path under HKEY_CURRENT_USER from the product's registry subkey.
        /// Arguments are logged but otherwise ignored.
        /// </summary>
        [LispFunction("stadtcad_product_hkcu")]
        public static string LispScProductHKCU(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_hkcu", rb);

            return @"HKEY_CURRENT_USER\" + ScProduct.ScProductReg;
        }

        /// <summary>
        /// Same as stadtcad_product_hkcu, but the key path is built under HKEY_LOCAL_MACHINE.
        /// </summary>
        [LispFunction("stadtcad_product_hklm")]
        public static string LispScProductHKLM(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_hklm", rb);

            return @"HKEY_LOCAL_MACHINE\" + ScProduct.ScProductReg;
        }

        /// <summary>
        /// Returns the product installation path, or, given one string argument, whatever
        /// ScProduct.GetDir returns for it. The key is upper-cased first, so "prg" and "PRG" give
        /// the same result. Any other argument shape falls back to the installation path.
        /// </summary>
        [LispFunction("stadtcad_product_inst")]
        public static string LispScProductInst(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_inst", rb);

            string _strInst = ScProduct.ScProductPath;

            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length == 1)
                {
                    TypedValue tv = tvs[0];

                    if (tv.TypeCode == (int)LispDataType.Text)
                        _strInst = ScProduct.GetDir(tv.Value.ToString().ToUpper());
                    else
                        return ScProduct.ScProductPath;
                }
                else
                    return ScProduct.ScProductPath;
            }

            return _strInst;
        }

        /// <summary>
        /// Returns the product name; arguments are ignored.
        /// </summary>
        [LispFunction("stadtcad_product_name")]
        public static string LispScProductName(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_name", rb);

            return Properties.Version.Name;
        }

        /// <summary>
        /// Returns the product's registry subkey without a hive prefix; arguments are ignored.
        /// </summary>
        [LispFunction("stadtcad_product_reg")]
        public static string LispScProductReg(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_reg", rb);

            return ScProduct.ScProductReg;
        }

        /// <summary>
        /// Returns the main release string; arguments are ignored.
        /// </summary>
        [LispFunction("stadtcad_product_rel")]
        public static string LispScProductRelease(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_rel", rb);

            return Properties.Version.MainRelease;
        }

        /// <summary>
        /// With no argument, returns the stored product user name. When the first argument is
        /// non-blank text, the trimmed value is stored under Extras / Allgemein-Username through
        /// ScSubKeyValueSet, and that call's result is returned as text. Any other first argument
        /// returns the Windows login name from Environment.UserName.
        /// </summary>
        [LispFunction("stadtcad_product_username")]
        public static string LispScUsername(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_username", rb);

            string _strReturnValue = Environment.UserName;

            if (rb == null)
                return ScProduct.ScUserName;
            else
            {
                TypedValue[] tvs = rb.AsArray();
                TypedValue tv = tvs[0];

                if (tv.TypeCode == (int)LispDataType.Text && tv.Value.ToString().Trim().Length > 0)
                    _strReturnValue = ScProduct.ScSubKeyValueSet("Extras", "Allgemein-Username", tv.Value.ToString().Trim()).ToString();
            }

            return _strReturnValue;
        }

        /// <summary>
        /// Returns the first line of version.dat in the PRG directory. The file name is appended
        /// directly, so GetDir must return the directory with a trailing separator. When the file
        /// is missing or empty, the default text is returned.
        /// </summary>
        [LispFunction("stadtcad_product_version")]
        public static string LispScProductVersion(ResultBuffer rb)
        {
            WriteLog("stadtcad_product_version", rb);

            if (rb == null)
            {
                string _strVersion = "unbekannt";

                string _strFile = ScProduct.GetDir("PRG") + @"version.dat";

                if (System.IO.File.Exists(_strFile))
                {
                    System.IO.StreamReader _sr = new System.IO.StreamReader(_strFile);

                    if (!_sr.EndOfStream)
                        _strVersion = _sr.ReadLine();

                    _sr.Close();
                    _sr.Dispose();
                    _sr = null;
                }

                return _strVersion;
            }
            else
                return null;
        }

        /// <summary>
        /// Reports Progress.Active when called with no arguments; any argument gives nil.
        /// </summary>
        [LispFunction("autocad_progress_active")]
        public static bool LispScAutoCADProgressActive(ResultBuffer rb)
        {
            WriteLog("autocad_progress_active", rb);

            if (rb == null)
                return braraVia.AutoCAD.Progress.Active;
            else
                return false;
        }

        /// <summary>
        /// Starts the progress display. It takes exactly a label followed by a maximum, and the
        /// maximum must arrive as a 16-bit integer. Pair it with autocad_progress_continue calls
        /// and end with autocad_progress_stop.
        /// </summary>
        [LispFunction("autocad_progress_start")]
        public static bool LispScAutoCADProgressStart(ResultBuffer rb)
        {
            WriteLog("autocad_progress_start", rb);

            if (rb == null)
                return false;
            else
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length == 2 && tvs[0].TypeCode == (int)LispDataType.Text && tvs[1].TypeCode == (int)LispDataType.Int16)
                {
                    int Maximum = System.Convert.ToInt32(tvs[1].Value);
                    string label = tvs[0].Value.ToString();
                    braraVia.AutoCAD.Progress.Start(label, Maximum);
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns the result of Progress.Continue; calling it with any argument returns nil
        /// without touching the progress display.
        /// </summary>
        [LispFunction("autocad_progress_continue")]
        public static bool LispScAutoCADProgressContinue(ResultBuffer rb)
        {
            WriteLog("autocad_progress_continue", rb);

            if (rb == null)
                return braraVia.AutoCAD.Progress.Continue();
            else
                return false;
        }

        /// <summary>
        /// Stops the progress display and returns T, but only when called with no arguments;
        /// otherwise it returns nil and leaves the display running.
        /// </summary>
        [LispFunction("autocad_progress_stop")]
        public static bool LispScAutoCADProgressStop(ResultBuffer rb)
        {
            WriteLog("autocad_progress_stop", rb);

            if (rb == null)
            {
                braraVia.AutoCAD.Progress.Stop();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Clears both the polyline error markers and the transient markers of the current
        /// document, whereas ScShowNoPolylineErrors clears only the former.
        /// </summary>
        [CommandMethod("ScRemoveMarker")]
        public static void CmdScRemoveMarker()
        {
            //Marker entfernen
            braraVia.AutoCAD.PlineErrorMarkerCollection.RemoveAll(braraVia.AutoCAD.Docs.CurrentDoc, true);
            braraVia.AutoCAD.TransientMarkers.Remove(braraVia.AutoCAD.Docs.CurrentDoc);
        }

        [CommandMethod("ScShowPolylineErrors")]
        public static void CmdScShowPolylineErrors()
        {
            PromptEntityOptions prfo = new PromptEntityOptions("\nMarkieren Sie die zu überprüfende Polylinie: ");
            // Pressing Enter without picking ends with a non-OK status, which the check below
            // treats as nothing to do.
            prfo.AllowNone = true;
            prfo.SetRejectMessage("\nIn dieser Auswahl sind nur Polylinien zulässig!");
            // With exactMatch set to true, only Polyline and Polyline2d themselves pass the
            // selection filter, not classes derived from them.
            prfo.AddAllowedClass(typeof(Polyline), true);
            prfo.AddAllowedClass(typeof(Polyline2d), true);

            PromptEntityResult per = braraVia.AutoCAD.Docs.CurrentEd.GetEntity(prfo);

            if (per.Status == PromptStatus.OK && (per.ObjectId != ObjectId.Null))
            {
                using (Transaction tr = braraVia.AutoCAD.Docs.NewTransaction)
                {
                    try
                    {
                        // The entity is opened read-only, and the Curve cast covers both allowed
                        // polyline types.
                        Curve pline = tr.GetObject(per.ObjectId, OpenMode.ForRead) as Curve;

                        if (pline != null)
                        {
                            braraVia.AutoCAD.Pline.ShowErrors(pline);
                            pline.Dispose();
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception)
                    {
                    }

                    // AutoCAD runtime errors while opening or checking are swallowed by the empty
                    // catch, so the command ends quietly and the transaction is still committed.
                    tr.Commit();
                    tr.Dispose();
                }
            }
        }

        /// <summary>
        /// Clears only the polyline error markers of the current document and leaves transient
        /// markers in place.
        /// </summary>
        [CommandMethod("ScShowNoPolylineErrors")]
        public static void CmdScShowNoPolylineErrors()
        {
            //Marker entfernen
            braraVia.AutoCAD.PlineErrorMarkerCollection.RemoveAll(braraVia.AutoCAD.Docs.CurrentDoc, true);
        }

        /// <summary>
        /// Reports ScManager.IsActive when called with no arguments; any argument gives nil.
        /// </summary>
        [LispFunction("stadtcad_manager_isactive")]
        public static bool LispScManagerIsActive(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_isactive", rb);

            if (rb == null)
                return braraVia.StadtCAD.ScManager.IsActive;
            else
                return false;
        }

        /// <summary>
        /// Reports ScManager.IsIdle when called with no arguments; any argument gives nil.
        /// </summary>
        [LispFunction("stadtcad_manager_isidle")]
        public static bool LispScManagerIsIdle(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_isidle", rb);

            if (rb == null)
                return braraVia.StadtCAD.ScManager.IsIdle;
            else
                return false;
        }

        /// <summary>
        /// Reports the ScManager.OVStarted flag when called with no arguments; any argument gives
        /// nil.
        /// </summary>
        [LispFunction("stadtcad_manager_ovisactive")]
        public static bool LispScManagerOVIsActive(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_ovisactive", rb);

            if (rb == null)
                return braraVia.StadtCAD.ScManager.OVStarted;
            else
                return false;
        }

        /// <summary>
        /// Reports the ScManager.PMStarted flag when called with no arguments; any argument gives
        /// nil.
        /// </summary>
        [LispFunction("stadtcad_manager_pmisactive")]
        public static bool LispScManagerPMIsActive(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_pmisactive", rb);

            if (rb == null)
                return braraVia.StadtCAD.ScManager.PMStarted;
            else
                return false;
        }

        /// <summary>
        /// Calls ScManager.ToTop and returns its result when called with no arguments; any argument
        /// gives nil.
        /// </summary>
        [LispFunction("stadtcad_manager_totop")]
        public static bool LispScManagerToTop(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_totop", rb);

            if (rb == null)
                return braraVia.StadtCAD.ScManager.ToTop();
            else
                return false;
        }

        /// <summary>
        /// Calls ScManager.WaitForManager and returns its result. The flag is true when no argument
        /// is given, and a single T or nil argument sets it explicitly.
        /// </summary>
        [LispFunction("stadtcad_manager_wait")]
        public static bool LispScManagerWait(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_wait", rb);

            if (rb == null)
                return braraVia.StadtCAD.ScManager.WaitForManager(true);
            else
            {
                TypedValue[] tvs = rb.AsArray();

                // T_atom maps to true and Nil to false, so (stadtcad_manager_wait nil) calls
                // WaitForManager(false). Any other single value returns nil without waiting.
                if (tvs.Length == 1 && (tvs[0].TypeCode == (int)LispDataType.T_atom || tvs[0].TypeCode == (int)LispDataType.Nil))
                    return braraVia.StadtCAD.ScManager.WaitForManager(tvs[0].TypeCode == (int)LispDataType.T_atom);
                else
                    return false;
            }
        }

        /// <summary>
        /// Calls ScManager.WaitForOV and returns its result when called with no arguments; any
        /// argument gives nil.
        /// </summary>
        [LispFunction("stadtcad_manager_waitov")]
        public static bool LispScManagerWaitOV(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_waitov", rb);

            if (rb == null)
                return braraVia.StadtCAD.ScManager.WaitForOV();
            else
                return false;
        }

        /// <summary>
        /// Calls ScManager.WaitForPM and returns its result when called with no arguments; any
        /// argument gives nil.
        /// </summary>
        [LispFunction("stadtcad_manager_waitpm")]
        public static bool LispScManagerWaitPM(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_waitpm", rb);

            if (rb == null)
                return braraVia.StadtCAD.ScManager.WaitForPM();
            else
                return false;
        }

        /// <summary>
        /// Waits for the project named by the first, string argument. An optional second argument
        /// of T or nil sets the flag passed to WaitForProject, which is true when omitted. No
        /// argument, or any other shape, returns nil.
        /// </summary>
        [LispFunction("stadtcad_manager_waitproject")]
        public static bool LispScManagerWaitProject(ResultBuffer rb)
        {
            WriteLog("stadtcad_manager_waitproject", rb);

            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();

                if (tvs.Length == 1 && tvs[0].TypeCode == (int)LispDataType.Text)
                    return braraVia.StadtCAD.ScManager.WaitForProject(tvs[0].Value.ToString(), true);
                else if (tvs.Length == 2 && tvs[0].TypeCode == (int)LispDataType.Text && (tvs[1].TypeCode == (int)LispDataType.T_atom || tvs[1].TypeCode == (int)LispDataType.Nil))
                    return braraVia.StadtCAD.ScManager.WaitForProject(tvs[0].Value.ToString(), tvs[1].TypeCode == (int)LispDataType.T_atom);
            }

            return false;
        }

        /// <summary>
        /// Draws a new polyline from an existing curve by building a PlineSegmentCollection and
        /// calling its Draw method inside one transaction. It returns the new entity's ObjectId, or
        /// nil when the argument is not a single, non-erased entity name or the object is not a
        /// Curve.
        /// </summary>
        [LispFunction("polyline_createfromcurve")]
        public static object LispScPolylineCreateFromCurve(ResultBuffer rb)
        {
            WriteLog("polyline_createfromcurve", rb);

            //Grundlegende Preufungen
            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();

                // The erased check runs before the object is opened, so GetObject is never asked
                // for an erased entity.
                if (tvs.Length == 1 && tvs[0].TypeCode == (int)LispDataType.ObjectId &&
                    !braraVia.AutoCAD.Objects.Erased((ObjectId)tvs[0].Value))
                {
                    ObjectId _objIdReturnValue = ObjectId.Null;
                    ObjectId _objIdPline = (ObjectId)tvs[0].Value;

                    using (Transaction _tr = braraVia.AutoCAD.Docs.NewTransaction)
                    {
                        Curve _plineCurve = _tr.GetObject(_objIdPline, OpenMode.ForRead) as Curve;

                        if (_plineCurve != null)
                        {
                            PlineSegmentCollection _plines = new PlineSegmentCollection(_plineCurve);
                            _objIdReturnValue = _plines.Draw(_tr);
                        }

                        // The commit keeps what Draw added; disposing a transaction without
                        // committing it aborts it and would discard the new polyline.
                        _tr.Commit();
                        _tr.Dispose();
                    }

                    // An ObjectId.Null from Draw, or a non-curve input, becomes nil, so LISP
                    // receives either a real entity name or nothing.
                    if (_objIdReturnValue != ObjectId.Null)
                        return _objIdReturnValue;
                    else
                        return null;
                }
                else
                    return null;
            }
            else
                return null;
        }
    }
}
