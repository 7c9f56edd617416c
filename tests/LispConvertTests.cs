/*
 * Checks the conversions between Lisp argument buffers and .NET values: reading records from
 * dotted pairs, picking typed arguments, and building result buffers of lists and pairs. T, S and
 * Pair build the typed values a Lisp call passes in, and Pair gives one (key . value) entry.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using braraVia.Common;
using Xunit;
using Convert = braraVia.AutoCAD.Convert;

namespace StadtCAD.Tests
{
    public class LispConvertTests
    {
        static TypedValue T(LispDataType t, object v = null) { return new TypedValue((int)t, v); }
        static TypedValue S(string s) { return T(LispDataType.Text, s); }
        /// <summary>
        /// A pair is ListBegin, the key text, the converted value and DottedPair, the form in which
        /// AutoCAD passes (key . value).
        /// </summary>
        static TypedValue[] Pair(string k, object v) { return new[] { T(LispDataType.ListBegin), S(k), Convert.GetTypedValue(v), T(LispDataType.DottedPair) }; }

        [Fact]
        public void RecordsAreReadFromDottedPairsLooseOrInLists()
        {
            TypedValue[] loose = new[] { S("Prof") }.Concat(Pair("CODE_NR", "10300")).Concat(Pair("WERT1", 0.8)).ToArray();
            // Starting at 1 skips the leading text, and the loose pairs after it form one record.
            DataRecord rec = Convert.GetRecord(loose, 1);
            Assert.Equal(new object[] { "10300", 0.8 }, rec.Values);
            // Two records, each an inner list of pairs, inside one outer list.
            TypedValue[] lists = new[] { T(LispDataType.ListBegin), T(LispDataType.ListBegin) }.Concat(Pair("A", 1)).Concat(new[] { T(LispDataType.ListEnd), T(LispDataType.ListBegin) })
                .Concat(Pair("A", 2)).Concat(new[] { T(LispDataType.ListEnd), T(LispDataType.ListEnd) }).ToArray();
            // One record comes back for each inner list, in order.
            Assert.Equal(new object[] { 1, 2 }, Convert.GetRecords(lists, 0).Select(r => r["A"]).Select(v => (object)System.Convert.ToInt32(v)));
            Assert.Null(Convert.GetRecords(new[] { S("x") }, 0));                      // no record: the caller's error path
        }

        [Fact]
        public void ArgumentsOfTheWrongTypeGiveNull()
        {
            TypedValue[] args = { S("a"), T(LispDataType.ListBegin), S("b"), T(LispDataType.Int16, (short)3), T(LispDataType.ListEnd) };
            // Nth returns null when the item has another type, and also when the index lies past
            // the end.
            Assert.Null(Convert.Nth(args, 0, LispDataType.Int16));
            Assert.Equal("a", Convert.Nth(args, 0, LispDataType.Text));
            Assert.Null(Convert.Nth(args, 7, LispDataType.Text));
            // From 0 the first ListBegin is found at 1.
            Assert.Equal(1, Convert.StartOfList(args, 0));
            Assert.Null(Convert.GetArrayOfStrings(args, 1));                           // 3 is no text
            Assert.Equal(new[] { "a" }, Convert.GetArrayOfStrings(new[] { S("a") }, 0));
            // A null buffer counts as zero.
            Assert.Equal(0, Convert.Count(null));
        }

        [Fact]
        public void ResultsBecomeLispListsAndPairs()
        {
            ResultBuffer rb = new ResultBuffer();
            Convert.AddDottedPair(rb, "ISL", new[] { 1, 2 });
            Convert.AddDottedPair(rb, "AREA", 2.5);
            Convert.AddDottedPair(rb, "X", null);
            // In LispDataType terms, the array becomes a proper list (ListBegin, key, Int32 1,
            // Int32 2, ListEnd). The double becomes a dotted pair (ListBegin, key, Double,
            // DottedPair), and null a list that holds only the key.
            Assert.Equal(new short[] { 5016, 5005, 5010, 5010, 5017, 5016, 5005, 5001, 5018, 5016, 5005, 5017 }, rb.AsArray().Select(tv => tv.TypeCode));
            // true becomes the T atom, and a short stays Int16.
            Assert.Equal((short)LispDataType.T_atom, Convert.GetTypedValue(true).TypeCode);
            Assert.Equal((short)LispDataType.Int16, Convert.GetTypedValue((short)1).TypeCode);
        }
    }
}
