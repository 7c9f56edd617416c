using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Objektdaten wie vlax-ldata: je Schlüssel ein Xrecord mit einem Text im Dictionary "LDATA"
  /// des Erweiterungsverzeichnisses eines Objekts.
  /// </summary>
  public static class LData
  {
    private const string _Dict = "LDATA";

    /// <summary>Schlüssel des Sondertypus eines StadtCAD-Objekts</summary>
    private const string _SpecialType = "SONDERTYPUS";

    /// <summary>Wert zum Schlüssel am Objekt mit dem Handle, null, wenn keiner da ist</summary>
    public static string GetString(string strHandle, string strKey)
    {
      // A null id ends here with null, because the database needed for the transaction comes from
      // the id itself.
      ObjectId nObj = Convert.HandleToObjectId(strHandle);
      if (nObj.IsNull) return null;
      using (Transaction oTrans = nObj.Database.TransactionManager.StartTransaction())
      {
        // Nothing is changed, so the transaction is committed only to end it.
        string strRet = GetString(oTrans, oTrans.GetObject(nObj, OpenMode.ForRead), strKey);
        oTrans.Commit();
        return strRet;
      }
    }

    /// <summary>Setzt den Wert zum Schlüssel am Objekt mit dem Handle (null löscht ihn) und gibt ihn zurück</summary>
    public static string SetString(string strHandle, string strKey, string strValue)
    {
      ObjectId nObj = Convert.HandleToObjectId(strHandle);
      if (nObj.IsNull) return null;
      using (Transaction oTrans = nObj.Database.TransactionManager.StartTransaction())
      {
        DBObject oObj = oTrans.GetObject(nObj, OpenMode.ForWrite);
        DBDictionary oExt = (DBDictionary)oTrans.GetObject(ExtDic.GetOrCreateExtensionDictionary(oObj), OpenMode.ForWrite);
        DBDictionary oDict = ExtDic.GetOrCreateDictionary(oTrans, oExt, _Dict);
        if (strValue == null)
        {
          // Null means delete. A key that is not there leaves the dictionary as it is, and null is
          // still returned.
          if (oDict.Contains(strKey)) oTrans.GetObject(oDict.GetAt(strKey), OpenMode.ForWrite).Erase();
        }
        else
          ExtDic.SetFirstValue(oTrans, oDict, strKey, strValue);
        oTrans.Commit();
      }
      // Returns the value passed in, not a value read back from the drawing.
      return strValue;
    }

    /// <summary>Sondertypus eines StadtCAD-Objekts, null, wenn es keinen hat</summary>
    public static string SpecialTypeGet(Transaction oTrans, DBObject oObj)
    {
      return GetString(oTrans, oObj, _SpecialType);
    }

    /// <summary>
    /// Null at each missing level: no extension dictionary, no LDATA dictionary, no record for the
    /// key, or a first value that is not a string.
    /// </summary>
    private static string GetString(Transaction oTrans, DBObject oObj, string strKey)
    {
      // Checked first, because an object without an extension dictionary has a null id, which
      // cannot be opened.
      if (oObj.ExtensionDictionary.IsNull) return null;
      DBDictionary oExt = (DBDictionary)oTrans.GetObject(oObj.ExtensionDictionary, OpenMode.ForRead);
      DBDictionary oDict = ExtDic.GetDictionary(oTrans, oExt, _Dict);
      Xrecord oRec = oDict == null ? null : ExtDic.GetXrecord(oTrans, oDict, strKey);
      return oRec == null ? null : ExtDic.GetFirstValue(oRec) as string;
    }
  }
}
