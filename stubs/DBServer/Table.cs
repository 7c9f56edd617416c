// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: the table object that OpenDB/OpenDBEx hand out - one work area on a .dbf file
// with its orders (.cdx tags), a filter and a record pointer. SET DELETED ON, SET EXACT OFF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace StadtCAD.DBServer
{
    [ComVisible(true)]
    [Guid("8fcc522d-471b-4778-9ea8-2d9c823d9d6f")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class Table
    {
        private DbfFile _File;
        private int _Recno;                     // current record; RecordCount + 1 at the end
        private bool _Eof = true;
        private byte[] _Buf;                    // the current record
        private readonly List<Order> _Orders = new List<Order>();
        private Order _Order;                   // controlling order, null = natural order
        private Evaluator _Filter;
        private readonly HashSet<string> _DirtyBags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal Table(string strFile, bool bReadOnly)
        {
            try
            {
                string strPath = PathUtil.Resolve(strFile);
                if (strPath == null) return;
                _File = DbfFile.Open(strPath, bReadOnly);
                // the structural .cdx (same name as the table) opens with it
                string strCdx = PathUtil.Resolve(Path.ChangeExtension(strPath, ".cdx"));
                if (strCdx != null) LoadBag(strCdx);
                GoTop();
            }
            catch
            {
                if (_File != null) _File.Dispose();
                _File = null;
            }
        }

        // ------------------------------------------------------------------
        // properties
        // ------------------------------------------------------------------
        /// <summary>True while the table is open.</summary>
        public bool Used { get { return _File != null; } }

        /// <summary>True when the record pointer is past the last record (of the order, filter respected).</summary>
        public bool EOF { get { return _File == null || _Eof; } }

        /// <summary>True when the current record is marked as deleted.</summary>
        public bool Deleted { get { return _File != null && !_Eof && DbfFile.IsDeleted(_Buf); } }

        // ------------------------------------------------------------------
        // navigation
        // ------------------------------------------------------------------
        public bool GoTop()
        {
            if (_File == null) return false;
            foreach (int nRec in VisibleRecords())
            {
                GoTo(nRec);
                return true;
            }
            GoEof();
            return true;
        }

        public bool Skip()
        {
            return Skip(1);
        }

        /// <summary>Moves n visible records forward (or back); true while not at the end.</summary>
        public bool Skip(object nCount)
        {
            if (_File == null) return false;
            int n = nCount == null ? 1 : (int)Math.Round(DbfFile.ToDouble(nCount));
            for (; n > 0 && !_Eof; n--)
            {
                int nNext = Neighbour(_Recno, +1);
                if (nNext > 0) GoTo(nNext);
                else GoEof();
            }
            for (; n < 0; n++)
            {
                int nPrev = _Eof ? Last() : Neighbour(_Recno, -1);
                if (nPrev <= 0) break;          // at the top: stay there
                GoTo(nPrev);
            }
            return !_Eof;
        }

        /// <summary>SEEK on the controlling order: the first record whose key begins with the value (SET EXACT OFF).
        /// Not found: EOF and false.</summary>
        public bool Seek(object oValue)
        {
            if (_File == null) return false;
            if (_Order == null) { GoEof(); return false; }
            byte[] key;
            try
            {
                key = _Order.KeyBytes(oValue, false);
            }
            catch
            {
                GoEof();
                return false;
            }
            IList<KeyEntry> lst = _Order.Entries;
            for (int i = _Order.LowerBound(key); i < lst.Count && Order.ComparePrefix(lst[i].Key, key) == 0; i++)
            {
                if (IsVisible(lst[i].Recno))
                {
                    GoTo(lst[i].Recno);
                    return true;
                }
            }
            GoEof();
            return false;
        }

        /// <summary>LOCATE FOR condition from the top (in the controlling order); not found: EOF and false.</summary>
        public bool Locate(object oCondition)
        {
            if (_File == null) return false;
            Evaluator e;
            try
            {
                e = Expression.Compile(System.Convert.ToString(oCondition, CultureInfo.InvariantCulture), _File);
            }
            catch
            {
                return false;
            }
            foreach (int nRec in VisibleRecords())
            {
                if (Test(e, _File.ReadRecord(nRec)))
                {
                    GoTo(nRec);
                    return true;
                }
            }
            GoEof();
            return false;
        }

        /// <summary>Makes a tag the controlling order (by name or 1-based number); "" or 0 selects the natural order.</summary>
        public bool SetOrder(object oTag)
        {
            if (_File == null) return false;
            if (oTag == null) { _Order = null; return true; }
            if (!(oTag is string))
            {
                int n = (int)Math.Round(DbfFile.ToDouble(oTag));
                if (n == 0) { _Order = null; return true; }
                if (n < 0 || n > _Orders.Count) return false;
                _Order = _Orders[n - 1];
                return true;
            }
            string strTag = ((string)oTag).Trim();
            if (strTag == "") { _Order = null; return true; }
            foreach (Order o in _Orders)
                if (string.Equals(o.Tag, strTag, StringComparison.OrdinalIgnoreCase))
                {
                    _Order = o;
                    return true;
                }
            return false;
        }

        /// <summary>SET FILTER TO expression; "" clears it. False when the expression is not understood.</summary>
        public bool SetFilter(object oExpression)
        {
            if (_File == null) return false;
            string s = oExpression == null ? "" : System.Convert.ToString(oExpression, CultureInfo.InvariantCulture);
            if (s.Trim() == "")
            {
                _Filter = null;
                return true;
            }
            try
            {
                _Filter = Expression.Compile(s, _File);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // ------------------------------------------------------------------
        // orders
        // ------------------------------------------------------------------
        /// <summary>INDEX ON expression TAG name OF bag: builds the tag, writes the bag (.cdx) and makes the tag the controlling order.</summary>
        public bool CreateOrder(object oTag, object oBag, object oExpression)
        {
            if (_File == null) return false;
            try
            {
                string strTag = System.Convert.ToString(oTag, CultureInfo.InvariantCulture).Trim().ToUpperInvariant();
                if (strTag.Length > 10) strTag = strTag.Substring(0, 10);
                if (strTag == "") return false;
                string strBag = BagPath(oBag == null ? "" : System.Convert.ToString(oBag, CultureInfo.InvariantCulture));
                // a bag on disk that is not open yet keeps its other tags
                if (!_Orders.Exists(o => SameFile(o.Bag, strBag)) && File.Exists(strBag)) LoadBag(strBag);

                Order oNew = new Order(_File, strTag, strBag, System.Convert.ToString(oExpression, CultureInfo.InvariantCulture).Trim(), null);
                oNew.Build();
                _Orders.RemoveAll(o => SameFile(o.Bag, strBag) && o.Tag == strTag);
                _Orders.Add(oNew);
                _Order = oNew;
                WriteBag(strBag);
                if (SameFile(strBag, Path.ChangeExtension(_File.FileName, ".cdx"))) _File.SetStructuralIndexFlag(true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Closes all orders (the .cdx files stay); the table is in natural order afterwards.</summary>
        public bool ClearIndex()
        {
            if (_File == null) return false;
            FlushBags();
            _Orders.Clear();
            _Order = null;
            return true;
        }

        // ------------------------------------------------------------------
        // fields
        // ------------------------------------------------------------------
        /// <summary>Number of fields.</summary>
        public int FCount()
        {
            return _File == null ? 0 : _File.Fields.Count;
        }

        /// <summary>Field properties: kind 1 name, 2 type ("C", "N", ...), 3 length, 4 decimals; field by 1-based number or name.</summary>
        public object FieldInfo(object nKind, object oField)
        {
            DbfField f = Field(oField);
            switch ((int)Math.Round(DbfFile.ToDouble(nKind)))
            {
                case 1: return f.Name;
                case 2: return f.Type.ToString();
                case 3: return f.Length;
                case 4: return f.Decimals;
            }
            throw new ArgumentOutOfRangeException("nKind");
        }

        /// <summary>The value of a field of the current record (at the end: the empty value).</summary>
        public object Fieldget(object oField)
        {
            return _File.GetValue(_Buf, Field(oField));
        }

        /// <summary>Writes a value into a field of the current record, straight to the file. True when done.</summary>
        public bool Fieldput(object oField, object oValue)
        {
            if (_File == null || _Eof || _File.ReadOnly) return false;
            DbfField f = Field(oField);
            byte[] buf = (byte[])_Buf.Clone();
            try
            {
                _File.PutValue(buf, f, oValue);
            }
            catch
            {
                return false;
            }
            _Buf = buf;
            _File.WriteRecord(_Recno, _Buf);
            UpdateOrders();
            return true;
        }

        private DbfField Field(object oField)
        {
            if (_File == null) throw new InvalidOperationException("Die Tabelle ist nicht geöffnet");
            DbfField f;
            if (oField is string) f = _File.FindField((string)oField);
            else
            {
                int n = (int)Math.Round(DbfFile.ToDouble(oField));
                f = n >= 1 && n <= _File.Fields.Count ? _File.Fields[n - 1] : null;
            }
            if (f == null) throw new ArgumentException("Unbekanntes Feld: " + oField);
            return f;
        }

        // ------------------------------------------------------------------
        // records
        // ------------------------------------------------------------------
        /// <summary>Appends a blank record (written at once, header count updated) and moves to it.</summary>
        public bool Append()
        {
            if (_File == null || _File.ReadOnly) return false;
            int nRec = _File.AppendBlank();
            GoTo(nRec);
            UpdateOrders();
            return true;
        }

        /// <summary>Marks the current record as deleted ('*'); the pointer stays on it.</summary>
        public bool Delete()
        {
            if (_File == null || _Eof || _File.ReadOnly) return false;
            _Buf[0] = (byte)'*';
            _File.WriteRecord(_Recno, _Buf);
            return true;
        }

        /// <summary>Commits: flushes the table, its memo file and changed .cdx bags.</summary>
        public bool SaveRecord()
        {
            if (_File == null) return false;
            FlushBags();
            _File.Flush();
            return true;
        }

        /// <summary>Number of visible records (not deleted, filter respected), as COUNT does.</summary>
        public int Count()
        {
            if (_File == null) return 0;
            int n = 0;
            foreach (int nRec in VisibleRecords()) n++;
            return n;
        }

        public bool Close()
        {
            if (_File == null) return false;
            try
            {
                FlushBags();
                _File.WriteHeader();
            }
            finally
            {
                _File.Dispose();
                _File = null;
                _Orders.Clear();
                _Order = null;
                _Filter = null;
                _Eof = true;
            }
            return true;
        }

        // ------------------------------------------------------------------
        // queries
        // ------------------------------------------------------------------
        /// <summary>All visible records (controlling order, filter) whose search field meets the condition, as a
        /// 1-based object[rows, fields] of the given fields. Condition "*": every record; a string with * or ?: a
        /// wildcard pattern on the trimmed value; another string: the trimmed value equals it; a number: numeric equality.</summary>
        public object OvQueryEx(object oFields, object oSearchField, object oCondition)
        {
            List<DbfField> lstFields = new List<DbfField>();
            foreach (object o in AsList(oFields)) lstFields.Add(Field(o));
            DbfField fSearch = Field(oSearchField);
            List<object[]> lstRows = new List<object[]>();
            foreach (int nRec in VisibleRecords())
            {
                byte[] rec = _File.ReadRecord(nRec);
                if (!Matches(_File.GetValue(rec, fSearch), oCondition)) continue;
                object[] row = new object[lstFields.Count];
                for (int i = 0; i < row.Length; i++) row[i] = _File.GetValue(rec, lstFields[i]);
                lstRows.Add(row);
            }
            return ToArray(lstRows, lstFields.Count);
        }

        /// <summary>Key/value pairs of the visible records from the top: a 1-based object[rows, 2] with
        /// [i,1] = key field and [i,2] = value field, at most nMax rows. The last argument is taken and not used.</summary>
        public object GetLookupTable(object nMax, object oKeyField, object oValueField, object nMode)
        {
            int nLimit = nMax == null ? int.MaxValue : (int)Math.Round(DbfFile.ToDouble(nMax));
            if (nLimit <= 0) nLimit = int.MaxValue;
            DbfField fKey = Field(oKeyField), fValue = Field(oValueField);
            List<object[]> lstRows = new List<object[]>();
            foreach (int nRec in VisibleRecords())
            {
                if (lstRows.Count >= nLimit) break;
                byte[] rec = _File.ReadRecord(nRec);
                lstRows.Add(new object[] { _File.GetValue(rec, fKey), _File.GetValue(rec, fValue) });
            }
            return ToArray(lstRows, 2);
        }

        private static object[,] ToArray(List<object[]> lstRows, int nCols)
        {
            object[,] arr = (object[,])Array.CreateInstance(typeof(object), new int[] { lstRows.Count, nCols }, new int[] { 1, 1 });
            for (int i = 0; i < lstRows.Count; i++)
                for (int k = 0; k < nCols; k++) arr[i + 1, k + 1] = lstRows[i][k];
            return arr;
        }

        private static IEnumerable AsList(object o)
        {
            if (o is string) return new object[] { o };
            IEnumerable e = o as IEnumerable;
            if (e == null) throw new ArgumentException("Feldliste erwartet");
            return e;
        }

        private static bool Matches(object oValue, object oCondition)
        {
            if (oCondition == null || oCondition is DBNull) return true;
            if (oCondition is string)
            {
                string strCond = ((string)oCondition).Trim();
                if (strCond == "*") return true;
                string strValue = oValue == null ? "" : DbfFile.ToText(oValue).Trim();
                if (strCond.IndexOf('*') >= 0 || strCond.IndexOf('?') >= 0) return Like(strValue, strCond);
                return strValue == strCond;
            }
            if (oCondition is bool) return oValue is bool && (bool)oValue == (bool)oCondition;
            if (oCondition is DateTime) return oValue is DateTime && ((DateTime)oValue).Date == ((DateTime)oCondition).Date;
            try
            {
                double d = DbfFile.ToDouble(oCondition);
                if (oValue is int || oValue is double) return System.Convert.ToDouble(oValue, CultureInfo.InvariantCulture) == d;
                if (oValue is string) return DbfFile.ToDouble(oValue) == d;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>Wildcard match: * any run of characters, ? one character.</summary>
        private static bool Like(string s, string p)
        {
            int i = 0, k = 0, nStar = -1, nMark = 0;
            while (i < s.Length)
            {
                if (k < p.Length && (p[k] == '?' || p[k] == s[i])) { i++; k++; }
                else if (k < p.Length && p[k] == '*') { nStar = k++; nMark = i; }
                else if (nStar >= 0) { k = nStar + 1; i = ++nMark; }
                else return false;
            }
            while (k < p.Length && p[k] == '*') k++;
            return k == p.Length;
        }

        // ------------------------------------------------------------------
        // inside
        // ------------------------------------------------------------------
        private void GoTo(int nRec)
        {
            _Recno = nRec;
            _Buf = _File.ReadRecord(nRec);
            _Eof = false;
        }

        private void GoEof()
        {
            _Recno = _File.RecordCount + 1;
            _Buf = _File.BlankRecord();
            _Eof = true;
        }

        private bool Test(Evaluator e, byte[] rec)
        {
            try
            {
                return Expression.IsTrue(e(new RecordView(_File, rec)));
            }
            catch
            {
                return false;   // an expression that fails on a record (type mismatch) does not hold for it
            }
        }

        private bool IsVisible(int nRec)
        {
            return IsVisible(_File.ReadRecord(nRec));
        }

        private bool IsVisible(byte[] rec)
        {
            if (DbfFile.IsDeleted(rec)) return false;       // SET DELETED ON
            if (_Filter == null) return true;
            return Test(_Filter, rec);
        }

        /// <summary>The visible records from the top, in the controlling order.</summary>
        private IEnumerable<int> VisibleRecords()
        {
            if (_Order == null)
            {
                for (int nRec = 1; nRec <= _File.RecordCount; nRec++)
                    if (IsVisible(nRec)) yield return nRec;
            }
            else
            {
                IList<KeyEntry> lst = _Order.Entries;
                for (int i = 0; i < lst.Count; i++)
                    if (IsVisible(lst[i].Recno)) yield return lst[i].Recno;
            }
        }

        /// <summary>The next (+1) or previous (-1) visible record, or 0.</summary>
        private int Neighbour(int nRec, int nDir)
        {
            if (_Order == null)
            {
                for (int r = nRec + nDir; r >= 1 && r <= _File.RecordCount; r += nDir)
                    if (IsVisible(r)) return r;
                return 0;
            }
            int nPos = _Order.PositionOf(nRec);
            if (nPos < 0) return 0;
            IList<KeyEntry> lst = _Order.Entries;
            for (int i = nPos + nDir; i >= 0 && i < lst.Count; i += nDir)
                if (IsVisible(lst[i].Recno)) return lst[i].Recno;
            return 0;
        }

        private int Last()
        {
            if (_Order == null)
            {
                for (int r = _File.RecordCount; r >= 1; r--)
                    if (IsVisible(r)) return r;
                return 0;
            }
            IList<KeyEntry> lst = _Order.Entries;
            for (int i = lst.Count - 1; i >= 0; i--)
                if (IsVisible(lst[i].Recno)) return lst[i].Recno;
            return 0;
        }

        private void UpdateOrders()
        {
            foreach (Order o in _Orders)
            {
                o.Update(_Recno, _Buf);
                _DirtyBags.Add(o.Bag);
            }
        }

        private string BagPath(string strBag)
        {
            strBag = strBag.Trim();
            if (strBag == "") return Path.ChangeExtension(_File.FileName, ".cdx");
            if (Path.GetExtension(strBag) == "") strBag += ".cdx";
            if (!Path.IsPathRooted(strBag)) strBag = Path.Combine(Path.GetDirectoryName(_File.FileName), strBag);
            return PathUtil.Resolve(strBag) ?? Path.GetFullPath(strBag);
        }

        private static bool SameFile(string a, string b)
        {
            return string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Opens the tags of a bag; tags whose expression is not understood are left out.</summary>
        private void LoadBag(string strBag)
        {
            List<CdxTagInfo> lstTags;
            try
            {
                lstTags = Cdx.ReadTags(strBag);
            }
            catch
            {
                return;
            }
            foreach (CdxTagInfo t in lstTags)
            {
                try
                {
                    Order o = new Order(_File, t.Name, strBag, t.KeyExpression, t.ForExpression);
                    o.Build();
                    _Orders.Add(o);
                }
                catch
                {
                }
            }
        }

        private void WriteBag(string strBag)
        {
            List<Order> lst = _Orders.FindAll(o => SameFile(o.Bag, strBag));
            Cdx.Write(strBag, lst, _File.RecordCount);
            _DirtyBags.Remove(strBag);
        }

        private void FlushBags()
        {
            if (_File == null || _File.ReadOnly) { _DirtyBags.Clear(); return; }
            foreach (string strBag in new List<string>(_DirtyBags)) WriteBag(strBag);
            _DirtyBags.Clear();
        }
    }
}
