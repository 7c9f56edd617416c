/*
 * Exposes AutoLISP functions and AutoCAD commands for layer-theme templates and for registering
 * this assembly. The LISP functions list the theme names stored in an XML file, export a theme to
 * such a file, and import a file as a new theme in the current drawing. Each LISP entry point
 * first logs its name and arguments through WriteLog, then checks the count and types of the
 * result buffer. On any mismatch it returns nil or false instead of throwing. The real work is
 * handed to ScLTMExportFile.GetNames, Template.Export and Template.Import, and import runs under a
 * document lock because it writes to the current database.
 */
using System;
using braraVia.AutoCAD;
using braraVia.StadtCAD;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.ScLTM.XML;
using System.IO;
using System.Collections.Generic;
using braraVia.Properties;
using Version = braraVia.Properties.Version;

namespace braraVia.ScLTM
{
    /// <summary>
    /// Interface zwischen AutoCAD und .Net Modul.
    /// 
    /// Die meisten Methoden sind zur Aufrufe direkt von AutoCAD, die
    /// aber Funktionalitäten aus dieser .Net Assembly verwenden.
    /// </summary>
    public class AcadInterface : IExtensionApplication
    {
        #region LISP functions

        /// <summary>
        /// LISP ltm_import_getnames(strFileName)
        /// 
        /// strFileName: string
        /// </summary>
        /// <param name="rb">Lisp command Paramter</param>
        [LispFunction("ltm_import_getnames")]
        public static ResultBuffer LispScLTMGetNames(ResultBuffer rb)
        {
            // Logging comes before validation, so calls with wrong arguments are recorded as well.
            WriteLog("ltm_import_getnames", rb);

            if (rb != null)
            {
                TypedValue[] rbItems = rb.AsArray();
                // Exactly one text argument naming an existing file is accepted; any other shape,
                // or a missing file, returns nil to LISP.
                if (rbItems.Length == 1 &&
                    rbItems[0].TypeCode == (int)LispDataType.Text &&
                    File.Exists(rbItems[0].Value.ToString()))
                {
                    string strFileName = rbItems[0].Value.ToString();
                    List<string> names = braraVia.ScLTM.XML.ScLTMExportFile.GetNames(strFileName);
                    // A null or empty name list also returns nil, so LISP cannot tell a file
                    // without themes from bad input.
                    if (names != null && names.Count > 0)
                    {
                        ResultBuffer resultList = new ResultBuffer();
                        // Each name becomes its own Text item, so LISP receives a flat list of
                        // strings in the order GetNames returned them.
                        foreach (string name in names)
                            resultList.Add(new TypedValue((int)LispDataType.Text, name));
                        return resultList;
                    }
                    else return null;
                }
                else return null;
            }
            else return null;
        }


