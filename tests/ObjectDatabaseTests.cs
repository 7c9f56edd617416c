/*
 * Tests the object profiles, the object manager and their dialogs on the product's data tables,
 * which are opened through DBServer. Each test works in the folder that ProductData sets up.
 * Profiles come from Objprof.dbf, and each names the table that holds its object codes. The object
 * manager reads and writes codes, fields and parent links in that table. The dialog tests give Run
 * one handler for each form as it comes up, and these handlers read fields and press buttons
 * through Field and Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using braraVia.Common;
using braraVia.Controls;
using braraVia.Forms;
using braraVia.StadtCAD;
using Xunit;
using static StadtCAD.Tests.Dialogs;

namespace StadtCAD.Tests
{
    /// <summary>The object profiles and the object manager on the product's data (data/DBK), through the DBServer stand-in.</summary>
    public class ObjectDatabaseTests
    {
        /// <summary>
        /// IDs of the two profiles in the data: BP's table is SCBP and Sonst's is SONST.
        /// </summary>
        const string BP = ObjectProfile.IdStadtCAD_BP, Sonst = ObjectProfile.IdSonstiges;
        /// <summary>
        /// The ten codes of the SCBP table in code order; 10000, 20000, 30000 and 40000 are the
        /// categories at the root.
        /// </summary>
        static readonly string[] Codes = { "10000", "10100", "10200", "20000", "20100", "30000", "31000", "31100", "40000", "40100" };

        /// <summary>
        /// Starts the DBServer and opens the table, failing the test if either step fails.
        /// </summary>
        static object Open(string strFile)
        {
            Assert.True(DBServer.CreateInstance());
            object oDb = DBServer.OpenDb(strFile);
            Assert.NotNull(oDb);
            return oDb;
        }

        // ---------------------------------------------------------------- object profiles

        [Fact]
        public void InstalledProfilesAreReadFromObjprofAndSortedByName()
        {
            using (ProductData d = new ProductData())
            {
                // Installed is sorted by name, so "Sonstiges" comes first.
                Assert.Equal(new[] { "Sonstiges", "StadtCAD Bauleitplanung" }, ObjectProfiles.Installed.Select(p => p.Name));
                // ItemByName ignores case.
                ObjectProfile p1 = ObjectProfiles.Installed.ItemByName("stadtcad bauleitplanung");
                Assert.Equal(new object[] { BP, "SCBP", 1, "Bebauungsplan nach BauGB und PlanZV", "Rechtsgrundlage", "PlanZV-Nr.", "GRZ", "GFZ", "Geschosse", d.Db + "SCBP.dbf" },
                    new object[] { p1.ID, p1.Table, p1.Number, p1.Desc, p1.Leg1, p1.Leg2, p1.Wert1, p1.Wert2, p1.Wert3, p1.FullPath });
                // Rebuild reads the file again: a profile appended with the DBServer comes in, in name order
                object oDb = Open(d.Db + "Objprof.dbf");
                // A record appended straight to Objprof.dbf shows up only after Rebuild, which
                // returns the new count of 3.
                Assert.True(DBServer.Append(oDb, new DataRecord { { "PNAME", "Altdaten" }, { "UNIQUEID", "ALT1" }, { "DATEI", "ALT" }, { "NR", 3 } }));
                DBServer.Close(oDb);
                Assert.Equal(3, ObjectProfiles.Installed.Rebuild());
                Assert.Equal(new[] { "Altdaten", "Sonstiges", "StadtCAD Bauleitplanung" }, ObjectProfiles.Installed.Select(p => p.Name));
                // SortByName on a list of any order
                ObjectProfiles lst = new ObjectProfiles { ObjectProfiles.Installed[2], ObjectProfiles.Installed[0], ObjectProfiles.Installed[1] };
                // Sorting a shuffled list by name restores the order of Installed.
                lst.SortByName();
                Assert.Equal(ObjectProfiles.Installed, lst);

                // The keys come back sorted. UNIQUEID gives ID, DATEI gives TABLE, NR gives NUM,
                // and FILE is the folder plus DATEI plus ".dbf". WERT1, which the appended record
                // lacks, reads as "".
                DataRecords recs = ObjectProfiles.Installed.GetRecordsets(new[] { "ID", "TABLE", "FILE", "NUM", "WERT1" });
                Assert.Equal(new object[] { d.Db + "ALT.dbf", "ALT1", 3, "ALT", "" }, recs[0].Values);
                Assert.Equal(new[] { "FILE", "ID", "NUM", "TABLE", "WERT1" }, recs[0].Keys);
                // A null field list returns all fields, NAME among them.
                Assert.Equal("Sonstiges", ObjectProfiles.Installed.GetRecordsets(null)[1]["NAME"]);
                // An empty list returns null, not an empty result.
                Assert.Null(new ObjectProfiles().GetRecordsets(null));
            }
        }

        [Fact]
        public void ActiveProfileIsKeptInTheRegistryAndFallsBackToTheStandardProfile()
        {
            using (ProductData d = new ProductData())
            {
                // nothing in the registry: "StadtCAD Bauleitplanung", although "Sonstiges" comes first
                Assert.Equal(BP, ObjectProfiles.ActiveProfileID);
                Assert.Equal("SCBP", ObjectProfiles.ActiveProfileTable);
                // Activate stores both the ID and the name in the product's registry values.
                Assert.True(ObjectProfiles.Activate(Sonst));
                Assert.Equal(Sonst, ScProduct.ScSubKeyValueGet("", "CurrentProfileID"));
                Assert.Equal("Sonstiges", ScProduct.ScSubKeyValueGet("", "CurrentProfile"));
                Assert.Equal("Sonstiges", ObjectProfiles.ActiveProfileName);
                // An ID that is not installed is refused.
                Assert.False(ObjectProfiles.Activate("7D0000000000"));
                ObjectProfiles.ActiveProfileName = "StadtCAD Bauleitplanung";
                // Setting the name selects the installed profile object itself.
                Assert.Same(ObjectProfiles.Installed[BP], ObjectProfiles.ActiveProfile);
                ObjectProfiles.ActiveProfile = ObjectProfiles.Installed[Sonst];
                Assert.Equal(Sonst, ObjectProfiles.ActiveProfileID);
                // an ID that is no longer installed: the standard profile again
                ScProduct.ScSubKeyValueSet("", "CurrentProfileID", "7D0000000000");
                Assert.Equal(BP, ObjectProfiles.ActiveProfileID);

                // Exists ignores the case of the ID.
                Assert.True(ObjectProfiles.Exists(BP.ToLower()));
                Assert.False(ObjectProfiles.Exists("7D0000000000"));
                // NameOf returns the name, an empty string for an empty ID, and a text naming the
                // ID when it is not installed.
                Assert.Equal(new[] { "StadtCAD Bauleitplanung", "", "Nicht vorhandenes Objektprofil 7D0" },
                    new[] { ObjectProfiles.NameOf(BP), ObjectProfiles.NameOf(""), ObjectProfiles.NameOf("7D0") });

                // without Objprof.dbf there is no profile and no active one
                File.Delete(d.Db + "Objprof.dbf");
                Assert.Equal(0, ObjectProfiles.Installed.Rebuild());
                // With no profile installed, the active ID is null.
                Assert.Null(ObjectProfiles.ActiveProfileID);
            }
        }

        [Fact]
        public void IndexesOfObjprofAndOfEachProfileAreCreatedAndDeleted()
        {
            using (ProductData d = new ProductData())
            {
                // CreateIndex writes Objprof.cdx next to the table.
                Assert.True(ObjectProfiles.CreateIndex());
                Assert.True(File.Exists(d.Db + "Objprof.cdx"));
                Assert.Equal(2, ObjectProfiles.Installed.Rebuild());      // now in the order PNAME
                // The profile tables have no index until Reindex builds one for each of them.
                Assert.False(ObjectProfiles.HasIndex(BP));
                ObjectProfiles.Installed.Reindex();
                Assert.True(ObjectProfiles.HasIndex(BP));
                Assert.True(ObjectProfiles.HasIndex(Sonst));
                object oDb = Open(d.Db + "SCBP.dbf");
                // The SCBP index has tags CODE_NR, TYPUS and PARENTID. PNAME is no tag there, so
                // SetOrder fails for it.
                Assert.Equal(new[] { true, true, true, false }, new[] { "CODE_NR", "TYPUS", "PARENTID", "PNAME" }.Select(t => DBServer.SetOrder(oDb, t)));
                DBServer.Close(oDb);

                // DeleteIndex removes Objprof.cdx, and ForceCreateIndex writes it again.
                Assert.True(ObjectProfiles.DeleteIndex());
                Assert.False(File.Exists(d.Db + "Objprof.cdx"));
                Assert.True(ObjectProfiles.ForceCreateIndex());
                Assert.True(ObjectProfiles.Installed[BP].DeleteIndex());
                Assert.False(File.Exists(d.Db + "SCBP.cdx"));
                // Reindex(true) writes the deleted SCBP index again.
                ObjectProfiles.Installed.Reindex(true);
                Assert.True(File.Exists(d.Db + "SCBP.cdx"));
                Assert.True(ObjectProfiles.Installed[BP].ForceCreateIndex());
            }
        }

        // ---------------------------------------------------------------- object manager

        [Fact]
        public void QueryInAllFourForms()
        {
            using (new ProductData())
            {
                // Query returns the profile's objects in code order.
                ScDbObjs objs = ObjectManager.Query(ObjectProfiles.Installed[BP]);
                Assert.Equal(Codes, objs.Select(o => o.Code));
                ScDbObj o1 = objs[1];
                // The type follows the FLAECHE field, as the data of these codes shows: the
                // categories (0) are folders, and 1 gives a polygon, 2 a polyline and 3 a block.
                Assert.Equal(new object[] { "Allgemeines Wohngebiet", "10000", GeometryType.Polygon, 2 }, new object[] { o1.Name, o1.Parent, o1.Type, o1.Icon });
                Assert.Equal(new[] { GeometryType.UndefinedOrFolder, GeometryType.Polyline, GeometryType.Block }, new[] { objs[0].Type, objs[4].Type, objs[7].Type });

                ScDbObjs coll = new ScDbObjs { new ScDbObj("1", "x", "", 0) };
                // Querying into a filled collection replaces its content, so the "1" entry is
                // gone.
                ObjectManager.Query(coll, ObjectProfiles.Installed[BP]);
                Assert.Equal(Codes, coll.Select(o => o.Code));

                // Records are selected by one field value, and only the named fields come back.
                DataRecords recs = ObjectManager.Query(BP, "PARENT_ID", "10000", new[] { "CODE_NR", "WERT1" });
                Assert.Equal(new object[] { "10100", 0.4, "10200", 0.6 }, recs.SelectMany(r => new[] { r["CODE_NR"], r["WERT1"] }));
                // With a single field name the result is a plain list of its values; a null
                // profile stands for the active one.
                Assert.Equal(new object[] { "10100", "10200" }, ObjectManager.Query(null, "FLAECHE", 1, "CODE_NR"));
                // "*" in the value works as a wildcard.
                Assert.Equal(new object[] { "Straßenbegrenzungslinie" }, ObjectManager.Query(BP, "TYPUS", "Straßen*", "TYPUS"));
                // No match gives null.
                Assert.Null(ObjectManager.Query(BP, "FLAECHE", 7, "CODE_NR"));

                ScCodes codes = new ScCodes { new ScCode(BP, "31100"), new ScCode(BP, "99999"), new ScCode(BP, "20100") };
                recs = ObjectManager.Query(codes, new List<string> { "TYPUS" });
                // The records come back in code order, and a code missing from the table gets only
                // CODE_NR.
                Assert.Equal(new[] { "20100|Straßenbegrenzungslinie", "31100|Baum, zu erhalten", "99999|" },
                    recs.Select(r => r["CODE_NR"] + "|" + (r.ContainsKey("TYPUS") ? r["TYPUS"] : "")));
                // Each record names its profile in PROF_ID.
                Assert.Equal(BP, recs[0]["PROF_ID"]);
                Assert.Equal(15, ObjectManager.Query(codes)[0].Count);    // all 14 fields and PROF_ID
            }
        }

        [Fact]
        public void ListExistsFieldGetFieldsGetAndFieldInfo()
        {
            using (new ProductData())
            {
                // List returns the codes in code order.
                Assert.Equal(Codes, ObjectManager.List(BP));
                Assert.True(ObjectManager.Exists(null, "40100"));
                Assert.False(ObjectManager.Exists(BP, "40101"));
                Assert.Equal("Höhenbezugspunkt", ObjectManager.FieldGet(BP, "40100", "TYPUS"));
                // FieldGet returns numeric fields as int when they hold whole numbers, here 3 for
                // FLAECHE.
                Assert.Equal(3, ObjectManager.FieldGet(BP, "40100", "FLAECHE"));
                DataRecord rec = ObjectManager.FieldsGet(BP, "10100");
                // The keys are sorted by name.
                Assert.Equal(new[] { "CODE_NR", "FLAECHE", "INSEL_KENN", "MITSYMB", "PARENT_ID", "PREVIEW", "RECHT", "RECHT2", "SYMB", "TYPUS", "UEBERL", "WERT1", "WERT2", "WERT3" }, rec.Keys);
                Assert.Equal(new object[] { "10100", 1, 1, 0, "10000", "10100.png", "§ 4 BauNVO", "1.1.3", "", "Allgemeines Wohngebiet", 0, 0.4, 1.2, 2.0 }, rec.Values);
                rec = ObjectManager.FieldsGet(BP, "31100", "MITSYMB", "RECHT2");
                // Only the named fields are read.
                Assert.Equal(new object[] { 1, "13.2.2" }, rec.Values);

                DataRecords info = ObjectManager.FieldInfo(BP);
                Assert.Equal(14, info.Count);
                // Entry 9 describes WERT1: a numeric field (dBase type N) 6 wide with 2 decimals.
                Assert.Equal(new object[] { "WERT1", "N", 6, 2 }, new[] { "NAME", "TYPE", "LEN", "DEC" }.Select(k => info[9][k]));
            }
        }

        [Fact]
        public void FieldDescriptionsComeFromStructureDbf()
        {
            using (new ProductData())
            {
                SortedList<string, string> desc = ObjectManager.FieldDescriptions();
                Assert.Equal(ObjectManager.FieldsGet(BP, "10000").Keys, desc.Keys);      // NR 1 only, not Objprof's PNAME
                Assert.Equal("Schlüsselnummer der übergeordneten Ebene", desc["PARENT_ID"]);
            }
        }

        [Fact]
        public void TemplateHoldsTheDefaultOfEachFieldInStructureDbf()
        {
            using (new ProductData())
            {
                DataRecord tpl = ObjectManager.GetTemplate();
                // The template has the same field names as a table record.
                Assert.Equal(ObjectManager.FieldsGet(BP, "10000").Keys, tpl.Keys);
                // Each default has the field's type: empty text, a zero parent code and doubles.
                Assert.Equal(new object[] { "", "0000000000", 0.0, 1.0 }, new[] { "TYPUS", "PARENT_ID", "FLAECHE", "WERT1" }.Select(k => tpl[k]));
            }
        }

        [Fact]
        public void AppendOrUpdateFieldPutAndDelete()
        {
            using (new ProductData())
            {
                // A new code is appended as a new record.
                Assert.True(ObjectManager.AppendOrUpdate(BP, new DataRecord { { "CODE_NR", "10300" }, { "TYPUS", "Gewerbegebiet" }, { "PARENT_ID", "10000" }, { "FLAECHE", 1 }, { "WERT1", 0.8 } }));
                Assert.Equal("Gewerbegebiet", ObjectManager.FieldGet(BP, "10300", "TYPUS"));
                // With a known code only the given fields change, so WERT1 keeps 0.8; null stands
                // for the active profile.
                Assert.True(ObjectManager.AppendOrUpdate(null, new DataRecord { { "CODE_NR", "10300" }, { "TYPUS", "Gewerbegebiet (GE)" } }));
                Assert.Equal(new object[] { "Gewerbegebiet (GE)", 0.8 }, ObjectManager.FieldsGet(BP, "10300", "TYPUS", "WERT1").Values);
                // Only the one code was added, giving 11.
                Assert.Equal(11, ObjectManager.List(BP).Count);
                // A record without CODE_NR is refused.
                Assert.False(ObjectManager.AppendOrUpdate(BP, new DataRecord { { "TYPUS", "ohne Code" } }));

                // A short written to a numeric field reads back as 2.0.
                Assert.True(ObjectManager.FieldPut(BP, "10300", "WERT2", (short)2));
                // Several fields of one code can be set from one record.
                Assert.True(ObjectManager.FieldPut(BP, "10300", new DataRecord { { "RECHT", "§ 8 BauNVO" }, { "INSEL_KENN", 1 } }));
                Assert.Equal(new object[] { 1, "§ 8 BauNVO", 2.0 }, ObjectManager.FieldsGet(BP, "10300", "INSEL_KENN", "RECHT", "WERT2").Values);
                // Writing to an unknown code fails.
                Assert.False(ObjectManager.FieldPut(BP, "99999", "WERT2", 2));

                Assert.True(ObjectManager.Delete(BP, "10300"));
                Assert.False(ObjectManager.Exists(BP, "10300"));
                // A second delete fails, since the code is gone.
                Assert.False(ObjectManager.Delete(BP, "10300"));
                Assert.Equal(Codes, ObjectManager.List(BP));
            }
        }

        [Fact]
        public void DeleteCategoryReparentsItsChildrenAndRootOfFollowsTheParents()
        {
            using (new ProductData())
            {
                // RootOf follows the parent links up to the root category, so 31100 and 31000 give
                // 30000. An unknown or empty code gives null.
                Assert.Equal(new[] { "30000", "30000", "10000", "30000", null, null },
                    new[] { "31100", "31000", "10100", "30000", "99999", "" }.Select(c => ObjectManager.RootOf(BP, c)));
                // An unknown profile gives null.
                Assert.Null(ObjectManager.RootOf("7D0", "31100"));
                // Deleting a category moves its children to its parent, so 31100 then lies
                // directly below 30000.
                Assert.True(ObjectManager.DeleteCategory(BP, "31000"));
                Assert.False(ObjectManager.Exists(BP, "31000"));
                Assert.Equal("30000", ObjectManager.FieldGet(BP, "31100", "PARENT_ID"));
                Assert.Equal("30000", ObjectManager.RootOf(null, "31100"));
                // The category is gone, so a second delete fails.
                Assert.False(ObjectManager.DeleteCategory(BP, "31000"));
            }
        }

        [Fact]
        public void GetNewCodeAndUseDotNetForQuery()
        {
            using (new ProductData())
            {
                // GetNewCode counts up from the given level: 10000 gives 10001, and 31000 gives
                // 31001.
                Assert.Equal(new[] { "10001", "31001", "20001" }, new[] { ObjectManager.GetNewCode(BP, "10000"), ObjectManager.GetNewCode(BP, "31000"), ObjectManager.GetNewCode(null, "20000") });
                Assert.True(ObjectManager.AppendOrUpdate(BP, new DataRecord { { "CODE_NR", "10001" }, { "PARENT_ID", "10000" } }));
                // Once 10001 is taken, the next call skips it.
                Assert.Equal("10002", ObjectManager.GetNewCode(BP, "10000"));
                Assert.Equal("10001", ObjectManager.GetNewCode(Sonst, "10000"));     // the profile without codes: the first below the parent

                Assert.False(ObjectManager.UseDotNetForQuery);
                // The setting is stored as 1 in the product's registry value, under the name as
                // written.
                ObjectManager.UseDotNetForQuery = true;
                Assert.Equal(1, ScProduct.ScSubKeyValueGet("Planzeichenkatalog", "UseDortNetForQuery"));
                Assert.True(ObjectManager.UseDotNetForQuery);
                ObjectManager.UseDotNetForQuery = false;
                Assert.False(ObjectManager.UseDotNetForQuery);
            }
        }

        [Fact]
        public void ObjectDataOfACodeAndTheErrorPathsOfAnUnknownCodeAndAMissingTable()
        {
            using (ProductData d = new ProductData())
            {
                ScObjData o = new ScObjData(BP, "31100");
                // A known code in an installed profile is valid, with state CorrectData.
                Assert.True(o.IsValid);
                Assert.Equal(new object[] { "Baum, zu erhalten", GeometryType.Block, true, true, false, "§ 9 (1) 25b BauGB", 1.0, ScDataState.CorrectData },
                    new object[] { o.Name, o.Topology, o.HasSymbol, o.IsOverlayObject, o.IslandDetection, o.Legend1, o.Value1, o.ValidationState });

                // an unknown code
                o = new ScObjData(BP, "99999");
                Assert.False(o.IsValid);
                Assert.Equal(ScDataState.ObjectNotFound, o.ValidationState);
                // An unknown code makes FieldGet and FieldsGet return null.
                Assert.Null(ObjectManager.FieldGet(BP, "99999", "TYPUS"));
                Assert.Null(ObjectManager.FieldsGet(BP, "99999"));
                // The flags combine: an unknown profile sets both of them.
                Assert.Equal(ScDataState.ObjectNotFound | ScDataState.ProfileNotFound, new ScObjData("7D0", "10100").ValidationState);

                // "Sonstiges" names the table SONST.dbf: the error paths where it is missing
                File.Delete(d.Db + "SONST.dbf");
                // With the table missing, reads return null and writes fail.
                Assert.Null(ObjectManager.List(Sonst));
                Assert.Null(ObjectManager.FieldInfo(Sonst));
                Assert.Null(ObjectManager.Query(Sonst, "CODE_NR", "*", "CODE_NR"));
                // Query with a profile object returns an empty list here, not null.
                Assert.Empty(ObjectManager.Query(ObjectProfiles.Installed[Sonst]));
                Assert.False(ObjectManager.Exists(Sonst, "10100"));
                Assert.False(ObjectManager.AppendOrUpdate(Sonst, new DataRecord { { "CODE_NR", "10100" } }));
                // Its codes then count as not found.
                Assert.Equal(ScDataState.ObjectNotFound, new ScObjData(Sonst, "10100").ValidationState);
            }
        }

        [Fact]
        public void ProjectInfosAreReadFromAProjectRecord()
        {
            using (ProductData d = new ProductData())
            {
                string strFile = Path.Combine(d.Dir, "Projekt.dbf");
                // An empty project table is copied into the product folder, then one record is
                // appended and saved.
                File.Copy(Path.Combine(Host.Bin, "data", "db", "Projekt.dbf"), strFile);
                object oDb = Open(strFile);
                Assert.True(DBServer.Append(oDb, new DataRecord { { "FIRSTWRITE", new DateTime(2024, 3, 1) }, { "FIRSTTIME", "08:15:30" }, { "ERZ_NAME", "Meier" },
                    { "ERZEUGER", "PC-01" }, { "LASTWRITE", new DateTime(2024, 5, 2) }, { "LASTTIME", "17:00" }, { "BEARB_NAME", "Schulz" }, { "BEARBEITER", "PC-02" }, { "INFO", "B-Plan Nr. 12" } }));
                Assert.True(DBServer.Save(oDb));
                DBServer.Close(oDb);

                oDb = Open(strFile);
                // The table is closed before the properties are read, so ProjectInfos takes its
                // values when it is built.
                ProjectInfos p = new ProjectInfos(oDb);
                DBServer.Close(oDb);
                // Each date field and its time field join into one DateTime, and "17:00" gives
                // zero seconds.
                Assert.Equal(new object[] { new DateTime(2024, 3, 1, 8, 15, 30), "Meier", "PC-01", new DateTime(2024, 5, 2, 17, 0, 0), "Schulz", "PC-02", "B-Plan Nr. 12" },
                    new object[] { p.Created, p.CreatedByUser, p.CreatedByWorkstation, p.Modified, p.ModifiedByUser, p.ModifiedByWorkstation, p.Text });
            }
        }

        // ---------------------------------------------------------------- the rules underneath

        [Fact]
        public void CodeTreeNestsByParentAndPutsOrphansAtTheRoot()
        {
            using (new ProductData())
            {
                // A code whose parent does not exist.
                Assert.True(ObjectManager.AppendOrUpdate(BP, new DataRecord { { "CODE_NR", "50100" }, { "TYPUS", "Waise" }, { "PARENT_ID", "50000" }, { "FLAECHE", 2 } }));
                using (ScCodeTree tree = new ScCodeTree())
                {
                    tree.LoadObjectProfile(ObjectProfiles.Installed[BP]);
                    Func<TreeNodeCollection, string> show = null;
                    // show prints each node as name:image, with its children in brackets, so the
                    // whole tree can be compared as one string.
                    show = nodes => string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Name + ":" + n.ImageIndex + (n.Nodes.Count > 0 ? "(" + show(n.Nodes) + ")" : "")));
                    // The orphan 50100 lies at the root after the categories. ImageIndex follows
                    // the icons: 0 for categories, 2 for polygons, 3 for polylines and 4 for
                    // blocks.
                    Assert.Equal("10000:0(10100:2,10200:2),20000:0(20100:3),30000:0(31000:0(31100:4)),40000:0(40100:4),50100:3", show(tree.Nodes));
                    // The node text joins the code and the name.
                    Assert.Equal("31100 - Baum, zu erhalten", tree.Nodes.Find("31100", true)[0].Text);
                    // Eleven objects: the ten codes and the orphan.
                    Assert.Equal(11, tree.Objects.Count);
                    Assert.True(tree.Contains("40100"));
                    // Contains matches whole codes only.
                    Assert.False(tree.Contains("4010"));
                    Assert.True(tree.SelectObject("20100"));
                    // The selected node's Tag is the object itself.
                    Assert.Equal("20100", ((ScDbObj)tree.SelectedNode.Tag).Code);

                    // assigning a profile loads it
                    tree.Profile = ObjectProfiles.Installed[Sonst];
                    // Sonst has no codes, so the tree is empty.
                    Assert.Equal(new object[] { ObjectProfiles.Installed[Sonst], 0 }, new object[] { tree.Profile, tree.Nodes.Count });
                    // an orphan that comes after its child in code order takes it along
                    Assert.True(ObjectManager.AppendOrUpdate(BP, new DataRecord { { "CODE_NR", "51000" }, { "TYPUS", "Waise" }, { "PARENT_ID", "50000" }, { "FLAECHE", 0 } }));
                    Assert.True(ObjectManager.AppendOrUpdate(BP, new DataRecord { { "CODE_NR", "50900" }, { "TYPUS", "Kind" }, { "PARENT_ID", "51000" }, { "FLAECHE", 2 } }));
                    tree.LoadObjectProfile(ObjectProfiles.Installed[BP]);
                    // 50900 ends up below 51000, and 51000 stands before 50100 at the root.
                    Assert.EndsWith(",40000:0(40100:4),51000:0(50900:3),50100:3", show(tree.Nodes));
                }
                // the selector loads the chosen profile without a handler for its change
                using (ScObjSelector sel = new ScObjSelector())
                {
                    sel.Initialize(BP, "10100");
                    // Initialize takes the profile and the code and selects that code.
                    Assert.Equal("10100", sel.Code);
                    sel.ObjectProfile = ObjectProfiles.Installed[Sonst];
                    Assert.Equal(new object[] { ObjectProfiles.Installed[Sonst], 0 }, new object[] { sel.ScCodeTree.Profile, sel.ScCodeTree.Nodes.Count });
                }
            }
        }

        [Fact]
        public void GetNextCountsUpBelowTheCategory()
        {
            ScDbObjs objs = new ScDbObjs();
            // Builds the objects without a table: codes ending in 0000 get the root code as
            // parent, and the others their first digit followed by 0000, so 31100 gets 30000.
            objs.AddRange(Codes.Select(c => new ScDbObj(c, "", c.EndsWith("0000") ? "0000000000" : c.Substring(0, 1) + "0000", c.EndsWith("00") ? 0 : 1)));
            // GetNext counts up from the level: 10000 gives 10001 and 10100 gives 10101. The
            // single digit "2" is read as the category 20000 and gives 20001.
            Assert.Equal(new[] { "10001", "10101", "31001", "20001" }, new[] { "10000", "10100", "31000", "2" }.Select(objs.GetNext));
            objs.Add(new ScDbObj("10001", "", "10000", 1));
            // Taken codes are skipped, so with 10001 added, 10002 follows.
            Assert.Equal("10002", objs.GetNext("10000"));
            Assert.Equal("10101011", objs.GetNext("1010101"));      // longer than any code and like none
            // An empty prefix gives the first category, and a prefix gives the first category that
            // starts with it: "31" gives 31000.
            Assert.Equal(new[] { "10000", "10000", "31000" }, new[] { objs.GetCategory(""), objs.GetCategory("1"), objs.GetCategory("31") });
            // Codes that start like the level: 31000 itself and 31100.
            Assert.Equal(new[] { "31000", "31100" }, objs.GetSimilar("31000").Select(o => o.Code));
            // The objects whose parent is the root code.
            Assert.Equal(new[] { "10000", "20000", "30000", "40000" }, objs.ItemsAtRoot.Select(o => o.Code));
            Assert.Equal("0000000000", new ScDbObj("5", "", "5", 0).Parent);     // its own parent: at the root
        }

        [Fact]
        public void SeekByOrderFindsTheWholeCodeOnly()
        {
            using (ProductData d = new ProductData())
            {
                object oDb = Open(d.Db + "SCBP.dbf");
                Assert.False(DBServer.SetOrder(oDb, "CODE_NR"));        // no index yet: Locate
                // Without an index Seek still finds the whole code.
                Assert.True(ObjectManager.Seek(oDb, "20100", false));
                Assert.Equal("Straßenbegrenzungslinie", DBServer.ToString(oDb, "TYPUS"));
                // A code that is not in the table is not found.
                Assert.False(ObjectManager.Seek(oDb, "20101", false));
                DBServer.Close(oDb);

                // With the index built, SetOrder on CODE_NR now succeeds.
                Assert.True(ObjectProfiles.Installed[BP].CreateIndex());
                oDb = Open(d.Db + "SCBP.dbf");
                Assert.True(DBServer.SetOrder(oDb, "CODE_NR"));
                Assert.True(ObjectManager.Seek(oDb, "20100", true));
                // After the seek the record pointer stands on 20100, whose FLAECHE is 2.
                Assert.Equal(2, DBServer.ToInt(oDb, "FLAECHE"));
                Assert.False(DBServer.Seek(oDb, "2010"));                 // the added blank keeps a part from matching
                Assert.True(DBServer.SetOrder(oDb, "PARENTID"));
                List<string> lst = new List<string>();
                for (; DBServer.NotEOF(oDb); DBServer.Skip(oDb)) lst.Add(DBServer.ToString(oDb, "CODE_NR"));
                // PARENTID orders by parent code first: the root categories, then the children of
                // 10000, 20000, 30000, 31000 and 40000. Codes with the same parent stay in code
                // order.
                Assert.Equal(new[] { "10000", "20000", "30000", "40000", "10100", "10200", "20100", "31000", "31100", "40100" }, lst);
                Assert.True(DBServer.SetOrder(oDb, "TYPUS"));
                // After SetOrder the pointer stands on the first record in that order, the
                // alphabetically first TYPUS.
                Assert.Equal("Allgemeines Wohngebiet", DBServer.ToString(oDb, "TYPUS"));
                // The order does not change the count of ten records.
                Assert.Equal(10, DBServer.Count(oDb));
                DBServer.Close(oDb);
            }
        }

        [Fact]
        public void ValueGetAndValueSetConvertByFieldType()
        {
            using (ProductData d = new ProductData())
            {
                object oDb = Open(d.Db + "SCBP.dbf");
                Assert.True(ObjectManager.Seek(oDb, "10100", false));
                // ValueGet returns each value typed by its field: text, int for FLAECHE, and
                // double for the WERT fields.
                Assert.Equal(new object[] { "10100", 1, 0.4, 2.0 }, new[] { "CODE_NR", "FLAECHE", "WERT1", "WERT3" }.Select(f => DBServer.ValueGet(oDb, f)));
                // The To readers return a value only for a field of their own type, and otherwise
                // the empty value of that type: "" for WERT1 as text, 0 for TYPUS as int, 0.0 for
                // FLAECHE as double.
                Assert.Equal(new object[] { 1, 0.4, "", 0, 0.0 }, new object[] { DBServer.ToInt(oDb, "FLAECHE"), DBServer.ToDouble(oDb, "WERT1"),
                    DBServer.ToString(oDb, "WERT1"), DBServer.ToInt(oDb, "TYPUS"), DBServer.ToDouble(oDb, "FLAECHE") });
                Assert.True(DBServer.ValueSet(oDb, "FLAECHE", (short)2));
                Assert.True(DBServer.ValueSet(oDb, "WERT1", 0.25));
                // Trailing blanks are cut when the text is read back.
                Assert.True(DBServer.ValueSet(oDb, "TYPUS", "WA "));
                Assert.Equal(new object[] { 2, 0.25, "WA" }, new[] { "FLAECHE", "WERT1", "TYPUS" }.Select(f => DBServer.ValueGet(oDb, f)));
                // A record with an unknown field returns false, but the known WERT2 is still
                // written.
                Assert.False(DBServer.ValueSet(oDb, new DataRecord { { "WERT2", 1.5 }, { "NICHTDA", 1 } }));
                Assert.Equal(1.5, DBServer.ValueGet(oDb, "WERT2"));
                Assert.Equal("CODE_NR", DBServer.FieldName(oDb, 1));
                DBServer.Close(oDb);

                // whole numbers above 32767
                Assert.Equal(40000, DBServer.ToInt(40000));
                oDb = Open(d.Db + "statistic_overview.dbf");
                Assert.True(DBServer.Append(oDb, new DataRecord { { "NUMBOFENT", 40000 } }));
                Assert.Equal(40000, DBServer.ToInt(oDb, "NUMBOFENT"));
                // One record plus 39999 appends gives 40000, above the 16-bit limit of 32767.
                for (int i = 1; i < 40000; i++) DBServer.Append(oDb);
                Assert.Equal(40000, DBServer.Count(oDb));
                DBServer.Close(oDb);
            }
        }

        // ---------------------------------------------------------------- dialogs

        static Button Accept(Form f) => Field<Button>(f, "pbAccept");

        [Fact]
        public void ProfileDialogReturnsAndActivatesTheChosenProfile()
        {
            using (new ProductData())
            {
                // The dialog opens with BP ticked, and the handler picks "Sonstiges" and accepts.
                string strId = Run(() => ObjectProfiles.Select(BP, true), On<ScProfSelect>(f =>
                {
                    ListView lst = Field<ListView>(f, "lstProfiles");
                    Assert.Equal(new[] { "Sonstiges", "StadtCAD Bauleitplanung" }, lst.Items.Cast<ListViewItem>().Select(i => i.Text));
                    // ImageIndex 1 marks the ticked profile, and selecting another item moves the
                    // tick.
                    Assert.Equal(new[] { 0, 1 }, lst.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));   // the given one is ticked
                    lst.Items[0].Selected = true;
                    Assert.Equal(new[] { 1, 0 }, lst.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));
                    Accept(f).PerformClick();
                }));
                Assert.Equal(Sonst, strId);
                // Accepting also makes the chosen profile the active one.
                Assert.Equal(Sonst, ObjectProfiles.ActiveProfileID);
                // Cancel returns null and leaves the active profile as it was.
                Assert.Null(Run(() => ObjectProfiles.Select(BP, true), On<ScProfSelect>(f => Field<Button>(f, "pbCancel").PerformClick())));
                Assert.Equal(Sonst, ObjectProfiles.ActiveProfileID);
            }
        }

        [Fact]
        public void ObjectDialogAcceptsOnlyAllowedTypes()
        {
            using (new ProductData())
            {
                // Only polygons are allowed here, so Accept follows the type of the selected node.
                string[] res = Run(() => ObjectManager.SelectObject(BP, "10100", GeometryType.Polygon), On<ScObjSelect>(f =>
                {
                    ScCodeTree tree = Field<ScObjSelector>(f, "Selector").ScCodeTree;
                    Assert.Equal("10100", tree.SelectedNode.Name);
                    Assert.True(Accept(f).Enabled);
                    // 20100 is a polyline and 10000 a category, so Accept stays off for both; the
                    // polygon 10200 turns it on.
                    Assert.Equal(new[] { false, false, true }, new[] { "20100", "10000", "10200" }.Select(c => tree.SelectObject(c) && Accept(f).Enabled));
                    Accept(f).PerformClick();
                }));
                // The result holds the profile ID and the code.
                Assert.Equal(new[] { BP, "10200" }, res);
                // any type by default; a double-click takes it
                res = Run(() => ObjectManager.SelectObject(null, null), On<ScObjSelect>(f =>
                {
                    ScCodeTree tree = Field<ScObjSelector>(f, "Selector").ScCodeTree;
                    tree.SelectObject("31100");
                    // The protected double-click handler is called directly and takes the selected
                    // node as the choice.
                    Invoke(tree, "OnDoubleClick", EventArgs.Empty);
                }));
                Assert.Equal(new[] { BP, "31100" }, res);
                // Cancel gives an empty array, not null.
                Assert.Empty(Run(() => ObjectManager.SelectObject(BP, "10100"), On<ScObjSelect>(f => Field<Button>(f, "pbCancel").PerformClick())));
            }
        }

        [Fact]
        public void NewCodeDialogProposesTheNextFreeCodeAndRefusesShortOrTakenCodes()
        {
            using (new ProductData())
            {
                string[] res = Run(() => ObjectManager.SelectNewCode(BP, "20000", false), On<ScNewCode>(f =>
                {
                    ScCodeInput edt = Field<ScCodeInput>(f, "edtCode");
                    Label info = Field<Label>(f, "txtInfo");
                    ScObjSelector sel = Field<ScObjSelector>(f, "oScObjSelector");
                    // Opened below 20000, the dialog proposes 20001, shows the level, enables
                    // Accept and locks the profile list.
                    Assert.Equal(new object[] { "20001", "20000", true, false }, new object[] { edt.Text, Field<Label>(f, "vartxtCat").Text, Accept(f).Enabled, sel.ObjProfileList.Enabled });
                    // A four-digit code is refused with a hint.
                    edt.Text = "2001";
                    Assert.False(Accept(f).Enabled);
                    Assert.Contains("zu klein", info.Text);
                    // A code that already exists is refused as well.
                    edt.Text = "20100";
                    Assert.False(Accept(f).Enabled);
                    Assert.Contains("existiert bereits", info.Text);
                    sel.ScCodeTree.SelectObject("20000");          // the level again; the retry button proposes its next code
                    Field<Button>(f, "pbRetry").PerformClick();
                    Assert.Equal("20001", edt.Text);
                    Assert.True(Accept(f).Enabled);
                    Accept(f).PerformClick();
                }));
                // The result holds the profile, the new code and its level.
                Assert.Equal(new[] { BP, "20001", "20000" }, res);
                Assert.False(ObjectManager.Exists(BP, "20001"));       // nothing written
                // the profile without codes: no level to propose
                Assert.Null(Run(() => ObjectManager.SelectNewCode(Sonst, "", false), On<ScNewCode>(f =>
                {
                    Assert.Equal("", Field<ScCodeInput>(f, "edtCode").Text);
                    Field<Button>(f, "pbCancel").PerformClick();
                })));
            }
        }

        [Fact]
        public void CompareDialogListsMarksAndCopiesFieldValues()
        {
            using (new ProductData())
            {
                // pick selects a code in the object dialog and accepts it.
                Action<Form, string> pick = (f, c) => { Field<ScObjSelector>(f, "Selector").ScCodeTree.SelectObject(c); Accept(f).PerformClick(); };
                // The handlers follow the order in which the forms appear: compare, object dialog
                // for the first object, compare, object dialog for the second, compare for the
                // checks, and last the message box.
                Run(() => { using (ScObjCompare f = new ScObjCompare()) return f.ShowDialog(); },
                    On<ScObjCompare>(f => Field<Button>(f, "pbObj1").PerformClick()),
                    On<ScObjSelect>(f => pick(f, "10100")),
                    On<ScObjCompare>(f => Field<Button>(f, "pbObj2").PerformClick()),
                    On<ScObjSelect>(f => { Assert.Equal("10100", f.Code); pick(f, "10200"); }),    // the last choice comes first
                    On<ScObjCompare>(f =>
                    {
                        Assert.Equal(new[] { "10100", "Allgemeines Wohngebiet", "StadtCAD Bauleitplanung", "10200", "Mischgebiet" },
                            new[] { "edtCode1", "edtName1", "edtProfileName1", "edtCode2", "edtName2" }.Select(n => Field<TextBox>(f, n).Text));
                        ListView lst = Field<ListView>(f, "lstDif");
                        // By default only the differing fields are listed, in name order.
                        Assert.Equal(new[] { "CODE_NR", "PREVIEW", "RECHT", "RECHT2", "TYPUS", "WERT1", "WERT3" }, lst.Items.Cast<ListViewItem>().Select(i => i.Text));
                        Field<CheckBox>(f, "chbAll").Checked = true;       // all fields, the differing ones marked
                        // The check box lists all 14 fields.
                        Assert.Equal(14, lst.Items.Count);
                        Assert.Equal(new[] { "CODE_NR", "PREVIEW", "RECHT", "RECHT2", "TYPUS", "WERT1", "WERT3" },
                            lst.Items.Cast<ListViewItem>().Where(i => i.BackColor == Color.Salmon).Select(i => i.Text));
                        ListViewItem w = lst.Items.Cast<ListViewItem>().First(i => i.Text == "WERT1");
                        // ToString keeps the check independent of the culture's decimal separator.
                        // Columns 1 and 2 hold both objects' values, and column 3 the field's
                        // description.
                        Assert.Equal(new[] { 0.4.ToString(), 0.6.ToString(), "Wert 1 (GRZ)" }, new[] { 1, 2, 3 }.Select(n => w.SubItems[n].Text));
                        Rectangle r = w.SubItems[1].Bounds;
                        // A double-click on the first object's value copies it to the second after
                        // a question, which Answer confirms with Yes.
                        Invoke(f, "OnDblClicked", lst, new MouseEventArgs(MouseButtons.Left, 2, r.X + 3, r.Y + 3, 0));
                        Assert.Equal(0.4.ToString(), w.SubItems[2].Text);
                        f.Close();
                    }),
                    Answer(DialogResult.Yes, c => Assert.Equal("Wert übertragen", c)));
                // The copied value is written to the table, not only shown.
                Assert.Equal(0.4, ObjectManager.FieldGet(BP, "10200", "WERT1"));
            }
        }
    }
}
