using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>Die visuellen Stile einer Zeichnung (Wörterbuch ACAD_VISUALSTYLE)</summary>
  public static class VisualStyles
  {
    /// <summary>Name des Wörterbuchs der visuellen Stile im Wörterbuch der benannten Objekte</summary>
    public const string DictionaryName = "ACAD_VISUALSTYLE";

    /// <summary>Die Namen der visuellen Stile in der Reihenfolge des Wörterbuchs</summary>
    /// <param name="oDb">Zeichnung, null für die aktuelle</param>
    /// <param name="bInternal">Auch die Stile, die AutoCAD nur intern verwendet (Basic, Flat, Gouraud, ...)?</param>
    /// <param name="bLocal">Die Namen, wie der Benutzer sie sieht (die Beschreibung, z. B. "Konzeptuell"), statt der globalen ("Conceptual")?</param>
    /// <returns>Liste der Namen, leer, wenn die Zeichnung keine visuellen Stile hat</returns>
    public static List<string> ListNames(Database oDb, bool bInternal, bool bLocal)
    {
      // The result is never null: a missing drawing, or no current one, gives an empty list.
      List<string> lstNames = new List<string>();
      if (oDb == null) oDb = Docs.CurrentDb;
      if (oDb == null) return lstNames;

      // Nothing is changed here, so an open/close transaction is enough to read the dictionaries.
      using (Transaction oTrans = oDb.TransactionManager.StartOpenCloseTransaction())
      {
        DBDictionary oNod = (DBDictionary)oTrans.GetObject(oDb.NamedObjectsDictionaryId, OpenMode.ForRead);
        // A drawing without the ACAD_VISUALSTYLE entry gives an empty list instead of failing in
        // GetAt.
        if (oNod.Contains(DictionaryName))
        {
          DBDictionary oStyles = (DBDictionary)oTrans.GetObject(oNod.GetAt(DictionaryName), OpenMode.ForRead);
          foreach (DBDictionaryEntry oEntry in oStyles)
          {
            // The "as" cast skips entries that are not visual styles, as well as internal styles
            // unless bInternal is set.
            DBVisualStyle oStyle = oTrans.GetObject(oEntry.Value, OpenMode.ForRead) as DBVisualStyle;
            if (oStyle == null || (oStyle.InternalUseOnly && !bInternal)) continue;
            // An empty description falls back to the dictionary key, so every style yields a name.
            string strName = bLocal && !string.IsNullOrEmpty(oStyle.Description) ? oStyle.Description : oEntry.Key;
            // Two styles with the same description would give the same local name, so only the
            // first one is kept.
            if (!lstNames.Contains(strName)) lstNames.Add(strName);
          }
        }
        oTrans.Commit();
      }
      return lstNames;
    }
  }
}
