using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;



// Autodesk Zusatzbibliotheken
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.ApplicationServices;

// Visual Studio
using System.IO;



// braraVia Namespaces
using braraVia.Properties;
using Version = braraVia.Properties.Version;








namespace braraVia.StadtCAD
{
    using braraVia.StadtCAD;

    // Ribbon
    using Autodesk.Windows;
    using Autodesk.AutoCAD.Ribbon;

    /// <summary>
    /// Static helpers over the AutoCAD ribbon tabs. Tabs are matched by upper-casing both names, so
    /// the match ignores case.
    /// </summary>
    static public class ScRibbon
    {
        /// <summary>
        /// Uses Name, then Title, then Id. If all three are null it returns an empty string, so
        /// callers can call ToUpper on the result without a null check.
        /// </summary>
        private static string GetTabName(RibbonTab oTab)
        {
            string strTabName = "";
            if (oTab.Name != null)
                strTabName = oTab.Name;
            else
                if (oTab.Title != null)
                strTabName = oTab.Title;
            else
                    if (oTab.Id != null)
                strTabName = oTab.Id;

            return strTabName;
        }

        /// <summary>
        /// Zugriff auf aktiven Ribbon-Reiter
        /// </summary>
        static public string ActiveTab
        {
            set
            {
                RibbonControl oRibbonControl = Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl;
                // An unknown name leaves the active tab as it is, without any error.
                RibbonTab oTab = oRibbonControl.Tabs.FirstOrDefault(oItem => GetTabName(oItem).ToUpper() == value.ToUpper());
                if (oTab != null)
                    oRibbonControl.ActiveTab = oTab;
            }
            get
            {
                return GetTabName(Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl.ActiveTab);
            }
        }

        /// <summary>
        /// Returns true when the tab is already active or was found and activated. Returns false
        /// only when no tab name matches.
        /// </summary>
        static public bool Activate(string strTabName)
        {
            bool bOK = false;
            // Letter capital
            strTabName = strTabName.ToUpper();

            RibbonControl ribbonControl = Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl;
            RibbonTab oTab = ribbonControl.Tabs.FirstOrDefault(oItem => GetTabName(oItem).ToUpper() == strTabName);
            // If nothing matched, oTab is null and this comparison fails, so the else branch's
            // null check produces the false result.
            if (ribbonControl.ActiveTab.Equals(oTab))
            {
                bOK = true;
            }
            else if (oTab != null)
            {
                bOK = true;

                // A hidden tab is made visible before it is activated.
                if (oTab.IsVisible == false)
                    oTab.IsVisible = true;

                ribbonControl.ActiveTab = oTab;
            }
            return bOK;
        }

        /// <summary>
        /// Abruf der Liste mit Ribbontab-Namen
        /// </summary>
        static public List<string> GetList()
        {
            List<string> oList = new List<string>();
            RibbonControl oRibbonControl = Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl;
            foreach (RibbonTab oTab in oRibbonControl.Tabs)
                oList.Add(GetTabName(oTab));

            return oList;
        }

        /// <summary>
        /// Abruf der Liste mit Ribbontab-Namen je nach Attribut ob diese sichtbar sind oder nicht
        /// </summary>
        /// <param name="isVisible">true: gibt Liste mit sichtbaren Einträgen zurück; false: ... nicht sichtbaren Einträgen</param>
        /// <returns>Liste mit Ribbontab-Namen</returns>
        static public List<string> GetList(bool isVisible)
        {
            List<string> oList = new List<string>();
            RibbonControl oRibbonControl = Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl;
            foreach (RibbonTab oTab in oRibbonControl.Tabs)
                if (oTab.IsVisible == isVisible)
                    oList.Add(GetTabName(oTab));

            return oList;
        }

        /// <summary>
        /// Fragt ob ein Ribbontab mit diesem Namen im Ribbon vorhanden ist
        /// </summary>
        /// <param name="strTabName">Name des abzufragenden Ribbontabs</param>
        /// <returns>true: ist Element</returns>
        static public bool OnRibbonControl(string strTabName)
        {
            // Upper-casing both sides gives the same case-insensitive match that Activate and
            // ActiveTab use.
            strTabName = strTabName.ToUpper();
            RibbonControl oRibbonControl = Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl;
            return oRibbonControl.Tabs.Any(oItem => GetTabName(oItem).ToUpper() == strTabName);
        }

    }// end class ScRibbon





