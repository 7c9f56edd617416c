// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: an order (an index tag), kept sorted in memory and written to its .cdx bag by Cdx.
using System;
using System.Collections.Generic;

namespace StadtCAD.DBServer
{
    internal sealed class KeyEntry
    {
        public byte[] Key;
        public int Recno;
    }

    /// <summary>An index tag: key expression, optional FOR condition, and the sorted (key, record) pairs.</summary>
    internal sealed class Order
    {
        public readonly string Tag;
        public readonly string Bag;             // full path of the .cdx file it belongs to
        public readonly string KeyExpression;
        public readonly string ForExpression;
        public char KeyType { get; private set; }     // C, N, D or L
        public int KeyLength { get; private set; }

        private readonly DbfFile _File;
        private readonly Evaluator _Key;
        private readonly Evaluator _For;
        private readonly List<KeyEntry> _Entries = new List<KeyEntry>();
        private readonly Dictionary<int, KeyEntry> _ByRecno = new Dictionary<int, KeyEntry>();

        public IList<KeyEntry> Entries { get { return _Entries; } }

        public Order(DbfFile oFile, string strTag, string strBag, string strKey, string strFor)
        {
            _File = oFile;
            Tag = strTag;
            Bag = strBag;
            KeyExpression = strKey;
            ForExpression = string.IsNullOrEmpty(strFor) ? null : strFor;
            _Key = Expression.Compile(strKey, oFile);
            if (ForExpression != null) _For = Expression.Compile(ForExpression, oFile);

            // type and length of the key come from a blank record, as dBase does it
            object oBlank = _Key(new RecordView(oFile, oFile.BlankRecord()));
            if (oBlank is string)
            {
                KeyType = 'C';
                KeyLength = oFile.Encoding.GetByteCount((string)oBlank);
                if (KeyLength < 1 || KeyLength > 240) throw new ArgumentException("Ungültige Schlüssellänge: " + strKey);
            }
            else if (oBlank is double) { KeyType = 'N'; KeyLength = 8; }
            else if (oBlank is DateTime) { KeyType = 'D'; KeyLength = 8; }
            else if (oBlank is bool) { KeyType = 'L'; KeyLength = 1; }
            else throw new ArgumentException("Ungültiger Schlüsselausdruck: " + strKey);
        }

        public byte TrailByte { get { return KeyType == 'C' ? (byte)0x20 : (byte)0x00; } }

        /// <summary>Reads every record of the table and sorts the keys.</summary>
        public void Build()
        {
            _Entries.Clear();
            _ByRecno.Clear();
            for (int nRec = 1; nRec <= _File.RecordCount; nRec++)
            {
                KeyEntry e = MakeEntry(nRec, _File.ReadRecord(nRec));
                if (e == null) continue;
                _Entries.Add(e);
                _ByRecno[nRec] = e;
            }
            _Entries.Sort(CompareEntries);
        }

        /// <summary>Puts a record (new or changed) into its place.</summary>
        public void Update(int nRecno, byte[] rec)
        {
            KeyEntry eOld;
            if (_ByRecno.TryGetValue(nRecno, out eOld))
            {
                int nPos = _Entries.BinarySearch(eOld, Comparer);
                if (nPos >= 0) _Entries.RemoveAt(nPos);
                _ByRecno.Remove(nRecno);
            }
            KeyEntry e = MakeEntry(nRecno, rec);
            if (e == null) return;
            int nIns = _Entries.BinarySearch(e, Comparer);
            _Entries.Insert(nIns < 0 ? ~nIns : nIns, e);
            _ByRecno[nRecno] = e;
        }

        /// <summary>Position of the record in the order, or -1 when the order does not hold it.</summary>
        public int PositionOf(int nRecno)
        {
            KeyEntry e;
            if (!_ByRecno.TryGetValue(nRecno, out e)) return -1;
            int nPos = _Entries.BinarySearch(e, Comparer);
            return nPos < 0 ? -1 : nPos;
        }

