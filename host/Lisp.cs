// The host example's AutoLISP side: reads the arguments of a call as AutoLISP passes them to a LispFunction,
// and prints a result in AutoLISP notation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace AcadHost
{
    public static class Lisp
    {
        /// <summary>
        /// A symbol read from text that is neither a number nor a string. Eval gives a value only
        /// to T and nil, and Quoted turns any other symbol into its name as a string.
        /// </summary>
        public class Sym { public string Name; public override string ToString() { return Name; } }
        /// <summary>
        /// Dotted marks a dotted pair, whose element after the dot is kept in Tail, so (8 . "0")
        /// reads as Items [8], Tail "0", Dotted true.
        /// </summary>
        public class List { public List<object> Items = new List<object>(); public object Tail; public bool Dotted; }
        /// <summary>
        /// Print shows this value as an error line instead of in AutoLISP notation.
        /// </summary>
        public class Error { public string Message; public Error(string m) { Message = m; } }
        sealed class TAtom { }
        /// <summary>
        /// The one instance that stands for AutoLISP's T; Add compares it by reference, and Form
        /// recognises it by its type.
        /// </summary>
        static readonly object T = new TAtom();

        // ---------- reading ----------
        public static object Read(string text) { int pos = 0; return ReadForm(text, ref pos); }

        /// <summary>
        /// Moves p past whitespace; it stops at s.Length when only whitespace remains.
        /// </summary>
        static void Skip(string s, ref int p) { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }

        /// <summary>
        /// Reads exactly one form starting at p and leaves p just after it, so lists read their
        /// elements by calling it in turn; Read ignores any text after the first form.
        /// </summary>
        static object ReadForm(string s, ref int p)
        {
            Skip(s, ref p);
            // Empty or whitespace-only input ends here with a FormatException.
            if (p >= s.Length) throw new FormatException("unerwartetes Ende");
            char c = s[p];
            // 'x reads as (quote x), which Eval hands to Quoted so the datum is not evaluated.
            if (c == '\'') { p++; List q = new List(); q.Items.Add(new Sym { Name = "quote" }); q.Items.Add(ReadForm(s, ref p)); return q; }
            if (c == '(')
            {
                p++;
                List l = new List();
                while (true)
                {
                    Skip(s, ref p);
                    if (p >= s.Length) throw new FormatException("fehlende )");
                    if (s[p] == ')') { p++; return l; }
                    // A dot is the pair marker only when whitespace follows it; ".5" falls through
                    // to the token branch and reads as the double 0.5.
                    if (s[p] == '.' && p + 1 < s.Length && char.IsWhiteSpace(s[p + 1]))
                    {
                        p++; l.Dotted = true; l.Tail = ReadForm(s, ref p); Skip(s, ref p);
                        if (p < s.Length && s[p] == ')') p++;
                        return l;
                    }
                    l.Items.Add(ReadForm(s, ref p));
                }
            }
            // Inside a string, \n, \t, \r and \e become control characters, and any other escaped
            // character stands for itself, so \" and \\ give a quote and a backslash.
            if (c == '"')
            {
                StringBuilder sb = new StringBuilder();
                for (p++; p < s.Length && s[p] != '"'; p++)
                {
                    if (s[p] == '\\' && p + 1 < s.Length)
                    {
                        char e = s[++p];
                        sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'e' ? '\x1b' : e);
                    }
                    else sb.Append(s[p]);
                }
                // Steps past the closing quote; a string without one runs to the end of the text.
                p++;
                return sb.ToString();
            }
            // Any other token runs to whitespace or a parenthesis.
            int start = p;
            while (p < s.Length && !char.IsWhiteSpace(s[p]) && s[p] != '(' && s[p] != ')') p++;
            string tok = s.Substring(start, p - start);
            int i; double d;
            // Integer is tried first: "12" is int 12, while "12.0" and "3000000000" (too big for
            // int) become doubles. "1,5" matches neither number style and becomes a symbol.
            if (int.TryParse(tok, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            if (double.TryParse(tok, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            return new Sym { Name = tok };
        }

        /// <summary>The value of an argument form: data, a quoted datum, T, nil, (handent "H"), (entlast), (ssget "X" ['filter]).</summary>
        public static object Eval(object form)
        {
            // There are no variables: a bare symbol has a value only if it is T or nil, in any
            // case.
            if (form is Sym s)
            {
                if (s.Name.Equals("T", StringComparison.OrdinalIgnoreCase)) return T;
                if (s.Name.Equals("nil", StringComparison.OrdinalIgnoreCase)) return null;
                throw new ArgumentException("Symbol " + s.Name + " hat keinen Wert");
            }
            // Numbers and strings evaluate to themselves.
            if (!(form is List l)) return form;
            if (l.Items.Count == 0) return null;
            // fn is null when the head is not a symbol, e.g. ((1 2)); no case matches then, and
            // the call ends in the throw below.
            string fn = (l.Items[0] as Sym)?.Name.ToLowerInvariant();
            List<object> args = l.Items.Skip(1).ToList();
            // Read before the switch, so every non-empty list form needs an active document, even
            // quote and list.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            switch (fn)
            {
                case "quote": return Quoted(args[0]);
                // Each element is evaluated, so (list 1 (quote a)) gives (1 "a").
                case "list": return new List { Items = args.Select(Eval).ToList() };
                case "handent":
                    // The evaluated argument must be a string of hex digits: "1F" is handle 31.
                    try { return db.GetObjectId(false, new Handle(long.Parse((string)Eval(args[0]), NumberStyles.HexNumber)), 0); }
                    catch (Autodesk.AutoCAD.Runtime.Exception) { return null; }     // AutoLISP's handent gives nil for an unknown handle
                case "entlast":
                    // entlast takes the last entity of the current space; LastOrDefault gives
                    // null, i.e. nil, for an empty space.
                    BlockTableRecord ms = (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead);
                    return ms.Cast<ObjectId>().Select(x => (object)x).LastOrDefault();
                // The arguments are evaluated first, so the filter may be written quoted.
                case "ssget": return SsGet(args.Select(Eval).ToList());
            }
            throw new ArgumentException("Funktion " + fn + " gibt es hier nicht");
        }

        /// <summary>(ssget "X" ['filter]): the selection set of all entities passing the filter, nil where there is none.</summary>
        static object SsGet(List<object> args)
        {
            string mode = args.Count > 0 ? args[0] as string : null;
            // Only "X" or "_X" is accepted, in any case; any other mode, or none, throws.
            if (mode == null || !mode.TrimStart('_').Equals("X", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("ssget gibt es hier nur mit \"X\"");
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The filter is optional; a second argument that is not a list is treated as no
            // filter.
            List filter = args.Count > 1 ? args[1] as List : null;
            // Each filter item expands to one or more typed values, all flattened into one filter.
            PromptSelectionResult res = filter == null ? ed.SelectAll() : ed.SelectAll(new SelectionFilter(filter.Items.SelectMany(FilterGroups).ToArray()));
            // Any status but OK, such as nothing matching, gives nil.
            return res.Status == PromptStatus.OK ? res.Value : null;
        }

        // one filter group: (code . value), (code x y [z]) for a point, (-3 ("APP") ...) for applications of the xdata
        static IEnumerable<TypedValue> FilterGroups(object item)
        {
            List l = item as List;
            if (l == null || l.Items.Count == 0 || !(l.Items[0] is int)) throw new ArgumentException("ssget: ungültiger Filter");
            int code = (int)l.Items[0];
            // ((-3 ("APP1") ("APP2"))) yields -3, then 1001 "APP1" and 1001 "APP2"; items after
            // the code that are not lists are skipped.
            if (code == -3)
            {
                yield return new TypedValue(-3);
                foreach (List app in l.Items.Skip(1).OfType<List>()) yield return new TypedValue(1001, app.Items[0]);
            }
            else if (l.Dotted) yield return new TypedValue(code, FilterValue(code, l.Tail));
            else if (l.Items.Count >= 3) yield return new TypedValue(code, new Point3d(D(l.Items[1]), D(l.Items[2]), l.Items.Count > 3 ? D(l.Items[3]) : 0));
            else throw new ArgumentException("ssget: ungültiger Filter");
        }
        // a number typed as AutoCAD types the group: 16-bit for 60-79, 170-179, 270-289, 370-389, 400-409, 1060-1070, reals for 10-59 and 1010-1059
        static object FilterValue(int code, object v)
        {
            // Only numbers are retyped; strings and other values pass unchanged.
            if (!(v is int) && !(v is double)) return v;
            bool real = code >= 10 && code <= 59 || code >= 110 && code <= 149 || code >= 210 && code <= 239 || code >= 1010 && code <= 1059;
            bool small = code >= 60 && code <= 79 || code >= 170 && code <= 179 || code >= 270 && code <= 289 || code >= 370 && code <= 389 || code >= 400 && code <= 409 || code >= 1060 && code <= 1070;
            // Traced: (62 . 1) gives short 1, (40 . 2) gives 2.0, (90 . 5) stays int 5, and (90 .
            // 5.0) stays a double.
            return real ? D(v) : small ? (object)(short)Convert.ToInt32(v) : v is int ? v : D(v);
        }

        /// <summary>
        /// Builds data without evaluating it: nil and T keep their meaning, and any other symbol
        /// becomes its name as a string ('ABC gives "ABC"). Lists are copied recursively, tail
        /// included.
        /// </summary>
        static object Quoted(object datum)
        {
            if (datum is Sym s) return s.Name.Equals("nil", StringComparison.OrdinalIgnoreCase) ? null : s.Name.Equals("T", StringComparison.OrdinalIgnoreCase) ? T : (object)s.Name;
            if (datum is List l) return new List { Items = l.Items.Select(Quoted).ToList(), Dotted = l.Dotted, Tail = l.Dotted ? Quoted(l.Tail) : null };
            return datum;
        }

        /// <summary>
        /// Evaluates every form before anything is added, so a failing form leaves no partial
        /// buffer; no forms gives null rather than an empty buffer.
        /// </summary>
        public static ResultBuffer ToResultBuffer(IEnumerable<object> forms)
        {
            List<object> values = forms.Select(Eval).ToList();
            if (values.Count == 0) return null;
            ResultBuffer rb = new ResultBuffer();
            foreach (object v in values) Add(rb, v);
            return rb;
        }

        static void Add(ResultBuffer rb, object v)
        {
            // Integers in short range go as Int16, others as Int32: 100 is Int16, 40000 is Int32.
            if (v == null) rb.Add(new TypedValue((int)LispDataType.Nil));
            else if (v == T) rb.Add(new TypedValue((int)LispDataType.T_atom));
            else if (v is string) rb.Add(new TypedValue((int)LispDataType.Text, v));
            else if (v is int i) rb.Add(i >= short.MinValue && i <= short.MaxValue ? new TypedValue((int)LispDataType.Int16, (short)i) : new TypedValue((int)LispDataType.Int32, i));
            else if (v is double) rb.Add(new TypedValue((int)LispDataType.Double, v));
            else if (v is ObjectId) rb.Add(new TypedValue((int)LispDataType.ObjectId, v));
            else if (v is SelectionSet) rb.Add(new TypedValue((int)LispDataType.SelectionSet, v));
            else if (v is List l)
            {
                // Undotted lists of two or three numbers go as points, so (list 1 2 3) arrives as
                // a Point3d; (1 2 3 4) stays a list.
                bool numbers = !l.Dotted && l.Items.All(x => x is int || x is double);
                if (numbers && l.Items.Count == 2) rb.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(D(l.Items[0]), D(l.Items[1]))));
                else if (numbers && l.Items.Count == 3) rb.Add(new TypedValue((int)LispDataType.Point3d, new Point3d(D(l.Items[0]), D(l.Items[1]), D(l.Items[2]))));
                else
                {
                    rb.Add(new TypedValue((int)LispDataType.ListBegin));
                    foreach (object x in l.Items) Add(rb, x);
                    // A dotted list ends with its tail and then DottedPair instead of ListEnd, the
                    // order FromResultBuffer expects when it rebuilds the pair.
                    if (l.Dotted) { Add(rb, l.Tail); rb.Add(new TypedValue((int)LispDataType.DottedPair)); }
                    else rb.Add(new TypedValue((int)LispDataType.ListEnd));
                }
            }
            else rb.Add(new TypedValue((int)LispDataType.Text, v.ToString()));
        }
        /// <summary>
        /// Converts an int or double to double with the invariant culture.
        /// </summary>
        static double D(object x) { return Convert.ToDouble(x, CultureInfo.InvariantCulture); }

        // ---------- printing ----------
        static readonly Dictionary<object, int> _sets = new Dictionary<object, int>();

        /// <summary>
        /// Buffers and single typed values are first turned back into AutoLISP values, so every
        /// printed value goes through Form.
        /// </summary>
        public static string Print(object v)
        {
            if (v is Error e) return "; Fehler: " + e.Message;
            if (v is ResultBuffer rb) v = FromResultBuffer(rb);
            else if (v is TypedValue tv) v = FromResultBuffer(new ResultBuffer(tv));
            return Form(v);
        }

        static string Form(object v)
        {
            switch (v)
            {
                case null: return "nil";
                case TAtom _: return "T";
                case bool b: return b ? "T" : "nil";
                // Escapes backslash, quote, newline and tab, the reverse of the reader's escapes.
                case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
                case double d: return Real(d);
                case float f: return Real(f);
                case short _: case int _: case long _: case byte _: return Convert.ToString(v, CultureInfo.InvariantCulture);
                // A null id prints nil; any other id prints its handle.
                case ObjectId id: return id.IsNull ? "nil" : "<Entity name: " + id.Handle + ">";
                case Point3d p: return "(" + Real(p.X) + " " + Real(p.Y) + " " + Real(p.Z) + ")";
                case Point2d p2: return "(" + Real(p2.X) + " " + Real(p2.Y) + ")";
                case SelectionSet ss:
                    int n;
                    // Sets are numbered in the order they are first printed; _sets keeps the same
                    // object on the same number for the life of the process (the first set is 1,
                    // the next 2).
                    if (!_sets.TryGetValue(ss, out n)) _sets[ss] = n = _sets.Count + 1;
                    return "<Selection set: " + n + ">";
                case List l:
                    // An empty undotted list prints nil, as in AutoLISP.
                    if (l.Items.Count == 0 && !l.Dotted) return "nil";
                    string inner = string.Join(" ", l.Items.Select(Form));
                    return "(" + inner + (l.Dotted ? " . " + Form(l.Tail) : "") + ")";
            }
            // Any other type prints as a quoted string of its ToString; a Sym prints as its name
            // in quotes.
            return Form(v.ToString());
        }

        static string Real(double d)
        {
            // Six significant digits: 3.14159265 gives "3.14159", and 1234567.0 gives
            // "1.23457E+06", written as "1.23457e+06".
            string s = d.ToString("G6", CultureInfo.InvariantCulture).Replace("E+0", "e+0").Replace("E-0", "e-0").Replace("E", "e");
            // Whole numbers get ".0" so they read back as reals: 2.0 prints "2.0". "NaN" is left
            // as it is.
            return s.Contains(".") || s.Contains("e") || s.Contains("N") || s.Contains("∞") ? s : s + ".0";
        }

        /// <summary>A ResultBuffer as AutoCAD hands it to AutoLISP: one value is an atom, several are a list.</summary>
        public static object FromResultBuffer(ResultBuffer rb)
        {
            // The stack holds the lists still open; top collects the top-level values.
            Stack<List> stack = new Stack<List>();
            List top = new List();
            stack.Push(top);
            foreach (TypedValue tv in rb)
            {
                switch ((LispDataType)tv.TypeCode)
                {
                    // A new list is attached to its parent at once, so a list never closed still
                    // appears in the result.
                    case LispDataType.ListBegin: List n = new List(); stack.Peek().Items.Add(n); stack.Push(n); break;
                    // A ListEnd with no open list is ignored.
                    case LispDataType.ListEnd: if (stack.Count > 1) stack.Pop(); break;
                    case LispDataType.DottedPair:
                        if (stack.Count > 1)
                        {
                            List d = stack.Pop();
                            // Moves the last item into Tail: ListBegin, 8, "0", DottedPair gives
                            // (8 . "0"). A list with fewer than two items is closed without a dot.
                            if (d.Items.Count > 1) { d.Tail = d.Items[d.Items.Count - 1]; d.Items.RemoveAt(d.Items.Count - 1); d.Dotted = true; }
                        }
                        break;
                    case LispDataType.T_atom: stack.Peek().Items.Add(T); break;
                    case LispDataType.Nil: stack.Peek().Items.Add(null); break;
                    case LispDataType.None: case LispDataType.Void: break;
                    // Numbers, strings, points, ids and sets are added as their raw Value for Form
                    // to print.
                    default: stack.Peek().Items.Add(tv.Value); break;
                }
            }
            // An empty buffer is nil, one value is that atom, and several values form a list.
            if (top.Items.Count == 0) return null;
            return top.Items.Count == 1 ? top.Items[0] : top;
        }
    }
}
