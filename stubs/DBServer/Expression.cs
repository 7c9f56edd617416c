// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: the dBase expressions used for index keys, filters and LOCATE conditions
// (fields, 'strings', numbers, .T./.F., + - * /, = == <> != # < <= > >= $, .AND. .OR. .NOT. !,
// UPPER LOWER TRIM RTRIM LTRIM ALLTRIM LEFT SUBSTR STR VAL DTOS DELETED), evaluated as dBase does with SET EXACT OFF.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace StadtCAD.DBServer
{
    /// <summary>A record as expressions see it.</summary>
    internal interface IRecordSource
    {
        /// <summary>C/M: string as stored (padded), N/F/I/B: double, L: bool, D: DateTime (MinValue when empty).</summary>
        object FieldValue(DbfField f);
        bool IsDeleted { get; }
    }

    internal delegate object Evaluator(IRecordSource rec);

    internal static class Expression
    {
        private enum Tok { Number, String, Ident, Op, LParen, RParen, Comma, End }

        private struct Token
        {
            public Tok Kind;
            public string Text;
            public object Value;
        }

        /// <summary>Compiles an expression over the fields of a table; throws ArgumentException when it cannot.</summary>
        public static Evaluator Compile(string strExpr, DbfFile oFile)
        {
            if (strExpr == null || strExpr.Trim() == "") throw new ArgumentException("Leerer Ausdruck");
            Parser p = new Parser(Tokenize(strExpr), oFile);
            Evaluator e = p.ParseOr();
            if (p.Current.Kind != Tok.End) throw new ArgumentException("Unerwartetes Zeichen '" + p.Current.Text + "' in: " + strExpr);
            return e;
        }

        public static bool IsTrue(object o)
        {
            return o is bool && (bool)o;
        }

        private static List<Token> Tokenize(string s)
        {
            List<Token> lst = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                Token t = new Token();
                if (c == '\'' || c == '"' || c == '[')
                {
                    char cEnd = c == '[' ? ']' : c;
                    int j = s.IndexOf(cEnd, i + 1);
                    if (j < 0) throw new ArgumentException("Zeichenkette nicht abgeschlossen: " + s);
                    t.Kind = Tok.String;
                    t.Value = s.Substring(i + 1, j - i - 1);
                    t.Text = s.Substring(i, j - i + 1);
                    i = j + 1;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int j = i;
                    while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    t.Kind = Tok.Number;
                    t.Text = s.Substring(i, j - i);
                    t.Value = double.Parse(t.Text, CultureInfo.InvariantCulture);
                    i = j;
                }
                else if (c == '.')
                {
                    // .AND. .OR. .NOT. .T. .F. .Y. .N.
                    int j = s.IndexOf('.', i + 1);
                    string w = j > i ? s.Substring(i + 1, j - i - 1).ToUpperInvariant() : "";
                    if (w == "AND" || w == "OR" || w == "NOT") { t.Kind = Tok.Op; t.Text = w; }
                    else if (w == "T" || w == "Y") { t.Kind = Tok.Op; t.Text = "TRUE"; }
                    else if (w == "F" || w == "N") { t.Kind = Tok.Op; t.Text = "FALSE"; }
                    else throw new ArgumentException("Unbekannter Operator in: " + s);
                    i = j + 1;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int j = i;
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_')) j++;
                    t.Kind = Tok.Ident;
                    t.Text = s.Substring(i, j - i).ToUpperInvariant();
                    i = j;
                    // an alias (ALIAS->FIELD) is dropped
                    int k = i;
                    while (k < s.Length && char.IsWhiteSpace(s[k])) k++;
                    if (k + 1 < s.Length && s[k] == '-' && s[k + 1] == '>') { i = k + 2; continue; }
                }
                else if (c == '(') { t.Kind = Tok.LParen; t.Text = "("; i++; }
                else if (c == ')') { t.Kind = Tok.RParen; t.Text = ")"; i++; }
                else if (c == ',') { t.Kind = Tok.Comma; t.Text = ","; i++; }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    t.Kind = Tok.Op;
                    if (two == "==" || two == "!=" || two == "<>" || two == "<=" || two == ">=") { t.Text = two; i += 2; }
                    else if ("=<>#$+-*/!".IndexOf(c) >= 0) { t.Text = c.ToString(); i++; }
                    else throw new ArgumentException("Unerwartetes Zeichen '" + c + "' in: " + s);
                }
                lst.Add(t);
            }
            lst.Add(new Token { Kind = Tok.End, Text = "" });
            return lst;
        }

        private sealed class Parser
        {
            private readonly List<Token> _Tokens;
            private readonly DbfFile _File;
            private int _Pos;

            public Parser(List<Token> lst, DbfFile oFile) { _Tokens = lst; _File = oFile; }

            public Token Current { get { return _Tokens[_Pos]; } }

            private bool IsOp(string s) { return Current.Kind == Tok.Op && Current.Text == s; }

            private void Expect(Tok k)
            {
                if (Current.Kind != k) throw new ArgumentException("Syntaxfehler bei '" + Current.Text + "'");
                _Pos++;
            }

            public Evaluator ParseOr()
            {
                Evaluator l = ParseAnd();
                while (IsOp("OR"))
                {
                    _Pos++;
                    Evaluator a = l, b = ParseAnd();
                    l = r => IsTrue(a(r)) || IsTrue(b(r));
                }
                return l;
            }

            private Evaluator ParseAnd()
            {
                Evaluator l = ParseNot();
                while (IsOp("AND"))
                {
                    _Pos++;
                    Evaluator a = l, b = ParseNot();
                    l = r => IsTrue(a(r)) && IsTrue(b(r));
                }
                return l;
            }

            private Evaluator ParseNot()
            {
                if (IsOp("NOT") || IsOp("!"))
                {
                    _Pos++;
                    Evaluator a = ParseNot();
                    return r => !IsTrue(a(r));
                }
                return ParseCompare();
            }

            private Evaluator ParseCompare()
            {
                Evaluator l = ParseAdd();
                if (Current.Kind == Tok.Op)
                {
                    string op = Current.Text;
                    if (op == "=" || op == "==" || op == "!=" || op == "<>" || op == "#" || op == "<" || op == "<=" || op == ">" || op == ">=" || op == "$")
                    {
                        _Pos++;
                        Evaluator a = l, b = ParseAdd();
                        return r => Compare(op, a(r), b(r));
                    }
                }
                return l;
            }

            private Evaluator ParseAdd()
            {
                Evaluator l = ParseMul();
                while (IsOp("+") || IsOp("-"))
                {
                    string op = Current.Text;
                    _Pos++;
                    Evaluator a = l, b = ParseMul();
                    if (op == "+") l = r => Add(a(r), b(r));
                    else l = r => Subtract(a(r), b(r));
                }
                return l;
            }

            private Evaluator ParseMul()
            {
                Evaluator l = ParseUnary();
                while (IsOp("*") || IsOp("/"))
                {
                    string op = Current.Text;
                    _Pos++;
                    Evaluator a = l, b = ParseUnary();
                    if (op == "*") l = r => Num(a(r)) * Num(b(r));
                    else l = r => Num(a(r)) / Num(b(r));
                }
                return l;
            }

            private Evaluator ParseUnary()
            {
                if (IsOp("-"))
                {
                    _Pos++;
                    Evaluator a = ParseUnary();
                    return r => -Num(a(r));
                }
                if (IsOp("+")) { _Pos++; return ParseUnary(); }
                return ParsePrimary();
            }

            private Evaluator ParsePrimary()
            {
                Token t = Current;
                switch (t.Kind)
                {
                    case Tok.Number:
                    case Tok.String:
                        {
                            _Pos++;
                            object v = t.Value;
                            return r => v;
                        }
                    case Tok.LParen:
                        {
                            _Pos++;
                            Evaluator e = ParseOr();
                            Expect(Tok.RParen);
                            return e;
                        }
                    case Tok.Op:
                        if (t.Text == "TRUE") { _Pos++; return r => true; }
                        if (t.Text == "FALSE") { _Pos++; return r => false; }
                        break;
                    case Tok.Ident:
                        {
                            _Pos++;
                            if (Current.Kind == Tok.LParen)
                            {
                                _Pos++;
                                List<Evaluator> args = new List<Evaluator>();
                                if (Current.Kind != Tok.RParen)
                                {
                                    args.Add(ParseOr());
                                    while (Current.Kind == Tok.Comma) { _Pos++; args.Add(ParseOr()); }
                                }
                                Expect(Tok.RParen);
                                return Function(t.Text, args.ToArray());
                            }
                            DbfField f = _File.FindField(t.Text);
                            if (f == null) throw new ArgumentException("Unbekanntes Feld " + t.Text);
                            return r => r.FieldValue(f);
                        }
                }
                throw new ArgumentException("Syntaxfehler bei '" + t.Text + "'");
            }
        }

        private static Evaluator Function(string strName, Evaluator[] a)
        {
            Action<int, int> need = (nMin, nMax) =>
            {
                if (a.Length < nMin || a.Length > nMax) throw new ArgumentException("Falsche Anzahl an Argumenten für " + strName + "()");
            };
            switch (strName)
            {
                case "UPPER": need(1, 1); return r => Str(a[0](r)).ToUpperInvariant();
                case "LOWER": need(1, 1); return r => Str(a[0](r)).ToLowerInvariant();
                case "TRIM":
                case "RTRIM": need(1, 1); return r => Str(a[0](r)).TrimEnd(' ');
                case "LTRIM": need(1, 1); return r => Str(a[0](r)).TrimStart(' ');
                case "ALLTRIM": need(1, 1); return r => Str(a[0](r)).Trim(' ');
                case "LEFT":
                    need(2, 2);
                    return r =>
                    {
                        string s = Str(a[0](r));
                        int n = Math.Max(0, (int)Num(a[1](r)));
                        return n >= s.Length ? s : s.Substring(0, n);
                    };
                case "SUBSTR":
                    need(2, 3);
                    return r =>
                    {
                        string s = Str(a[0](r));
                        int nStart = Math.Max(1, (int)Num(a[1](r))) - 1;
                        if (nStart >= s.Length) return "";
                        int nLen = a.Length > 2 ? Math.Max(0, (int)Num(a[2](r))) : s.Length - nStart;
                        return s.Substring(nStart, Math.Min(nLen, s.Length - nStart));
                    };
                case "STR":
                    need(1, 3);
                    return r =>
                    {
                        int nLen = a.Length > 1 ? (int)Num(a[1](r)) : 10;
                        int nDec = a.Length > 2 ? (int)Num(a[2](r)) : 0;
                        return DbfFile.FormatNumber(Num(a[0](r)), nLen, nDec).PadLeft(nLen);
                    };
                case "VAL":
                    need(1, 1);
                    return r =>
                    {
                        double d;
                        string s = Str(a[0](r)).Trim();
                        int n = 0;
                        while (n < s.Length && (char.IsDigit(s[n]) || s[n] == '.' || (n == 0 && (s[n] == '-' || s[n] == '+')))) n++;
                        return double.TryParse(s.Substring(0, n), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
                    };
                case "DTOS":
                    need(1, 1);
                    return r =>
                    {
                        object o = a[0](r);
                        if (!(o is DateTime)) throw new InvalidOperationException("DTOS() erwartet ein Datum");
                        DateTime dt = (DateTime)o;
                        return dt == DateTime.MinValue ? "        " : dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    };
                case "DELETED": need(0, 0); return r => r.IsDeleted;
            }
            // Only the functions in the switch above are known in this stub; any other name, such
            // as IIF, DTOC or RIGHT, throws ArgumentException here, while dBase expressions accept
            // those functions.
            throw new ArgumentException("Unbekannte Funktion " + strName + "()");
        }

        private static string Str(object o)
        {
            string s = o as string;
            if (s == null) throw new InvalidOperationException("Zeichenkette erwartet");
            return s;
        }

        private static double Num(object o)
        {
            if (o is double) return (double)o;
            throw new InvalidOperationException("Zahl erwartet");
        }

        private static object Add(object a, object b)
        {
            if (a is string && b is string) return (string)a + (string)b;
            if (a is double && b is double) return (double)a + (double)b;
            if (a is DateTime && b is double) return ((DateTime)a).AddDays((double)b);
            if (a is double && b is DateTime) return ((DateTime)b).AddDays((double)a);
            throw new InvalidOperationException("Datentypen passen nicht zusammen (+)");
        }

        private static object Subtract(object a, object b)
        {
            if (a is string && b is string)
            {
                // dBase moves the trailing blanks of the left string to the end
                string sa = (string)a, st = sa.TrimEnd(' ');
                return st + (string)b + new string(' ', sa.Length - st.Length);
            }
            if (a is double && b is double) return (double)a - (double)b;
            if (a is DateTime && b is DateTime) return ((DateTime)a - (DateTime)b).TotalDays;
            if (a is DateTime && b is double) return ((DateTime)a).AddDays(-(double)b);
            throw new InvalidOperationException("Datentypen passen nicht zusammen (-)");
        }

        /// <summary>Equality of strings with SET EXACT OFF: the left string begins with the right one.</summary>
        internal static bool EqualsExactOff(string a, string b)
        {
            if (b.Length == 0) return true;
            return a.Length >= b.Length && string.CompareOrdinal(a, 0, b, 0, b.Length) == 0;
        }

        private static object Compare(string op, object a, object b)
        {
            if (op == "$")
                return Str(b).IndexOf(Str(a), StringComparison.Ordinal) >= 0;
            int n;
            bool bEq;
            if (a is string && b is string)
            {
                string sa = (string)a, sb = (string)b;
                n = string.CompareOrdinal(sa, sb);
                bEq = op == "==" ? n == 0 : EqualsExactOff(sa, sb);
            }
            else if (a is double && b is double)
            {
                n = ((double)a).CompareTo((double)b);
                bEq = n == 0;
            }
            else if (a is DateTime && b is DateTime)
            {
                n = ((DateTime)a).CompareTo((DateTime)b);
                bEq = n == 0;
            }
            else if (a is bool && b is bool)
            {
                n = ((bool)a).CompareTo((bool)b);
                bEq = n == 0;
            }
            else throw new InvalidOperationException("Datentypen passen nicht zusammen (" + op + ")");

            switch (op)
            {
                case "=":
                case "==": return bEq;
                case "!=":
                case "<>":
                case "#": return !bEq;
                case "<": return n < 0 && !bEq;
                case "<=": return n < 0 || bEq;
                case ">": return n > 0 && !bEq;
                default: return n > 0 || bEq;     // ">="
            }
        }
    }
}
