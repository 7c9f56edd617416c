// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: FoxPro compound index files (.cdx, compact format). Write() stores whole bags
// (tag directory + one B-tree per tag, 512-byte pages); ReadTags() reads the tag names and
// expressions back, the keys themselves are rebuilt from the table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StadtCAD.DBServer
{
    internal sealed class CdxTagInfo
    {
        public string Name;
        public string KeyExpression;
        public string ForExpression;
    }

    internal static class Cdx
    {
        private const int PageSize = 512;
        private const int HeaderSize = 1024;
        private const int TagNameLength = 10;

        private const byte OptUnique = 0x01;
        private const byte OptFor = 0x08;
        private const byte OptCompact = 0x20;
        private const byte OptCompound = 0x40;
        private const byte OptStructure = 0x80;

        // ------------------------------------------------------------------
        // writing
        // ------------------------------------------------------------------
        public static void Write(string strFile, IList<Order> lstOrders, int nRecordCount)
        {
            List<Order> lstTags = new List<Order>(lstOrders);
            lstTags.Sort((a, b) => string.CompareOrdinal(a.Tag, b.Tag));

            MemoryStream ms = new MemoryStream();
            ms.SetLength(HeaderSize);               // the directory's header comes last, at 0
            List<KeyEntry> lstDir = new List<KeyEntry>();
            foreach (Order o in lstTags)
            {
                int nHeader = (int)ms.Length;
                int nRoot = WriteTree(ms, nHeader + HeaderSize, o.Entries, o.KeyLength, o.TrailByte, Math.Max(1, nRecordCount));
                WriteHeader(ms, nHeader, nRoot, o.KeyLength,
                    (byte)(OptCompact | OptCompound | (o.ForExpression != null ? OptFor : 0)),
                    o.KeyExpression, o.ForExpression);
                lstDir.Add(new KeyEntry { Key = TagKey(o.Tag), Recno = nHeader });
            }
            int nDirRoot = WriteTree(ms, (int)ms.Length, lstDir, TagNameLength, 0x20, (int)ms.Length);
            WriteHeader(ms, 0, nDirRoot, TagNameLength, OptCompact | OptCompound | OptStructure, "", null);

            File.WriteAllBytes(strFile, ms.ToArray());
        }

        private static byte[] TagKey(string strTag)
        {
            byte[] k = new byte[TagNameLength];
            for (int i = 0; i < TagNameLength; i++) k[i] = i < strTag.Length ? (byte)strTag[i] : (byte)0x20;
            return k;
        }

        private static void WriteHeader(MemoryStream ms, int nPos, int nRoot, int nKeyLen, byte bOptions, string strKey, string strFor)
        {
            byte[] h = new byte[HeaderSize];
            BitConverter.GetBytes(nRoot).CopyTo(h, 0);
            BitConverter.GetBytes(-1).CopyTo(h, 4);             // no free pages
            BitConverter.GetBytes((ushort)nKeyLen).CopyTo(h, 12);
            h[14] = bOptions;
            h[15] = 1;                                          // signature
            // 502: ascending; key expression pool at 512, the FOR expression after it
            byte[] key = Encoding.ASCII.GetBytes(strKey ?? "");
            byte[] cond = Encoding.ASCII.GetBytes(strFor ?? "");
            if (key.Length + cond.Length + 2 > 512) throw new ArgumentException("Ausdruck zu lang");
            BitConverter.GetBytes((ushort)(key.Length + 1)).CopyTo(h, 504);   // position of the FOR expression in the pool
            BitConverter.GetBytes((ushort)(cond.Length + 1)).CopyTo(h, 506);
            BitConverter.GetBytes((ushort)(key.Length + 1)).CopyTo(h, 510);
            key.CopyTo(h, 512);
            cond.CopyTo(h, 512 + key.Length + 1);
            ms.Position = nPos;
            ms.Write(h, 0, HeaderSize);
        }

        private static int BitsFor(long n)
        {
            int nBits = 0;
            while (n > 0) { nBits++; n >>= 1; }
            return Math.Max(1, nBits);
        }

        private sealed class Leaf
        {
            public readonly List<KeyEntry> Entries = new List<KeyEntry>();
            public readonly List<int> Dup = new List<int>();
            public readonly List<int> Trail = new List<int>();
            public int Used;
        }

        /// <summary>Writes a B-tree from position nStart on and returns the offset of its root page.</summary>
        private static int WriteTree(MemoryStream ms, int nStart, IList<KeyEntry> lstEntries, int nKeyLen, byte bTrail, int nMaxValue)
        {
            // the packing of record number, duplicate and trailing count in a leaf
            int nCountBits = BitsFor(nKeyLen);
            int nBytes = Math.Max(3, (BitsFor(nMaxValue) + 2 * nCountBits + 7) / 8);
            if (nBytes > 4) throw new NotSupportedException("Zu viele Datensätze für den Index");
            int nRecBits = nBytes * 8 - 2 * nCountBits;
            const int nSpace = PageSize - 24;

            // 1) cut the keys into leaves
            List<Leaf> lstLeaves = new List<Leaf>();
            Leaf leaf = new Leaf();
            lstLeaves.Add(leaf);
            byte[] prev = null;
            foreach (KeyEntry e in lstEntries)
            {
                int nTrail = 0;
                while (nTrail < nKeyLen && e.Key[nKeyLen - 1 - nTrail] == bTrail) nTrail++;
                int nDup = 0;
                if (prev != null)
                    while (nDup < nKeyLen && prev[nDup] == e.Key[nDup]) nDup++;
                nDup = Math.Min(nDup, nKeyLen - nTrail);
                int nNeed = nBytes + nKeyLen - nDup - nTrail;
                if (leaf.Used + nNeed > nSpace)
                {
                    leaf = new Leaf();
                    lstLeaves.Add(leaf);
                    nDup = 0;
                    nNeed = nBytes + nKeyLen - nTrail;
                }
                leaf.Entries.Add(e);
                leaf.Dup.Add(nDup);
                leaf.Trail.Add(nTrail);
                leaf.Used += nNeed;
                prev = e.Key;
            }

            // 2) the interior levels above them
            int nPerNode = (PageSize - 12) / (nKeyLen + 8);
            List<int> lstLevelSizes = new List<int>();
            int nNodes = lstLeaves.Count;
            while (nNodes > 1)
            {
                nNodes = (nNodes + nPerNode - 1) / nPerNode;
                lstLevelSizes.Add(nNodes);
            }

            // 3) page offsets: leaves first, then each level, the root last
            int nPage = nStart;
            int[] leafPos = new int[lstLeaves.Count];
            for (int i = 0; i < leafPos.Length; i++) { leafPos[i] = nPage; nPage += PageSize; }
            bool bLeafIsRoot = lstLevelSizes.Count == 0;
            for (int i = 0; i < lstLeaves.Count; i++)
            {
                Leaf l = lstLeaves[i];
                byte[] p = new byte[PageSize];
                BitConverter.GetBytes((ushort)(bLeafIsRoot ? 3 : 2)).CopyTo(p, 0);
                BitConverter.GetBytes((ushort)l.Entries.Count).CopyTo(p, 2);
                BitConverter.GetBytes(i > 0 ? leafPos[i - 1] : -1).CopyTo(p, 4);
                BitConverter.GetBytes(i + 1 < leafPos.Length ? leafPos[i + 1] : -1).CopyTo(p, 8);
                BitConverter.GetBytes((ushort)(nSpace - l.Used)).CopyTo(p, 12);
                BitConverter.GetBytes((uint)((1L << nRecBits) - 1)).CopyTo(p, 14);
                p[18] = (byte)((1 << nCountBits) - 1);
                p[19] = (byte)((1 << nCountBits) - 1);
                p[20] = (byte)nRecBits;
                p[21] = (byte)nCountBits;
                p[22] = (byte)nCountBits;
                p[23] = (byte)nBytes;
                int nEnd = PageSize;
                for (int k = 0; k < l.Entries.Count; k++)
                {
                    KeyEntry e = l.Entries[k];
                    ulong v = (ulong)(uint)e.Recno | ((ulong)l.Dup[k] << nRecBits) | ((ulong)l.Trail[k] << (nRecBits + nCountBits));
                    for (int b = 0; b < nBytes; b++) p[24 + k * nBytes + b] = (byte)(v >> (8 * b));
                    int nStored = nKeyLen - l.Dup[k] - l.Trail[k];
                    nEnd -= nStored;
                    Array.Copy(e.Key, l.Dup[k], p, nEnd, nStored);
                }
                ms.Position = leafPos[i];
                ms.Write(p, 0, PageSize);
            }
            if (bLeafIsRoot) return leafPos[0];

            // children of the level below: offset, last key, its record number
            List<KeyValuePair<int, KeyEntry>> lstBelow = new List<KeyValuePair<int, KeyEntry>>();
            for (int i = 0; i < lstLeaves.Count; i++)
                lstBelow.Add(new KeyValuePair<int, KeyEntry>(leafPos[i], lstLeaves[i].Entries[lstLeaves[i].Entries.Count - 1]));
            int nRoot = -1;
            for (int nLevel = 0; nLevel < lstLevelSizes.Count; nLevel++)
            {
                bool bRoot = nLevel == lstLevelSizes.Count - 1;
                int nCount = lstLevelSizes[nLevel];
                int[] pos = new int[nCount];
                for (int i = 0; i < nCount; i++) { pos[i] = nPage; nPage += PageSize; }
                List<KeyValuePair<int, KeyEntry>> lstThis = new List<KeyValuePair<int, KeyEntry>>();
                for (int i = 0; i < nCount; i++)
                {
                    int nFirst = i * nPerNode;
                    int nTake = Math.Min(nPerNode, lstBelow.Count - nFirst);
                    byte[] p = new byte[PageSize];
                    BitConverter.GetBytes((ushort)(bRoot ? 1 : 0)).CopyTo(p, 0);
                    BitConverter.GetBytes((ushort)nTake).CopyTo(p, 2);
                    BitConverter.GetBytes(i > 0 ? pos[i - 1] : -1).CopyTo(p, 4);
                    BitConverter.GetBytes(i + 1 < nCount ? pos[i + 1] : -1).CopyTo(p, 8);
                    for (int k = 0; k < nTake; k++)
                    {
                        KeyValuePair<int, KeyEntry> child = lstBelow[nFirst + k];
                        int nAt = 12 + k * (nKeyLen + 8);
                        Array.Copy(child.Value.Key, 0, p, nAt, nKeyLen);
                        PutBigEndian(p, nAt + nKeyLen, child.Value.Recno);
                        PutBigEndian(p, nAt + nKeyLen + 4, child.Key);
                    }
                    ms.Position = pos[i];
                    ms.Write(p, 0, PageSize);
                    lstThis.Add(new KeyValuePair<int, KeyEntry>(pos[i], lstBelow[nFirst + nTake - 1].Value));
                }
                lstBelow = lstThis;
                nRoot = pos[nCount - 1];
            }
            return nRoot;
        }

        private static void PutBigEndian(byte[] b, int i, int n)
        {
            b[i] = (byte)(n >> 24); b[i + 1] = (byte)(n >> 16); b[i + 2] = (byte)(n >> 8); b[i + 3] = (byte)n;
        }

        private static int ReadBigEndian(byte[] b, int i)
        {
            return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
        }

        // ------------------------------------------------------------------
        // reading
        // ------------------------------------------------------------------
        /// <summary>The tags of a .cdx bag with their expressions.</summary>
        public static List<CdxTagInfo> ReadTags(string strFile)
        {
            byte[] data = File.ReadAllBytes(strFile);
            List<CdxTagInfo> lstTags = new List<CdxTagInfo>();
            int nDirKeyLen = BitConverter.ToUInt16(data, 12);
            foreach (KeyEntry e in ReadKeys(data, BitConverter.ToInt32(data, 0), nDirKeyLen))
            {
                int nHeader = e.Recno;
                if (nHeader < 0 || nHeader + HeaderSize > data.Length) continue;
                CdxTagInfo t = new CdxTagInfo();
                t.Name = Encoding.ASCII.GetString(e.Key).TrimEnd(' ', '\0').ToUpperInvariant();
                int nKeyPool = BitConverter.ToUInt16(data, nHeader + 510);
                t.KeyExpression = CString(data, nHeader + 512);
                if ((data[nHeader + 14] & OptFor) != 0)
                {
                    int nFor = nKeyPool > 0 ? nKeyPool : t.KeyExpression.Length + 1;
                    string s = CString(data, nHeader + 512 + nFor);
                    if (s.Trim() != "") t.ForExpression = s;
                }
                lstTags.Add(t);
            }
            return lstTags;
        }

        private static string CString(byte[] data, int nPos)
        {
            int nEnd = nPos;
            while (nEnd < data.Length && nEnd < nPos + 512 && data[nEnd] != 0) nEnd++;
            return Encoding.ASCII.GetString(data, nPos, nEnd - nPos).Trim();
        }

        /// <summary>All keys of a B-tree: down the left edge to the first leaf, then along the leaves.</summary>
        private static List<KeyEntry> ReadKeys(byte[] data, int nRoot, int nKeyLen)
        {
            List<KeyEntry> lst = new List<KeyEntry>();
            int nPage = nRoot;
            int nGuard = 0;
            while (nPage >= 0 && nPage + PageSize <= data.Length && (BitConverter.ToUInt16(data, nPage) & 2) == 0)
            {
                if (BitConverter.ToUInt16(data, nPage + 2) == 0 || ++nGuard > 64) return lst;
                nPage = ReadBigEndian(data, nPage + 12 + nKeyLen + 4);
            }
            HashSet<int> seen = new HashSet<int>();
            while (nPage >= 0 && nPage + PageSize <= data.Length && seen.Add(nPage))
            {
                int nKeys = BitConverter.ToUInt16(data, nPage + 2);
                uint nRecMask = BitConverter.ToUInt32(data, nPage + 14);
                int nDupMask = data[nPage + 18], nTrailMask = data[nPage + 19];
                int nRecBits = data[nPage + 20], nDupBits = data[nPage + 21];
                int nBytes = data[nPage + 23];
                int nEnd = nPage + PageSize;
                byte[] prev = new byte[nKeyLen];
                for (int k = 0; k < nKeys; k++)
                {
                    ulong v = 0;
                    for (int b = 0; b < nBytes; b++) v |= (ulong)data[nPage + 24 + k * nBytes + b] << (8 * b);
                    int nRec = (int)(v & nRecMask);
                    int nDup = (int)(v >> nRecBits) & nDupMask;
                    int nTrail = (int)(v >> (nRecBits + nDupBits)) & nTrailMask;
                    int nStored = Math.Max(0, nKeyLen - nDup - nTrail);
                    nEnd -= nStored;
                    byte[] key = new byte[nKeyLen];
                    Array.Copy(prev, key, Math.Min(nDup, nKeyLen));
                    Array.Copy(data, nEnd, key, nDup, nStored);
                    for (int i = nDup + nStored; i < nKeyLen; i++) key[i] = 0x20;
                    lst.Add(new KeyEntry { Key = key, Recno = nRec });
                    prev = key;
                }
                nPage = BitConverter.ToInt32(data, nPage + 8);
            }
            return lst;
        }
    }
}
