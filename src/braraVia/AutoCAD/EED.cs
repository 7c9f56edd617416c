using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>Erweiterte Objektdaten (XData)</summary>
  public static class EED
  {
    /// <summary>Anwendungen, unter denen StadtCAD seine Daten an Objekte hängt</summary>
    private static readonly string[] _ScApps = { "StadtCAD_NT", "StadtCAD_OP", "SC_NUMMER", "UEBERL", "SC_KOOR" };

    /// <summary>Erster Text (Gruppencode 1000) der XData einer Anwendung, null, wenn keiner da ist</summary>
    public static string FirstGC1000(Entity oEnt, string strApp)
    {
      // GetXDataForApplication yields null when the object has no XData for strApp; the overload
      // below turns that into null.
      return FirstGC1000(oEnt.GetXDataForApplication(strApp));
    }

    /// <summary>Erster Text (Gruppencode 1000) der XData, null, wenn keiner da ist</summary>
    public static string FirstGC1000(ResultBuffer rbXData)
    {
      if (rbXData == null) return null;
      // Only the first string entry counts; any later 1000 entries are ignored.
      foreach (TypedValue tv in rbXData)
        if (tv.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
          return tv.Value as string;
      return null;
    }

    /// <summary>Hat das Objekt XData der Anwendung?</summary>
    public static bool Has(Entity oEnt, string strApp)
    {
      return oEnt.GetXDataForApplication(strApp) != null;
    }

    /// <summary>Registriert die Anwendung in der Zeichnung, wenn sie es noch nicht ist</summary>
    public static void RegApp(Document oDoc, string strApp)
    {
      // The lock lets this write to the RegApp table even when called outside a command.
      using (oDoc.LockDocument())
      using (Transaction oTrans = oDoc.Database.TransactionManager.StartTransaction())
      {
        RegAppTable oTable = (RegAppTable)oTrans.GetObject(oDoc.Database.RegAppTableId, OpenMode.ForRead);
        // An application that is already registered leaves the table open for read and unchanged.
        if (!oTable.Has(strApp))
        {
          oTable.UpgradeOpen();
          RegAppTableRecord oRec = new RegAppTableRecord();
          oRec.Name = strApp;
          oTable.Add(oRec);
          oTrans.AddNewlyCreatedDBObject(oRec, true);
        }
        // Committed in both cases, so the transaction always ends normally.
        oTrans.Commit();
      }
    }

    /// <summary>Entfernt alle StadtCAD-Daten (XData) vom Objekt, z. B. von einer Kopie</summary>
    public static void DeleteAllOfSc(this Entity oEnt)
    {
      // XData holding only the application name removes that application's data. Data of other
      // applications stays on the entity.
      foreach (string strApp in _ScApps.Where(strApp => oEnt.GetXDataForApplication(strApp) != null))
        oEnt.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, strApp));
    }
  }
}