    /// <summary>
    /// Paths and group names of the customization files, plus changes to the current workspace's
    /// ribbon tabs.
    /// </summary>
    static public class ScMenu
    {
        /// <summary>
        /// Sichert die Haupt-CUI und lädt sie neu
        /// </summary>
        /// <param name="oAcadCust">die zu sichernde und nachzuladende Hauptdatei</param>
        /// <param name="sWS">Name des danach zu aktivierenden Arbeitsbereichs</param>
        private static void SaveMainCUI(Autodesk.AutoCAD.Customization.CustomizationSection oAcadCust, string sWS)
        {
            // CUI speichern
            oAcadCust.Save();

            // The file is saved before the reload is queued, so the reload reads what was just
            // written.
            string sMenuFile = oAcadCust.CUIFileName;
            // The current FILEDIA and CMDECHO values are captured before being set to 0, so the
            // queued commands can restore them.
            object oFiledia = Application.GetSystemVariable("FILEDIA");
            Application.SetSystemVariable("FILEDIA", 0);
            object oCmdEcho = Application.GetSystemVariable("CMDECHO");
            Application.SetSystemVariable("CMDECHO", 0);
            Document oDoc = Application.DocumentManager.MdiActiveDocument;
            // SendStringToExecute only queues the text, so these commands run in this order after
            // the current command ends. The group is unloaded by name and then reloaded from the
            // file path.
            oDoc.SendStringToExecute("_CUIUNLOAD " + oAcadCust.MenuGroupName + " ", false, false, false);
            // The text after the path types FILEDIA as a new command with the saved value. Each
            // trailing space acts as Enter.
            oDoc.SendStringToExecute("_CUILOAD \"" + sMenuFile + "\" FILEDIA " + oFiledia.ToString() + " ", false, false, false);
            string strWScurrentCmd = "WSCURRENT " + sWS + "\n";
            oDoc.SendStringToExecute(strWScurrentCmd, false, false, false);
            // CMDECHO is restored last, so echo stays off while the earlier queued commands run.
            oDoc.SendStringToExecute("CMDECHO " + oCmdEcho.ToString() + " ", false, false, false);
        }



        /// <summary>
        /// Die Extensions für die Menu-Customizationsdateien je ACAD-Version
        /// </summary>
        public static string Extension
        {
            get
            {
                // Takes the first four characters and parses them with the invariant culture, so
                // the "." is read as a decimal point under a German locale. For example, "16.1"
                // gives 16.1 and ".cui", while "18.0" gives ".cuix".
                string acVer = Application.GetSystemVariable("ACADVER").ToString().Substring(0, 4); // abschneiden len(".1") im Main CUI  steht z.B. "16.1" drinnen
                double iAcVer = System.Convert.ToDouble(acVer, CultureInfo.InvariantCulture);
                return iAcVer < 18 ? ".cui" : ".cuix";
            }
        }

        /// <summary>
        /// Name des aktuelles Customization-files mit Extension
        /// </summary>
        public static string MainMenuFile
        {
            get
            {
                // The extension is appended because MENUNAME is used here as a name without one.
                return Application.GetSystemVariable("MENUNAME").ToString() + ScMenu.Extension;
            }
        }
        public static string ProductMenuFile
        {
            get
            {
                // Prod-Path holen
                string strDirMNU = ScProduct.GetDir("MNU");

                // Menuname holen
                string strMenuFile = Version.Name + ScMenu.Extension;
                // No separator is inserted, so the directory from ScProduct.GetDir must already
                // end with one.
                return strDirMNU + strMenuFile;
            }
        }

        /// <summary>
        /// Name der Product-Menugroup
        /// </summary>
        public static string ProductMenuGroupName
        {
            get
            {
                // Upper-cased, and ReAppendRibbons compares it against upper-cased MenuGroup
                // values.
                return Version.Name.ToUpper();
            }
        }


