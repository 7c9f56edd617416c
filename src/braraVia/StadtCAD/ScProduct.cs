using System;
using System.IO;
using Microsoft.Win32;

namespace braraVia.StadtCAD
{
  /// <summary>Installation und Einstellungen des Produkts</summary>
  public static class ScProduct
  {
    /// <summary>Registry-Schlüssel des Produkts (unter HKCU)</summary>
    public static string ScProductReg
    {
      // Each main release reads and writes its own key, because Name and MainRelease are both part
      // of the path.
      get { return @"Software\braraVia\" + Properties.Version.Name + @"\" + Properties.Version.MainRelease; }
    }

    /// <summary>Installationsverzeichnis (mit Trenner am Ende): laut Registry-Wert "Path",
    /// sonst der Ordner "data" neben der Assembly</summary>
    public static string ScProductPath
    {
      get
      {
        object oPath = ScSubKeyValueGet("", "Path");
        string strPath = oPath != null && oPath.ToString() != "" ? oPath.ToString()
          : Path.Combine(Path.GetDirectoryName(typeof(ScProduct).Assembly.Location), "data");
        // Trailing separators are trimmed and exactly one is added, so "C:\x\" and "C:\x" both
        // give "C:\x\".
        return strPath.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
      }
    }

    /// <summary>Unterverzeichnis der Installation (mit Trenner am Ende), z. B. "DBK", "MNU", "PRG"</summary>
    public static string GetDir(string strKey)
    {
      // strKey is appended as given; an empty key gives the installation path with a doubled
      // separator.
      return ScProductPath + strKey + Path.DirectorySeparatorChar;
    }

    /// <summary>Verzeichnis der Datenbanken (DBK)</summary>
    public static string ScProductDb
    {
      get { return GetDir("DBK"); }
    }

    /// <summary>Datenverzeichnis (mit Trenner am Ende): laut Registry-Wert "DataPath", sonst "Daten" in der Installation</summary>
    public static string ScProductDataPath
    {
      get
      {
        object oPath = ScSubKeyValueGet("", "DataPath");
        return oPath != null && oPath.ToString() != "" ? oPath.ToString().TrimEnd('\\', '/') + Path.DirectorySeparatorChar : GetDir("Daten");
      }
    }

    /// <summary>Name des Anwenders für Meldungen</summary>
    public static string ScUserName
    {
      get
      {
        object oName = ScSubKeyValueGet("Extras", "Allgemein-Username");
        // A name of only blanks falls back to the login name; any other name is returned
        // untrimmed.
        return oName != null && oName.ToString().Trim() != "" ? oName.ToString() : Environment.UserName;
      }
    }

    /// <summary>Liest einen Wert aus einem Unterschlüssel des Produkt-Schlüssels, null, wenn er fehlt.</summary>
    public static object ScSubKeyValueGet(string strSubKey, string strName)
    {
      // A missing key gives null rather than an exception. OpenSubKey opens the key read-only.
      using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(SubKey(strSubKey)))
        return oKey == null ? null : oKey.GetValue(strName);
    }

    /// <summary>Schreibt einen Wert in einen Unterschlüssel des Produkt-Schlüssels und gibt ihn zurück.</summary>
    public static object ScSubKeyValueSet(string strSubKey, string strName, object oValue)
    {
      // CreateSubKey creates any missing keys along the path and opens the key for writing.
      using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(SubKey(strSubKey)))
        oKey.SetValue(strName, oValue);
      return oValue;
    }

    private static string SubKey(string strSubKey)
    {
      // Backslashes are stripped from both ends so the join adds exactly one. Null or empty means
      // the product key itself.
      strSubKey = (strSubKey ?? "").Trim('\\');
      return strSubKey == "" ? ScProductReg : ScProductReg + @"\" + strSubKey;
    }
  }
}
