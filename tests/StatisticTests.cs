/*
 * Tests, with xUnit, the statistic palette and the analysis behind it on a drawing copied into a
 * ProductData directory: registration, opening and closing, sorting, rebuilding, moving objects to
 * another layer, following the active drawing, and the text, dBase and spreadsheet exports.
 * Palette tests call the commands inside Run, which takes the dialog answers (Settings, Answer,
 * On) in the order the dialogs appear. Private palette state is read and private handlers are
 * called by reflection through Palette, Field and Invoke. The rule tests build a Statistic
 * directly through Analyse, which first sets the static read switches that stay set for any later
 * test. Each test opens its drawing through Open and closes it again at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using braraVia.Analyse;
using braraVia.AutoCAD;
using braraVia.Forms;
using braraVia.StadtCAD;
using Microsoft.Win32;
using Xunit;
using static StadtCAD.Tests.Dialogs;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace StadtCAD.Tests
{
    /// <summary>The statistic palette (011) and its exports (008) on tests/data/statistic.dxf: the WA polygon 100 with the MI island 101,
    /// its twin 102 and the absolute island 103; line 104, tree block 105, point 106, unknown code 107; the faulty polygons 108 (left open),
    /// 109 (a doubled vertex) and 10A (two vertices); 10B without profile (an old version's) and 10C of an unknown profile.</summary>
    public class StatisticTests
    {
        /// <summary>
        /// The source profile's name, as it appears in overview rows and in every export line of
        /// the expected definitions.
        /// </summary>
        const string BP = "StadtCAD Bauleitplanung";

        /// <summary>
        /// Opens the drawing from the data directory. ScStatistic is initialized only while IsInit
        /// is false, so a second Open in the same process reuses the first initialization; idle is
        /// raised once right after it.
        /// </summary>
        static Document Open(ProductData d, string strDrawing = "statistic.dxf")
        {
            Document oDoc = Application.DocumentManager.Open(Path.Combine(d.Dir, strDrawing));
            if (!braraVia.ScStatistic.IsInit)
            {
                new braraVia.ScStatistic().Initialize();
                Application.RaiseIdle();
            }
            return oDoc;
        }

        /// <summary>
        /// Reads a private static field of StatisticPalette by name. A misspelt name makes GetField
        /// return null and the call throw; a field of another type throws InvalidCastException at
        /// the cast.
        /// </summary>
        static T Palette<T>(string strField) { return (T)typeof(StatisticPalette).GetField(strField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        static StatisticOverview Overview => Palette<StatisticOverview>("_OverView");
        static StatisticDetails Details => Palette<StatisticDetails>("_Details");
        /// <summary>
        /// Chooses the list field by the control's type: lstOverview for the overview, lstDetails
        /// for any other control.
        /// </summary>
        static ListView List(Control c) { return Field<ListView>(c, c is StatisticOverview ? "lstOverview" : "lstDetails"); }
        /// <summary>
        /// Text of subitem n in every row, in the order shown; n is zero-based and subitem 0 is the
        /// item's own text. The tests subtract one from a StCols value to get this index.
        /// </summary>
        static string[] Column(Control c, int n) { return List(c).Items.Cast<ListViewItem>().Select(i => i.SubItems[n].Text).ToArray(); }
        /// <summary>
        /// Joins every subitem's text with "|", e.g. "10100|StadtCAD Bauleitplanung|Allgemeines
        /// Wohngebiet|4".
        /// </summary>
        static string Row(ListViewItem i) { return string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)); }

        /// <summary>The answer to the settings dialog that ScStatistic shows first (OK)</summary>
        static Step Settings(bool bIslands = true, bool bErrors = true, bool bAutomatic = false)
        {
            // ReadSonder is always answered false here; the other three switches come from the
            // arguments, and OK closes the dialog.
            return On<StatisticSettings>(f => { f.ReadSonder = false; f.ReadIslands = bIslands; f.ReadErrors = bErrors; f.Automatic = bAutomatic; f.DialogResult = DialogResult.OK; });
        }

        /// <summary>What the action printed (the command line and the Office stand-ins' windows)</summary>
        static string Printed(Action act)
        {
            // Console.Out is swapped for a synchronized StringWriter. The finally block puts the
            // old writer back even when act throws, so later tests print to the console again.
            TextWriter oOld = Console.Out;
            StringWriter w = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(w));
            try { act(); }
            finally { Console.SetOut(oOld); }
            return w.ToString();
        }

        [Fact]
        public void InitializeAnnouncesTheStatistic()
        {
            // The load message is printed even when the host only runs the close command.
            Assert.Contains("StadtCAD-Statistik wird geladen...", new Host().Run(null, null, "ScStatisticClose"));
        }

        [Fact]
        public void RegistrationWritesAndDeletesTheAutoCADKey()
        {
            string key = AcadApp.AcadKey + @"\Applications\StadtCAD";
            Host h = new Host();
            // Both pairs are checked the same way: the .NET commands, then the LISP functions.
            // Each pair deletes the key again, so the second pair starts with no key.
            foreach (string[] cmd in new[] { new[] { "ScStatisticRegister", "ScStatisticUnRegister" }, new[] { "(stadtcad_statistic_register)", "(stadtcad_statistic_unregister)" } })
            {
                h.Run(null, null, cmd[0]);
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                    Assert.Equal(Path.Combine(Host.Bin, "StadtCAD.dll"), k.GetValue("LOADER"));
                h.Run(null, null, cmd[1]);
                Assert.Null(Registry.CurrentUser.OpenSubKey(key));
            }
        }

        [Fact]
        public void ScStatisticAsksForTheSettingsThenShowsOverviewAndDetails()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                // Run calls the lambda while the queued steps answer the dialogs; here only the
                // settings dialog is answered.
                Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    PaletteSet oSet = Palette<PaletteSet>("_Palette");
                    Assert.True(oSet.Visible);
                    Assert.Equal(new[] { "Übersicht", "Details" }, new[] { oSet[0].Name, oSet[1].Name });
                    // 13 objects are the handles 100 to 10C in hex (100 to 109, then 10A, 10B,
                    // 10C); they use 8 definitions.
                    Assert.Equal("13 StadtCAD-Objekte; 8 Objektdefinitionen", Field<ToolStripStatusLabel>(Overview, "txtInfo").Text);
                    // The code 10100 has a second row for the old version's object with count 1,
                    // so the count of 4 picks the active profile's row.
                    ListViewItem oWA = List(Overview).Items.Cast<ListViewItem>().First(i => i.Text == "10100" && i.SubItems[3].Text == "4");
                    Assert.Equal("10100|" + BP + "|Allgemeines Wohngebiet|4", Row(oWA));
                    Assert.Equal("Polygon", oWA.ImageKey);
                    Assert.Equal(13, List(Details).Items.Count);
                    braraVia.ScStatistic.CmdScStatisticClose();
                    // Closing through the command marks the palette inactive.
                    Assert.False(StatisticPalette.Active);
                    return 0;
                }, Settings());
                // After Run, the answers of the settings dialog are left in the static switches of
                // Statistic and Islands.
                Assert.True(Statistic.ReadErrors && Islands.ReadIslands);
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void DetailsSortByTheClickedColumnAndTurnTheOrderOnTheSecondClick()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    // The private column-click handler is called directly; its column index is
                    // zero-based, so StCols.Flaeche is lowered by one.
                    Invoke(Details, "OnColumnClick", List(Details), new ColumnClickEventArgs((int)StCols.Flaeche - 1));
                    // The first click sorts ascending, so the largest area, 10000, comes last. The
                    // expected text is formatted with the current culture, as the list is.
                    Assert.Equal(10000.0.ToString("0.00"), Column(Details, (int)StCols.Flaeche - 1).Last());
                    Assert.Equal((int)StCols.Flaeche, StatisticPalette.DetailsLastSort);
                    Invoke(Details, "OnColumnClick", List(Details), new ColumnClickEventArgs((int)StCols.Flaeche - 1));
                    Assert.Equal("100", List(Details).Items[0].SubItems[(int)StCols.Handle - 1].Text);
                    // The second click on the same column turns the order: DetailsLastSort holds
                    // the one-based column, negated for descending, and polygon 100 with the
                    // largest area moves to the top.
                    Assert.Equal(-(int)StCols.Flaeche, StatisticPalette.DetailsLastSort);
                    braraVia.ScStatistic.CmdScStatisticClose();
                    return 0;
                }, Settings());
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void OverviewExportsToATextFile()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    // Exports through the button's private handler. The message box shown
                    // afterwards is answered No, and its caption is checked.
                    Invoke(Overview, "pbText_Click", null, EventArgs.Empty);
                    braraVia.ScStatistic.CmdScStatisticClose();
                    return 0;
                }, Settings(), Answer(DialogResult.No, c => Assert.Equal("StadtCAD-Statistik", c)));
                // The text file is written next to the drawing and named after it.
                string[] lines = File.ReadAllLines(Path.Combine(d.Dir, "statistic.txt"));
                Assert.Equal("Übersicht über die verwendeten Planzeichen in der Zeichnungsdatei", lines[0]);
                Assert.Equal(oDoc.Name, lines[1]);
                Assert.Equal("13 StadtCAD-Objekte; 8 Objektdefinitionen", lines[3]);
                Assert.Equal("Quellprofil\tCode\tTyp\tAnzahl\tBeschreibung", lines[5]);
                Assert.Contains(BP + "\t10100\tFläche\t4\tAllgemeines Wohngebiet", lines);
                // 14 lines: six header lines (0 to 5), then one line for each of the 8 definitions
                // (6 to 13).
                Assert.Equal(14, lines.Length);
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void OverviewExportsToDBaseOneRowPerDefinition()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    Invoke(Overview, "pbdBase_Click", null, EventArgs.Empty);
                    braraVia.ScStatistic.CmdScStatisticClose();
                    return 0;
                }, Settings(), Answer(DialogResult.No, c => Assert.Equal("StadtCAD-Statistik", c)));
                // The dBase file takes the drawing's name with "_stat_ov" added.
                string strDbf = Path.Combine(d.Dir, "statistic_stat_ov.dbf");
                Assert.True(DBServer.CreateInstance());
                object oDb = DBServer.OpenDb(strDbf);
                Dictionary<string, object> lstCounts = new Dictionary<string, object>();
                // Dictionary.Add throws on a repeated key, so each CODE_SC7 value must occur only
                // once in the table.
                for (DBServer.GoTop(oDb); DBServer.NotEOF(oDb); DBServer.Skip(oDb))
                    lstCounts.Add(DBServer.ValueGet(oDb, "CODE_SC7").ToString().Trim(), DBServer.ValueGet(oDb, "NUMBOFENT"));
                DBServer.Close(oDb);
                Assert.Equal(7, lstCounts.Count);           // the old version's 10100 counts with the active profile's
                // 5 is the active profile's 4 objects of 10100 plus the old version's 1.
                Assert.Equal(5, System.Convert.ToInt32(lstCounts["7D40716071D2F7D0002|10100"]));
                Assert.Equal(3, System.Convert.ToInt32(lstCounts["7D40716071D2F7D0002|10200"]));
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void RebuildByF5AndTheButtonCountsTheDrawingAgain()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    // The unknown code 107 is erased and committed; the palette does not change
                    // until it is rebuilt.
                    using (Transaction oTrans = oDoc.TransactionManager.StartTransaction())
                    {
                        oTrans.GetObject(braraVia.AutoCAD.Convert.HandleToObjectId("107"), OpenMode.ForWrite).Erase();
                        oTrans.Commit();
                    }
                    Message msg = new Message();
                    // F5 goes through the overview's private ProcessCmdKey with an empty message.
                    // It counts again: 12 objects and 7 definitions, because 107 was the only
                    // object of its definition.
                    Overview.GetType().GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Overview, new object[] { msg, Keys.F5 });
                    Assert.Equal("12 StadtCAD-Objekte; 7 Objektdefinitionen", Field<ToolStripStatusLabel>(Overview, "txtInfo").Text);
                    Assert.Equal(12, List(Details).Items.Count);
                    using (Transaction oTrans = oDoc.TransactionManager.StartTransaction())
                    {
                        oTrans.GetObject(braraVia.AutoCAD.Convert.HandleToObjectId("104"), OpenMode.ForWrite).Erase();
                        oTrans.Commit();
                    }
                    Invoke(Overview, "pbRebuild_Click", null, EventArgs.Empty);
                    Assert.Equal("11 StadtCAD-Objekte; 6 Objektdefinitionen", Field<ToolStripStatusLabel>(Overview, "txtInfo").Text);
                    // Column 0 of the overview is the code. 104 was the only object with 20100, so
                    // that code's row is gone and only 6 definitions remain.
                    Assert.DoesNotContain("20100", Column(Overview, 0));
                    braraVia.ScStatistic.CmdScStatisticClose();
                    return 0;
                }, Settings());
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void ChangeLayerMovesTheObjectsSelectedInTheDetailsToTheLayerChosen()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    Palette<PaletteSet>("_Palette").Activate(1);                        // the Details tab
                    foreach (ListViewItem lvi in List(Details).Items)
                        lvi.Selected = lvi.ForeColor == System.Drawing.Color.Red;       // the faulty objects
                    // The command's output to the command line is captured so that its message can
                    // be checked.
                    string strOut = Printed(braraVia.ScStatistic.CmdScStatisticChangeLayer);
                    Assert.Contains("5 Objekte auf den Layer Fehler gelegt.", strOut);
                    // All 5 red rows now show Fehler in the layer column.
                    Assert.Equal(5, Column(Details, (int)StCols.Ebene - 1).Count(l => l == "Fehler"));
                    braraVia.ScStatistic.CmdScStatisticClose();
                    return 0;
                }, Settings(), On<LayerManagerForm>(f =>
                {
                    Assert.Equal("0", f.SelectedLayer);            // the current layer
                    f.SelectedLayer = "Fehler";
                    f.DialogResult = DialogResult.OK;
                }));
                // A new transaction after Run checks the entity in the drawing itself, not only
                // the list.
                using (Transaction oTrans = oDoc.TransactionManager.StartTransaction())
                    Assert.Equal("Fehler", ((Entity)oTrans.GetObject(braraVia.AutoCAD.Convert.HandleToObjectId("109"), OpenMode.ForRead)).Layer);
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void ClosingTheDrawingClosesThePaletteAndQuitClearsIt()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    // Starting QUIT drops the current statistic and empties both lists.
                    oDoc.RaiseCommandWillStart("QUIT");
                    Assert.Null(StatisticPalette.CurrentStatistic);
                    Assert.Empty(List(Overview).Items);
                    Assert.Empty(List(Details).Items);
                    // Exporting with empty lists must not throw.
                    Invoke(Overview, "pbdBase_Click", null, EventArgs.Empty);        // nothing to export
                    braraVia.ScStatistic.CmdScStatisticClose();

                    // Opening the palette again shows the settings dialog again, which the second
                    // Settings step answers.
                    braraVia.ScStatistic.CmdScStatistic();
                    Assert.True(StatisticPalette.Has(oDoc));
                    // Closing the drawing closes the palette and drops the palette set. The
                    // drawing is already closed here, so it is not closed again after Run.
                    Application.DocumentManager.Close(oDoc);
                    Assert.False(StatisticPalette.Active);
                    Assert.Null(Palette<PaletteSet>("_Palette"));
                    return 0;
                }, Settings(), Settings());
            }
        }

        [Fact]
        public void ActivatingAnotherDrawingAnalysesItWhenAutomatic()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    // With Automatic set, opening another drawing makes it the analysed one:
                    // analysis.dxf has 10 objects and 6 definitions.
                    Document oOther = Application.DocumentManager.Open(Path.Combine(d.Dir, "analysis.dxf"));
                    Assert.Same(oOther, StatisticPalette.CurrentStatistic.AcadDoc);
                    Assert.Equal("10 StadtCAD-Objekte; 6 Objektdefinitionen", Field<ToolStripStatusLabel>(Overview, "txtInfo").Text);
                    // Closing the second drawing activates the first one again, and the statistic
                    // follows it.
                    Application.DocumentManager.Close(oOther);       // back to the first drawing
                    Assert.Same(oDoc, StatisticPalette.CurrentStatistic.AcadDoc);
                    Assert.True(StatisticPalette.Active);
                    braraVia.ScStatistic.CmdScStatisticClose();
                    return 0;
                }, Settings(bAutomatic: true));
                Application.DocumentManager.Close(oDoc);
            }
        }

        // ---------- the rules ----------

        static Statistic Analyse(Document oDoc, bool bIslands = true, bool bErrors = true, bool bSonder = false)
        {
            // The three switches are static and are set before the Statistic is built. They stay
            // set after this call, so each rule test passes all the switches it relies on.
            Islands.ReadIslands = bIslands;
            Statistic.ReadErrors = bErrors;
            Statistic.ReadSonder = bSonder;
            return new Statistic(oDoc);
        }

        /// <summary>
        /// Looks up an analysed object by the ObjectId of its hex handle.
        /// </summary>
        static ScStatisticObj Obj(Statistic oStat, string strHandle) { return oStat.Objects[braraVia.AutoCAD.Convert.HandleToObjectId(strHandle)]; }

        [Fact]
        public void ObjectsAreClassifiedByTheirGeometryAndTheirDefinition()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Statistic oStat = Analyse(oDoc);
                string Kind(string h) { return Obj(oStat, h).Geometry.GetType().Name; }
                // 10B, the old version's object without a profile, is still a polygon. The open
                // polygon 108 and the unknown profile's 10C are polylines.
                Assert.Equal(new[] { "ScStatPolygon", "ScStatPolyline", "ScStatBlock", "ScStatPoint", "ScStatPolyline", "ScStatPolyline", "ScStatPolygon", "ScStatPolyline" },
                    new[] { "100", "104", "105", "106", "107", "108", "10B", "10C" }.Select(Kind));
                // The tree block 105 shows the Point image; the unknown code 107 and the unknown
                // profile's 10C show Unknown.
                Assert.Equal(new[] { "Polygon", "Polyline", "Point", "Point", "Unknown", "Polyline", "Unknown" },
                    new[] { "100", "104", "105", "106", "107", "108", "10C" }.Select(h => Obj(oStat, h).TextImageKey));
                ScStatisticObj oOpen = Obj(oStat, "108");
                Assert.True(oOpen.IsOpenPolygon && !oOpen.ValidTopology);
                // 108's geometry is a line, while its definition calls for an area.
                Assert.Equal(new[] { "Linie", "Fläche" }, new[] { oOpen.TextGeomTypeIs, oOpen.TextGeomTypeHasToBe });
                Assert.True(Obj(oStat, "10A").IsTwoVertexPolygon && Obj(oStat, "10A").IsTooSmall);
                Assert.Equal("Baum", ((ScStatBlock)Obj(oStat, "105").Geometry).DisplayName);
                Assert.Equal("Symbol", Obj(oStat, "105").TextGeomTypeHasToBe);
                ScStatGeometry oGeom = Obj(oStat, "100").Geometry;
                Assert.Equal(new[] { "Model", "Nutzung", "AcDbPolyline", "ja", "" }, new[] { oGeom.Layout, oGeom.Layer, oGeom.ObjName, oGeom.TextVisible, oGeom.SpecialTypus });
                // Writes a special type onto 100. It shows only when ReadSonder is true, which the
                // next Analyse turns on.
                LData.SetString("100", "SONDERTYPUS", "WA 1");
                Assert.Equal("WA 1", Obj(Analyse(oDoc, bSonder: true), "100").Geometry.SpecialTypus);
                // made from the entity alone: the same geometry as in the analysis
                using (Transaction oTrans = oDoc.TransactionManager.StartTransaction())
                {
                    // Builds the object from the entity alone, inside the open transaction; the
                    // area, length and block name must match the analysis to 6 decimals.
                    ScStatisticObj New(string h) { return new ScStatisticObj((Entity)oTrans.GetObject(braraVia.AutoCAD.Convert.HandleToObjectId(h), OpenMode.ForRead)); }
                    Assert.Equal(10000, New("100").Area, 6);
                    Assert.Equal(Obj(oStat, "104").Length, New("104").Length, 6);
                    Assert.Equal("Baum", New("105").TextBlockName);
                }

                // the definitions: counted per profile and code; an old object's and an unknown profile's stand apart
                ScStatisticObjDef oOld = oStat.UsedDefinitions.Single(o => o.IsOld);
                // The old object stands apart as its own definition with NoScProf and one object.
                Assert.Equal(ScDataState.NoScProf, oOld.ErrorCode);
                Assert.Equal(1, oOld.Count);
                Assert.Equal(4, oStat.UsedDefinitions.Single(o => o.Code == "10100" && !o.IsOld && o.IsValid).Count);
                // The unknown profile 4711 has neither its header nor its object, so both flags
                // are set.
                Assert.Equal(ScDataState.HeaderNotFound | ScDataState.ObjectNotFound, oStat.UsedDefinitions.Single(o => o.Profile == "4711").ErrorCode);
                // The profiles are listed in this order: the old version's entry, the active
                // profile, then the unknown one.
                Assert.Equal(new[] { "*** Objekt aus alter StadtCAD-Version ***", BP, "Unbekanntes Objektprofil 4711" }, oStat.UsedProfiles.Select(p => p.Name));
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void IslandsAreTheLargestContainedCompetitorsAndTwinsAreIdentical()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Statistic oStat = Analyse(oDoc);
                ScStatisticObj oWA = Obj(oStat, "100");
                Assert.Equal("101 103 ", oWA.TextIslands);         // 102 lies in 101: no island of its own
                // The real area is the outer area less the islands 101 and 103: 10000 − 800 =
                // 9200.
                Assert.Equal(9200, oWA.AreaReal, 6);
                Assert.Equal(10000, oWA.Area, 6);
                // Twins name each other, each handle followed by a space.
                Assert.Equal("102 ", Obj(oStat, "101").TextIdentical);
                Assert.Equal("101 ", Obj(oStat, "102").TextIdentical);
                // the overlay type (UEBERL): 2 is an absolute island, excluded and subtracted from islands and overlays
                ScStatisticObj oAbs = Obj(oStat, "103");
                Assert.Equal("Absolute Insel", oAbs.TextOvlType);
                // The absolute island 103 is excluded, subtracted from both islands and overlays,
                // and is no overlay itself.
                Assert.True(oAbs.IsExclude && oAbs.IsSubtractFromIsland && oAbs.IsSubtractFromOverlay && !oAbs.IsOverlay);
                Assert.True(oWA.IsSubtractFromIsland && !oWA.IsSubtractFromOverlay && !oWA.IsExclude);
                Assert.Equal("Insel (Standard)", oWA.TextOvlType);
                // the polygon check: the doubled vertex of 109
                Assert.Equal(new[] { "1 Fehler", "gültig" }, new[] { Obj(oStat, "109").TextValidPolygon, oWA.TextValidPolygon });
                Assert.True(Obj(oStat, "109").HasPolygonErrors);

                // without islands and check, the areas stay whole and polygons unchecked
                oStat = Analyse(oDoc, false, false);
                Assert.Equal(10000, Obj(oStat, "100").AreaReal, 6);
                Assert.Equal("", Obj(oStat, "100").TextIslands);
                Assert.Equal("nicht geprüft", Obj(oStat, "109").TextValidPolygon);
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void ObjectsSortByTheColumnAndDefinitionsByCodeProfileNameOrCount()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                Statistic oStat = Analyse(oDoc);
                // The second argument true sorts ascending, so the largest area, that of 100,
                // comes last.
                oStat.Objects.Sort((int)StCols.Flaeche, true);
                Assert.Equal("100", oStat.Objects.Last().Geometry.Handle);
                oStat.Objects.Sort((int)StCols.Handle, false);
                // Descending by handle puts the highest handles first.
                Assert.Equal(new[] { "10C", "10B", "10A", "109" }, oStat.Objects.Take(4).Select(o => o.Geometry.Handle));
                oStat.Objects.Sort((int)StCols.Ebene, true);
                // Ascending by layer puts Gruen first.
                Assert.Equal("Gruen", oStat.Objects.First().Geometry.Layer);

                ScStatisticObjDefs lstDefs = oStat.UsedDefinitions;
                lstDefs.Sort(4, false);                                   // by count, the most first; equal ones by profile and code
                // The two 10100 rows stay apart: the active profile's count 4 and the old
                // version's count 1.
                Assert.Equal(new[] { "10100:4", "10200:3", "10100:1" }, lstDefs.Take(3).Select(o => o.Code + ":" + o.Count));
                // Column 1 is the code, so 99999 sorts last; column 0 is the profile, so 4711
                // sorts first.
                lstDefs.Sort(1, true);
                Assert.Equal("99999", lstDefs.Last().Code);
                lstDefs.Sort(0, true);
                Assert.Equal("4711", lstDefs.First().Profile);
                // removing an object counts its definition down; the last one takes the definition with it
                oStat.Remove(braraVia.AutoCAD.Convert.HandleToObjectId("104"));
                Assert.DoesNotContain(lstDefs, o => o.Code == "20100");
                Assert.Equal(12, oStat.Objects.Count);
                Application.DocumentManager.Close(oDoc);
            }
        }

        /// <summary>
        /// Checks the sheet that the spreadsheet window printed. Its title line starts with the
        /// window's name and ends with the table's name; every row after it has a four-character
        /// row number, a tab, then the cells.
        /// </summary>
        static void AssertSheet(string strOut, string strWindow, string strDrawing)
        {
            string[] lines = strOut.Replace("\r", "").Split('\n');
            // Passing strOut makes a failed search show the whole output.
            int n = Array.FindIndex(lines, l => l.StartsWith(strWindow) && l.EndsWith(": Tabelle \"Übersicht\""));
            Assert.True(n >= 0, strOut);
            Assert.Equal("   1\tÜbersicht über die StadtCAD-Objekte", lines[n + 1]);
            Assert.Equal("   2\tfür die Zeichnung " + strDrawing, lines[n + 2]);
            Assert.Equal("   3\tAnzahl der StadtCAD-Objekte: 13", lines[n + 3]);
            Assert.Equal("   4\tAnzahl der verwendeten StadtCAD-Planzeichen: 8", lines[n + 4]);
            Assert.Equal("   6\tQuellprofil\tCode\tTyp\tAnzahl\tBeschreibung", lines[n + 6]);
            // Substring(4) removes the row number and keeps the tab in front of the empty first
            // column, hence the leading "\t". Rows 7 to 14 hold the 8 definitions.
            Assert.Contains("\t" + BP + "\t10200\tFläche\t3\tMischgebiet", lines.Skip(n + 7).Take(8).Select(l => l.Substring(4)));
            // The last non-empty line is row 14, so nothing follows the 8 definition rows.
            Assert.Equal(n + 14, Array.FindLastIndex(lines, l => l.Length > 0));
        }

        [Fact]
        public void OverviewExportsToAnExcelSheetShownInItsWindow()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                string strOut = Printed(() => Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    // The button is available only when the spreadsheet application is registered;
                    // the message says what to check.
                    Assert.True(Field<ToolStripButton>(Overview, "pbExcel").Available, "Excel-Stand-in registriert? (README)");
                    Invoke(Overview, "pbExcel_Click", null, EventArgs.Empty);
                    braraVia.ScStatistic.CmdScStatisticClose();
                    return 0;
                }, Settings(), Answer(DialogResult.OK)));
                // Excel's window title for a new workbook.
                AssertSheet(strOut, "Microsoft Excel - Mappe1", oDoc.Name);
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void OverviewExportsToACalcSheetShownInItsWindow()
        {
            using (ProductData d = new ProductData())
            {
                Document oDoc = Open(d);
                string strOut = Printed(() => Run(() =>
                {
                    braraVia.ScStatistic.CmdScStatistic();
                    Assert.True(Field<ToolStripButton>(Overview, "pbOCalc").Available, "Calc-Stand-in registriert? (README)");
                    Invoke(Overview, "pbOCalc_Click", null, EventArgs.Empty);
                    braraVia.ScStatistic.CmdScStatisticClose();
                    return 0;
                }, Settings(), Answer(DialogResult.OK)));
                // Calc's window title for a new document; the sheet's rows are the same as
                // Excel's.
                AssertSheet(strOut, "Unbenannt 1 - LibreOffice Calc", oDoc.Name);
                Application.DocumentManager.Close(oDoc);
            }
        }
    }
}
