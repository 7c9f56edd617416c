using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using braraVia.Analyse;
using braraVia.AutoCAD;
using braraVia.StadtCAD;
using Xunit;

namespace StadtCAD.Tests
{
    /// <summary>The analyses (006) on tests/data/analysis.dxf: polygons 100 (with islands 101 or its twin 102, and the exclusion 103),
    /// the 2D polyline 108 with an arc and its island 109, line 104, block 105, point 106 and 107 of an unknown code.</summary>
    public class AnalysisTests
    {
        static Document Open(ProductData oData)
        {
            // Output files of the report (the summary .dbf, the DXF) are expected beside the
            // drawing, so they land in oData.Dir and are deleted with it on Dispose.
            return Application.DocumentManager.Open(Path.Combine(oData.Dir, "analysis.dxf"));     // the fixture's copy
        }

        /// <summary>
        /// Sorted so the checks compare sets of handles whatever order the report keeps; an empty
        /// list gives an empty array.
        /// </summary>
        static string[] Handles(QuantityReportGeometries lst) { return lst.Select(o => o.ScObj.Handle).OrderBy(h => h).ToArray(); }
        static ObjectId Id(Document oDoc, string strHandle) { return braraVia.AutoCAD.Convert.HandleToObjectId(strHandle); }

        [Fact]
        public void QuantityReportSortsTheObjectsAndFindsIslandsIdenticalAndExcludedObjects()
        {
            using (ProductData oData = new ProductData())
            {
                Document oDoc = Open(oData);
                QuantityReport oReport = QuantityReports.GetOrCreate(oDoc);
                // Without ids the whole drawing is analysed; a later call restricts it to a given
                // set.
                oReport.Analyse();
                Assert.Equal(new[] { "100", "101", "102", "103", "108", "109" }, Handles(oReport.ValidPolygons));
                Assert.Equal(new[] { "104" }, Handles(oReport.ValidPolylines));
                Assert.Equal(new[] { "105", "106" }, Handles(oReport.ValidSymbolsOrPPOs));
                Assert.Equal(new[] { "107" }, Handles(oReport.InvalidObjects));
                Assert.Empty(oReport.ValidPPOs);

                QuantityReportGeometry oWA = oReport.GetObject(Id(oDoc, "100"));
                Assert.Equal(2, oWA.Islands.Count);
                Assert.Equal(new[] { "103" }, Handles(oWA.Exclude));
                // 100 is a 100 x 100 square (AreaGeometry 10000 in the island test), less the 800
                // of its two islands, gives 9200.
                Assert.Equal(9200, oWA.AreaByIslands, 6);
                Assert.Equal(new[] { "102" }, Handles(oReport.GetObject(Id(oDoc, "101")).Identic));
                QuantityReportGeometry oArc = oReport.GetObject(Id(oDoc, "108"));
                // The closing edge bulges out as a half circle of radius 50, adding π·50²/2 =
                // 1250π to the square, and island 109 takes 400 off.
                Assert.Equal(10000 + System.Math.PI * 1250 - 400, oArc.AreaByIslands, 6);
                Assert.Equal("109", oArc.IslandsHandlesString);

                // records of the valid objects, map data and the definitions used, with their counts
                Assert.Equal(9, oReport.AsRecords().Count);
                Assert.Equal(100.0, oReport.AsRecords().First(r => ((ObjectId)r["OBJ"]).Handle.ToString() == "104")["LEN"]);
                // An invalid object handed in explicitly still yields a record, with area 0.
                Assert.Equal(0.0, oReport.AsRecords(oReport.InvalidObjects).Single()["ARE"]);      // 107, a polyline of an unknown code
                DataRecordAssert(oReport.ValidPolygons.AsMapData().First(r => (string)r["OBJID"] == "100"));
                // Compared as sorted strings. The counts add up to 10, the number of StadtCAD
                // objects in the drawing, and 107's unknown code 99999 is listed too.
                Assert.Equal(new[] { "10100:3", "10200:3", "20100:1", "31100:1", "40100:1", "99999:1" },
                    oReport.UsedDefinitions.Select(d => d.ScData.Code + ":" + d.ScData.Count).OrderBy(s => s));

                // only some objects: the island is found among them alone
                oReport.Analyse(new[] { Id(oDoc, "100"), Id(oDoc, "103") });
                Assert.Equal(new[] { "103" }, Handles(oReport.GetObject(Id(oDoc, "100")).Islands));

                // the report's summary table, the report named by its id as report_getorcreate hands it out: alone, or after a file name
                TypedValue oId = new TypedValue((int)LispDataType.Text, braraVia.ScFunctions.LispScAnalyseReportGetOrCreate(null));
                // Named after the drawing with "_stat_ov.dbf"; when a file name comes first, its
                // stem is used instead: s.dbf gives s_stat_ov.dbf.
                Assert.Equal(Path.Combine(oData.Dir, "analysis_stat_ov.dbf"), braraVia.ScFunctions.LispScAnalyseReportSummary(new ResultBuffer(oId)));
                Assert.Equal(Path.Combine(oData.Dir, "s_stat_ov.dbf"), braraVia.ScFunctions.LispScAnalyseReportSummary(new ResultBuffer(new TypedValue((int)LispDataType.Text, Path.Combine(oData.Dir, "s.dbf")), oId)));
                Application.DocumentManager.Close(oDoc);
            }
        }

