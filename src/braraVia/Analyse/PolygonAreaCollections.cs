using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.Analyse
{
   /// <summary>
   /// Flächen von Polygonen je Objekt
   /// </summary>
   public class PolygonAreaCollections : Dictionary<ObjectId, double>
   {
   }
}
