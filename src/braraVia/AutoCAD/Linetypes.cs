using System;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.AutoCAD
{
  /// <summary>Ein Linientyp aus einer Linientypdatei (*.lin)</summary>
  public class LinetypeDefinition
  {
    public LinetypeDefinition() { }

    public LinetypeDefinition(string strPatternName, string strDescription, string strFileName, string strDefinition)
    {
      PatternName = strPatternName;
      Description = strDescription;
      FileName = strFileName;
      Definition = strDefinition;
    }

    /// <summary>Name des Linientyps (hinter dem "*" der Kopfzeile)</summary>
    public string PatternName { get; set; }

    /// <summary>Beschreibung (hinter dem Komma der Kopfzeile, oft eine Skizze aus Strichen und Punkten)</summary>
    public string Description { get; set; }

    /// <summary>Vollständiger Pfad der Linientypdatei</summary>
    public string FileName { get; set; }

    /// <summary>Die Definitionszeile, z. B. "A,.5,-.25" (Ausrichtung, Striche, Lücken, Texte und Formen)</summary>
    public string Definition { get; set; }

    public override string ToString() { return PatternName; }
  }

  /// <summary>Die Linientypen in den Suchpfaden von AutoCAD</summary>
  public static class Linetypes
  {
    /// <summary>Die Linientypdateien (*.lin) in den Suchpfaden von AutoCAD, mit vollständigem Pfad</summary>
    public static List<string> LinetypeFiles
    {
      // Every access calls FindFiles again; nothing is cached.
      get { return AcadApp.FindFiles(".lin"); }
    }

    /// <summary>Alle Linientypen aller Linientypdateien in den Suchpfaden, in der Reihenfolge der Dateien</summary>
    public static List<LinetypeDefinition> LinetypePatterns
    {
      get
      {
        // Built anew on every access. Only the first definition line is kept, and a pattern
        // without lines gets an empty Definition. The same name in two files gives two entries,
        // and unreadable files add none.
        return LinetypeFiles.SelectMany(f => PatternFile.Read(f))
                            .Select(e => new LinetypeDefinition(e.Name, e.Description, e.FileName, e.Lines.FirstOrDefault() ?? string.Empty))
                            .ToList();
      }
    }
  }
}
