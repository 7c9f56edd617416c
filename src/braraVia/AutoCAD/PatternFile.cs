using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Liest Musterdateien von AutoCAD (Schraffurmuster *.pat, Linientypen *.lin): Jedes Muster beginnt mit einer Kopfzeile
  /// "*NAME[,Beschreibung]", darauf folgen seine Definitionszeilen; Zeilen mit ";" am Anfang sind Kommentare.
  /// </summary>
  internal static class PatternFile
  {
    /// <summary>Ein Muster einer Datei</summary>
    internal class Entry
    {
      internal string Name;
      internal string Description;
      internal string FileName;
      internal List<string> Lines = new List<string>();
    }

    /// <summary>Alle Muster der Datei in ihrer Reihenfolge, leer, wenn sie sich nicht lesen lässt</summary>
    internal static List<Entry> Read(string strFile)
    {
      List<Entry> lstEntries = new List<Entry>();
      string[] arrLines;
      // Only I/O and access errors give an empty list; other exceptions, such as for a null path,
      // still propagate.
      try { arrLines = ReadLines(strFile); }
      catch (IOException) { return lstEntries; }
      catch (UnauthorizedAccessException) { return lstEntries; }

      Entry oEntry = null;
      foreach (string strRaw in arrLines)
      {
        // Trimmed first, so indented comments and headers are recognized.
        string strLine = strRaw.Trim();
        if (strLine.Length == 0 || strLine.StartsWith(";")) continue;
        if (strLine.StartsWith("*"))
        {
          int nComma = strLine.IndexOf(',');
          // The name ends at the first comma: "*DASHED,__ __" gives the name "DASHED" and the
          // description "__ __".
          string strName = (nComma < 0 ? strLine.Substring(1) : strLine.Substring(1, nComma - 1)).Trim();
          // A header without a name drops its lines up to the next header, as are lines before the
          // first header.
          if (strName.Length == 0) { oEntry = null; continue; }
          oEntry = new Entry
          {
            Name = strName,
            Description = nComma < 0 ? string.Empty : strLine.Substring(nComma + 1).Trim(),
            FileName = strFile,
          };
          lstEntries.Add(oEntry);
        }
        else if (oEntry != null)
          oEntry.Lines.Add(strLine);
      }
      return lstEntries;
    }

    /// <summary>
    /// Zeilen einer Textdatei von AutoCAD: mit BOM in dessen Kodierung, sonst UTF-8, wenn die Bytes gültiges UTF-8 sind,
    /// sonst ANSI (Windows-1252), wie AutoCAD seine Support-Dateien auf einem deutschen Windows schreibt
    /// </summary>
    internal static string[] ReadLines(string strFile)
    {
      // CRLF is replaced first, so "a\r\nb" gives "a", "b" and not "a", "", "b". Lone CRs then
      // split too.
      return ReadText(File.ReadAllBytes(strFile)).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
    }

    /// <summary>Text aus Bytes: BOM, sonst gültiges UTF-8, sonst Windows-1252</summary>
    internal static string ReadText(byte[] arrBytes)
    {
      // BOM bytes are skipped, so the first line does not start with U+FEFF, which would hide a
      // leading "*".
      if (arrBytes.Length >= 3 && arrBytes[0] == 0xEF && arrBytes[1] == 0xBB && arrBytes[2] == 0xBF)
        return Encoding.UTF8.GetString(arrBytes, 3, arrBytes.Length - 3);
      if (arrBytes.Length >= 2 && arrBytes[0] == 0xFF && arrBytes[1] == 0xFE)
        return Encoding.Unicode.GetString(arrBytes, 2, arrBytes.Length - 2);
      if (arrBytes.Length >= 2 && arrBytes[0] == 0xFE && arrBytes[1] == 0xFF)
        return Encoding.BigEndianUnicode.GetString(arrBytes, 2, arrBytes.Length - 2);
      try
      {
        // With throwOnInvalidBytes, invalid UTF-8 such as a lone byte 0xE4 throws instead of
        // becoming U+FFFD, which switches to ANSI.
        return new UTF8Encoding(false, true).GetString(arrBytes);
      }
      catch (DecoderFallbackException)
      {
        return Ansi.GetString(arrBytes);
      }
    }

    /// <summary>Die ANSI-Kodierung von AutoCAD auf einem deutschen Windows (Windows-1252)</summary>
    internal static Encoding Ansi
    {
      get
      {
        // Where code page 1252 cannot be loaded, any exception falls back to 28591.
        try { return Encoding.GetEncoding(1252); }
        catch (Exception) { return Encoding.GetEncoding(28591); }
      }
    }
  }
}
