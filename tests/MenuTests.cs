/*
 * Runs the menu and ribbon Lisp functions and commands in host processes, each host with its own
 * copy of the main menu file, then checks the results and the saved file. ProductData supplies the
 * product folder, and its menu file is loaded with _CUILOAD before the functions that need the
 * product tab. The tests after the rule marker call the customization, ribbon and host classes in
 * this process instead. The two of these that change menu groups or system variables set them back
 * in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.Windows;
using braraVia;
using braraVia.StadtCAD;
using Xunit;

namespace StadtCAD.Tests
{
    /// <summary>Menus and ribbons (007) as AcadHost runs them, each host with its own copy of AutoCAD's main menu file.</summary>
    public class MenuTests
    {
        /// <summary>
        /// All tabs of the copied main menu, in order, written as the Lisp list the functions
        /// print.
        /// </summary>
        const string AllTabs = "(\"Start\" \"Einfügen\" \"Beschriften\" \"Parametrisch\" \"Ansicht\" \"Ausgabe\" \"Zusammenarbeiten\")";

        // acad.cuix in the host's folder is its main menu file (MENUNAME), which the ribbon jobs edit
        static Host NewHost()
        {
            Host h = new Host();
            File.Copy(Path.Combine(Host.Bin, "data", "Support", "acad.cuix"), h.PathOf("acad.cuix"));
            return h;
        }
        // the results of the Lisp calls (the commands print nothing)
        static string[] Lisp(Host h, params string[] lines) { return h.Results(null, null, lines).Where(r => r != null).ToArray(); }
        /// <summary>
        /// Builds the command that loads the product's menu file from the given product folder.
        /// </summary>
        static string CuiLoad(ProductData d) { return "_CUILOAD \"" + Path.Combine(d.Dir, "MNU", "StadtCAD.cuix") + "\""; }

        [Fact]
        public void StartLoadsTheMenuFunctionsAndTestMenuRuns()
        {
            // The output must show the load message and neither an error nor an unknown command.
            string strOut = NewHost().Run(null, null, "TestMenu");
            Assert.Contains("StadtCAD-Menüfunktionen werden geladen...", strOut);
            Assert.DoesNotContain("Fehler", strOut);
            Assert.DoesNotContain("Unbekannter Befehl", strOut);
        }

        [Fact]
        public void MenuGroupIsTheProductNameInCapitals()
        {
            // Any argument makes the function return nil.
            Assert.Equal(new[] { "\"STADTCAD\"", "nil" }, Lisp(NewHost(), "(stadtcad_menu_menugroup)", "(stadtcad_menu_menugroup 1)"));
        }

        [Fact]
        public void MenuFileIsTheProductsCuix()
        {
            // GetDir returns the folder with its closing separator, since the file name is
            // appended directly.
            Assert.Equal(new[] { "\"" + ScProduct.GetDir("MNU") + "StadtCAD.cuix\"" }, Lisp(NewHost(), "(stadtcad_menu_file)"));
        }

        [Fact]
        public void ActiveTabIsReadAndSet()
        {
            // A name is matched without regard to case, and setting it returns the name as given;
            // reading it back gives the tab's own spelling. Unknown and empty names return nil.
            // After "Parametrisch" is activated, only "Zusammenarbeiten" is left hidden.
            Assert.Equal(new[] { "\"Start\"", "\"ausgabe\"", "\"Ausgabe\"", "nil", "nil", "\"Parametrisch\"", "\"Zusammenarbeiten\"" },
                Lisp(NewHost(), "(stadtcad_menu_ribbon_activetab)", "(stadtcad_menu_ribbon_activetab \"ausgabe\")", "(stadtcad_menu_ribbon_activetab)",
                    "(stadtcad_menu_ribbon_activetab \"Fehlt\")", "(stadtcad_menu_ribbon_activetab \"\")",
                    // a hidden tab is shown when it is activated
                    "(stadtcad_menu_ribbon_activetab \"Parametrisch\")", "(stadtcad_menu_ribbons_list nil)"));
        }

        [Fact]
        public void ListsAllVisibleOrHiddenTabs()
        {
            // No argument lists all tabs, T the five visible ones and nil the two hidden ones. Any
            // other argument returns nil.
            Assert.Equal(new[] { AllTabs, "(\"Start\" \"Einfügen\" \"Beschriften\" \"Ansicht\" \"Ausgabe\")", "(\"Parametrisch\" \"Zusammenarbeiten\")", "nil" },
                Lisp(NewHost(), "(stadtcad_menu_ribbons_list)", "(stadtcad_menu_ribbons_list T)", "(stadtcad_menu_ribbons_list nil)", "(stadtcad_menu_ribbons_list \"x\")"));
        }

        [Fact]
        public void RegenPutsTheProductTabIntoTheWorkspaceAndReloadsTheMainMenu()
        {
            using (ProductData d = new ProductData())
            {
                Host h = NewHost();
                // Loading the menu alone does not change the list. Regen returns T on both calls
                // and puts the product tab last among the visible tabs. The empty name now returns
                // the product tab, where without it the call returned nil, and an argument makes
                // regen return nil.
                Assert.Equal(new[] { AllTabs, "T", "T", "(\"Start\" \"Einfügen\" \"Beschriften\" \"Ansicht\" \"Ausgabe\" \"StadtCAD\")", "\"StadtCAD\"", "nil" },
                    Lisp(h, CuiLoad(d), "(stadtcad_menu_ribbons_list)", "(stadtcad_menu_ribbons_regen)", "(stadtcad_menu_ribbons_regen)",
                        "(stadtcad_menu_ribbons_list T)", "(stadtcad_menu_ribbon_activetab \"\")", "(stadtcad_menu_ribbons_regen 1)"));
                // the main menu file keeps the product's file as partial file and its tab, once, in the workspace
                CustomizationSection oCui = new CustomizationSection(h.PathOf("acad.cuix"));
                // The tab is referenced once, although regen ran twice.
                Assert.Single(oCui.Workspaces[0].WorkspaceRibbonRoot.WorkspaceTabs, r => r.MenuGroup == "STADTCAD" && r.TabId == "MFL_STADTCAD");
                // The product's file is the only partial file.
                Assert.Equal(new[] { Path.Combine(d.Dir, "MNU", "StadtCAD.cuix") }, oCui.PartialCuiFiles);
            }
        }

        [Fact]
        public void LayoutNeedsTheProductTab()
        {
            // Layout returns nil before regen has put the product tab in place and T after it; an
            // argument gives nil.
            using (ProductData d = new ProductData())
                Assert.Equal(new[] { "nil", "T", "T", "nil" }, Lisp(NewHost(), "(stadtcad_menu_ribbon_layout)", CuiLoad(d), "(stadtcad_menu_ribbons_regen)",
                    "(stadtcad_menu_ribbon_layout)", "(stadtcad_menu_ribbon_layout 1)"));
        }

        [Fact]
        public void CommandsScRibbonsAndScRibbonLayout()
        {
            using (ProductData d = new ProductData())
            {
                Host h = NewHost();
                // Run is used to get the whole output, whose last line is the Lisp list ending
                // with the product tab.
                string strOut = h.Run(null, null, CuiLoad(d), "ScRibbons", "ScRibbonLayout", "(stadtcad_menu_ribbons_list T)");
                Assert.EndsWith("\"Ausgabe\" \"StadtCAD\")", strOut.Trim());
                Assert.DoesNotContain("Fehler", strOut);
                // The commands saved the product tab into the host's main menu file.
                Assert.Contains("MFL_STADTCAD", File.ReadAllText(h.PathOf("acad.cuix")));
            }
        }

        // ---------- the rules they rest on ----------

        [Fact]
        public void RibbonShowsTheWorkspaceTabsOfTheLoadedMenusAndLayoutWaitsForIdle()
        {
            string strMain = Path.Combine(Path.GetTempPath(), "scmnu_" + Guid.NewGuid().ToString("N") + ".cuix");
            string strProduct = Path.Combine(Host.Bin, "data", "MNU", "StadtCAD.cuix");
            File.Copy(Path.Combine(Host.Bin, "data", "Support", "acad.cuix"), strMain);
            CustomizationSection oCui = new CustomizationSection(strMain);
            // A temporary copy of the main menu gets the product's first ribbon tab added to its
            // first workspace.
            oCui.Workspaces[0].WorkspaceRibbonRoot.WorkspaceTabs.Add(WSRibbonTabSourceReference.Create(new CustomizationSection(strProduct).MenuGroup.RibbonRoot.RibbonTabSources[0]));
            // Save returns true and clears IsModified.
            Assert.True(oCui.IsModified && oCui.Save() && !oCui.IsModified);
            // A document is added only if none is active, and only that document is closed at the
            // end.
            Document oDoc = Application.DocumentManager.MdiActiveDocument == null ? Application.DocumentManager.Add("acad.dwt") : null;
            var oGroups = Application.MenuGroups;
            // The shipped main menu is remembered so the finally block can load it again.
            string strShipped = oGroups.Item("ACAD").MenuFileName;
            try
            {
                oGroups.Item("ACAD").Unload();
                // Unloading the main menu removes every ribbon tab.
                Assert.Empty(ComponentManager.Ribbon.Tabs);
                oGroups.Load(strMain, true);
                // The workspace now refers to the product tab, but until the product's menu group
                // is loaded that tab is not shown.
                Assert.Null(ComponentManager.Ribbon.FindTab("STADTCAD.MFL_STADTCAD"));
                oGroups.Load(strProduct);
                Assert.Same(ComponentManager.Ribbon, Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl);
                // Once the product's menu is loaded, its tab is shown together with the layout
                // panel.
                Assert.NotNull(ComponentManager.Ribbon.FindTab("STADTCAD.MFL_STADTCAD").FindPanel("MFG_LAYOUT"));
                // before AutoCAD is idle the layout panel waits; then it is added to the output tab, once
                new ScMenuExtension().Initialize();
                // Before idle the call returns true, but the output tab still has only its two
                // panels.
                Assert.True(ScMenu.AppendLayoutGroup());
                RibbonPanelCollection oPanels = ComponentManager.Ribbon.FindTab("ACAD.ID_TabOutput").Panels;
                Assert.Equal(2, oPanels.Count);
                Application.RaiseIdle();
                Assert.True(ScMenu.AppendLayoutGroup());
                // After idle the layout panel stands last among the output tab's panels.
                Assert.Equal(new[] { "ID_PanelPlot", "ID_PanelExport", "MFG_LAYOUT" }, oPanels.Select(p => p.Source.Id));
            }
            finally
            {
                // Every loaded group is unloaded and the shipped menu is loaded again, so later
                // tests see the usual ribbon.
                foreach (var g in oGroups.ToList()) g.Unload();
                oGroups.Load(strShipped, true);
                File.Delete(strMain);
                if (oDoc != null) Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void MissingMenuFileIsMadeOnSave()
        {
            string strFile = Path.Combine(Path.GetTempPath(), "scmnu_" + Guid.NewGuid().ToString("N") + ".cuix");
            // Opening a missing file throws, but the constructor that takes a menu group name
            // creates the file on Save, under that name.
            Assert.Throws<FileNotFoundException>(() => new CustomizationSection(strFile));
            Assert.True(new CustomizationSection(strFile, "NEU").Save());
            Assert.Equal("NEU", new CustomizationSection(strFile).MenuGroupName);
            File.Delete(strFile);
        }

        [Fact]
        public void HostRunsSystemVariablesGivenOnTheCommandLine()
        {
            // The current values are kept so the finally block can set them back.
            object oEcho = Application.GetSystemVariable("CMDECHO"), oDia = Application.GetSystemVariable("FILEDIA");
            try
            {
                // One string may hold several variables, each followed by its value.
                Assert.True(AcadHost.AcadCommands.Run("CMDECHO 0 _FILEDIA 0"));
                // A value with blanks, here the workspace name, is set as a whole.
                Assert.True(AcadHost.AcadCommands.Run("WSCURRENT Zeichnen und Beschriftung"));
                Assert.Equal(new object[] { (short)0, (short)0, "Zeichnen und Beschriftung" },
                    new[] { "CMDECHO", "FILEDIA", "WSCURRENT" }.Select(Application.GetSystemVariable));
                // An unknown command makes Run return false.
                Assert.False(AcadHost.AcadCommands.Run("KEINBEFEHL 1"));
            }
            finally
            {
                Application.SetSystemVariable("CMDECHO", oEcho);
                Application.SetSystemVariable("FILEDIA", oDia);
            }
        }
    }
}
