/*
 * Checks the extension dictionary helpers against a drawing held in memory, and each test opens
 * one transaction on it and works below its named objects dictionary. The first test creates and
 * finds dictionaries, reads a first value with a fallback, and writes it with a group code chosen
 * by the value's type. It also shows what the helpers do when a key names a dictionary instead of
 * an Xrecord. The second test turns template properties into a result buffer and back, resolving
 * group names through a layer group collection.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.AutoCAD;
using braraVia.ScLTM;
using braraVia.ScLTM.XML;
using Xunit;

namespace StadtCAD.Tests
{
    public class ExtDicRulesTests
    {
        /// <summary>
        /// Built with a default drawing and no document. xUnit makes a new instance for each test,
        /// so each test gets a fresh drawing.
        /// </summary>
        readonly Database _db = new Database(true, true);
        /// <summary>
        /// Opened for write on each access so the helpers can add entries. GetObject uses the top
        /// transaction, so a test must start one before the first use.
        /// </summary>
        DBDictionary Nod => (DBDictionary)_db.NamedObjectsDictionaryId.GetObject(OpenMode.ForWrite);

        [Fact]
        public void FirstValueKeepsItsTypeAndAMissingValueGetsTheDefault()
        {
            using (Transaction tr = _db.TransactionManager.StartTransaction())
            {
                DBDictionary dic = ExtDic.GetOrCreateDictionary(tr, Nod, "ScDbGlobals");
                // A second call with the same key returns the same object, so it finds the entry
                // instead of adding another.
                Assert.Same(dic, ExtDic.GetOrCreateDictionary(tr, Nod, "ScDbGlobals"));
                // Before any write the fallback comes back with its short type kept: 3 in, 3 out.
                Assert.Equal((short)3, ExtDic.GetFirstValue(tr, dic, "ENT_CLEAN_TOL", (short)3));
                ExtDic.SetFirstValue(tr, dic, "ENT_CLEAN_TOL", (short)5);
                Assert.Equal((short)5, ExtDic.GetFirstValue(tr, dic, "ENT_CLEAN_TOL", (short)3));
                // group codes by type; a type without one leaves the Xrecord empty
                object[] values = { (short)1, 2, 0.5, "Text", _db.LayerTableId, true };
                // Each value is written under V0 to V5, and the type code of the Xrecord's first
                // item is read back. An Xrecord without data counts as 0.
                int[] codes = values.Select((v, i) => { ExtDic.SetFirstValue(tr, dic, "V" + i, v); Xrecord x = ExtDic.GetXrecord(tr, dic, "V" + i); return x.Data == null ? 0 : (int)x.Data.AsArray()[0].TypeCode; }).ToArray();
                // A short gets 70, an int 90, a double 40, a string 1 and an ObjectId 330. A bool
                // has no code, so its Xrecord stays empty.
                Assert.Equal(new[] { 70, 90, 40, 1, 330, 0 }, codes);
                // a key taken by a dictionary is no Xrecord
                Assert.Null(ExtDic.GetOrCreateXrecord(tr, Nod, "ScDbGlobals"));
                // A read on a key that holds a dictionary falls back to the default. The write
                // that follows leaves the dictionary in place, as the Same check after it shows.
                Assert.Equal((short)3, ExtDic.GetFirstValue(tr, Nod, "ScDbGlobals", (short)3));
                ExtDic.SetFirstValue(tr, Nod, "ScDbGlobals", (short)5);
                Assert.Same(dic, ExtDic.GetDictionary(tr, Nod, "ScDbGlobals"));
                // The reverse also holds: a key that holds an Xrecord yields no dictionary.
                Assert.Null(ExtDic.GetDictionary(tr, dic, "V0"));
                // GetName returns the key under which the object is stored in its owner.
                Assert.Equal("ScDbGlobals", ExtDic.GetName(dic));
            }
        }

        [Fact]
        public void TemplatePropertiesTakeTheGroupCodesTypes()
        {
            using (Transaction tr = _db.TransactionManager.StartTransaction())
            {
                DBDictionary groups = ExtDic.GetOrCreateDictionary(tr, Nod, "Groups");
                LayerGroupCollection lst = new LayerGroupCollection();
                // Add stores the group under the given dictionary, which is where
                // groups["Verkehr"] later finds it.
                lst.Add("Verkehr", groups, tr);
                ScLTMExportProperties props = new ScLTMExportProperties();
                props.Add(1, "char", "Name");
                props.Add(70, "integer", "4");
                props.Add(40, "double", "2.5");
                props.Add(330, "group", "verkehr");
                props.Add(330, "group", "Fehlt");
                props.Add(6, "ltype", "DASHED");
                // Six properties give four values: the group is found by "verkehr" without regard
                // to case, while the unknown "Fehlt" and the ltype entry add nothing.
                ResultBuffer rb = props.ToResultBuffer(lst);
                Assert.Equal(new object[] { "Name", 4, 2.5, groups["Verkehr"] }, rb.AsArray().Select(tv => tv.Value));

                // and back: layers are left out of a template, groups keep their names
                Xrecord rec = ExtDic.GetOrCreateXrecord(tr, Nod, "Rec");
                // A layer reference is appended so the read back can show how layers are treated.
                rb.Add(new TypedValue(330, ((LayerTable)_db.LayerTableId.GetObject(OpenMode.ForRead))["0"]));
                rec.Data = rb;
                // With true, the layer reference is left out and group references come back with
                // the group's stored name, "Verkehr".
                var back = ScLTMExportProperties.FromData(rec, true, tr);
                Assert.Equal(new[] { "char:Name", "integer:4", "double:2.5", "group:Verkehr" }, back.Select(p => p.Type + ":" + p.Value));
                // With false, the appended layer comes back as the last property, of type layer.
                Assert.Equal("layer:0", ScLTMExportProperties.FromData(rec, false, tr).Last().Type + ":0");
            }
        }
    }
}
