using System;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.AutoCAD
{
  /// <summary>Ein Schraffurmuster aus einer Musterdatei (*.pat)</summary>
  public class HatchPatternName
  {
    public HatchPatternName() { }

    public HatchPatternName(string strPatternName, string strDescription, string strFileName)
    {
      PatternName = strPatternName;
      Description = strDescription;
      FileName = strFileName;
    }

    /// <summary>Name des Musters (hinter dem "*" der Kopfzeile)</summary>
    public string PatternName { get; set; }

    /// <summary>Beschreibung (hinter dem Komma der Kopfzeile), leer, wenn keine da steht</summary>
    public string Description { get; set; }

    /// <summary>Vollständiger Pfad der Musterdatei</summary>
    public string FileName { get; set; }

    /// <summary>
    /// The name alone is shown wherever the pattern appears in a list.
    /// </summary>
    public override string ToString() { return PatternName; }
  }

  /// <summary>Die Schraffurmuster in den Suchpfaden von AutoCAD</summary>
  public static class Hatches
  {
    /// <summary>Die Schraffurmusterdateien (*.pat) in den Suchpfaden von AutoCAD, mit vollständigem Pfad</summary>
    public static List<string> HatchFiles
    {
      // Each read searches the paths again; nothing is cached.
      get { return AcadApp.FindFiles(".pat"); }
    }

    /// <summary>Alle Schraffurmuster aller Musterdateien in den Suchpfaden, in der Reihenfolge der Dateien</summary>
    public static List<HatchPatternName> HatchPatterns
    {
      get
      {
        // Every access rereads all files. Patterns stay in file order and, within a file, in the
        // order Read yields them. Names repeated across files are kept.
        return HatchFiles.SelectMany(f => PatternFile.Read(f))
                         .Select(e => new HatchPatternName(e.Name, e.Description, e.FileName))
                         .ToList();
      }
    }
  }
}