        static void DataRecordAssert(braraVia.Common.DataRecord oRec)
        {
            Assert.Equal("SCNT_FLAECHEN", oRec.Table);
            // 0.92 is the AreaByIslands of 100, 9200, divided by 10000.
            Assert.Equal(0.92, (double)oRec["FLAECHEQ"], 6);
            // DBF character fields are fixed width and padded with spaces, hence the Trim.
            Assert.Equal("Allgemeines Wohngebiet", ((string)oRec["TYPUS"]).Trim());
        }

        [Fact]
        public void ReportWritesSummaryTableIslandClonesAndObjectsAsDxf()
        {
            using (ProductData oData = new ProductData())
            {
                Document oDoc = Open(oData);
                QuantityReport oReport = QuantityReports.GetOrCreate(oDoc);
                oReport.Analyse();

                string strDbf = oReport.CreateReportSummaryDatabase();
                Assert.Equal(Path.Combine(oData.Dir, "analysis_stat_ov.dbf"), strDbf);
                Assert.True(DBServer.CreateInstance());
                object oDb = DBServer.OpenDb(strDbf);
                // Six rows, as many as the used definitions checked in the first test.
                Assert.Equal(6, DBServer.Count(oDb));
                DBServer.Close(oDb);

                // the islands are cloned with the map key, each pointing to its polygon
                ObjectIdCollection lstClones = oReport.GetIslands();
                // Two islands of 100 and one of 108.
                Assert.Equal(3, lstClones.Count);
                using (Transaction oTrans = oDoc.Database.TransactionManager.StartTransaction())
                {
                    Entity oClone = (Entity)oTrans.GetObject(lstClones[0], OpenMode.ForRead);
                    Assert.Null(oClone.GetXDataForApplication("StadtCAD_NT"));
                    Assert.Equal(-1, oClone.GetXDataForApplication("AcMap_E615D161-C9D7-11d3-839F-0060B0FB6B57").AsArray().Last().Value);
                }
                // A second call still gives three, not six.
                Assert.Equal(3, oReport.GetIslands().Count);

                // the DXF holds all analysed objects, the valid ones as well as 107
                string strDxf = oReport.WriteDXF();
                Database oOut = new Database(false, true);
                oOut.ReadDxfFile(strDxf);
                using (Transaction oTrans = oOut.TransactionManager.StartTransaction())
                    Assert.Equal(10, ((BlockTableRecord)oTrans.GetObject(oOut.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>().Count());
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void IslandsOfOneCurveComeFromTheWindowAroundIt()
        {
            using (ProductData oData = new ProductData())
            {
                Document oDoc = Open(oData);
                using (Transaction oTrans = oDoc.Database.TransactionManager.StartTransaction())
                {
                    // One curve alone, without a report: the islands come only from the drawing
                    // around it.
                    IslandData oIsl = Islands.Get((Curve)oTrans.GetObject(Id(oDoc, "100"), OpenMode.ForRead));
                    Assert.True(oIsl.ValidData && oIsl.ValidTopology);
                    Assert.Equal(10000, oIsl.AreaGeometry, 6);
                    Assert.Equal(new[] { "103" }, oIsl.Exclude.Cast<ObjectId>().Select(i => i.Handle.ToString()));
                    // a polygon without overlay type (-1) is no island of one with island detection (INSEL_KENN 1)
                    Assert.Equal(new[] { "103" }, oIsl.Islands.Cast<ObjectId>().Select(i => i.Handle.ToString()));
                    // 10000 less 400 for 103 alone; in the full report 100 has two islands and
                    // 9200.
                    Assert.Equal(9600, oIsl.Area, 6);
                    IslandData oOpen = Islands.Get((Curve)oTrans.GetObject(Id(oDoc, "104"), OpenMode.ForRead));
                    // 104 is an open line, so no valid topology.
                    Assert.False(oOpen.ValidTopology);
                }
                // The setting is static, so the test ends with it false again.
                Islands.ReadIslands = true;
                Assert.Equal(1, Islands.ReadIslandsGet());
                Islands.ReadIslands = false;
                Assert.Equal(0, Islands.ReadIslandsGet());
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void ExportWritesAndDeletesTheOverlapTable()
        {
            using (ProductData oData = new ProductData())
            {
                Document oDoc = Open(oData);
                var lstData = new braraVia.Common.DataRecords
                {
                    new braraVia.Common.DataRecord { { "OV", "103" }, { "O1", "100" }, { "O2", "103" }, { "AREA", -400.0 } },
                    new braraVia.Common.DataRecord { { "OV", "109" }, { "O1", "" }, { "O2", "" }, { "AREA", 400.0 } },
                };
                string strFile = Export.ExportOverlapTable(lstData);
                Assert.Equal(Path.Combine(oData.Dir, "OVL_ANALYSIS.dbf"), strFile);
                Assert.True(DBServer.CreateInstance());
                object oDb = DBServer.OpenDb(strFile);
                Assert.Equal(2, DBServer.Count(oDb));
                // The first record read is the 109 row, not the first one handed in.
                Assert.True(DBServer.GoTop(oDb));
                // Filled from the installed profile, not from the records.
                Assert.Equal("StadtCAD Bauleitplanung", DBServer.ValueGet(oDb, "PROFILE_P1"));
                Assert.Equal(400.0, DBServer.ValueGet(oDb, "AREA"));
                DBServer.Skip(oDb);
                Assert.Equal(-400.0, DBServer.ValueGet(oDb, "AREA"));
                DBServer.Close(oDb);
                Assert.True(Export.ExportOverlapTableDelete());
                Assert.False(File.Exists(strFile));
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void ScObjReadsCodeProfileOverlayAndOffsetDirectionAndFiltersSelectThem()
        {
            using (ProductData oData = new ProductData())
            {
                Document oDoc = Open(oData);
                Editor oEd = oDoc.Editor;
                // All ten objects 100 to 109 carry a StadtCAD code.
                Assert.Equal(10, oEd.SelectAll(new SelectionFilter(Filter.AllScObj)).Value.Count);
                Assert.Equal(new[] { "105", "106" }, oEd.SelectAll(new SelectionFilter(Filter.AllScPoints)).Value.GetObjectIds().Select(i => i.Handle.ToString()));
                Assert.Equal(7, oEd.SelectAll(new SelectionFilter(Filter.AllScPolygonsOfModelspace)).Value.Count);
                using (Transaction oTrans = oDoc.Database.TransactionManager.StartTransaction())
                {
                    Curve oExcl = (Curve)oTrans.GetObject(Id(oDoc, "103"), OpenMode.ForRead);
                    Assert.Equal("10100", ScObj.GetScCode(oExcl));
                    Assert.Equal(2, ScObj.GetOvlType(oExcl));
                    Assert.Equal(-1, ScObj.GetOvlType((Entity)oTrans.GetObject(Id(oDoc, "100"), OpenMode.ForRead)));
                    Assert.Equal(1, ScObj.GetOffsetDir(oExcl));         // counterclockwise, overlay type 2
                }
                ScObj oObj = new ScObj(Id(oDoc, "103"));
                Assert.True(oObj.IsExclusion && oObj.OvlSubtractFromIsland && oObj.IsPolyline);
                // One definition per distinct code, even for 107, whose object is invalid.
                var lst = ScObj.FromObjList(new[] { Id(oDoc, "100"), Id(oDoc, "101"), Id(oDoc, "107") }, out braraVia.StadtCAD.ScObjDatas lstDefs);
                Assert.Equal(new[] { "10100", "10200", "99999" }, lstDefs.Select(d => d.ScData.Code));
                Assert.False(lst.Single(o => o.Handle == "107").IsValid);
                Application.DocumentManager.Close(oDoc);
            }
        }

        [Fact]
        public void BuildingIsPickedByThePointTypedAtThePrompt()
        {
            using (ProductData oData = new ProductData())
            {
                Document oDoc = Open(oData);
                // The setter returns the type it set.
                Assert.Equal("Wohnhaus", Buildings.BuildingTypeSet("100", "Wohnhaus"));
                Buildings.BuildingTypeSet("109", "Garage");
                Assert.Equal("Garage", Buildings.BuildingTypeGet("109"));
                // An object without a set type gives null.
                Assert.Null(Buildings.BuildingTypeGet("101"));
                // Feeds the point typed at the prompt; the finally restores the console so later
                // prompts are not answered from it.
                Application.Input = new StringReader("235,45\n");
                try { Assert.Equal("109", Buildings.SelectOnScreen().Handle.ToString()); }
                finally { Application.Input = System.Console.In; }
                Application.DocumentManager.Close(oDoc);
            }
        }
    }
}
