using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Plotparameterdateien von AutoCAD (Plotterkonfiguration *.pc3, Plotstiltabellen *.ctb/*.stb, Papierformate *.pmp).
  /// AutoCAD speichert ihren Text komprimiert: ein Kopf "PIAFILEVERSION_2.0,&lt;Art&gt;VER1,compress\r\npmzlibcodec", dann drei
  /// Zahlen (Prüfsumme Adler-32 der komprimierten Daten, Länge des Textes, Länge der komprimierten Daten) und der mit zlib
  /// komprimierte Text, der mit einem Nullzeichen endet.
  /// </summary>
  public static class Plot
  {
    private const string _Codec = "pmzlibcodec";

    /// <summary>Der Text einer komprimierten Plotparameterdatei</summary>
    /// <returns>Der Text, null, wenn die Datei fehlt oder nicht komprimiert ist</returns>
    public static string DecompressPlotParam(string strFile)
    {
      byte[] arrText = Decompress(strFile);
      // This returns null for the same cases as Decompress.
      return arrText == null ? null : PatternFile.ReadText(arrText);
    }

    /// <summary>Schreibt den Text einer komprimierten Plotparameterdatei in eine Textdatei</summary>
    /// <returns>true, wenn die Textdatei geschrieben ist</returns>
    public static bool DecompressPlotParam(string strFile, string strFileOut)
    {
      byte[] arrText = Decompress(strFile);
      if (arrText == null || string.IsNullOrEmpty(strFileOut)) return false;
      try
      {
        File.WriteAllBytes(strFileOut, arrText);
        return true;
      }
      catch (IOException) { return false; }
      catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// Komprimiert eine Textdatei zu einer Plotparameterdatei, wie AutoCAD sie liest. Die Art im Kopf folgt aus der
    /// Endung der Zieldatei (.ctb, .stb, .pc3, .pmp), sonst aus der der Quelle, sonst aus dem Text.
    /// </summary>
    /// <returns>true, wenn die Zieldatei geschrieben ist</returns>
    public static bool CompressPlotParam(string strFile, string strFileOut)
    {
      if (string.IsNullOrEmpty(strFile) || string.IsNullOrEmpty(strFileOut) || !File.Exists(strFile)) return false;
      try
      {
        byte[] arrText = File.ReadAllBytes(strFile);
        // der Text endet mit einem Nullzeichen
        byte[] arrBody = new byte[arrText.Length + 1];
        Array.Copy(arrText, arrBody, arrText.Length);

        byte[] arrCompressed = ZlibCompress(arrBody);
        // The kind of file is placed between the fixed parts of the header.
        string strHeader = "PIAFILEVERSION_2.0," + Kind(strFileOut, strFile, arrText) + "VER1,compress\r\n" + _Codec;
        using (FileStream oStream = new FileStream(strFileOut, FileMode.Create, FileAccess.Write))
        using (BinaryWriter oWriter = new BinaryWriter(oStream))
        {
          oWriter.Write(Encoding.ASCII.GetBytes(strHeader));
          // BinaryWriter writes the uint values little-endian.
          oWriter.Write(Adler32(arrCompressed, 0, arrCompressed.Length));
          // This length includes the null character.
          oWriter.Write((uint)arrBody.Length);
          oWriter.Write((uint)arrCompressed.Length);
          oWriter.Write(arrCompressed);
        }
        return true;
      }
      catch (IOException) { return false; }
      catch (UnauthorizedAccessException) { return false; }
    }

    // Art der Datei im Kopf: CTB, STB, PC3 oder PMP
    private static string Kind(string strFileOut, string strFile, byte[] arrText)
    {
      foreach (string strName in new[] { strFileOut, strFile })
      {
        // Example: "plot.ctb" gives "CTB".
        string strExt = Path.GetExtension(strName).TrimStart('.').ToUpperInvariant();
        if (strExt == "CTB" || strExt == "STB" || strExt == "PC3" || strExt == "PMP") return strExt;
      }
      string strText = PatternFile.ReadText(arrText);
      // Without a known extension, a text with an ACI table counts as CTB and one without as STB;
      // anything else counts as PC3.
      if (strText.IndexOf("aci_table_available=TRUE", StringComparison.OrdinalIgnoreCase) >= 0) return "CTB";
      if (strText.IndexOf("aci_table_available=FALSE", StringComparison.OrdinalIgnoreCase) >= 0) return "STB";
      return "PC3";
    }

    // der Text einer komprimierten Datei ohne das abschließende Nullzeichen, null, wenn sie es nicht ist
    private static byte[] Decompress(string strFile)
    {
      if (string.IsNullOrEmpty(strFile) || !File.Exists(strFile)) return null;
      byte[] arrData;
      try { arrData = File.ReadAllBytes(strFile); }
      catch (IOException) { return null; }
      catch (UnauthorizedAccessException) { return null; }

      // The header is searched for only in the first 100 bytes.
      string strStart = Encoding.ASCII.GetString(arrData, 0, Math.Min(arrData.Length, 100));
      int nCodec = strStart.IndexOf(_Codec, StringComparison.Ordinal);
      if (!strStart.StartsWith("PIAFILEVERSION", StringComparison.Ordinal) || nCodec < 0) return null;
      int nPos = nCodec + _Codec.Length;
      // The codec name must be followed by 12 bytes: checksum, text length and compressed length.
      // The checksum is read past and not checked.
      if (arrData.Length < nPos + 12) return null;
      uint nLength = BitConverter.ToUInt32(arrData, nPos + 4);
      uint nCompressed = BitConverter.ToUInt32(arrData, nPos + 8);
      nPos += 12;
      // The compressed length is limited to the bytes actually present.
      int nCount = (int)Math.Min(nCompressed, (uint)(arrData.Length - nPos));
      try
      {
        // The expected length only sizes the buffer, and is capped at 64 MiB.
        byte[] arrText = ZlibDecompress(arrData, nPos, nCount, (int)Math.Min(nLength, 64 * 1024 * 1024));
        int nEnd = arrText.Length;
        while (nEnd > 0 && arrText[nEnd - 1] == 0) nEnd--;
        byte[] arrResult = new byte[nEnd];
        Array.Copy(arrText, arrResult, nEnd);
        return arrResult;
      }
      catch (InvalidDataException) { return null; }
    }

    // zlib (RFC 1950): zwei Bytes Kopf, Deflate, Adler-32 der Daten
    private static byte[] ZlibCompress(byte[] arrData)
    {
      using (MemoryStream oResult = new MemoryStream())
      {
        // DeflateStream writes raw Deflate, so the zlib header 0x78 0x9C and the Adler-32 trailer
        // are added here.
        oResult.WriteByte(0x78);
        oResult.WriteByte(0x9C);
        // The stream must stay open so it can be read after the deflater is disposed; disposing
        // writes the final block.
        using (DeflateStream oDeflate = new DeflateStream(oResult, CompressionMode.Compress, true))
          oDeflate.Write(arrData, 0, arrData.Length);
        uint nAdler = Adler32(arrData, 0, arrData.Length);
        // The trailer is big-endian, unlike the numbers in the file header.
        oResult.WriteByte((byte)(nAdler >> 24));
        oResult.WriteByte((byte)(nAdler >> 16));
        oResult.WriteByte((byte)(nAdler >> 8));
        oResult.WriteByte((byte)nAdler);
        return oResult.ToArray();
      }
    }

    private static byte[] ZlibDecompress(byte[] arrData, int nStart, int nCount, int nExpected)
    {
      // Kopf überspringen, wenn einer da ist (CMF mit Deflate, Prüfziffer teilbar durch 31)
      if (nCount >= 2 && (arrData[nStart] & 0x0F) == 8 && ((arrData[nStart] << 8) | arrData[nStart + 1]) % 31 == 0)
      {
        nStart += 2;
        nCount -= 2;
      }
      // The Adler-32 trailer stays in the input and is not checked.
      using (MemoryStream oInput = new MemoryStream(arrData, nStart, nCount))
      using (DeflateStream oInflate = new DeflateStream(oInput, CompressionMode.Decompress))
      using (MemoryStream oResult = new MemoryStream(Math.Max(nExpected, 16)))
      {
        oInflate.CopyTo(oResult);
        return oResult.ToArray();
      }
    }

    private static uint Adler32(byte[] arrData, int nStart, int nCount)
    {
      uint a = 1, b = 0;
      for (int i = nStart; i < nStart + nCount; i++)
      {
        // 65521 is the modulus of Adler-32; a and b are reduced at each step, so the uint values
        // cannot overflow.
        a = (a + arrData[i]) % 65521;
        b = (b + a) % 65521;
      }
      return (b << 16) | a;
    }
  }
}
