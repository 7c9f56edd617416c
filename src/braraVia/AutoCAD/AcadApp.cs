using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.AutoCAD
{
  /// <summary>Die laufende AutoCAD-Anwendung</summary>
  public static class AcadApp
  {
    /// <summary>Registry-Schlüssel des AutoCAD-Produkts unter HKCU</summary>
    public static string AcadKey
    {
      // The product root key under HKCU for the current user.
      get { return HostApplicationServices.Current.UserRegistryProductRootKey; }
    }

    #region Hauptfenster

    /// <summary>Handle (HWND) des AutoCAD-Hauptfensters</summary>
    public static IntPtr AcadIntPtr
    {
      get { return Application.MainWindow.Handle; }
    }

    /// <summary>Setzt die Titelzeile des AutoCAD-Hauptfensters</summary>
    /// <param name="strCaption">Neuer Titel</param>
    public static void SetAcadCaption(string strCaption)
    {
      Application.MainWindow.Text = strCaption ?? string.Empty;
    }

    /// <summary>Gibt AutoCAD (dem Hauptfenster) den Fokus zurück, z. B. nach einem nicht modalen Dialog</summary>
    public static void SetFocusToAutoCAD()
    {
      Application.MainWindow.Focus();
    }

    #endregion

    #region Suchpfade

    /// <summary>Die Ordner des Support-Dateisuchpfads (Optionen, Registerkarte Dateien) in ihrer Reihenfolge</summary>
    public static List<string> AcadSupportPaths
    {
      get
      {
        List<string> lstPaths = new List<string>();
        // A null SupportPath is treated as empty, which gives an empty list.
        string strSupport = Application.Preferences.Files.SupportPath ?? string.Empty;
        foreach (string strEntry in strSupport.Split(';'))
        {
          // Entries are trimmed and environment variables expanded. Empty entries, from ";;" or a
          // trailing ";", are dropped, and of duplicates that differ only in case the first one is
          // kept.
          string strPath = Environment.ExpandEnvironmentVariables(strEntry.Trim());
          if (strPath.Length > 0 && !lstPaths.Contains(strPath, StringComparer.OrdinalIgnoreCase))
            lstPaths.Add(strPath);
        }
        return lstPaths;
      }
    }

    /// <summary>
    /// Die Ordner, in denen AutoCAD eine Datei sucht, in der Reihenfolge der Suche: der Ordner der aktuellen Zeichnung,
    /// der Startordner, die Support-Pfade und der Programmordner von AutoCAD. Nur vorhandene Ordner, jeder einmal.
    /// </summary>
    public static List<string> AcadSearchPaths
    {
      get
      {
        List<string> lstPaths = new List<string>();
        Document oDoc = Application.DocumentManager.MdiActiveDocument;
        // An unnamed drawing has no folder of its own, so none is added.
        if (oDoc != null && oDoc.IsNamedDrawing)
          AddPath(lstPaths, Path.GetDirectoryName(oDoc.Name));
        AddPath(lstPaths, Environment.CurrentDirectory);
        foreach (string strPath in AcadSupportPaths)
          AddPath(lstPaths, strPath);
        // The program folder is taken from the location of the assembly that defines Application.
        AddPath(lstPaths, Path.GetDirectoryName(typeof(Application).Assembly.Location));
        return lstPaths;
      }
    }

    private static void AddPath(List<string> lstPaths, string strPath)
    {
      // Empty or missing folders are skipped, so the result only holds existing folders.
      if (string.IsNullOrEmpty(strPath) || !Directory.Exists(strPath)) return;
      // The trailing separator is removed so that "C:\a\" and "C:\a" compare equal.
      string strFull = Path.GetFullPath(strPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      // "C:\" would become "C:", which means the current folder on drive C. Here the root is used
      // again, so "C:\" stays "C:\".
      if (strFull.Length == 0 || strFull[strFull.Length - 1] == Path.VolumeSeparatorChar) strFull = Path.GetPathRoot(strPath);
      if (!lstPaths.Contains(strFull, StringComparer.OrdinalIgnoreCase))
        lstPaths.Add(strFull);
    }

    /// <summary>Alle Dateien mit der Endung (z. B. ".pat") in den Suchpfaden, je Ordner nach Namen sortiert</summary>
    internal static List<string> FindFiles(string strExtension)
    {
      List<string> lstFiles = new List<string>();
      foreach (string strDir in AcadSearchPaths)
      {
        string[] arrFiles;
        // A folder that cannot be read is skipped rather than ending the search.
        try { arrFiles = Directory.GetFiles(strDir); }
        catch (IOException) { continue; }
        catch (UnauthorizedAccessException) { continue; }
        // Folders keep their search order; within a folder, files are sorted by name. A file found
        // twice is listed once.
        foreach (string strFile in arrFiles.OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase))
          if (string.Equals(Path.GetExtension(strFile), strExtension, StringComparison.OrdinalIgnoreCase) && !lstFiles.Contains(strFile, StringComparer.OrdinalIgnoreCase))
            lstFiles.Add(strFile);
      }
      return lstFiles;
    }

    /// <summary>Sucht eine Datei wie AutoCAD: ein vorhandener Pfad gilt, sonst der Name in den Suchpfaden (ohne Endung mit strDefaultExtension)</summary>
    /// <returns>Vollständiger Pfad oder null, wenn die Datei nirgends steht</returns>
    internal static string FindFile(string strName, string strDefaultExtension)
    {
      if (string.IsNullOrEmpty(strName)) return null;
      // An existing path, relative to the current folder or rooted, wins before any search.
      if (File.Exists(strName)) return Path.GetFullPath(strName);
      // A rooted path that does not exist is not searched for under other folders.
      if (Path.IsPathRooted(strName)) return null;
      List<string> lstNames = new List<string> { strName };
      // The default extension is tried only for names without one. For example, "muster" with
      // ".pat" tries "muster" first and then "muster.pat".
      if (Path.GetExtension(strName) == string.Empty && !string.IsNullOrEmpty(strDefaultExtension))
        lstNames.Add(strName + strDefaultExtension);
      foreach (string strDir in AcadSearchPaths)
        foreach (string strCandidate in lstNames)
        {
          string strPath = Path.Combine(strDir, strCandidate);
          if (File.Exists(strPath)) return strPath;
          // Windows unterscheidet Groß- und Kleinschreibung nicht
          string strMatch;
          try { strMatch = Directory.GetFiles(strDir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), strCandidate, StringComparison.OrdinalIgnoreCase)); }
          catch (IOException) { continue; }
          catch (UnauthorizedAccessException) { continue; }
          if (strMatch != null) return strMatch;
        }
      return null;
    }

    #endregion

    #region Module

    /// <summary>
    /// Die geladenen Module: die ObjectARX-Module (arx, dbx, dll) des Dynamic Linkers und die .NET-Assemblies
    /// der Anwendung, jeweils mit Dateinamen
    /// </summary>
    public static List<string> AcadModules
    {
      get
      {
        List<string> lstModules = new List<string>();
        // ObjectARX modules come first, then the .NET assemblies.
        foreach (string strModule in SystemObjects.DynamicLinker.GetLoadedModules())
          AddModule(lstModules, strModule);
        foreach (Assembly oAssembly in AppDomain.CurrentDomain.GetAssemblies())
        {
          string strLocation;
          // Dynamic assemblies have no file, and Location can throw NotSupportedException. In both
          // cases the assembly name plus ".dll" is used instead.
          try { strLocation = oAssembly.IsDynamic ? null : oAssembly.Location; }
          catch (NotSupportedException) { strLocation = null; }
          AddModule(lstModules, string.IsNullOrEmpty(strLocation) ? oAssembly.GetName().Name + ".dll" : strLocation);
        }
        return lstModules;
      }
    }

    private static void AddModule(List<string> lstModules, string strModule)
    {
      string strName = Path.GetFileName(strModule);
      // Only file names are kept, once each, compared without regard to case.
      if (!string.IsNullOrEmpty(strName) && !lstModules.Contains(strName, StringComparer.OrdinalIgnoreCase))
        lstModules.Add(strName);
    }

    /// <summary>Läuft AutoCAD Map 3D (Produkt oder geladene Map-Module)?</summary>
    public static bool AcadIsMap
    {
      get
      {
        string strProduct = System.Convert.ToString(Application.GetSystemVariable("PRODUCT"));
        if (strProduct.IndexOf("Map", StringComparison.OrdinalIgnoreCase) >= 0) return true;
        // Used when PRODUCT does not name Map: any loaded module whose name starts with "acmap"
        // counts.
        return AcadModules.Any(m => m.StartsWith("acmap", StringComparison.OrdinalIgnoreCase));
      }
    }

    #endregion
  }
}
