/*
 * Runs the StadtCAD Lisp functions and commands through a Host on analysis.dxf and checks the
 * exact printed result of each expression, in the order given. Each test works inside a
 * ProductData scope and reads back state that earlier calls left behind, such as the current
 * profile, the password, stored switches and index files. Dialog tests use the Dialogs helpers:
 * Run starts an entry point, and On or Answer acts on the window it opens, through the window's
 * named fields. The registration test and the comparison test replace process-wide state, a
 * registry key and the console input, and put it back before they end.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using braraVia;
using braraVia.Forms;
using braraVia.StadtCAD;
using Microsoft.Win32;
using Xunit;
using static StadtCAD.Tests.Dialogs;

namespace StadtCAD.Tests
{
    /// <summary>The Lisp functions and commands of ScFunctions (005) as AcadHost calls them, on analysis.dxf and a copy of the product's data.</summary>
    public class ScFunctionsTests
    {
        /// <summary>
        /// IDs of the two object profiles: SO lists as "Sonstiges" and BP as "StadtCAD
        /// Bauleitplanung" in the expected results below.
        /// </summary>
        const string BP = "7D40716071D2F7D0002", SO = "7D4071A09101F1570003";

        /// <summary>
        /// Evaluates the lines in order against analysis.dxf and returns one printed result per
        /// line, so the tests can compare the whole array at once.
        /// </summary>
        static string[] Lisp(ProductData d, params string[] lines)
        {
            return new Host("analysis.dxf").Results("analysis.dxf", null, lines);
        }

        [Fact]
        public void StartBuildsTheIndexesAndCountsTheProfiles()
        {
            using (ProductData d = new ProductData())
            {
                string strOut = new Host().Run(null, null, "(stadtcad_product_name)");
                Assert.Contains("StadtCAD-Funktionsbibliothek wird geladen...", strOut);
                Assert.Contains("Es stehen 2 Objektprofile zur Verfügung", strOut);
                // Starting up must leave index files for the profile table and for the SCBP table
                // in the data folder.
                Assert.True(File.Exists(d.Db + "Objprof.cdx") && File.Exists(d.Db + "SCBP.cdx"));
            }
        }

        [Fact]
        public void ObjectProfileFunctions()
        {
            using (ProductData d = new ProductData())
            {
                string[] res = Lisp(d, "(stadtcad_objprof_list)", "(stadtcad_objprof_list '(\"ID\" \"TABLE\"))", "(stadtcad_objprof_name)",
                    "(stadtcad_objprof_name \"" + SO + "\")", "(stadtcad_objprof_desc)", "(stadtcad_objprof_exists \"" + SO + "\")", "(stadtcad_objprof_exists \"X\")",
                    "(stadtcad_objprof_tablename)", "(stadtcad_objprof_tablefile \"" + BP + "\")", "(stadtcad_objprof_previewpath)",
                    "(stadtcad_objprof_currentid \"" + SO + "\")", "(stadtcad_objprof_currentid)", "(stadtcad_objprof_rebuildlist)",
                    "(stadtcad_objprof_tablename \"a\" \"b\")", "(stadtcad_objprof_exists 5)");
                // Each entry matches the line at the same position. A second argument to tablename
                // and a non-string argument to exists both print nil. currentid with SO selects
                // that profile, so the following currentid with no argument also prints SO.
                Assert.Equal(new[] {
                    "((\"" + SO + "\" . \"Sonstiges\") (\"" + BP + "\" . \"StadtCAD Bauleitplanung\"))",
                    "(((\"ID\" . \"" + SO + "\") (\"TABLE\" . \"SONST\")) ((\"ID\" . \"" + BP + "\") (\"TABLE\" . \"SCBP\")))",
                    "\"StadtCAD Bauleitplanung\"", "\"Sonstiges\"", "\"Bebauungsplan nach BauGB und PlanZV\"", "T", "nil",
                    "\"SCBP\"", "\"" + d.Db + "SCBP.dbf\"", "\"" + d.Dir + "/Daten/GFK/1/\"", "\"" + SO + "\"", "\"" + SO + "\"", "T", "nil", "nil" }, res);
                // The profile chosen by currentid outlives the Lisp session, because it is stored
                // under the CurrentProfileID value.
                Assert.Equal(SO, ScProduct.ScSubKeyValueGet("", "CurrentProfileID"));
                // A new Lisp session is used here, so props with no argument describes SO, the
                // profile stored above, and shows all ten of its fields.
                Assert.Equal("((\"NAME\" . \"Sonstiges\") (\"ID\" . \"" + SO + "\") (\"DESC\" . \"Eigene Objekte\") (\"TABLE\" . \"SONST\") (\"NUMBER\" . 2) (\"LEG1\" . \"\") (\"LEG2\" . \"\") (\"WERT1\" . \"\") (\"WERT2\" . \"\") (\"WERT3\" . \"\"))",
                    Lisp(d, "(stadtcad_objprof_props)")[0]);
            }
        }

        [Fact]
        public void PasswordIsNeededToLoginOrToMakeANewOne()
        {
            using (ProductData d = new ProductData())
            {
                // With no password set, the query prints an empty string, and T then creates one,
                // which prints as ten letters or digits in quotes.
                string[] res = Lisp(d, "(stadtcad_objprof_password)", "(stadtcad_objprof_password T)");
                Assert.Equal("\"\"", res[0]);
                string strPw = res[1];
                Assert.Matches("^\"[A-Za-z0-9]{10}\"$", strPw);
                // In this second session, T prints nil because a password already exists. A wrong
                // password prints nil, the right one prints itself, nil prints an empty string,
                // and login with a number prints nil.
                res = Lisp(d, "(stadtcad_objprof_password T)", "(stadtcad_objprof_password \"falsch\")", "(stadtcad_objprof_password " + strPw + ")",
                    "(stadtcad_objprof_password)", "(stadtcad_objprof_password nil)", "(stadtcad_objprof_login 1)");
                Assert.Equal(new[] { "nil", "nil", strPw, strPw, "\"\"", "nil" }, res);

                // the login dialog, in this process: a wrong or empty password is refused, the right one logs in
                foreach (string strTry in new[] { "falsch", "", strPw.Trim('"') })
                    Assert.Equal(strTry == strPw.Trim('"'), Run(() => OVPassword.Login(), On<OVLogin>(f => { Field<TextBox>(f, "edtPassword").Text = strTry; Field<Button>(f, "pbAccept").PerformClick(); })));
                // The password created earlier is still the stored one after the Lisp calls and
                // the logins.
                Assert.Equal(strPw.Trim('"'), OVPassword.Get());
                // Sets the password back to empty, the state the first assertion of this test
                // expected.
                OVPassword.Set("");
            }
        }

        [Fact]
        public void ObjectManagerFunctions()
        {
            using (ProductData d = new ProductData())
            {
                // Covers querying by a field value, fetching fields of one code, adding, renaming,
                // deleting, walking and switching the query mode, all in one session, so later
                // lines see the changes earlier lines made.
                string[] res = Lisp(d, "(stadtcad_objmanager_query \"FLAECHE\" 1 \"TYPUS\")", "(stadtcad_objmanager_query \"FLAECHE\" 2 '(\"CODE_NR\" \"TYPUS\"))",
                    "(stadtcad_objmanager_query '((\"" + BP + "\" . \"20100\")) '(\"TYPUS\"))", "(stadtcad_objmanager_list)", "(stadtcad_objmanager_exists \"10100\")",
                    "(stadtcad_objmanager_getfields \"10100\" '(\"TYPUS\" \"WERT1\"))", "(stadtcad_objmanager_getfields \"10100\" \"WERT3\")",
                    "(stadtcad_objmanager_getfieldsasstring \"" + BP + "\" \"10100\" '(\"WERT1\"))",
                    "(stadtcad_objmanager_addorupdate '(\"CODE_NR\" . \"10300\") '(\"TYPUS\" . \"Gewerbegebiet\") '(\"PARENT_ID\" . \"10000\") '(\"FLAECHE\" . 1))",
                    "(stadtcad_objmanager_rename \"10300\" \"Gewerbegebiet (GE)\")", "(stadtcad_objmanager_name \"10300\")", "(stadtcad_objmanager_name (handent \"109\"))",
                    "(stadtcad_objmanager_next \"10000\")", "(stadtcad_objmanager_delete \"10300\")", "(stadtcad_objmanager_exists \"10300\")",
                    "(stadtcad_objmanager_deletecategory \"31000\")", "(stadtcad_objmanager_rootitem \"31100\")", "(stadtcad_objmanager_usedotnet T)",
                    "(stadtcad_objmanager_usedotnet)", "(stadtcad_dbserver_open)", "(stadtcad_dbserver_close)", "(stadtcad_objmanager_exists)", "(stadtcad_objmanager_query \"FLAECHE\" 9 \"TYPUS\")",
                    "(stadtcad_objmanager_list \"" + SO + "\")");
                // A single field name passed to getfields gives the bare value (2.0), while a list
                // gives pairs. getfieldsasstring gives "0.4" as text where getfields gave the
                // number 0.4. After 10300 is added under parent 10000, next on "10000" prints
                // "10001". A FLAECHE value that no record has (9) prints nil.
                Assert.Equal(new[] {
                    "(\"Allgemeines Wohngebiet\" \"Mischgebiet\")", "(((\"CODE_NR\" . \"20100\") (\"TYPUS\" . \"Straßenbegrenzungslinie\")))",
                    "((\"" + BP + "|20100\" (\"CODE_NR\" . \"20100\") (\"PROF_ID\" . \"" + BP + "\") (\"TYPUS\" . \"Straßenbegrenzungslinie\")))",
                    "(\"10000\" \"10100\" \"10200\" \"20000\" \"20100\" \"30000\" \"31000\" \"31100\" \"40000\" \"40100\")", "T",
                    "((\"TYPUS\" . \"Allgemeines Wohngebiet\") (\"WERT1\" . 0.4))", "2.0", "((\"WERT1\" . \"0.4\"))",
                    "T", "T", "\"Gewerbegebiet (GE)\"", "\"Allgemeines Wohngebiet\"", "\"10001\"", "T", "nil", "T", "\"30000\"", "T", "T", "T", "T", "nil", "nil", "nil" }, res);
                // Counts the field descriptions by splitting on their opening text: fourteen
                // occurrences give fifteen pieces, and subtracting one gives 14.
                Assert.Equal(14, Lisp(d, "(stadtcad_objmanager_fieldlist)")[0].Split(new[] { "((\"DEC\"" }, StringSplitOptions.None).Length - 1);
                // The empty record template starts with an empty code and a zero area.
                Assert.StartsWith("((\"CODE_NR\" . \"\") (\"FLAECHE\" . 0.0)", Lisp(d, "(stadtcad_objmanager_template)")[0]);
            }
        }

        [Fact]
        public void ObjectManagerDialogsReturnWhatTheUserChose()
        {
            using (ProductData d = new ProductData())
            {
                // Wraps a string as a one-element Lisp text argument, the form the Lisp entry
                // points receive.
                Func<string, ResultBuffer> rb = s => new ResultBuffer(new TypedValue((int)LispDataType.Text, s));
                // Choosing "Sonstiges" in the profile list and accepting returns the ID of that
                // profile.
                Assert.Equal(SO, Run(() => ScFunctions.LispScObjprofSelect(null),
                    On<ScProfSelect>(f => { ListView l = Field<ListView>(f, "lstProfiles"); l.Items.Cast<ListViewItem>().First(i => i.Text == "Sonstiges").Selected = true; Field<Button>(f, "pbAccept").PerformClick(); })));
                ResultBuffer res = Run(() => ScFunctions.LispScObjManagerSelect(rb("20100")), On<ScObjSelect>(f => Field<Button>(f, "pbAccept").PerformClick()));
                // The first returned value is skipped. The next two are the profile and the code
                // that was preselected and accepted.
                Assert.Equal(new object[] { BP, "20100" }, res.AsArray().Skip(1).Take(2).Select(tv => tv.Value));
                res = Run(() => ScFunctions.LispScObjManagerNew(rb("20000")), On<ScNewCode>(f => Field<Button>(f, "pbAccept").PerformClick()));
                // Only the text values are kept, which leaves key and value pairs. Accepting a new
                // code under 20000 proposes 20001 in the BP profile.
                Assert.Equal(new object[] { "PROFILE", BP, "CODE_NR", "20001", "PARENT_ID", "20000" },
                    res.AsArray().Where(tv => tv.TypeCode == (int)LispDataType.Text).Select(tv => tv.Value));
                // Cancelling the selection returns null instead of a result buffer.
                Assert.Null(Run(() => ScFunctions.LispScObjManagerSelect(rb("20100")), On<ScObjSelect>(f => Field<Button>(f, "pbCancel").PerformClick())));
            }
        }

        [Fact]
        public void ProjectFunctionsFindTheProjectOfTheDrawing()
        {
            using (ProductData d = new ProductData())
            {
                Host h = new Host();
                string strProject = Path.Combine(h.Dir, "Nord");
                Directory.CreateDirectory(Path.Combine(strProject, "Zeichnungen"));
                File.Copy(Path.Combine(Host.Bin, "data", "analysis.dxf"), Path.Combine(strProject, "Zeichnungen", "plan.dxf"));
                // The database server must be created before the projects table can be opened and
                // a project appended to it.
                Assert.True(DBServer.CreateInstance());
                object oDb = DBServer.OpenDb(Projects.ProjectsTable);
                Assert.True(DBServer.Append(oDb, new braraVia.Common.DataRecord { { "NAME", "Nord" }, { "PFAD", strProject } }));
                DBServer.Close(oDb);
                // Project paths in Lisp results use forward slashes and end with a slash.
                string p = strProject + "/";
                // The drawing is opened from inside the registered project folder, so getactive
                // can find "Nord" from the drawing path.
                string[] res = h.Results("Nord/Zeichnungen/plan.dxf", null, "(stadtcad_project_getactive)", "(stadtcad_projects_list)", "(stadtcad_project_folders 1)",
                    "(stadtcad_project_folders \"Nord\")", "(stadtcad_project_datafolder)", "(stadtcad_project_datafolder nil \"R_PFAD\")", "(stadtcad_project_tabpagenames)");
                string strFolders = "((\"Z_PFAD\" . \"" + p + "Zeichnungen/\") (\"R_PFAD\" . \"" + p + "Grundlagen/\") (\"S_PFAD\" . \"" + p + "Dokumentation/\") (\"T_PFAD\" . \"" + p + "Verfahren/\") (\"K_PFAD\" . \"" + p + "JPG_PDF/\") (\"M_PFAD\" . \"" + p + "Plot/\"))";
                // Asking for the folders by index 1 or by the name "Nord" gives the same list. The
                // tab page name for K_PFAD is "JPG/PDF", while its folder is "JPG_PDF".
                Assert.Equal(new[] { "\"Nord\"", "((\"Nord\" . \"" + strProject + "\"))", strFolders, strFolders, "\"" + p + "Zeichnungen/\"", "\"" + p + "Grundlagen/\"",
                    "((\"Z_PFAD\" . \"Zeichnungen\") (\"R_PFAD\" . \"Grundlagen\") (\"S_PFAD\" . \"Dokumentation\") (\"T_PFAD\" . \"Verfahren\") (\"K_PFAD\" . \"JPG/PDF\") (\"M_PFAD\" . \"Plot\"))" }, res);
            }
        }

        [Fact]
        public void ProductFunctionsAnswerFromTheInstallationAndTheRegistry()
        {
            using (ProductData d = new ProductData())
            {
                string[] res = Lisp(d, "(stadtcad_product_name)", "(stadtcad_product_rel)", "(stadtcad_product_version)", "(stadtcad_product_inst)",
                    "(stadtcad_product_inst \"MNU\")", "(stadtcad_product_db)", "(stadtcad_product_help)", "(stadtcad_product_reg)", "(stadtcad_product_hkcu)",
                    "(stadtcad_product_hklm)", "(stadtcad_product_dataonnetwork)", "(stadtcad_product_username \"Planer\")", "(stadtcad_product_username)",
                    "(stadtcad_signothek_callatstart T)", "(stadtcad_signothek_callatstart)", "(stadtcad_signothek_callatstart 0)", "(stadtcad_product_caption)", "(stadtcad_product_db 1)");
                // The backslashes stay doubled because the printed Lisp strings escape each
                // backslash.
                string r = @"Software\\braraVia\\StadtCAD\\11";
                // callatstart with T and then with no argument prints T, and with 0 prints nil.
                // Both caption and db with an argument print nil.
                Assert.Equal(new[] { "\"StadtCAD\"", "\"11\"", "\"11.0.0\"", "\"" + d.Dir + "/\"", "\"" + d.Dir + "/MNU/\"", "\"" + d.Db + "\"",
                    "\"" + d.Dir + "/HLP/StadtCAD.chm\"", "\"" + r + "\"", "\"HKEY_CURRENT_USER\\\\" + r + "\"", "\"HKEY_LOCAL_MACHINE\\\\" + r + "\"",
                    "nil", "\"Planer\"", "\"Planer\"", "T", "T", "nil", "nil", "nil" }, res);
                // Turning the start call off with 0 is stored as the text "0".
                Assert.Equal("0", ScProduct.ScSubKeyValueGet("Extras", "CallSignothekAtStart"));
                // the commands: protocol switches kept in the registry, explorer on the folders
                string strOut = new Host().Run(null, null, "ScDbProtocol", "ScLispProtocol", "ScDbUseDotNet", "ScExplorerPrg", "ScExplorerData");
                Assert.Contains("Protokoll für den Datenbankzugriff eingeschalten", strOut);
                Assert.DoesNotContain("Fehler", strOut);
                // After ScLispProtocol runs, the stored LispProtocol switch is 1.
                Assert.Equal(1, ScProduct.ScSubKeyValueGet("Extras", "LispProtocol"));
                // ScDbUseDotNet leaves the query mode switched to .NET.
                Assert.True(braraVia.StadtCAD.ObjectManager.UseDotNetForQuery);
            }
        }

        [Fact]
        public void DllRegistrationWritesAndDeletesTheAutoCADKey()
        {
            string key = braraVia.AutoCAD.AcadApp.AcadKey + @"\Applications\StadtCAD";
            // The same register and unregister cycle is checked once through the commands and once
            // through the Lisp functions.
            foreach (string[] cmd in new[] { new[] { "ScDllRegister", "ScDllUnRegister" }, new[] { "(stadtcad_dll_register)", "(stadtcad_dll_unregister)" } })
            {
                new Host().Run(null, null, cmd[0]);
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                    Assert.Equal(Path.Combine(Host.Bin, "StadtCAD.dll"), k.GetValue("LOADER"));
                new Host().Run(null, null, cmd[1]);
                // OpenSubKey returns null for a missing key, so this shows that unregistering
                // removes the whole key.
                Assert.Null(Registry.CurrentUser.OpenSubKey(key));
            }
        }

        [Fact]
        public void ReindexAndCompareRunFromTheirCommands()
        {
            using (ProductData d = new ProductData())
            {
                // Adds an open document for the commands, and closes it at the end of the test.
                var oDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Add("acad.dwt");
                string strProjects = Path.ChangeExtension(Projects.ProjectsTable, ".cdx");
                File.WriteAllText(strProjects, "ALT\tUPPER(NAME)\t\n");          // a stale order of the stand-in's bag
                // The reorganisation ends with a message box titled "Datenreorganisation", which
                // is answered with OK.
                Run(() => { ScFunctions.CmdScDbReindex(); return 0; }, Answer(DialogResult.OK, t => Assert.Equal("Datenreorganisation", t)));
                Assert.True(File.Exists(d.Db + "SCBP.cdx") && File.Exists(d.Db + "SONST.cdx") && File.Exists(d.Db + "Objprof.cdx"));
                // After reindexing, the projects index holds only the NAME entry, the first
                // tab-separated field of its single line.
                Assert.Equal(new[] { "NAME" }, File.ReadAllLines(strProjects).Select(l => l.Split('\t')[0]));
                // the comparison window is modeless: it works while the command line waits for input, kept open until it is closed
                InputKeptOpen oInput = new InputKeptOpen();
                // Replaces the command-line input so that ReadLine blocks until oInput.End is
                // called.
                Autodesk.AutoCAD.ApplicationServices.Application.Input = oInput;
                try
                {
                    // The handler closes the window and then ends the input. ReadLine therefore
                    // returns null, and that null is what Run hands back.
                    Assert.Null(Run(() => { ScFunctions.CmdScObjCompare(); return Autodesk.AutoCAD.ApplicationServices.Application.Input.ReadLine(); },
                        On<ScObjCompare>(f => { Assert.Equal("StadtCAD-Objektvergleich", f.Text); f.Close(); oInput.End(); })));
                }
                finally { Autodesk.AutoCAD.ApplicationServices.Application.Input = Console.In; }
                // Closing the comparison window must leave no instance of it open.
                Assert.Empty(Application.OpenForms.OfType<ScObjCompare>());
                Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Close(oDoc);
            }
        }
    }
}
