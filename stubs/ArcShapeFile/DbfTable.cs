// Stand-in for the ArcShapeFile library: writes the attribute table of a shapefile as a dBase III file (.dbf),
// with memo texts in a dBase III memo file (.dbt). Text is stored in Windows code page 1252.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ArcShapeFile
{
    internal sealed class DbfTable : IDisposable
    {
        private const int MemoBlockSize = 512;
        private readonly FileStream _dbf;
        private readonly string _dbtPath;
        private FileStream _dbt;
        private readonly Encoding _enc;
        private readonly List<Field> _layout = new List<Field>();
        private int _records;
        private int _nextMemoBlock = 1;

        public DbfTable(string dbfPath, string dbtPath)
        {
            _enc = GetEncoding();
            _dbtPath = dbtPath;
            if (File.Exists(dbtPath))
                File.Delete(dbtPath);
            _dbf = new FileStream(dbfPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            WriteHeader();
            _dbf.WriteByte(0x1A);
        }

        private int HeaderLength { get { return 32 + 32 * _layout.Count + 1; } }

        private int RecordLength
        {
            get
            {
                int n = 1;
                foreach (Field f in _layout)
                    n += f.Length;
                return n;
            }
        }

        /// <summary>Writes the field definitions when fields were added; records written before get empty values in the new fields.</summary>
        public void Define(List<Field> fields)
        {
            if (fields.Count == _layout.Count)
                return;
            int oldHeader = HeaderLength, oldRecord = RecordLength;
            byte[] data = new byte[_records * oldRecord];
            _dbf.Position = oldHeader;
            ReadFully(_dbf, data);

            int nOld = _layout.Count;
            _layout.Clear();
            _layout.AddRange(fields);
            if (_dbt == null && _layout.Exists(f => f.Type == eFieldType.shpMemo))
                CreateMemoFile();

            int newRecord = RecordLength;
            _dbf.SetLength(0);
            WriteHeader();
            byte[] rec = new byte[newRecord];
            for (int i = 0; i < _records; i++)
            {
                for (int k = 0; k < rec.Length; k++)
                    rec[k] = 0x20;
                Buffer.BlockCopy(data, i * oldRecord, rec, 0, oldRecord);
                _dbf.Write(rec, 0, rec.Length);
            }
            _dbf.WriteByte(0x1A);
            _dbf.Flush();
        }

        /// <summary>Appends a record with the fields' current values.</summary>
        public void AddRecord()
        {
            byte[] rec = new byte[RecordLength];
            for (int k = 0; k < rec.Length; k++)
                rec[k] = 0x20;
            int pos = 1;
            foreach (Field f in _layout)
            {
                string text = f.Format();
                if (f.Type == eFieldType.shpMemo)
                    text = text.Length == 0 ? "" : WriteMemo(text).ToString().PadLeft(f.Length);
                byte[] b = _enc.GetBytes(text);
                Buffer.BlockCopy(b, 0, rec, pos, Math.Min(b.Length, f.Length));
                pos += f.Length;
            }
            _dbf.Position = HeaderLength + (long)_records * rec.Length;
            _dbf.Write(rec, 0, rec.Length);
            _dbf.WriteByte(0x1A);
            _records++;
            _dbf.Position = 4;
            _dbf.Write(BitConverter.GetBytes(_records), 0, 4);
            _dbf.Flush();
            if (_dbt != null)
                _dbt.Flush();
        }

        public void Dispose()
        {
            _dbf.Dispose();
            if (_dbt != null)
                _dbt.Dispose();
        }

        private void WriteHeader()
        {
            byte[] h = new byte[32];
            DateTime now = DateTime.Now;
            h[0] = (byte)(_dbt != null ? 0x83 : 0x03);
            h[1] = (byte)(now.Year - 1900);
            h[2] = (byte)now.Month;
            h[3] = (byte)now.Day;
            BitConverter.GetBytes(_records).CopyTo(h, 4);
            BitConverter.GetBytes((short)HeaderLength).CopyTo(h, 8);
            BitConverter.GetBytes((short)RecordLength).CopyTo(h, 10);
            h[29] = 0x57; // language driver: ANSI (code page 1252)
            _dbf.Position = 0;
            _dbf.Write(h, 0, h.Length);
            foreach (Field f in _layout)
            {
                byte[] d = new byte[32];
                byte[] name = _enc.GetBytes(f.Name);
                Buffer.BlockCopy(name, 0, d, 0, Math.Min(name.Length, Fields.MaxNameLength));
                d[11] = (byte)f.DbfType;
                d[16] = (byte)f.Length;
                d[17] = (byte)f.Decimals;
                _dbf.Write(d, 0, d.Length);
            }
            _dbf.WriteByte(0x0D);
        }

        private void CreateMemoFile()
        {
            _dbt = new FileStream(_dbtPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            byte[] h = new byte[MemoBlockSize];
            BitConverter.GetBytes(_nextMemoBlock).CopyTo(h, 0);
            h[16] = 0x03;
            _dbt.Write(h, 0, h.Length);
        }

        /// <summary>Writes a memo text into the .dbt and returns its first block.</summary>
        private int WriteMemo(string text)
        {
            byte[] b = _enc.GetBytes(text);
            int blocks = (b.Length + 2 + MemoBlockSize - 1) / MemoBlockSize;
            byte[] data = new byte[blocks * MemoBlockSize];
            Buffer.BlockCopy(b, 0, data, 0, b.Length);
            data[b.Length] = 0x1A;
            data[b.Length + 1] = 0x1A;
            int block = _nextMemoBlock;
            _dbt.Position = (long)block * MemoBlockSize;
            _dbt.Write(data, 0, data.Length);
            _nextMemoBlock += blocks;
            _dbt.Position = 0;
            _dbt.Write(BitConverter.GetBytes(_nextMemoBlock), 0, 4);
            return block;
        }

        private static void ReadFully(Stream s, byte[] buffer)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int n = s.Read(buffer, done, buffer.Length - done);
                if (n <= 0)
                    throw new IOException("Die dBase-Datei ist kürzer als erwartet.");
                done += n;
            }
        }

        private static Encoding GetEncoding()
        {
            try { return Encoding.GetEncoding(1252); }
            catch (Exception) { return Encoding.GetEncoding(28591); }
        }
    }
}
