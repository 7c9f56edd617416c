/*
 * Holds polyline geometry data keyed by each item's ObjectId, so every drawing object appears at
 * most once.
 */
using System;
using System.Collections.ObjectModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>Geometrien von Polylinien, je Objekt (ObjectId) eine</summary>
  public class PlineGeometryDataCollection : KeyedCollection<ObjectId, PlineGeometryData>
  {
    protected override ObjectId GetKeyForItem(PlineGeometryData oItem)
    {
      // Adding a second item with an equal ObjectId throws an ArgumentException.
      return oItem.ObjectId;
    }
  }
}
