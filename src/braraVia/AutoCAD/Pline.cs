using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.AutoCAD
{
  /// <summary>Polylinien. Die Methoden lassen sich auch als Erweiterung aufrufen (oCurve.IsClockwise() wie Pline.IsClockwise(oCurve)).</summary>
  public static class Pline
  {
    /// <summary>Verläuft die Polylinie im Uhrzeigersinn?</summary>
    public static bool IsClockwise(this Curve oCurve)
    {
      // Arcs are split into 8 parts each so bulges count toward the area; a negative area means
      // clockwise.
      return Points.SignedArea(GetPoints(oCurve, 8)) < 0;
    }

    /// <summary>Verläuft der (geschlossen gedachte) Punktzug im Uhrzeigersinn?</summary>
    public static bool IsClockwise(this Point3dCollection lstPoints)
    {
      return Points.SignedArea(lstPoints) < 0;
    }

    /// <summary>Stützpunkte; jeder Bogen wird in nArcParts Teile zerlegt</summary>
    public static Point3dCollection GetPoints(this Curve oCurve, int nArcParts)
    {
      return new PlineSegmentCollection(oCurve).GetVertices(nArcParts);
    }

    /// <summary>
    /// Stützpunkte; jeder Bogen wird in gleiche Sehnen zerlegt, die höchstens nMaxDistance lang sind (nMaxDistance &lt;= 0: nur die Stützpunkte).
    /// Mit bClose endet eine geschlossene Polylinie mit ihrem Anfangspunkt.
    /// </summary>
    public static Point3dCollection GetPoints(this Curve oCurve, double nMaxDistance, bool bClose = false)
    {
      PlineSegmentCollection oSegs = new PlineSegmentCollection(oCurve);
      Point3dCollection lstRet = new Point3dCollection();
      foreach (PlineSegment oSeg in oSegs)
      {
        lstRet.Add(oSeg.StartPoint);
        if (oSeg.IsArc && nMaxDistance > 0)
        {
          // The 1e-9 keeps exact multiples from adding a part: an arc of length 10 with
          // nMaxDistance 2.5 gives 4 parts. The cap of 100000 limits tiny distances.
          int nParts = (int)Math.Min(100000, Math.Ceiling(oSeg.Length / nMaxDistance - 1e-9));
          // Only interior points: the start was added above, and the end is the next segment's
          // start.
          for (int i = 1; i < nParts; i++)
            lstRet.Add(oSeg.PointAt((double)i / nParts));
        }
      }
      // A closed polyline's last end point equals its start, so it is added only with bClose. No
      // segments give an empty collection.
      if (!oSegs.Empty && (!oSegs.IsClosed || bClose)) lstRet.Add(oSegs[oSegs.Count - 1].EndPoint);
      return lstRet;
    }

    /// <summary>Anzahl der Stützpunkte der Polylinie</summary>
    public static int NumberOfVertices(Curve oCurve)
    {
      if (oCurve is Polyline) return ((Polyline)oCurve).NumberOfVertices;
      if (oCurve is Polyline2d)
      {
        int nCount = 0;
        // Counts the vertex ids the Polyline2d enumerates.
        foreach (object oItem in (Polyline2d)oCurve) nCount++;
        return nCount;
      }
      // Null gives 0, since both type checks above fail for null.
      return oCurve == null ? 0 : new PlineSegmentCollection(oCurve).NumberOfVertices;
    }

    /// <summary>Liegt der Punkt in der (geschlossen gedachten) Polylinie oder auf ihr? Bögen zählen genau.</summary>
    public static bool Contains(this Curve oCurve, Point3d ptTest)
    {
      PlineSegmentCollection oSegs = new PlineSegmentCollection(oCurve);
      if (oSegs.Empty) return false;
      // Closing adds the closing segment of an open polyline.
      oSegs.Close();
      // Points within 1e-6 of an edge count as inside before the winding sum, which is unreliable
      // on the boundary.
      if (oSegs.Any(oSeg => oSeg.DistanceTo(ptTest) <= 1e-6)) return true;
      // Umlaufzahl: Winkel, unter dem jedes Segment vom Punkt aus erscheint
      double nAngle = 0;
      foreach (PlineSegment oSeg in oSegs)
      {
        double ax = oSeg.StartPoint.X - ptTest.X, ay = oSeg.StartPoint.Y - ptTest.Y;
        double bx = oSeg.EndPoint.X - ptTest.X, by = oSeg.EndPoint.Y - ptTest.Y;
        double nCross = ax * by - ay * bx, nDot = ax * bx + ay * by;
        // liegt der Punkt auf der Sehne eines Bogens, sieht er diesen unter einem halben Umlauf
        if (oSeg.IsArc && nDot < 0 && Math.Abs(nCross) <= 1e-12 * Math.Sqrt((ax * ax + ay * ay) * (bx * bx + by * by)))
          nAngle += Math.Sign(oSeg.Sweep) * Math.PI;
        else
        {
          nAngle += Math.Atan2(nCross, nDot);
          // ein Bogen läuft einmal mehr um den Punkt, wenn dieser zwischen Sehne und Bogen liegt
          if (oSeg.IsArc && InArcSegment(oSeg, ptTest)) nAngle += Math.Sign(oSeg.Sweep) * 2 * Math.PI;
        }
      }
      // The sum is a multiple of 2π up to rounding, so π separates 0 from ±2π. Either orientation
      // counts as inside.
      return Math.Abs(nAngle) > Math.PI;
    }

    // Liegt der Punkt in der Fläche zwischen Sehne und Bogen?
    private static bool InArcSegment(PlineSegment oSeg, Point3d ptTest)
    {
      Point3d ptCenter = oSeg.Center, ptMid = oSeg.PointAt(0.5);
      // On or outside the circle is never between chord and arc.
      if (Math.Sqrt(Math.Pow(ptTest.X - ptCenter.X, 2) + Math.Pow(ptTest.Y - ptCenter.Y, 2)) >= oSeg.Radius) return false;
      double dx = oSeg.EndPoint.X - oSeg.StartPoint.X, dy = oSeg.EndPoint.Y - oSeg.StartPoint.Y;
      double nSideTest = dx * (ptTest.Y - oSeg.StartPoint.Y) - dy * (ptTest.X - oSeg.StartPoint.X);
      double nSideMid = dx * (ptMid.Y - oSeg.StartPoint.Y) - dy * (ptMid.X - oSeg.StartPoint.X);
      // Same side of the chord as the arc's midpoint. A point on the chord gives 0 and false.
      return nSideTest * nSideMid > 0;
    }

    #region Fehler

    /// <summary>Zeigt doppelte Punkte und Selbstüberschneidungen der Polylinie mit Markern (ersetzt deren frühere Marker)</summary>
    /// <returns>Die gefundenen Fehler</returns>
    public static PlineErrorData ShowErrors(this Curve oCurve)
    {
      // A curve not in a database has no Database, so the current drawing receives the markers.
      Database oDb = oCurve.Database ?? Docs.CurrentDb;
      return PlineErrorMarkerCollection.Add(oCurve, oDb.GetOrCreateErrorCross(), oDb.GetOrCreateErrorDouble());
    }

    /// <summary>
    /// Prüft die Polygone auf doppelte Punkte und Selbstüberschneidungen und zeigt die Fehler mit Markern.
    /// </summary>
    /// <returns>Lisp-Liste ((Objektname Punkt ...) ...) der fehlerhaften Polygone mit ihren Fehlerpunkten
    /// (erst die doppelten Punkte, dann die Schnittpunkte); null, wenn keines Fehler hat</returns>
    public static object ExportPolygonErrors(ObjectIdCollection lstIds)
    {
      ResultBuffer rb = new ResultBuffer();
      int nFaulty = 0;
      using (Transaction oTrans = Docs.NewTransaction)
      {
        foreach (ObjectId nId in lstIds)
        {
          if (nId.Erased()) continue;
          Curve oCurve = oTrans.GetObject(nId, OpenMode.ForRead) as Curve;
          if (oCurve == null) continue;
          PlineErrorData oData = ShowErrors(oCurve);
          if (oData.NumberOfErrors == 0) continue;
          rb.Add(new TypedValue((int)LispDataType.ListBegin));
          rb.Add(new TypedValue((int)LispDataType.ObjectId, nId));
          foreach (Point3d pt in oData.ListOfDoubledPoints.Concat(oData.ListOfSelfIntersectionPoints))
            rb.Add(new TypedValue((int)LispDataType.Point3d, pt));
          rb.Add(new TypedValue((int)LispDataType.ListEnd));
          nFaulty++;
        }
        oTrans.Commit();
      }
      // Null instead of an empty list when no curve has errors. The outer list is only begun once
      // rows exist.
      if (nFaulty == 0) { rb.Dispose(); return null; }
      ResultBuffer rbRet = new ResultBuffer(new TypedValue((int)LispDataType.ListBegin));
      foreach (TypedValue tv in rb) rbRet.Add(tv);
      rb.Dispose();
      rbRet.Add(new TypedValue((int)LispDataType.ListEnd));
      return rbRet;
    }

    #endregion

    /// <summary>
    /// Fragt zwei Punkte auf der Polylinie ab (bei einer geschlossenen noch einen Punkt auf dem gewünschten Weg, Eingabe: der kürzere)
    /// und gibt das Teilstück dazwischen zurück
    /// </summary>
    /// <returns>Das Teilstück, null bei Abbruch</returns>
    public static PlineSegmentCollection SelectSection(this Curve oCurve)
    {
      Editor oEd = Docs.CurrentEd;
      // GetPoint returns UCS coordinates; all points are transformed with this matrix to WCS
      // before they are matched with the curve.
      Matrix3d mUcs = oEd.CurrentUserCoordinateSystem;
      PromptPointResult oRes1 = oEd.GetPoint(new PromptPointOptions("\nErsten Punkt auf der Polylinie angeben: "));
      if (oRes1.Status != PromptStatus.OK) return null;
      PromptPointOptions oOpt2 = new PromptPointOptions("\nZweiten Punkt auf der Polylinie angeben: ");
      oOpt2.UseBasePoint = true;
      oOpt2.BasePoint = oRes1.Value;
      PromptPointResult oRes2 = oEd.GetPoint(oOpt2);
      if (oRes2.Status != PromptStatus.OK) return null;
      PlineSegmentCollection oSegs = new PlineSegmentCollection(oCurve);
      Point3d? ptPos = null;
      if (oSegs.IsClosed)
      {
        PromptPointOptions oOpt3 = new PromptPointOptions("\nPunkt auf dem gewünschten Teilstück angeben <kürzeres>: ");
        // Enter (None) means the shorter section; any other status other than OK cancels.
        oOpt3.AllowNone = true;
        PromptPointResult oRes3 = oEd.GetPoint(oOpt3);
        if (oRes3.Status == PromptStatus.OK) ptPos = oRes3.Value.TransformBy(mUcs);
        else if (oRes3.Status != PromptStatus.None) return null;
      }
      // A null ptPos means the shorter section, or on an open polyline the only one.
      return oSegs.GetSegments(oRes1.Value.TransformBy(mUcs), oRes2.Value.TransformBy(mUcs), ptPos);
    }
  }
}
