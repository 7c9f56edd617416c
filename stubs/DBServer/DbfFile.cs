// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: reading and writing dBase III / FoxPro .dbf tables and their .dbt/.fpt memo files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace StadtCAD.DBServer
{
    /// <summary>
    /// Reads and writes dBase and FoxPro tables directly on disk. DbfFile.Open reads the 32-byte
    /// header and the 32-byte field descriptors, up to the 0x0D mark, into DbfField entries whose
    /// offsets start at 1, after the deletion flag. It then opens a matching .fpt or else .dbt memo
    /// file, which PathUtil finds case-insensitively when needed. Records pass around as raw byte
    /// buffers: ReadRecord and BlankRecord supply them, GetValue and PutValue convert single
    /// fields, and WriteRecord and AppendBlank store them and rewrite the header's date and record
    /// count. Memo fields hold a block number that MemoFile reads; MemoFile.Write appends new
    /// blocks and moves the next-free pointer.
    /// </summary>
    internal sealed class DbfField
    {
        public string Name;
        public char Type;
        public int Length;
        public int Decimals;
        public int Offset;      // offset in the record buffer (byte 0 is the deletion flag)
    }

    /// <summary>One open .dbf file. Records are read from and written to the file directly.</summary>
    internal sealed class DbfFile : IDisposable
    {
        private FileStream _Stream;
        private MemoFile _Memo;

        public string FileName { get; private set; }
        public bool ReadOnly { get; private set; }
        public Encoding Encoding { get; private set; }
        public byte Version { get; private set; }
        public int HeaderLength { get; private set; }
        public int RecordLength { get; private set; }
        public int RecordCount { get; private set; }
        public readonly List<DbfField> Fields = new List<DbfField>();

        private bool IsVisualFoxPro { get { return Version == 0x30 || Version == 0x31 || Version == 0x32; } }

        public static DbfFile Open(string strFile, bool bReadOnly)
        {
            DbfFile oFile = new DbfFile();
            oFile.FileName = Path.GetFullPath(strFile);
            oFile.ReadOnly = bReadOnly;
            oFile._Stream = new FileStream(oFile.FileName, FileMode.Open,
                bReadOnly ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            try
            {
                oFile.ReadHeader();
                if (oFile.HasMemoFields)
                    oFile._Memo = MemoFile.Open(oFile.FileName, oFile.Version, bReadOnly, oFile.Encoding);
            }
            catch
            {
                oFile.Dispose();
                throw;
            }
            return oFile;
        }

        private bool HasMemoFields
        {
            get
            {
                foreach (DbfField f in Fields)
                    if (IsMemo(f)) return true;
                return false;
            }
        }

        private bool IsMemo(DbfField f)
        {
            return f.Type == 'M' || f.Type == 'G' || (f.Type == 'B' && !IsVisualFoxPro);
        }

        private void ReadHeader()
        {
            byte[] head = new byte[32];
            _Stream.Position = 0;
            if (ReadFully(_Stream, head, 32) < 32) throw new InvalidDataException("Keine dBase-Datei: " + FileName);
            Version = head[0];
            RecordCount = BitConverter.ToInt32(head, 4);
            HeaderLength = BitConverter.ToUInt16(head, 8);
            RecordLength = BitConverter.ToUInt16(head, 10);
            if (HeaderLength < 33 || RecordLength < 1) throw new InvalidDataException("Ungültiger dBase-Kopf: " + FileName);
            Encoding = EncodingOf(head[29]);

            byte[] desc = new byte[HeaderLength - 32];
            ReadFully(_Stream, desc, desc.Length);
            int nOffset = 1;
            for (int i = 0; i + 32 <= desc.Length && desc[i] != 0x0D; i += 32)
            {
                int nLen = 0;
                while (nLen < 11 && desc[i + nLen] != 0) nLen++;
                DbfField f = new DbfField();
                f.Name = Encoding.ASCII.GetString(desc, i, nLen).Trim().ToUpperInvariant();
                f.Type = char.ToUpperInvariant((char)desc[i + 11]);
                f.Length = desc[i + 16];
                f.Decimals = desc[i + 17];
                if (f.Type == 'C')
                {
                    // Clipper/Xbase++ keep character lengths above 255 in the decimals byte
                    f.Length += 256 * f.Decimals;
                    f.Decimals = 0;
                }
                f.Offset = nOffset;
                nOffset += f.Length;
                Fields.Add(f);
            }
            if (Fields.Count == 0) throw new InvalidDataException("Die Tabelle hat keine Felder: " + FileName);

            // a truncated file holds fewer records than the header says
            long nPresent = (_Stream.Length - HeaderLength) / RecordLength;
            if (nPresent < RecordCount) RecordCount = (int)Math.Max(0, nPresent);
        }

        private static Encoding EncodingOf(byte bLanguageDriver)
        {
            int nCodePage;
            switch (bLanguageDriver)
            {
                case 0x01: nCodePage = 437; break;
                case 0x02: case 0x37: nCodePage = 850; break;
                case 0x64: nCodePage = 852; break;
                case 0xC8: nCodePage = 1250; break;
                default: nCodePage = 1252; break;   // 0x03, 0x57 and files without a mark: Windows ANSI
            }
            try
            {
                return Encoding.GetEncoding(nCodePage, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
            }
            catch
            {
                return Encoding.GetEncoding(28591);     // Latin-1 is always there
            }
        }

        internal static int ReadFully(Stream s, byte[] buf, int nCount)
        {
            int nRead = 0;
            while (nRead < nCount)
            {
                int n = s.Read(buf, nRead, nCount - nRead);
                if (n <= 0) break;
                nRead += n;
            }
            return nRead;
        }

        public DbfField FindField(string strName)
        {
            if (strName == null) return null;
            string s = strName.Trim();
            int nArrow = s.IndexOf("->", StringComparison.Ordinal);
            if (nArrow >= 0) s = s.Substring(nArrow + 2).Trim();
            foreach (DbfField f in Fields)
                if (string.Equals(f.Name, s, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        // ------------------------------------------------------------------
        // records
        // ------------------------------------------------------------------
        public byte[] ReadRecord(int nRecno)
        {
            if (nRecno < 1 || nRecno > RecordCount) return BlankRecord();
            byte[] buf = new byte[RecordLength];
            _Stream.Position = HeaderLength + (long)(nRecno - 1) * RecordLength;
            if (ReadFully(_Stream, buf, RecordLength) < RecordLength) return BlankRecord();
            return buf;
        }

        public void WriteRecord(int nRecno, byte[] buf)
        {
            CheckWritable();
            _Stream.Position = HeaderLength + (long)(nRecno - 1) * RecordLength;
            _Stream.Write(buf, 0, RecordLength);
            WriteHeader();
        }

        public byte[] BlankRecord()
        {
            byte[] buf = new byte[RecordLength];
            for (int i = 0; i < buf.Length; i++) buf[i] = 0x20;
            foreach (DbfField f in Fields)
                if (IsBinary(f))
                    for (int i = 0; i < f.Length; i++) buf[f.Offset + i] = 0;
            return buf;
        }

        private bool IsBinary(DbfField f)
        {
            return f.Type == 'I' || f.Type == 'Y' || f.Type == 'T' || (f.Type == 'B' && IsVisualFoxPro)
                || ((f.Type == 'M' || f.Type == 'G') && f.Length == 4);
        }

        /// <summary>Appends a blank record (and the end-of-file mark) and returns its number.</summary>
        public int AppendBlank()
        {
            CheckWritable();
            int nRecno = RecordCount + 1;
            _Stream.Position = HeaderLength + (long)(nRecno - 1) * RecordLength;
            _Stream.Write(BlankRecord(), 0, RecordLength);
            _Stream.WriteByte(0x1A);
            RecordCount = nRecno;
            WriteHeader();
            return nRecno;
        }

        /// <summary>Writes the date of the last update and the record count into the header.</summary>
        public void WriteHeader()
        {
            if (ReadOnly) return;
            DateTime dt = DateTime.Today;
            byte[] head = new byte[7];
            head[0] = (byte)(dt.Year - 1900);
            head[1] = (byte)dt.Month;
            head[2] = (byte)dt.Day;
            BitConverter.GetBytes(RecordCount).CopyTo(head, 3);
            _Stream.Position = 1;
            _Stream.Write(head, 0, 7);
        }

        /// <summary>Sets or clears the "has a structural .cdx" flag (header byte 28) as FoxPro does.</summary>
        public void SetStructuralIndexFlag(bool bOn)
        {
            if (ReadOnly) return;
            _Stream.Position = 28;
            int b = _Stream.ReadByte();
            if (b < 0) return;
            int bNew = bOn ? (b | 0x01) : (b & ~0x01);
            if (bNew == b) return;
            _Stream.Position = 28;
            _Stream.WriteByte((byte)bNew);
        }

        public void Flush()
        {
            if (_Stream != null) _Stream.Flush();
            if (_Memo != null) _Memo.Flush();
        }

        private void CheckWritable()
        {
            if (ReadOnly) throw new InvalidOperationException("Die Tabelle ist nur zum Lesen geöffnet: " + FileName);
        }

        public void Dispose()
        {
            if (_Memo != null) { _Memo.Dispose(); _Memo = null; }
            if (_Stream != null) { _Stream.Flush(); _Stream.Dispose(); _Stream = null; }
        }

        // ------------------------------------------------------------------
        // field values
        // ------------------------------------------------------------------
        public static bool IsDeleted(byte[] rec)
        {
            return rec[0] == (byte)'*';
        }

        /// <summary>The value of a field as the server hands it out:
        /// C/M string (not trimmed), N/F int (no decimals and whole) or double, L bool, D DateTime or null when empty.</summary>
        public object GetValue(byte[] rec, DbfField f)
        {
            switch (f.Type)
            {
                case 'C':
                    return Encoding.GetString(rec, f.Offset, f.Length);
                case 'N':
                case 'F':
                    {
                        string s = Encoding.ASCII.GetString(rec, f.Offset, f.Length).Trim();
                        double d;
                        if (s == "" || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) d = 0.0;
                        if (f.Decimals == 0 && d == Math.Floor(d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
                        return d;
                    }
                case 'L':
                    {
                        char c = (char)rec[f.Offset];
                        return c == 'T' || c == 't' || c == 'Y' || c == 'y';
                    }
                case 'D':
                    {
                        string s = Encoding.ASCII.GetString(rec, f.Offset, f.Length).Trim();
                        DateTime dt;
                        if (s.Length == 8 && s != "00000000" &&
                            DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                            return dt;
                        return null;
                    }
                case 'I':
                    return BitConverter.ToInt32(rec, f.Offset);
                case 'B':
                    if (IsVisualFoxPro) return BitConverter.ToDouble(rec, f.Offset);
                    return ReadMemo(rec, f);
                case 'M':
                case 'G':
                    return ReadMemo(rec, f);
                default:
                    return Encoding.GetString(rec, f.Offset, f.Length);
            }
        }

        private int MemoBlock(byte[] rec, DbfField f)
        {
            if (f.Length == 4) return BitConverter.ToInt32(rec, f.Offset);
            string s = Encoding.ASCII.GetString(rec, f.Offset, f.Length).Trim();
            int n;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0;
        }

        private string ReadMemo(byte[] rec, DbfField f)
        {
            int nBlock = MemoBlock(rec, f);
            if (nBlock <= 0 || _Memo == null) return "";
            return _Memo.Read(nBlock);
        }

        /// <summary>Puts a value into a record buffer, converting it to the field's type (null empties the field).</summary>
        public void PutValue(byte[] rec, DbfField f, object oValue)
        {
            if (oValue is DBNull) oValue = null;
            switch (f.Type)
            {
                case 'C':
                    PutText(rec, f, oValue == null ? "" : ToText(oValue));
                    break;
                case 'N':
                case 'F':
                    if (oValue == null || (oValue is string && ((string)oValue).Trim() == ""))
                        PutAscii(rec, f, "");
                    else
                        PutAscii(rec, f, FormatNumber(ToDouble(oValue), f.Length, f.Decimals));
                    break;
                case 'L':
                    PutAscii(rec, f, oValue == null ? "" : (ToBool(oValue) ? "T" : "F"));
                    break;
                case 'D':
                    {
                        DateTime? dt = ToDate(oValue);
                        PutAscii(rec, f, dt.HasValue ? dt.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : "");
                        break;
                    }
                case 'I':
                    BitConverter.GetBytes(oValue == null ? 0 : (int)Math.Round(ToDouble(oValue))).CopyTo(rec, f.Offset);
                    break;
                case 'B':
                    if (IsVisualFoxPro)
                    {
                        BitConverter.GetBytes(oValue == null ? 0.0 : ToDouble(oValue)).CopyTo(rec, f.Offset);
                        break;
                    }
                    WriteMemo(rec, f, oValue == null ? "" : ToText(oValue));
                    break;
                case 'M':
                case 'G':
                    WriteMemo(rec, f, oValue == null ? "" : ToText(oValue));
                    break;
                default:
                    throw new NotSupportedException("Feldtyp " + f.Type + " wird nicht unterstützt (" + f.Name + ")");
            }
        }

        private void WriteMemo(byte[] rec, DbfField f, string strText)
        {
            if (_Memo == null) throw new InvalidOperationException("Memodatei fehlt: " + FileName);
            int nBlock = strText.Length == 0 ? 0 : _Memo.Write(strText);
            if (f.Length == 4)
                BitConverter.GetBytes(nBlock).CopyTo(rec, f.Offset);
            else
                PutAscii(rec, f, nBlock == 0 ? "" : nBlock.ToString(CultureInfo.InvariantCulture).PadLeft(f.Length));
        }

        private void PutText(byte[] rec, DbfField f, string strText)
        {
            byte[] b = Encoding.GetBytes(strText);
            for (int i = 0; i < f.Length; i++)
                rec[f.Offset + i] = i < b.Length ? b[i] : (byte)0x20;
        }

        private static void PutAscii(byte[] rec, DbfField f, string s)
        {
            // numbers are right-aligned, everything else left-aligned; s is never longer than the field
            bool bRight = f.Type == 'N' || f.Type == 'F' || f.Type == 'M' || f.Type == 'G' || f.Type == 'B';
            string t = bRight ? s.PadLeft(f.Length) : s.PadRight(f.Length);
            for (int i = 0; i < f.Length; i++) rec[f.Offset + i] = (byte)t[i];
        }

        internal static string FormatNumber(double d, int nLen, int nDec)
        {
            string s = d.ToString("F" + nDec, CultureInfo.InvariantCulture);
            if (s.Length > nLen) s = new string('*', nLen);     // dBase shows a numeric overflow this way
            return s;
        }

        internal static string ToText(object o)
        {
            if (o is string) return (string)o;
            if (o is bool) return (bool)o ? "T" : "F";
            if (o is DateTime) return ((DateTime)o).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            IFormattable fmt = o as IFormattable;
            if (fmt != null) return fmt.ToString(null, CultureInfo.InvariantCulture);
            return o.ToString();
        }

        internal static double ToDouble(object o)
        {
            if (o is bool) return (bool)o ? 1.0 : 0.0;
            string s = o as string;
            if (s != null)
            {
                s = s.Trim();
                if (s == "") return 0.0;
                double d;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return d;
                throw new FormatException("Keine Zahl: " + s);
            }
            return System.Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        internal static bool ToBool(object o)
        {
            if (o is bool) return (bool)o;
            string s = o as string;
            if (s != null)
            {
                s = s.Trim().Trim('.').ToUpperInvariant();
                return s == "T" || s == "Y" || s == "J" || s == "TRUE" || s == "1";
            }
            return ToDouble(o) != 0.0;
        }

        internal static DateTime? ToDate(object o)
        {
            if (o == null) return null;
            if (o is DateTime)
            {
                DateTime d = (DateTime)o;
                return d == DateTime.MinValue ? (DateTime?)null : d.Date;
            }
            string s = ToText(o).Trim();
            if (s == "") return null;
            DateTime dt;
            if (DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) return dt.Date;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt.Date;
            throw new FormatException("Kein Datum: " + s);
        }
    }

    /// <summary>A memo file: FoxPro .fpt, dBase III .dbt or dBase IV .dbt.</summary>
    internal sealed class MemoFile : IDisposable
    {
        private enum Kind { Fpt, Dbt3, Dbt4 }

        private FileStream _Stream;
        private Kind _Kind;
        private int _BlockSize;
        private Encoding _Encoding;

        public static MemoFile Open(string strDbf, byte bVersion, bool bReadOnly, Encoding enc)
        {
            string strFpt = PathUtil.Resolve(Path.ChangeExtension(strDbf, ".fpt"));
            string strDbt = PathUtil.Resolve(Path.ChangeExtension(strDbf, ".dbt"));
            MemoFile m = new MemoFile();
            m._Encoding = enc;
            string strFile;
            if (strFpt != null) { strFile = strFpt; m._Kind = Kind.Fpt; }
            else if (strDbt != null) { strFile = strDbt; m._Kind = bVersion == 0x8B ? Kind.Dbt4 : Kind.Dbt3; }
            else return null;   // missing memo file: memo fields read as empty, writing them fails
            m._Stream = new FileStream(strFile, FileMode.Open, bReadOnly ? FileAccess.Read : FileAccess.ReadWrite,
                FileShare.ReadWrite | FileShare.Delete);
            byte[] head = new byte[32];
            DbfFile.ReadFully(m._Stream, head, 32);
            if (m._Kind == Kind.Fpt) m._BlockSize = (head[6] << 8) | head[7];
            else if (m._Kind == Kind.Dbt4) m._BlockSize = BitConverter.ToUInt16(head, 20);
            if (m._BlockSize <= 0) m._BlockSize = 512;
            return m;
        }

        private static int ReadBigEndian(byte[] b, int i)
        {
            return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
        }

        private static void PutBigEndian(byte[] b, int i, int n)
        {
            b[i] = (byte)(n >> 24); b[i + 1] = (byte)(n >> 16); b[i + 2] = (byte)(n >> 8); b[i + 3] = (byte)n;
        }

        public string Read(int nBlock)
        {
            long nPos = (long)nBlock * _BlockSize;
            if (nPos >= _Stream.Length) return "";
            _Stream.Position = nPos;
            byte[] head = new byte[8];
            if (_Kind == Kind.Fpt)
            {
                DbfFile.ReadFully(_Stream, head, 8);
                int nLen = ReadBigEndian(head, 4);
                byte[] data = new byte[Math.Max(0, Math.Min(nLen, (int)(_Stream.Length - _Stream.Position)))];
                DbfFile.ReadFully(_Stream, data, data.Length);
                return _Encoding.GetString(data);
            }
            if (_Kind == Kind.Dbt4)
            {
                DbfFile.ReadFully(_Stream, head, 8);
                if (head[0] == 0xFF && head[1] == 0xFF && head[2] == 0x08 && head[3] == 0x00)
                {
                    int nLen = BitConverter.ToInt32(head, 4) - 8;
                    byte[] data = new byte[Math.Max(0, Math.Min(nLen, (int)(_Stream.Length - _Stream.Position)))];
                    DbfFile.ReadFully(_Stream, data, data.Length);
                    return _Encoding.GetString(data);
                }
                _Stream.Position = nPos;
            }
            // dBase III: the text runs up to the first 0x1A
            MemoryStream ms = new MemoryStream();
            int b;
            while ((b = _Stream.ReadByte()) >= 0 && b != 0x1A) ms.WriteByte((byte)b);
            return _Encoding.GetString(ms.ToArray());
        }

        /// <summary>Writes the text into new blocks at the end of the file and returns the first block number.</summary>
        public int Write(string strText)
        {
            byte[] data = _Encoding.GetBytes(strText);
            byte[] head = new byte[8];
            _Stream.Position = 0;
            DbfFile.ReadFully(_Stream, head, 4);
            int nNext = _Kind == Kind.Fpt ? ReadBigEndian(head, 0) : BitConverter.ToInt32(head, 0);
            long nMin = (_Stream.Length + _BlockSize - 1) / _BlockSize;
            if (nNext < nMin) nNext = (int)nMin;
            if (nNext < 1) nNext = 1;

            MemoryStream ms = new MemoryStream();
            if (_Kind == Kind.Fpt)
            {
                PutBigEndian(head, 0, 1);               // 1 = text
                PutBigEndian(head, 4, data.Length);
                ms.Write(head, 0, 8);
                ms.Write(data, 0, data.Length);
            }
            else if (_Kind == Kind.Dbt4)
            {
                head[0] = 0xFF; head[1] = 0xFF; head[2] = 0x08; head[3] = 0x00;
                BitConverter.GetBytes(data.Length + 8).CopyTo(head, 4);
                ms.Write(head, 0, 8);
                ms.Write(data, 0, data.Length);
            }
            else
            {
                ms.Write(data, 0, data.Length);
                ms.WriteByte(0x1A);
                ms.WriteByte(0x1A);
            }
            int nBlocks = (int)((ms.Length + _BlockSize - 1) / _BlockSize);
            ms.SetLength((long)nBlocks * _BlockSize);

            _Stream.Position = (long)nNext * _BlockSize;
            ms.WriteTo(_Stream);

            byte[] next = new byte[4];
            if (_Kind == Kind.Fpt) PutBigEndian(next, 0, nNext + nBlocks);
            else BitConverter.GetBytes(nNext + nBlocks).CopyTo(next, 0);
            _Stream.Position = 0;
            _Stream.Write(next, 0, 4);
            return nNext;
        }

        public void Flush()
        {
            if (_Stream != null) _Stream.Flush();
        }

        public void Dispose()
        {
            if (_Stream != null) { _Stream.Dispose(); _Stream = null; }
        }
    }

    internal static class PathUtil
    {
        /// <summary>The existing file of that name, found case-insensitively in its folder when needed, or null.</summary>
        public static string Resolve(string strFile)
        {
            if (string.IsNullOrEmpty(strFile)) return null;
            if (File.Exists(strFile)) return Path.GetFullPath(strFile);
            try
            {
                string strDir = Path.GetDirectoryName(Path.GetFullPath(strFile));
                string strName = Path.GetFileName(strFile);
                if (Directory.Exists(strDir))
                    foreach (string s in Directory.GetFiles(strDir))
                        if (string.Equals(Path.GetFileName(s), strName, StringComparison.OrdinalIgnoreCase)) return s;
            }
            catch
            {
            }
            return null;
        }
    }
}
