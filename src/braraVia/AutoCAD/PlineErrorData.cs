using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Geometriefehler einer Polylinie: doppelte Punkte (aufeinanderfolgende Stützpunkte an derselben Stelle) und
  /// Selbstüberschneidungen (Schnitt- oder Berührpunkte nicht benachbarter Segmente, Bögen eingeschlossen;
  /// bei benachbarten Segmenten jeder Punkt außer dem gemeinsamen Stützpunkt)
  /// </summary>
  public class PlineErrorData
  {
    // Punkte, die näher beieinander liegen, gelten als gleich (wie beim Befehl OVERKILL)
    private const double _Tolerance = 1e-6;

    private readonly List<Point3d> _ListOfDoubledPoints = new List<Point3d>();
    private readonly List<Point3d> _ListOfSelfIntersectionPoints = new List<Point3d>();

    public PlineErrorData(Curve oCurve)
    {
      ObjectId = oCurve.ObjectId;
      PlineSegmentCollection oSegs = new PlineSegmentCollection(oCurve);
      FindDoubledPoints(oSegs);
      FindSelfIntersections(oSegs);
    }

    /// <summary>Die geprüfte Polylinie</summary>
    internal ObjectId ObjectId { get; private set; }

    /// <summary>Stellen doppelter Punkte (eine je Stelle, auch bei mehr als zwei Punkten dort)</summary>
    public List<Point3d> ListOfDoubledPoints { get { return _ListOfDoubledPoints; } }

    /// <summary>Schnitt- und Berührpunkte der Polylinie mit sich selbst</summary>
    public List<Point3d> ListOfSelfIntersectionPoints { get { return _ListOfSelfIntersectionPoints; } }

    /// <summary>Anzahl der Fehler: doppelte Punkte und Selbstüberschneidungen</summary>
    public int NumberOfErrors { get { return _ListOfDoubledPoints.Count + _ListOfSelfIntersectionPoints.Count; } }

    // Segmente ohne Länge; eine Folge davon an derselben Stelle zählt einmal
    private void FindDoubledPoints(PlineSegmentCollection oSegs)
    {
      // On a closed polyline a zero-length last segment continues its run over the start, so a
      // zero-length first segment is not counted again.
      bool bPrevDouble = oSegs.Count > 1 && oSegs.IsClosed && oSegs[oSegs.Count - 1].Chord <= _Tolerance;
      for (int i = 0; i < oSegs.Count; i++)
      {
        bool bDouble = oSegs[i].Chord <= _Tolerance;
        // Only the first segment of a run counts: three vertices at one place give two zero
        // segments and one point.
        if (bDouble && !bPrevDouble) _ListOfDoubledPoints.Add(oSegs[i].StartPoint);
        bPrevDouble = bDouble;
      }
      // alle Segmente ohne Länge: die Schleife oben hat keinen Anfang gefunden
      if (_ListOfDoubledPoints.Count == 0 && oSegs.Count > 0 && oSegs.All(oSeg => oSeg.Chord <= _Tolerance))
        _ListOfDoubledPoints.Add(oSegs[0].StartPoint);
    }

    private void FindSelfIntersections(PlineSegmentCollection oSegs)
    {
      // doppelte Punkte trennen benachbarte Segmente nicht
      List<PlineSegment> lstSegs = oSegs.Where(oSeg => oSeg.Chord > _Tolerance).ToList();
      int n = lstSegs.Count;
      // Fewer than two segments with length cannot cross.
      if (n < 2) return;
      // endet der Zug an seinem Anfang, sind erstes und letztes Segment benachbart
      bool bClosed = Near(lstSegs[n - 1].EndPoint, lstSegs[0].StartPoint);
      double[][] arrBox = lstSegs.Select(Box).ToArray();
      for (int i = 0; i < n - 1; i++)
      {
        for (int j = i + 1; j < n; j++)
        {
          // Boxes apart by more than the tolerance cannot meet, which skips IntersectWith. Arc
          // boxes cover the whole circle, so they are never too small.
          if (arrBox[i][0] > arrBox[j][2] + _Tolerance || arrBox[j][0] > arrBox[i][2] + _Tolerance ||
              arrBox[i][1] > arrBox[j][3] + _Tolerance || arrBox[j][1] > arrBox[i][3] + _Tolerance)
            continue;
          List<Point3d> lstShared = new List<Point3d>();
          // Neighbours meet at their shared vertex, which is excluded; any other common point is
          // an error.
          if (j == i + 1) lstShared.Add(lstSegs[i].EndPoint);
          if (bClosed && i == 0 && j == n - 1) lstShared.Add(lstSegs[0].StartPoint);
          foreach (Point3d pt in lstSegs[i].IntersectWith(lstSegs[j], _Tolerance))
          {
            if (lstShared.Any(ptShared => Near(pt, ptShared))) continue;
            // A point found by several pairs is listed once, e.g. three segments through one point
            // give one entry.
            if (!_ListOfSelfIntersectionPoints.Any(ptDone => Near(pt, ptDone))) _ListOfSelfIntersectionPoints.Add(pt);
          }
        }
      }
    }

    private static bool Near(Point3d a, Point3d b)
    {
      // Only X and Y are compared; Z is ignored.
      return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y)) <= _Tolerance;
    }

    // umschließendes Rechteck des Segments (Bögen: das des ganzen Kreises) als {xmin, ymin, xmax, ymax}
    private static double[] Box(PlineSegment oSeg)
    {
      if (oSeg.IsArc)
      {
        Point3d c = oSeg.Center;
        double r = oSeg.Radius;
        return new[] { c.X - r, c.Y - r, c.X + r, c.Y + r };
      }
      return new[] { Math.Min(oSeg.StartPoint.X, oSeg.EndPoint.X), Math.Min(oSeg.StartPoint.Y, oSeg.EndPoint.Y),
                     Math.Max(oSeg.StartPoint.X, oSeg.EndPoint.X), Math.Max(oSeg.StartPoint.Y, oSeg.EndPoint.Y) };
    }
  }
}
