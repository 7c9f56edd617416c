// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.EditorInput): selection filters, evaluated as AutoCAD's ssget does:
// DXF groups compared with the entity's (strings by wcmatch patterns), -3 with the applications of the xdata, and the -4
// operators <AND AND> <OR OR> <XOR XOR> <NOT NOT>, the relational = != /= <> < <= > >= * and the bit tests & and &=.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// AutoCAD's SelectionFilter only carries the list of typed values, and the editor's selection
    /// methods apply it. This stub adds the internal Compile, which turns the list into a test on a
    /// single entity.
    /// </summary>
    public class SelectionFilter
    {
        readonly TypedValue[] _values;
        public SelectionFilter(TypedValue[] value) { _values = value ?? new TypedValue[0]; }
        public TypedValue[] GetFilter() { return (TypedValue[])_values.Clone(); }

        /// <summary>The filter as a test; throws eInvalidInput where the operators do not pair up.</summary>
        internal Func<Entity, bool> Compile()
        {
            int i = 0;
            List<Func<Entity, bool>> all = Sequence(ref i, null);
            return e => all.All(f => f(e));
        }

        static Runtime.Exception Invalid(string what) { return new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Ungültiger Auswahlfilter: " + what); }
        static bool IsClose(string op) { return op.Length > 1 && char.IsLetter(op[0]) && op.EndsWith(">"); }
        static string Op(TypedValue tv) { return System.Convert.ToString(tv.Value, CultureInfo.InvariantCulture).Trim().ToUpperInvariant(); }

        List<Func<Entity, bool>> Sequence(ref int i, string close)
        {
            var res = new List<Func<Entity, bool>>();
            while (i < _values.Length)
            {
                TypedValue tv = _values[i];
                if (tv.TypeCode == -4 && IsClose(Op(tv)))
                {
                    if (Op(tv) != close) throw Invalid(Op(tv));
                    i++;
                    return res;
                }
                res.Add(One(ref i));
            }
            if (close != null) throw Invalid(close + " fehlt");
            return res;
        }

        Func<Entity, bool> One(ref int i)
        {
            TypedValue tv = _values[i++];
            int code = tv.TypeCode;
            if (code == -4)
            {
                string op = Op(tv);
                if (op.Length > 1 && op[0] == '<' && char.IsLetter(op[1]))
                {
                    string name = op.Substring(1);
                    List<Func<Entity, bool>> inner = Sequence(ref i, name + ">");
                    switch (name)
                    {
                        case "AND": if (inner.Count < 1) throw Invalid(op); return e => inner.All(f => f(e));
                        case "OR": if (inner.Count < 1) throw Invalid(op); return e => inner.Any(f => f(e));
                        case "XOR": if (inner.Count != 2) throw Invalid(op); return e => inner[0](e) != inner[1](e);
                        case "NOT": if (inner.Count != 1) throw Invalid(op); return e => !inner[0](e);
                    }
                    throw Invalid(op);
                }
                if (i >= _values.Length || _values[i].TypeCode == -4 || _values[i].TypeCode == -3) throw Invalid(op + " ohne Wert");
                TypedValue next = _values[i++];
                return e => Compare(e.FilterValue(next.TypeCode), op, next.Value, next.TypeCode);
            }
            if (code == -3 || code == 1001)
            {
                // the applications named after -3 must all have xdata on the entity (names may be patterns)
                List<string> apps = new List<string>();
                if (code == 1001) apps.Add(tv.Value?.ToString() ?? "");
                while (code == -3 && i < _values.Length && _values[i].TypeCode >= 1000)
                {
                    if (_values[i].TypeCode == 1001) apps.Add(_values[i].Value?.ToString() ?? "");
                    i++;
                }
                return e =>
                {
                    List<string> has = DBObject.XDataApps(e._xdata).Select(kv => kv.Key).ToList();
                    return apps.Count == 0 ? has.Count > 0 : apps.All(a => has.Any(h => WcMatch(h, a, true)));
                };
            }
            return e => Compare(e.FilterValue(code), "=", tv.Value, code);
        }

        static readonly HashSet<int> _names = new HashSet<int> { 0, 2, 3, 6, 7, 8, 410, 1001 };
        static bool Compare(object actual, string op, object wanted, int code)
        {
            if (op == "*") return true;
            if (actual == null || wanted == null) return false;
            if (actual is string s)
            {
                string w = System.Convert.ToString(wanted, CultureInfo.InvariantCulture);
                bool ic = _names.Contains(code);
                switch (op)
                {
                    case "=": return WcMatch(s, w, ic);
                    case "!=": case "/=": case "<>": return !WcMatch(s, w, ic);
                    default: return Relate(string.Compare(s, w, ic ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal), 0, op);
                }
            }
            if (actual is Point3d p)
            {
                Point3d q = wanted is Point3d q3 ? q3 : wanted is Point2d q2 ? new Point3d(q2.X, q2.Y, 0) : p;
                string[] ops = op.Split(',');
                for (int k = 0; k < 3; k++)
                {
                    string o = ops[Math.Min(k, ops.Length - 1)].Trim();
                    if (!(o == "*" || Relate(p[k], q[k], o))) return false;
                }
                return true;
            }
            double a, b;
            try { a = System.Convert.ToDouble(actual, CultureInfo.InvariantCulture); b = System.Convert.ToDouble(wanted, CultureInfo.InvariantCulture); }
            catch (FormatException) { return false; }
            if (op == "&") return ((long)a & (long)b) != 0;
            if (op == "&=") return ((long)a & (long)b) == (long)b;
            return Relate(a, b, op);
        }
        static bool Relate(double a, double b, string op)
        {
            bool eq = Math.Abs(a - b) <= 1e-10 * Math.Max(1, Math.Abs(b));
            switch (op)
            {
                case "=": return eq;
                case "!=": case "/=": case "<>": return !eq;
                case "<": return a < b && !eq;
                case "<=": return a < b || eq;
                case ">": return a > b && !eq;
                case ">=": return a > b || eq;
            }
            throw Invalid(op);
        }

        /// <summary>AutoCAD's wcmatch: # digit, @ letter, . other, * any run, ? any character, [..] and [~..] classes,
        /// ~ at the start negates, comma separates patterns, ` escapes.</summary>
        internal static bool WcMatch(string s, string pattern, bool ignoreCase)
        {
            foreach (string alt in Alternatives(pattern))
            {
                bool neg = alt.StartsWith("~");
                if (Match(s, 0, neg ? alt.Substring(1) : alt, 0, ignoreCase) != neg) return true;
            }
            return false;
        }
        static IEnumerable<string> Alternatives(string p)
        {
            int start = 0;
            bool inClass = false;
            for (int k = 0; k < p.Length; k++)
            {
                char c = p[k];
                if (c == '`') { k++; continue; }
                if (c == '[' && !inClass) inClass = true;
                else if (c == ']' && inClass) inClass = false;
                else if (c == ',' && !inClass) { yield return p.Substring(start, k - start); start = k + 1; }
            }
            yield return p.Substring(start);
        }
        static bool Eq(char a, char b, bool ic) { return ic ? char.ToUpperInvariant(a) == char.ToUpperInvariant(b) : a == b; }
        static bool Match(string s, int si, string p, int pi, bool ic)
        {
            while (pi < p.Length)
            {
                char c = p[pi];
                if (c == '*')
                {
                    for (int k = si; k <= s.Length; k++) if (Match(s, k, p, pi + 1, ic)) return true;
                    return false;
                }
                if (si >= s.Length) return false;
                char ch = s[si];
                switch (c)
                {
                    case '?': break;
                    case '#': if (!char.IsDigit(ch)) return false; break;
                    case '@': if (!char.IsLetter(ch)) return false; break;
                    case '.': if (char.IsLetterOrDigit(ch)) return false; break;
                    case '`': pi++; if (pi >= p.Length || !Eq(p[pi], ch, ic)) return false; break;
                    case '[':
                        int start = pi + 1;
                        bool neg = start < p.Length && p[start] == '~';
                        if (neg) start++;
                        int end = p.IndexOf(']', start + 1);
                        if (end < 0) { if (!Eq(c, ch, ic)) return false; break; }
                        bool any = false;
                        for (int k = start; k < end; k++)
                        {
                            if (k + 2 < end && p[k + 1] == '-')
                            {
                                char lo = p[k], hi = p[k + 2];
                                char x = ic ? char.ToUpperInvariant(ch) : ch;
                                any |= x >= (ic ? char.ToUpperInvariant(lo) : lo) && x <= (ic ? char.ToUpperInvariant(hi) : hi);
                                k += 2;
                            }
                            else any |= Eq(p[k], ch, ic);
                        }
                        if (any == neg) return false;
                        pi = end;
                        break;
                    default: if (!Eq(c, ch, ic)) return false; break;
                }
                si++; pi++;
            }
            return si == s.Length;
        }
    }
}
