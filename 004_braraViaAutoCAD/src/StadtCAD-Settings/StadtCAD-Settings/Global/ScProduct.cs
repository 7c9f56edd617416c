using System;
using Microsoft.Win32;

namespace braraVia.StadtCAD
{
  /// <summary>Installation und Einstellungen des Produkts</summary>
  public static class ScProduct
  {
    /// <summary>Registry-Schlüssel des Produkts (unter HKCU)</summary>
    public static string ScProductReg
    {
      get { return @"Software\braraVia\" + Properties.Version.Name + @"\" + Properties.Version.MainRelease; }
    }

    /// <summary>Liest einen Wert aus einem Unterschlüssel des Produkt-Schlüssels, null, wenn er fehlt.</summary>
    public static object ScSubKeyValueGet(string strSubKey, string strName)
    {
      using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(SubKey(strSubKey)))
        return oKey == null ? null : oKey.GetValue(strName);
    }

    /// <summary>Schreibt einen Wert in einen Unterschlüssel des Produkt-Schlüssels und gibt ihn zurück.</summary>
    public static object ScSubKeyValueSet(string strSubKey, string strName, object oValue)
    {
      using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(SubKey(strSubKey)))
        oKey.SetValue(strName, oValue);
      return oValue;
    }

    private static string SubKey(string strSubKey)
    {
      strSubKey = (strSubKey ?? "").Trim('\\');
      return strSubKey == "" ? ScProductReg : ScProductReg + @"\" + strSubKey;
    }
  }
}
