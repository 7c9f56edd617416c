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
      return nObj.IsNull || !nObj.IsValid || nObj.IsErased || nObj.IsEffectivelyErased;
    }
  }
}
