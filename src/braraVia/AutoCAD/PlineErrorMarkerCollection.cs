using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Die Fehlermarker der Polylinien je Dokument: doppelte Punkte und Selbstüberschneidungen, gezeigt als TransientMarkers
  /// (Schlüssel "PlineErrors", Text als Tooltip). Jede Polylinie hat höchstens einen Satz Marker.
  /// </summary>
  public static class PlineErrorMarkerCollection
  {
    // Schlüssel der Fehlermarker bei TransientMarkers
    private const string _Key = "PlineErrors";
    // Größe der Marker in Bildschirmpunkten und ihre Farben (ACI)
    private const double _Scale = 20;
    private const int _ColorCross = 1;
    private const int _ColorDouble = 6;

    // je Dokument: die Marker jeder Polylinie
    private static readonly Dictionary<Document, Dictionary<ObjectId, List<long>>> _Markers = new Dictionary<Document, Dictionary<ObjectId, List<long>>>();

    /// <summary>Prüft die Polylinie und zeigt ihre Fehler; frühere Marker derselben Polylinie werden ersetzt</summary>
    /// <param name="oCurve">Polylinie (auch 2D)</param>
    /// <param name="nCrossBlock">Symbol für Selbstüberschneidungen (ObjectId.Null: Symbols.GetOrCreateErrorCross)</param>
    /// <param name="nDoubleBlock">Symbol für doppelte Punkte (ObjectId.Null: Symbols.GetOrCreateErrorDouble)</param>
    /// <returns>Die gefundenen Fehler</returns>
    public static PlineErrorData Add(Curve oCurve, ObjectId nCrossBlock, ObjectId nDoubleBlock)
    {
      PlineErrorData oData = new PlineErrorData(oCurve);
      // A curve that is not in a database is assigned to the current drawing.
      Database oDb = oCurve.Database ?? Docs.CurrentDb;
      Document oDoc = Docs.Get(oDb) ?? Docs.CurrentDoc;
      // Without a document there is nowhere to show markers, so only the check result is returned.
      if (oDoc == null) return oData;
      Dictionary<ObjectId, List<long>> dicDoc;
      if (!_Markers.TryGetValue(oDoc, out dicDoc)) _Markers[oDoc] = dicDoc = new Dictionary<ObjectId, List<long>>();
      List<long> lstOld;
      // Old markers go before the new check, so a polyline with no errors left also loses its
      // markers.
      if (dicDoc.TryGetValue(oData.ObjectId, out lstOld))
      {
        TransientMarkers.Remove(oDoc, lstOld, false);
        dicDoc.Remove(oData.ObjectId);
      }
      // With no errors the polyline gets no entry, so RemoveAll does not touch it.
      if (oData.NumberOfErrors == 0) return oData;
      if (nCrossBlock.IsNull) nCrossBlock = oDb.GetOrCreateErrorCross();
      if (nDoubleBlock.IsNull) nDoubleBlock = oDb.GetOrCreateErrorDouble();
      List<long> lstIds = new List<long>();
      foreach (Point3d pt in oData.ListOfDoubledPoints)
        lstIds.Add(TransientMarkers.Add(pt, nDoubleBlock, "Doppelter Punkt", _Scale, _ColorDouble, false, _Key));
      foreach (Point3d pt in oData.ListOfSelfIntersectionPoints)
        lstIds.Add(TransientMarkers.Add(pt, nCrossBlock, "Selbstüberschneidung", _Scale, _ColorCross, false, _Key));
      // Ids of 0 or below are not kept, so Remove is only ever given the positive ids.
      dicDoc[oData.ObjectId] = lstIds.Where(nId => nId > 0).ToList();
      return oData;
    }

    /// <summary>Entfernt alle Fehlermarker des Dokuments</summary>
    /// <param name="bUpdate">Bildschirm danach aktualisieren</param>
    public static void RemoveAll(Document oDoc, bool bUpdate)
    {
      if (oDoc == null) return;
      Dictionary<ObjectId, List<long>> dicDoc;
      if (_Markers.TryGetValue(oDoc, out dicDoc))
      {
        // The markers of all polylines of the document go in one call; the document entry is then
        // dropped, and Add creates it again on demand.
        TransientMarkers.Remove(oDoc, dicDoc.Values.SelectMany(lst => lst).ToList(), bUpdate);
        _Markers.Remove(oDoc);
      }
    }
  }
}
