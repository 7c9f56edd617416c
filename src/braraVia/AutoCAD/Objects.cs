using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>Objekte der Zeichnung</summary>
  public static class Objects
  {
    /// <summary>Ist das Objekt gelöscht oder nicht (mehr) in der Zeichnung?</summary>
    public static bool Erased(this ObjectId nObj)
    {
      // Null, invalid, erased, and erased through an erased owner all count as erased.
      return nObj.IsNull || !nObj.IsValid || nObj.IsErased || nObj.IsEffectivelyErased;
    }

    /// <summary>Löscht das Objekt aus der Zeichnung (in der Transaktion); true, wenn es gelöscht wurde</summary>
    public static bool Erase(Transaction oTrans, ObjectId nObj)
    {
      // Such ids return false without being opened for write.
      if (nObj.Erased()) return false;
      DBObject oObj = oTrans.GetObject(nObj, OpenMode.ForWrite);
      oObj.Erase();
      return true;
    }
  }
}
