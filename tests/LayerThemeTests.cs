/*
 * Runs the layer theme commands and Lisp functions in separate host processes on copies of the
 * test data, then opens the written drawing in this process to check what was stored. Import
 * builds a theme dictionary below the layer table's extension dictionary, holding groups, a
 * properties Xrecord and a layer state. Export writes a template, which the export file classes
 * read back. The last test checks that the register commands, called both as commands and as Lisp
 * functions, write and then remove the application key under the current user.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.AutoCAD;
using braraVia.ScLTM;
using braraVia.ScLTM.XML;
using Microsoft.Win32;
using Xunit;

namespace StadtCAD.Tests
{
    public class LayerThemeTests
    {
        /// <summary>
        /// A dictionary parent is searched directly; any other object is searched through its
        /// extension dictionary, which is opened without a check and so must exist.
        /// </summary>
        static DBDictionary Dict(DBObject parent, string key)
        {
            DBDictionary d = parent is DBDictionary pd ? pd : (DBDictionary)parent.ExtensionDictionary.GetObject(OpenMode.ForRead);
            return (DBDictionary)d[key].GetObject(OpenMode.ForRead);
        }

        [Fact]
        public void StartLoadsTheManager()
        {
            // Run returns the raw command line output, and a new drawing is enough here.
            Assert.Contains("StadtCAD-Layerthemen-Manager wird geladen...", new Host().Run(null, null, "LTMTest"));
        }

        [Fact]
        public void ImportCreatesThemeWithGroupsLayerStateAndXrefGroups()
        {
            Host h = new Host("themes.dxf", "template.xml");
            // Results holds one entry per line. A new theme returns its entity name, while a
            // second import of the same name and a missing file both return nil.
            string[] res = h.Results("themes.dxf", "out.dxf", "(ltm_import_template \"template.xml\" \"Neu\")",
                "(ltm_import_template \"template.xml\" \"Neu2\" \"Planung\")", "(ltm_import_template \"template.xml\" \"Neu\")",
                "(ltm_import_template \"fehlt.xml\" \"X\")");
            Assert.Matches("<Entity name: [0-9A-F]+>", res[0]);
            Assert.Matches("<Entity name: [0-9A-F]+>", res[1]);
            Assert.Equal(new[] { "nil", "nil" }, res.Skip(2));

            // out.dxf is written by the host run, so it shows the state after all four lines.
            Database db = h.Open("out.dxf");
            // the manager of a drawing without a transaction commits and ends the one it starts
            Assert.False(LayerThemesManager.Get(db).Themes.IsNull);
            Assert.Equal(0, db.TransactionManager.NumberOfActiveTransactions);
            // The themes lie under ScDbLayerthemes, then Themes, in the layer table's extension
            // dictionary.
            DBDictionary themes = Dict(Dict(db.LayerTableId.GetObject(OpenMode.ForRead), "ScDbLayerthemes"), "Themes");
            DBDictionary neu = Dict(themes, "Neu");
            // The entity name returned by the import is the handle of the theme's dictionary.
            Assert.Equal(res[0], "<Entity name: " + neu.Handle + ">");
            DBDictionary groups = Dict(neu, "Groups");
            Assert.True(groups.Contains("Verkehr"));
            // the standard group holds every layer of the drawing
            Xrecord std = (Xrecord)groups["nicht zugeordnete Layer"].GetObject(OpenMode.ForRead);
            // Each layer of the standard group is stored as a 330 reference to its layer table
            // record.
            var layers = std.Data.AsArray().Where(tv => tv.TypeCode == 330).Select(tv => ((LayerTableRecord)((ObjectId)tv.Value).GetObject(OpenMode.ForRead)).Name);
            Assert.Equal(new[] { "0", "Gruen", "Strassen" }, layers.OrderBy(n => n));
            // properties: the layer state SC_LTM_Neu, the group, and the xref group of block Kataster (gc 72 = 1)
            TypedValue[] props = ((Xrecord)neu.GetAt("Properties").GetObject(OpenMode.ForRead)).Data.AsArray();
            // Code 341 holds the reference to the layer state Xrecord, whose key is checked.
            ObjectId state = (ObjectId)props.First(tv => tv.TypeCode == 341).Value;
            Assert.Equal("SC_LTM_Neu", ExtDic.GetName((Xrecord)state.GetObject(OpenMode.ForRead)));
            var refs = props.Where(tv => tv.TypeCode == 330).Select(tv => (ObjectId)tv.Value).ToList();
            Assert.Contains(groups["Verkehr"], refs);
            // At least one 330 reference is an xref group; IsXref reads the id through the
            // transaction it is given.
            Assert.Contains(refs, id => XrefLayerGroup.IsXref(id, db.TransactionManager.StartTransaction()));
            // Planung has gc 72 = 0: no xref group
            TypedValue[] props2 = ((Xrecord)Dict(themes, "Neu2").GetAt("Properties").GetObject(OpenMode.ForRead)).Data.AsArray();
            // No 330 reference points to an Xrecord outside the theme's own groups, so no xref
            // group was added.
            Assert.DoesNotContain(props2, tv => tv.TypeCode == 330 && ((ObjectId)tv.Value).ObjectClass.Name == "AcDbXrecord" && !Dict(Dict(themes, "Neu2"), "Groups").Contains((ObjectId)tv.Value));
        }

        [Fact]
        public void ExportByNameOrEntityWritesTemplateAndGetNamesReadsIt()
        {
            Host h = new Host("themes.dxf", "template.xml");
            // The theme is imported first in the same run, so the exports can find it. Handle 2
            // names no theme, and "Fehlt" is unknown, so those two exports return nil.
            string[] res = h.Results("themes.dxf", null, "(ltm_import_template \"template.xml\" \"Neu\")",
                "(ltm_export_template \"Neu\" \"a.xml\")", "(ltm_export_template (handent \"2\") \"b.xml\")", "(ltm_export_template \"Fehlt\" \"c.xml\")",
                "(ltm_import_getnames \"template.xml\")", "(ltm_import_getnames \"fehlt.xml\")");
            Assert.Equal(new[] { "T", "nil", "nil", "(\"Bestand\" \"Planung\")", "nil" }, res.Skip(1));
            // Cuts the hex handle out of the entity name: the prefix "<Entity name: " has 14
            // characters.
            string handle = res[0].Substring(14).TrimEnd('>');
            // A second run on the same unchanged drawing is expected to give the theme the same
            // handle again, so exporting by that entity returns T.
            Assert.Equal("T", h.Results("themes.dxf", null, "(ltm_import_template \"template.xml\" \"Neu\")", "(ltm_export_template (handent \"" + handle + "\") \"b.xml\")")[1]);

            ScDbLayerTheme theme = ScLTMExportFile.Open(h.PathOf("a.xml")).LayerThemes["Neu"];
            // The named group comes before the standard group.
            Assert.Equal(new[] { "Verkehr", "nicht zugeordnete Layer" }, theme.Groups.Items.Select(g => g.Name));
            // The group's description is its first value with group code 1.
            Assert.Equal("Verkehrsflächen", theme.Groups.Items[0].Items.GetFirstOfGC(1).Value);
            // a template keeps no layers, states or xrefs of the drawing
            Assert.DoesNotContain(theme.Groups.Items[1].Items, p => p.Type == "layer");
            // Both exports differ only in the created attribute, which is removed before
            // comparing, so export by name and export by entity write the same template.
            Assert.Equal(Regex.Replace(File.ReadAllText(h.PathOf("a.xml")), "created=\"[^\"]*\"", ""), Regex.Replace(File.ReadAllText(h.PathOf("b.xml")), "created=\"[^\"]*\"", ""));
        }

        [Fact]
        public void RegisterWritesAndUnregisterDeletesTheAutoCADKey()
        {
            string key = AcadApp.AcadKey + @"\Applications\StadtCAD";
            Host h = new Host();
            // Each pair is run first as commands and then as Lisp calls. The unregister step must
            // remove what the register step wrote, so the second pair starts with no key.
            foreach (string[] cmd in new[] { new[] { "ScLTMRegister", "ScLTMUnRegister" }, new[] { "(ltm_register)", "(ltm_unregister)" } })
            {
                h.Run(null, null, cmd[0]);
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                {
                    // LOADER points to the plug-in in the test's bin folder.
                    Assert.Equal(Path.Combine(Host.Bin, "StadtCAD.dll"), k.GetValue("LOADER"));
                    Assert.Equal(2, k.GetValue("LOADCTRLS"));
                    Assert.Equal(1, k.GetValue("MANAGED"));
                    Assert.StartsWith("StadtCAD", (string)k.GetValue("Description"));
                }
                h.Run(null, null, cmd[1]);
                // After unregister the whole key is gone, not only its values.
                Assert.Null(Registry.CurrentUser.OpenSubKey(key));
            }
        }
    }
}