        /// <summary>
        /// LISP ltm_export_template(nSourceTheme, path)
        /// 
        /// Exports named theme and saves xml in path location
        /// </summary>
        [LispFunction("ltm_export_template")]
        public static bool LispScLTMExportTemplate(ResultBuffer rb)
        {
            WriteLog("ltm_export_template", rb);

            if (rb != null)
            {
                TypedValue[] rbItems = rb.AsArray();
                // Two arguments are expected: the source theme, given as a theme name or as an
                // entity name, and the target path as text.
                if (rbItems.Length == 2 &&
                    (rbItems[0].TypeCode == (int)LispDataType.Text ||
                    rbItems[0].TypeCode == (int)LispDataType.ObjectId) &&
                    rbItems[1].TypeCode == (int)LispDataType.Text)
                {

                    string strTemplate = rbItems[1].Value.ToString();

                    ObjectId nSource = ObjectId.Null;

                    // A text argument is resolved through LayerThemesManager.GetTheme. An ObjectId
                    // is accepted only if its class is AcDbDictionary; any other object leaves
                    // nSource null and the call returns false.
                    if (rbItems[0].TypeCode == (int)LispDataType.Text)
                        nSource = LayerThemesManager.GetTheme(rbItems[0].Value.ToString(), null, null);
                    else if (((ObjectId)rbItems[0].Value).ObjectClass.Name == "AcDbDictionary")
                        nSource = (ObjectId)rbItems[0].Value;

                    // Passes on the result of Template.Export, which is true only if the XML file
                    // exists after writing.
                    if (nSource != ObjectId.Null)
                        return Template.Export(nSource, strTemplate);

                    else return false;
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// LISP ltm_import_template(strFileName, strNewName [, strSourceName])
        /// </summary>
        /// <param name="rb">Lisp command Paramter</param>
        [LispFunction("ltm_import_template")]
        public static object LispScLTMImportTemplate(ResultBuffer rb)
        {
            WriteLog("ltm_import_template", rb);

            if (rb != null)
            {
                TypedValue[] rbItems = rb.AsArray();

                // Takes two or three text arguments: the template path, the new theme name, and
                // optionally the theme to pick from a file that holds several.
                if ((rbItems.Length == 2 || rbItems.Length == 3) &&
                    rbItems[0].TypeCode == (int)LispDataType.Text &&
                    rbItems[1].TypeCode == (int)LispDataType.Text &&
                    (rbItems.Length == 2 || rbItems[2].TypeCode == (int)LispDataType.Text))
                {
                    string strTemplate = rbItems[0].Value.ToString();
                    string strNewName = rbItems[1].Value.ToString();
                    ObjectId nTheme;

                    // Import writes into the current drawing's database, so the document stays
                    // locked for that call; the lock is released before the result is checked.
                    using (Docs.CurrentDoc.LockDocument())
                    {
                        if (rbItems.Length == 2) nTheme = Template.Import(strTemplate, strNewName);
                        else nTheme = Template.Import(strTemplate, strNewName, rbItems[2].Value.ToString());
                    }

                    // The new theme dictionary's id goes back as an entity name. A null id, for
                    // example when the name already exists, becomes nil.
                    if (nTheme != ObjectId.Null) return nTheme;
                    else return null;
                }
                else return null;
            }
            else return null;
        }
        #endregion LISP functions

        /// <summary>
        /// LoadIntern-Eintrag. Wird bei jedem Start der LTM Autoload Assembly ausgeführt
        /// </summary>
        public void Initialize()
        {
            // Requires an active document when the assembly loads, since the message is written to
            // its editor.
            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + Version.Name + "-Layerthemen-Manager wird geladen...");
        }

        public void Terminate()
        {
        }

        /// <summary>
        /// Records a LISP call through ScError.AddLisp and substitutes "&lt;leer&gt;" when no
        /// arguments were passed.
        /// </summary>
        private static void WriteLog(string strLisp, ResultBuffer rb)
        {
            ScError.AddLisp(strLisp, rb == null ? "<leer>" : rb.ToString());
        }

        /// <summary>
        /// Interner Test
        /// </summary>
        [CommandMethod("LTMTest")]
        public static void CmdTestLTM()
        {
        }


        #region Register Functions


        /// <summary>
        /// Aufruf unmittelbar von AutoLisp
        /// </summary>
        [CommandMethod("ScLTMRegister", CommandFlags.NoHistory)]
        public static void CmdScDllRegister()
        {
            // The assembly containing this class is what gets registered or unregistered.
            ScAssembly.DllRegister(System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Aufruf unmittelbar von AutoLisp
        /// </summary>
        [CommandMethod("ScLTMUnRegister", CommandFlags.NoHistory)]
        public static void CmdScDllUnRegister()
        {
            ScAssembly.DllUnRegister(System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Lisp-Function Register ScLTM.dll
        /// 
        /// ltm_register()
        /// </summary>
        /// <param name="rb">no parameter</param>
        [LispFunction("ltm_register")]
        public static void LispScDllRegister(ResultBuffer rb)
        {
            // The LISP wrappers ignore their argument and run the matching command method.
            CmdScDllRegister();
        }

        /// <summary>
        /// Lisp-Function Unregister ScLTM.dll
        /// 
        /// ltm_unregister()
        /// </summary>
        /// <param name="rb">no parameter</param>
        [LispFunction("ltm_unregister")]
        public static void LispScDllUnRegister(ResultBuffer rb)
        {
            CmdScDllUnRegister();
        }

        #endregion


    }
}