        /// <summary>
        /// Bestehenden "StadtCAD"-RebbonTabs aktivieren, vor das "Layout"-Ribbonraster setzen!
        /// </summary>
        /// <returns>bool</returns>
        static public bool AppendLayoutGroup()
        {
            bool isOK = false;
            if (ScMenuExtension.IsInit)
            {
                try
                {
                    RibbonControl rLib = ComponentManager.Ribbon;
                    RibbonTabCollection rltabs = rLib.Tabs;
                    RibbonTab rlStadtCADTab = rLib.FindTab("STADTCAD.MFL_STADTCAD");
                    if (rlStadtCADTab != null)
                    {

                        // Panels are filled only once a tab has been active. Switching to the tab
                        // and straight back fills them without changing the visible tab.
                        if (rlStadtCADTab.Panels.Count == 0)
                        {
                            // Activate the tab to create the panel controls.  We will
                            // undo the tab state below
                            RibbonTab rOldTab = rLib.ActiveTab;
                            rLib.ActiveTab = rlStadtCADTab;
                            rLib.ActiveTab = rOldTab;
                        }
                        RibbonPanel rLayoutPanel = rlStadtCADTab.FindPanel("MFG_LAYOUT");
                        if (rLayoutPanel != null)
                        {
                            // The tab IDs are tried in this order, and the first one found is
                            // used.
                            RibbonTab rLayout = null;
                            // # Reference the "Layout" tab
                            rLayout = rLib.FindTab("ACAD.RBN_LayoutTools");
                            // !=null -> CITCAD2010 64bit
                            if (rLayout == null) rLayout = rLib.FindTab("CIVIL.RBN_LayoutTools");
                            // !=null -> CIT2010/2011/2012
                            if (rLayout == null) rLayout = rLib.FindTab("CIVIL.ID_Civil3DOutput");
                            // !=null -> CITCAD2013/2014 64bit
                            if (rLayout == null) rLayout = rLib.FindTab("ACAD.ID_TabOutput");

                            if (rLayout != null)
                            {
                                RibbonPanelCollection rlpanels = rLayout.Panels;
                                // Activate the tab to create the panel controls.  We will undo the tab state below
                                if (rlpanels.Count == 0)
                                {
                                    RibbonTab rOldTab = rLib.ActiveTab;
                                    rLib.ActiveTab = rLayout;
                                    rLib.ActiveTab = rOldTab;
                                }
                                // The Contains check keeps repeated calls from adding the same
                                // panel twice.
                                if (!rlpanels.Contains(rLayoutPanel))
                                    rlpanels.Add(rLayoutPanel);
                                isOK = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    String msg = e.Message; // just to have something to debug.
                }
            }
            else
            {
                // The chained assignment sets the flag and also returns true.
                isOK = ScMenuExtension.AppendLayoutBatch = true; // neuen Befehl parallel starten
            }
            return isOK;
        }



        /// <summary>
        /// Bestehenden "StadtCAD"-RebbonTabs von aktueller WS entfernen und neues CUIX-file aktivieren
        /// </summary>
        /// <returns>bool</returns>
        static public bool ReAppendRibbons()
        {
            bool isOK = false;
            if (ScMenuExtension.IsInit)
            {
                try
                {
                    string strMenuGroupName = ScMenu.ProductMenuGroupName.ToUpper();

                    string strWSCURRENT = Application.GetSystemVariable("WSCURRENT").ToString();

                    // Step: AutoCAD-CUI öffnen
                    //----------------------------
                    CustomizationSection oAcadCui = new CustomizationSection(ScMenu.MainMenuFile);
                    int nWSIndex = oAcadCui.Workspaces.IndexOfWorkspaceName(strWSCURRENT);
                    // If the current workspace is not in the main CUI, the method returns before
                    // anything is modified.
                    if (nWSIndex < 0) return false;

                    // Step: WorkspaceRibbonTabCollection der WS besorgen - speziell auch StadtCAD-Tabs
                    //----------------------------------------------------------------------
                    Workspace oWorkspace = oAcadCui.Workspaces[nWSIndex];
                    WSRibbonRoot oWSRibbonRoot = oWorkspace.WorkspaceRibbonRoot;

                    WorkspaceRibbonTabCollection oWSRibbonTabCollection = oWSRibbonRoot.WorkspaceTabs;

                    List<Autodesk.AutoCAD.Customization.WSRibbonTabSourceReference> wrc = new List<Autodesk.AutoCAD.Customization.WSRibbonTabSourceReference>();

                    // References are collected first and removed afterwards, because removing
                    // inside the foreach would change the collection being enumerated.
                    foreach (var item in oWSRibbonTabCollection)
                    {
                        var oItem = (Autodesk.AutoCAD.Customization.WSRibbonTabSourceReference)item;
                        if (oItem.MenuGroup.ToUpper() == strMenuGroupName) wrc.Add(oItem);
                    }
                    // Step: löschen dieser WSRibbonTabSourceReference
                    //------------------------------------------------
                    if (wrc.Count > 0)
                    {
                        foreach (var oItem in wrc)
                        {
                            oWSRibbonTabCollection.Remove(oItem);
                        }
                    }
                    // The list is emptied so it can be reused for the references to insert.
                    wrc.Clear();

                    // Step: alle AutoCAD Menugroup.Ribbonroot.TabSources sammeln, die DefaultDisplay = Show haben
                    //-----------------------------------------------------------------------
                    CustomizationSection oProdCui = new CustomizationSection(ScMenu.ProductMenuFile, strMenuGroupName);
                    RibbonTabSourceCollection oRibbonTabSourceCollection = oProdCui.MenuGroup.RibbonRoot.RibbonTabSources;

                    foreach (Autodesk.AutoCAD.Customization.RibbonTabSource item in oRibbonTabSourceCollection)
                    {
                        if (item.DefaultDisplay == Autodesk.AutoCAD.Customization.DefaultDisplay.Show)
                        {
                            // Dann den WorkspaceRibbonTabCollectionden zufügen
                            wrc.Add(WSRibbonTabSourceReference.Create(item));
                        }
                    }
                    // Step: Einfügen der WSRibbonTabSourceReference
                    //----------------------------------------------
                    if (wrc.Count > 0)
                    {
                        foreach (var oItem in wrc)
                        {
                            // And the popup initialization requires a parent object of RibbonRoot
                            oItem.SetParent(oWSRibbonRoot);
                            oWSRibbonTabCollection.Add(oItem);
                        }
                        // The result is true only when at least one tab was inserted. Removals
                        // alone still get saved below but return false.
                        isOK = true;
                    }
                    if (oAcadCui.IsModified)
                        SaveMainCUI(oAcadCui, strWSCURRENT);
                }
                catch (Exception e)
                {
                    String msg = e.Message; // just to have something to debug.
                }
            }
            else
            {
                isOK = ScMenuExtension.ReAppendTabs = true;
            }

            return isOK;
        }




    } // end class
}
