using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>Die laufende AutoCAD-Anwendung</summary>
  public static class AcadApp
  {
    /// <summary>Registry-Schlüssel des AutoCAD-Produkts unter HKCU</summary>
    public static string AcadKey
    {
      get { return HostApplicationServices.Current.UserRegistryProductRootKey; }
    }
  }
}
