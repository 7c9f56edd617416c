using System;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.AutoCAD
{
  /// <summary>Umwandlungen zwischen AutoCAD, AutoLISP und .NET</summary>
  public static class Convert
  {
    /// <summary>Objekt zum Handle (hexadezimal) in der aktuellen Zeichnung, ObjectId.Null, wenn es keines gibt</summary>
    public static ObjectId HandleToObjectId(string strHandle)
    {
      long nHandle;
      if (strHandle == null || !long.TryParse(strHandle.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out nHandle))
        return ObjectId.Null;
      return Docs.CurrentDb.GetObjectId(false, new Handle(nHandle), 0);
    }

    /// <summary>Beginnt eine Lisp-Liste</summary>
    public static void ListBegin(ResultBuffer rb)
    {
      rb.Add(new TypedValue((int)LispDataType.ListBegin));
    }

    /// <summary>Schließt eine Lisp-Liste</summary>
    public static void ListEnd(ResultBuffer rb)
    {
      rb.Add(new TypedValue((int)LispDataType.ListEnd));
    }
  }
}
