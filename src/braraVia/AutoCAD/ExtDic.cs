using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Helpers for extension dictionaries, sub-dictionaries and Xrecords holding a single value.
  /// </summary>
  public static class ExtDic
  {
    
    /// <summary>Extension Dictionary im DBObjekt holen oder erzeugen</summary>
    /// <param name="oObj">DBObjekt</param>
    /// <returns>ObjectId des ExtensionDictionary</returns>
    public static ObjectId GetOrCreateExtensionDictionary(DBObject oObj)
    {
      // An existing dictionary is returned without touching oObj. Creating one needs oObj open for
      // write.
      ObjectId oId = oObj.ExtensionDictionary;
      if (oId == ObjectId.Null)
      {
        oObj.CreateExtensionDictionary();
        oId = oObj.ExtensionDictionary;
      }
      return oId;
    }
    
    #region ---------------------------- Einstiegspunkt Lesen ----------------------------
    
    /// <summary>Gibt einen Xrecord als Unterobjekt des Dictionary zurück.</summary>
    /// <param name="_tr">Transaktion</param>
    /// <param name="oDic">DBDictionary, das den Xrecord enthält.</param>
    /// <param name="strKey">Schlüssel vom Key-Value-Paar.</param>
    /// <returns>Der Xrecord mit gegebenem Schlüssel im gegebenen Dictionary.</returns>
    public static Xrecord GetXrecord(Transaction _tr, DBDictionary oDic, string strKey)
    {
      ObjectId oID = ObjectId.Null;
      // Null unless the key exists, holds a non-null ObjectId and that id is an Xrecord. A key
      // holding a dictionary also gives null.
      if (oDic.Contains(strKey) && (oDic[strKey] is ObjectId) &&
          ((oID = (ObjectId)oDic[strKey]) != ObjectId.Null) && (oID.ObjectClass.Name == "AcDbXrecord"))
      {
        return _tr.GetObject(oID, OpenMode.ForRead) as Xrecord;
      }
      return null;
    }

    /// <summary>Gibt den ersten Wert des Xrecord per Reflection zurück.</summary>
    /// <param name="oRec">Xrecord, dessen Wert wir wollen.</param>
    /// <param name="oDefault">Optionaler Vorgabewert. Falls dieser mit bool, int, double, string oder ObjectId explizit benannt ist, wird der Vorgabewert nur zurückgegeben, wenn oRec leer ist.</param>
    /// <returns>Wert des ersten Eintrags von oRec.</returns>
    public static object GetFirstValue(Xrecord oRec, object oDefault = null)
    {
      object oResult = null;
      // Only the first entry is read; any further entries are ignored.
      if (oRec.Data != null)
        oResult = oRec.Data.AsArray()[0].Value;
      // A stored value of a different type than the default is dropped. For example, a stored int
      // 5 with default 0.0 returns 0.0.
      if (oDefault != null && oResult != null)
        if (oResult.GetType() != oDefault.GetType())
          oResult = null;
      return oResult ?? oDefault;
    }
    
    #endregion ------------------------------------------------------------------
    
    #region ---------------------------- Einstieg zentrale Dictionaries ----------------------------
    
    /// <summary>Gibt ein Unterdictionary des aktuellen Zeichnungsdictionary zurück, falls nicht vorhanden, wird ein neues angelegt und zurückgegeben.
    /// Ist der Schlüssel mit etwas anderem als einem Dictionary belegt, wird null zurückgegeben.</summary>
    /// <param name="_tr">Transaktion</param>
    /// <param name="oDic">DBDictionary, in dem wir suchen.</param>
    /// <param name="strKey">Schlüssel des gesuchten Unterdictionarys</param>
    /// <returns>Gefundenes oder frisch angelegtes Unterdictionary.</returns>
    public static DBDictionary GetOrCreateDictionary(Transaction _tr, DBDictionary oDic, string strKey)
    {
      ObjectId oID = ObjectId.Null;
      // An existing key is never overwritten. If it holds anything other than a dictionary, the
      // result is null.
      if (oDic.Contains(strKey))
      {
        if ((oDic[strKey] is ObjectId)                     &&
            ((oID = (ObjectId)oDic[strKey]) != ObjectId.Null) &&
            (oID.ObjectClass.Name == "AcDbDictionary"))
          return _tr.GetObject(oID, OpenMode.ForRead) as DBDictionary;
        else
          return null;
      }
      else
      {
        DBDictionary oSubDictionary = new DBDictionary();
        // Opened for write only when needed, so a dictionary the caller already opened for write
        // is used as it is.
        if (!oDic.IsWriteEnabled)
          oDic.UpgradeOpen();
        try
        {
          // SetAt adds the new dictionary to the database. The transaction can only take ownership
          // of it after that, so the order of these two calls matters.
          oID = oDic.SetAt(strKey, oSubDictionary);
          _tr.AddNewlyCreatedDBObject(oSubDictionary, true);
        }
        catch (System.Exception e)
        {
          string strError = e.Message;
          // Any failure to add the entry returns null instead of a dictionary that is not in the
          // database.
          oSubDictionary = null;
        }
        return oSubDictionary;
      }
    }

    /// <summary>Gibt ein Unterdictionary zurück, falls es vorhanden ist, sonst null.</summary>
    /// <param name="_tr">Transaktion</param>
    /// <param name="oDic">DBDictionary, in dem wir suchen.</param>
    /// <param name="strKey">Schlüssel des gesuchten Unterdictionarys</param>
    /// <returns>Das gefundene Unterdictionary oder null</returns>
    public static DBDictionary GetDictionary(Transaction _tr, DBDictionary oDic, string strKey)
    {
      ObjectId oID = ObjectId.Null;
      if (oDic.Contains(strKey)                          &&
          (oDic[strKey] is ObjectId)                     &&
          ((oID = (ObjectId)oDic[strKey]) != ObjectId.Null) &&
          (oID.ObjectClass.Name == "AcDbDictionary"))
        return _tr.GetObject(oID, OpenMode.ForRead) as DBDictionary;
      else
        return null;
    }
    
    /// <summary>Ermittelt den Namen eines DbDictionary</summary>
    /// <param name="oDic">DbDictionary, das wir wollen</param>
    /// <returns>Name des DbDictionary oder null</returns>
    public static string GetName(DBDictionary oDic)
    {
      string strName = null;
      // The owner is opened through the object id, not through a transaction parameter.
      DBObject oDBObject = oDic.OwnerId.GetObject(OpenMode.ForRead);
      try
      {
        // The name stays null when the owner is not a dictionary, e.g. for an entity's own object.
        if(oDBObject is DBDictionary)
          strName = (oDBObject as DBDictionary).NameAt(oDic.ObjectId);
        oDBObject.Dispose();
      }
      finally
      {
        if (oDBObject != null)
          oDBObject.Dispose();
      }
      
      return strName;
    }
    
    /// <summary>Ermittelt den Name eines Xrecord</summary>
    /// <param name="oRec">Xrecord, dessen Name du willst.</param>
    /// <returns>Name des Xrecord</returns>
    public static string GetName(Xrecord oRec)
    {
      string strName = null;
      DBObject oDBObject = oRec.OwnerId.GetObject(OpenMode.ForRead);
      try
      {
        // The name stays null when the owner is not a dictionary.
        if(oDBObject is DBDictionary)
          strName = (oDBObject as DBDictionary).NameAt(oRec.ObjectId);
        oDBObject.Dispose();
      }
      finally
      {
        if (oDBObject != null)
          oDBObject.Dispose();
      }
      
      return strName;
    }
    
    #endregion ------------------------------------------------------------------
    
    #region ---------------------------- Einstiegspunkt Schreiben ----------------------------
    
    /// <summary>Gibt einen Xrecord als Unterobjekt des Dictionary zurück.
    /// Falls noch nicht vorhanden, intern angelegt. Ist der Schlüssel mit etwas anderem belegt, wird null zurückgegeben.
    /// Obwohl das Xrecord in der Datenbank angelegt wird, muss es nachträglich per SetXrecordData mit Daten gefüllt werden!</summary>
    /// <param name="oDic">DBDictionary, das den Xrecord enthält/erhalten wird.</param>
    /// <param name="strKey">Schlüssel vom Key-Value-Paar.</param>
    /// <returns>Der Xrecord mit gegebenem Schlüssel im gegebenen Dictionary.</returns>
    public static Xrecord GetOrCreateXrecord(Transaction _tr, DBDictionary oDic, string strKey)
    {
      ObjectId oID = ObjectId.Null;
      // An existing key is never overwritten; anything other than an Xrecord under it gives null.
      if (oDic.Contains(strKey))
      {
        if ((oDic[strKey] is ObjectId) &&
            ((oID = (ObjectId)oDic[strKey]) != ObjectId.Null) && (oID.ObjectClass.Name == "AcDbXrecord"))
          return _tr.GetObject(oID, OpenMode.ForRead) as Xrecord;
        else
          return null;
      }
      else
      {
        // The new Xrecord has no data until SetFirstValue fills it.
        Xrecord oSubRecord = new Xrecord();
        if (!oDic.IsWriteEnabled)
          oDic.UpgradeOpen();
        try
        {
          // http://forums.autodesk.com/t5/NET/Extension-Dictionary-SetAt/m-p/3290087#M27390
          oID = oDic.SetAt(strKey, oSubRecord);
          // Registered after SetAt, once the Xrecord belongs to the database. On failure the
          // caller gets null.
          _tr.AddNewlyCreatedDBObject(oSubRecord, true);
        }
        catch (System.Exception e)
        {
          string strError = e.Message;
          oSubRecord = null;
        }
        return oSubRecord;
      }
    }
    
    #endregion ------------------------------------------------------------------
    
    #region ---------------------------- ResultBuffer ----------------------------

    /// <summary>Ermittelt das Resultat des ersten Eintrags als ResultBuffer</summary>
    /// <param name="odata">Object, dessen Typ die Codierung bestimmt. null gibt einen leeren Buffer zurück</param>
    /// <returns>ResultBuffer, der die Daten speichert</returns>
    private static ResultBuffer FirstValue(object odata)
    {
      ResultBuffer oRes = new ResultBuffer();
      if (odata != null)
      {
        // Types are matched exactly, so a bool, a long or a float gives an empty buffer. A Point3d
        // is stored under the X coordinate code.
        if (odata.GetType() == typeof(short))
          oRes.Add(new TypedValue((int)DxfCode.Int16, odata));
        else if (odata.GetType() == typeof(int))
          oRes.Add(new TypedValue((int)DxfCode.Int32, odata));
        else if (odata.GetType() == typeof(double))
          oRes.Add(new TypedValue((int)DxfCode.Real, odata));
        else if (odata.GetType() == typeof(string))
          oRes.Add(new TypedValue((int)DxfCode.Text, odata));
        else if (odata.GetType() == typeof(Autodesk.AutoCAD.Geometry.Point3d))
          oRes.Add(new TypedValue((int)DxfCode.XCoordinate, odata));
        else if (odata.GetType() == typeof(ObjectId))
          oRes.Add(new TypedValue((int)DxfCode.SoftPointerId, odata));
        // every else doesn't get added to result buffer
      }
      return oRes;
    }
    
    /// <summary>Einträge in ein Xrecord schreiben.</summary>
    /// <param name="oRec">Xrecord, in dem die Daten gespeichert werden sollen.</param>
    /// <param name="oVal">zulässige Formate: short, int, double, string, ObjectId und AcGePoint3d</param>
    public static void SetFirstValue(Xrecord oRec, object oVal)
    {
      try
      {
        if (!oRec.IsWriteEnabled)
          oRec.UpgradeOpen();
        // The whole data is replaced; any earlier entries beyond the first are lost.
        oRec.Data = FirstValue(oVal);
      }
      catch (Autodesk.AutoCAD.Runtime.Exception e)
      {
        string strError = e.Message;
      }
    }
    
    /// <summary>Gibt den ersten Wert des Xrecord per Reflection zurück.</summary>
    /// <param name="oDic">DBDictionary, in dem das Xrecord gespeichert ist/wird.</param>
    /// <param name="strKey">Schlüssel des Xrecord, im DBDictionary</param>
    /// <param name="oDefault">Optionaler Vorgabewert. Falls dieser mit bool, int, double, string oder ObjectId explizit benannt ist, wird der Vorgabewert nur zurückgegeben, wenn das Xrecord leer ist.</param>
    /// <returns>Wert des ersten Eintrags des Xrecord; der Vorgabewert, wenn der Schlüssel mit etwas anderem belegt ist.</returns>
    public static object GetFirstValue(Transaction _tr, DBDictionary oDic, string strKey, object oDefault = null)
    {
      object oResult = null;
      // Reading a missing key creates the Xrecord, so this read can write to the dictionary.
      Xrecord oRecord = GetOrCreateXrecord(_tr, oDic, strKey);
      // The key holds something other than an Xrecord, which stays untouched.
      if (oRecord == null)
        return oDefault;
      if (oRecord.Data != null)
        oResult = oRecord.Data.AsArray()[0].Value;
      if (oDefault != null && oResult != null)
        if (oResult.GetType() != oDefault.GetType())
          oResult = null;
      // An empty or mismatched value is overwritten with the default, so the next read returns it.
      // A default of 1.5 over a stored "x" leaves 1.5 in the Xrecord. A null default leaves the
      // Xrecord empty.
      if (oResult == null)
      {
        SetFirstValue(oRecord, oDefault);
        oRecord.Dispose();
        oRecord = null;
        return oDefault;
      }
      else
      {
        oRecord.Dispose();
        oRecord = null;
        return oResult;
      }
    }

    /// <summary>Einträge in ein Xrecord schreiben. Ist der Schlüssel mit etwas anderem belegt, bleibt dieser Eintrag unverändert.</summary>
    /// <param name="_tr">Transaktion</param>
    /// <param name="oDic">DBDictionary, in dem das Xrecord gespeichert ist/wird.</param>
    /// <param name="strKey">Schlüssel des Xrecord, im DBDictionary</param>
    /// <param name="oVal">zulässige Formate: short, int, double, string, ObjectId und AcGePoint3d</param>
    public static void SetFirstValue(Transaction _tr, DBDictionary oDic, string strKey, object oVal)
    {
      // Creates the Xrecord when the key is missing.
      Xrecord oRec = GetOrCreateXrecord(_tr, oDic, strKey);
      // Another kind of object under the key stays unchanged.
      if (oRec == null)
        return;
      try
      {
        if (!oRec.IsWriteEnabled)
          oRec.UpgradeOpen();
        oRec.Data = FirstValue(oVal);
      }
      catch (Autodesk.AutoCAD.Runtime.Exception e)
      {
        string strError = e.Message;
      }
      oRec.Dispose();
      oRec = null;
    }
    
    #endregion -----------------------------------------------------------
  }
}
