using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace braraVia.AutoCAD
{
  /// <summary>Kompilierte Formdateien von AutoCAD (*.shx)</summary>
  public static class SHX
  {
    /// <summary>
    /// Die Namen der Formen einer kompilierten Formdatei, in der Reihenfolge der Datei. Gelesen werden die Formate
    /// "AutoCAD-86 shapes 1.0/1.1" (Kopf, Anzahl, Index aus Nummer und Länge, dann je Form Name und Bytes),
    /// "AutoCAD-86 unifont 1.0" und "AutoCAD-86 bigfont 1.0". Die Form 0 einer Schrift (ihre Beschreibung) und
    /// Formen ohne Namen zählen nicht.
    /// </summary>
    /// <param name="strFile">Pfad der Datei oder ihr Name in den Suchpfaden von AutoCAD (auch ohne ".shx")</param>
    /// <returns>Die Namen, null, wenn die Datei fehlt oder keine Formdatei ist</returns>
    public static List<string> GetShapeNamesFromSHX(string strFile)
    {
      string strPath = AcadApp.FindFile(strFile, ".shx");
      // A file that is not found gives null, the same result as a file that is not a shape file.
      if (strPath == null) return null;
      byte[] arrData;
      try { arrData = File.ReadAllBytes(strPath); }
      catch (IOException) { return null; }
      catch (UnauthorizedAccessException) { return null; }

      // Kopf: "AutoCAD-86 <Art> 1.0\r\n" und Ctrl-Z
      int nEnd = Array.IndexOf(arrData, (byte)0x1A, 0, Math.Min(arrData.Length, 40));
      // The Ctrl-Z is searched only in the first 40 bytes; a file without it there counts as no
      // shape file.
      if (nEnd < 0) return null;
      // Trim drops the line break that precedes the Ctrl-Z.
      string strHeader = Encoding.ASCII.GetString(arrData, 0, nEnd).Trim();
      if (!strHeader.StartsWith("AutoCAD-86", StringComparison.OrdinalIgnoreCase)) return null;

      // Every truncated file ends in EndOfStreamException, also from the explicit throws below, so
      // the caller gets null and never a partial list.
      try
      {
        using (BinaryReader oReader = new BinaryReader(new MemoryStream(arrData)))
        {
          // The binary data begins right after the Ctrl-Z byte.
          oReader.BaseStream.Position = nEnd + 1;
          if (strHeader.IndexOf("unifont", StringComparison.OrdinalIgnoreCase) >= 0)
            return ReadUnifont(oReader);
          if (strHeader.IndexOf("bigfont", StringComparison.OrdinalIgnoreCase) >= 0)
            return ReadBigfont(oReader, arrData);
          if (strHeader.IndexOf("shapes", StringComparison.OrdinalIgnoreCase) >= 0)
            return ReadShapes(oReader);
          return null;
        }
      }
      catch (EndOfStreamException)
      {
        return null;
      }
    }

    // Formen und Schriften: erste und letzte Nummer, Anzahl, Index (Nummer, Länge), dann die Definitionen
    private static List<string> ReadShapes(BinaryReader oReader)
    {
      // The first and last shape numbers are skipped; only the count is used.
      oReader.ReadUInt16();
      oReader.ReadUInt16();
      int nCount = oReader.ReadUInt16();
      ushort[] arrNumbers = new ushort[nCount], arrLengths = new ushort[nCount];
      for (int i = 0; i < nCount; i++)
      {
        arrNumbers[i] = oReader.ReadUInt16();
        arrLengths[i] = oReader.ReadUInt16();
      }
      List<string> lstNames = new List<string>();
      for (int i = 0; i < nCount; i++)
      {
        byte[] arrDef = oReader.ReadBytes(arrLengths[i]);
        // ReadBytes returns a shorter array at the end of the stream instead of throwing, so this
        // check makes a cut-off definition fail like a cut-off index.
        if (arrDef.Length < arrLengths[i]) throw new EndOfStreamException();
        AddName(lstNames, arrNumbers[i], arrDef, 0);
      }
      return lstNames;
    }

    // Unicode-Schriften: Anzahl (mit der Schriftbeschreibung), Länge und Bytes der Beschreibung, dann je Form Nummer, Länge, Bytes
    private static List<string> ReadUnifont(BinaryReader oReader)
    {
      int nCount = oReader.ReadInt32();
      int nInfo = oReader.ReadUInt16();
      oReader.ReadBytes(nInfo);
      List<string> lstNames = new List<string>();
      // The loop starts at 1 because the count includes the font description already skipped; the
      // position check ends the loop when the count exceeds the data.
      for (int i = 1; i < nCount && oReader.BaseStream.Position < oReader.BaseStream.Length; i++)
      {
        ushort nNumber = oReader.ReadUInt16();
        ushort nLength = oReader.ReadUInt16();
        byte[] arrDef = oReader.ReadBytes(nLength);
        if (arrDef.Length < nLength) throw new EndOfStreamException();
        AddName(lstNames, nNumber, arrDef, 0);
      }
      return lstNames;
    }

    // Big Fonts: Länge des Kopfs, Anzahl, Anzahl der Escape-Bereiche und diese, dann der Index (Nummer, Länge, Position in der Datei)
    private static List<string> ReadBigfont(BinaryReader oReader, byte[] arrData)
    {
      oReader.ReadUInt16();
      int nCount = oReader.ReadUInt16();
      int nRanges = oReader.ReadUInt16();
      // Each escape range takes 4 bytes and is skipped.
      oReader.ReadBytes(nRanges * 4);
      List<string> lstNames = new List<string>();
      for (int i = 0; i < nCount; i++)
      {
        ushort nNumber = oReader.ReadUInt16();
        ushort nLength = oReader.ReadUInt16();
        uint nOffset = oReader.ReadUInt32();
        // Entries with length 0 or reaching past the end of the data are skipped, and the rest of
        // the file is still read.
        if (nLength == 0 || nOffset + nLength > arrData.Length) continue;
        byte[] arrDef = new byte[nLength];
        Array.Copy(arrData, nOffset, arrDef, 0, nLength);
        AddName(lstNames, nNumber, arrDef, 0);
      }
      return lstNames;
    }

    // der Name steht am Anfang der Definition, mit 0 abgeschlossen
    private static void AddName(List<string> lstNames, int nNumber, byte[] arrDef, int nStart)
    {
      // Number 0 is the font description, not a shape.
      if (nNumber == 0) return;
      int nZero = Array.IndexOf(arrDef, (byte)0, nStart);
      // No zero byte (-1) or a zero right at nStart (empty name) adds nothing.
      if (nZero <= nStart) return;
      string strName = PatternFile.Ansi.GetString(arrDef, nStart, nZero - nStart).Trim();
      if (strName.Length > 0) lstNames.Add(strName);
    }
  }
}
