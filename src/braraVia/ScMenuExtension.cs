/*
 * Exposes the product's menu and ribbon handling to AutoCAD as commands and LISP functions.
 * Ribbons are used only when ACADVER is 18 or higher; then Initialize hooks the application's Idle
 * event once. ScMenu's AppendLayoutGroup and ReAppendRibbons do nothing but set AppendLayoutBatch
 * or ReAppendTabs while IsInit is false, so requests made during loading are replayed on the first
 * idle. Each LISP function logs its call through ScError.AddLisp. With ribbons off, or with
 * arguments it does not accept, it returns nil or false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Forms;


using braraVia.StadtCAD;
using braraVia.Properties;
using Version = braraVia.Properties.Version;



namespace braraVia
{

    public class ScMenuExtension : IExtensionApplication
    {
        /// <summary>
        /// Stays false until the first idle, and ScMenu consults it to choose between running a
        /// ribbon change and deferring it.
        /// </summary>
        internal static bool IsInit = false;
        internal static bool AppendLayoutBatch = false;
        internal static bool ReAppendTabs = false;

        internal static bool _UseRibbons
        {
            // Parses the first four characters of ACADVER with the invariant culture, so a value
            // beginning "17.2" gives 17.2 and disables ribbons. ScMenu.Extension switches from
            // .cui to .cuix at the same threshold.
            get { return Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("ACADVER").ToString().Substring(0, 4), CultureInfo.InvariantCulture) >= 18; }
        }

        #region Helper

        static void WriteLog(string strLisp, ResultBuffer rb)
        {
            // A call without arguments is logged with the text "<leer>".
            ScError.AddLisp(strLisp, rb == null ? "<leer>" : rb.ToString());
        }

        #endregion // Helper







        #region IExtensionApplication Members

        public void Initialize()
        {
            Editor oEditor = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            oEditor.WriteMessage("\n" + Version.Name + "-Menüfunktionen werden geladen...");

            if (_UseRibbons)
                Autodesk.AutoCAD.ApplicationServices.Application.Idle += OnIdle;
        }
        void OnIdle(System.Object sender, EventArgs e)
        {
            // IsInit must be set before the ScMenu calls below. Otherwise they would only set the
            // deferral flags again instead of doing the work.
            IsInit = true;
            // Unsubscribing here makes the replay run on the first idle only.
            Autodesk.AutoCAD.ApplicationServices.Application.Idle -= OnIdle;

            if (ReAppendTabs)
                ScMenu.ReAppendRibbons();
            if (AppendLayoutBatch)
                ScMenu.AppendLayoutGroup();


            // The flags are cleared after the replay, so they hold only requests made before
            // initialisation.
            ReAppendTabs = false;
            AppendLayoutBatch = false;
        }
        public void Terminate()
        {
            // Event unbedingt wieder entfernen (erst hier, in der DLL soll der Event auch nur 1 x reagieren).
            if (_UseRibbons)
                Autodesk.AutoCAD.ApplicationServices.Application.Idle -= OnIdle;
        }

        #endregion // IExtensionApplication Members



        #region CommandMethods

        /// <summary>
        /// Befehl zum Test
        /// </summary>
        [CommandMethod("TestMenu")]
        public static void TestMenu()
        {
        }


        [CommandMethod("ScRibbonLayout")]
        public static void CmdScRibbonLayout()
        {
            // Passing null takes the no-argument path, the only one that appends the layout panel.
            LispScMenuRibbonLayout(null);
        }
        /// <summary>
        /// Befehl zum Test der Ribbon-Reiter im Addin
        /// </summary>
        [CommandMethod("ScRibbons")]
        public static void CmdScRibbons()
        {
            if (_UseRibbons)
            {
                // The ribbon tabs are rebuilt before the layout panel is moved into the layout
                // tab.
                ScMenu.ReAppendRibbons();
                ScMenu.AppendLayoutGroup();
            }
        }

        #endregion // CommandMethods



        #region Lisp Commands

        [LispFunction("stadtcad_menu_menugroup")]
        public static string LispScMenuGroup(ResultBuffer rb)
        {
            WriteLog("stadtcad_menu_menugroup", rb);

            // Any argument makes the LISP call return nil.
            if (rb == null)
                return ScMenu.ProductMenuGroupName;
            else
                return null;
        }

        [LispFunction("stadtcad_menu_file")]
        public static string LispScMenuFile(ResultBuffer rb)
        {
            WriteLog("stadtcad_menu_file", rb);

            if (rb == null)
                return ScMenu.ProductMenuFile;
            else
                return null;
        }



        [LispFunction("stadtcad_menu_ribbon_activetab")]
        public static string LispScMenuRibbonActiveTab(ResultBuffer rb)
        {
            WriteLog("stadtcad_menu_ribbon_activetab", rb);

            string strAct = null;
            if (_UseRibbons)
            {
                TypedValue[] rtvs = null;
                if (rb == null)
                {   // ohne Argument holt man Reiterbezeichnung
                    strAct = ScRibbon.ActiveTab;
                }
                else
                {   // mit String weist man einen Reiter zu
                    rtvs = rb.AsArray();
                    // Only a single text argument is accepted; other arguments return nil.
                    if (rtvs.Length == 1 && rtvs[0].TypeCode == (int)LispDataType.Text)
                    {
                        strAct = rtvs[0].Value.ToString();
                        // An empty string selects the tab named after the product.
                        strAct = (strAct != "") ? strAct : Version.Name;
                        // Activate matches tab names case-insensitively and makes a hidden tab
                        // visible. If no tab matches, nil is returned.
                        strAct = (ScRibbon.Activate(strAct)) ? strAct : null;
                    }
                }
            }
            return strAct;
        }



        [LispFunction("stadtcad_menu_ribbon_layout")]
        public static bool LispScMenuRibbonLayout(ResultBuffer rb)
        {
            WriteLog("stadtcad_menu_ribbon_layout", rb);

            // Returns true also while loading, because AppendLayoutGroup then only schedules the
            // work and reports success.
            if (rb == null && _UseRibbons)
                return ScMenu.AppendLayoutGroup();
            else
                return false;
        }

        [LispFunction("stadtcad_menu_ribbons_list")]
        public static ResultBuffer LispScMenuRibbonsList(ResultBuffer rb)
        {
            WriteLog("stadtcad_menu_ribbons_list", rb);

            int nText = (int)LispDataType.Text;

            if (!_UseRibbons)
                return null;

            // Tab names come from a tab's Name, else its Title, else its Id, else an empty string.
            if (rb == null)
            {
                // ohne Argument holt man volle Liste
                List<string> sList = ScRibbon.GetList();
                if (sList.Count > 0)
                {
                    ResultBuffer rbRes = new ResultBuffer();
                    sList.ForEach((string strName) => rbRes.Add(new TypedValue(nText, strName)));
                    return rbRes;
                }
                return null;
            }

            // T lists the visible tabs and nil the hidden ones, since GetList(bool) compares
            // against IsVisible.
            TypedValue[] rtvs = rb.AsArray();
            // mit Bool holt man online/offline
            if (rtvs.Length == 1 && (rtvs[0].TypeCode == (int)LispDataType.T_atom || rtvs[0].TypeCode == (int)LispDataType.Nil))
            {
                bool isOnline = rtvs[0].TypeCode == (int)LispDataType.T_atom ? true : false;
                List<string> sList = ScRibbon.GetList(isOnline);
                // An empty name list is returned as nil rather than as an empty buffer.
                if (sList.Count > 0)
                {
                    ResultBuffer rbRes = new ResultBuffer();
                    sList.ForEach((string strName) => rbRes.Add(new TypedValue(nText, strName)));
                    return rbRes;
                }
                return null;
            }
            return null;
        }



        [LispFunction("stadtcad_menu_ribbons_regen")]
        public static bool LispScMenuRibbonsRegen(ResultBuffer rb)
        {
            WriteLog("stadtcad_menu_ribbons_regen", rb);

            // ReAppendRibbons removes the current workspace's tabs from the product menu group and
            // re-adds the product CUI tabs whose DefaultDisplay is Show. It then saves and reloads
            // the main CUI if it changed. It returns true when tabs were added or the work was
            // deferred.
            if (rb == null && _UseRibbons)
                return ScMenu.ReAppendRibbons();

            return false;
        }

        #endregion // Lisp Commands
    }
}
