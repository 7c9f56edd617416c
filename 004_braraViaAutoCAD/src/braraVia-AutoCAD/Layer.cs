using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>Layer der Zeichnung</summary>
  public static class Layer
  {
    /// <summary>Alle Layer der Datenbank</summary>
    public static IEnumerable<ObjectId> ListOf(Database oDb, Transaction _tr)
    {
      LayerTable oLayers = _tr.GetObject(oDb.LayerTableId, OpenMode.ForRead) as LayerTable;
      foreach (ObjectId nId in oLayers)
        yield return nId;
    }
  }
}