        /// <summary>First position whose key is not below the given (possibly shorter) key.</summary>
        public int LowerBound(byte[] key)
        {
            int lo = 0, hi = _Entries.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (ComparePrefix(_Entries[mid].Key, key) < 0) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// <summary>Compares the first key.Length bytes of an entry's key with a search key.</summary>
        public static int ComparePrefix(byte[] entryKey, byte[] key)
        {
            int n = Math.Min(entryKey.Length, key.Length);
            for (int i = 0; i < n; i++)
                if (entryKey[i] != key[i]) return entryKey[i] < key[i] ? -1 : 1;
            return entryKey.Length < key.Length ? -1 : 0;
        }

        private KeyEntry MakeEntry(int nRecno, byte[] rec)
        {
            RecordView v = new RecordView(_File, rec);
            if (_For != null && !Expression.IsTrue(_For(v))) return null;
            return new KeyEntry { Key = KeyBytes(_Key(v), true), Recno = nRecno };
        }

        /// <summary>The key bytes of a value; for a search key (bFull false) strings are neither padded nor cut below the key length.</summary>
        public byte[] KeyBytes(object oValue, bool bFull)
        {
            switch (KeyType)
            {
                case 'C':
                    {
                        string s = oValue as string ?? DbfFile.ToText(oValue);
                        byte[] b = _File.Encoding.GetBytes(s);
                        int nLen = bFull ? KeyLength : Math.Min(b.Length, KeyLength);
                        byte[] k = new byte[nLen];
                        for (int i = 0; i < nLen; i++) k[i] = i < b.Length ? b[i] : (byte)0x20;
                        return k;
                    }
                case 'N':
                    return NumberKey(oValue is double ? (double)oValue : DbfFile.ToDouble(oValue));
                case 'D':
                    {
                        DateTime? dt = oValue is DateTime && (DateTime)oValue == DateTime.MinValue ? null : DbfFile.ToDate(oValue);
                        return NumberKey(dt.HasValue ? JulianDay(dt.Value) : 0.0);
                    }
                default:
                    return new byte[] { (byte)(DbfFile.ToBool(oValue) ? 'T' : 'F') };
            }
        }

        private static double JulianDay(DateTime dt)
        {
            return (dt.Date - new DateTime(2000, 1, 1)).Days + 2451545.0;
        }

        /// <summary>A double as FoxPro sorts it: big-endian IEEE, sign bit set for positives, all bits inverted for negatives.</summary>
        private static byte[] NumberKey(double d)
        {
            if (d == 0.0) d = 0.0;      // no negative zero
            long bits = BitConverter.DoubleToInt64Bits(d);
            if (d >= 0) bits |= long.MinValue;
            else bits = ~bits;
            byte[] k = new byte[8];
            for (int i = 0; i < 8; i++) k[i] = (byte)(bits >> (56 - 8 * i));
            return k;
        }

        private static readonly IComparer<KeyEntry> Comparer = Comparer<KeyEntry>.Create(CompareEntries);

        private static int CompareEntries(KeyEntry a, KeyEntry b)
        {
            int n = ComparePrefix(a.Key, b.Key);
            return n != 0 ? n : a.Recno.CompareTo(b.Recno);
        }
    }

    /// <summary>A record buffer seen by expressions.</summary>
    internal sealed class RecordView : IRecordSource
    {
        private readonly DbfFile _File;
        private readonly byte[] _Rec;

        public RecordView(DbfFile oFile, byte[] rec) { _File = oFile; _Rec = rec; }

        public bool IsDeleted { get { return DbfFile.IsDeleted(_Rec); } }

        public object FieldValue(DbfField f)
        {
            object o = _File.GetValue(_Rec, f);
            if (o == null) return DateTime.MinValue;                // empty date
            if (o is int) return (double)(int)o;
            return o;
        }
    }
}
