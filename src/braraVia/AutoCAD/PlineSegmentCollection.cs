using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.AutoCAD
{
  /// <summary>Ein Segment einer Polylinie: Gerade (Bulge 0) oder Bogen</summary>
  public class PlineSegment
  {
    public PlineSegment(Point3d ptStart, Point3d ptEnd, double nBulge)
    {
      StartPoint = ptStart;
      EndPoint = ptEnd;
      Bulge = nBulge;
    }

    public Point3d StartPoint { get; set; }
    public Point3d EndPoint { get; set; }
    public double Bulge { get; set; }

    /// <summary>Punkt beim Anteil nPart (0..1) des Segments</summary>
    public Point3d PointAt(double nPart)
    {
      if (!IsArc) return StartPoint + (EndPoint - StartPoint) * nPart;
      Point3d ptCenter = Center;
      // The angle starts at the start point and moves by the share of the sweep; a negative sweep
      // runs clockwise.
      double nAngle = Math.Atan2(StartPoint.Y - ptCenter.Y, StartPoint.X - ptCenter.X) + Sweep * nPart;
      // The point takes the Z of the start point.
      return new Point3d(ptCenter.X + Radius * Math.Cos(nAngle), ptCenter.Y + Radius * Math.Sin(nAngle), StartPoint.Z);
    }

    /// <summary>Länge der Sehne (Abstand von Anfang und Ende in der XY-Ebene)</summary>
    internal double Chord { get { return Math.Sqrt(Sq(EndPoint.X - StartPoint.X) + Sq(EndPoint.Y - StartPoint.Y)); } }

    /// <summary>Ist das Segment ein Bogen (Bulge ungleich 0 und Anfang ungleich Ende)?</summary>
    internal bool IsArc { get { return Bulge != 0 && Chord > 0; } }

    /// <summary>Öffnungswinkel des Bogens, positiv gegen den Uhrzeigersinn (0 für eine Gerade)</summary>
    internal double Sweep { get { return IsArc ? 4 * Math.Atan(Bulge) : 0; } }

    /// <summary>Radius des Bogens (0 für eine Gerade)</summary>
    internal double Radius { get { return IsArc ? Chord * (1 + Bulge * Bulge) / (4 * Math.Abs(Bulge)) : 0; } }

    /// <summary>Mittelpunkt des Bogens (Mitte der Sehne für eine Gerade)</summary>
    internal Point3d Center
    {
      get
      {
        double dx = EndPoint.X - StartPoint.X, dy = EndPoint.Y - StartPoint.Y;
        // Example: bulge 1 is a semicircle, the factor is 0, the centre is the chord midpoint, the
        // radius is half the chord and the sweep is 4·atan(1) = π.
        double nFactor = IsArc ? (1 - Bulge * Bulge) / (4 * Bulge) : 0;
        return new Point3d((StartPoint.X + EndPoint.X) / 2 - dy * nFactor, (StartPoint.Y + EndPoint.Y) / 2 + dx * nFactor, StartPoint.Z);
      }
    }

    /// <summary>Länge des Segments (Bogenlänge bei einem Bogen)</summary>
    internal double Length { get { return IsArc ? Radius * Math.Abs(Sweep) : Chord; } }

    /// <summary>Teilstück vom Anteil nFrom bis nTo (0..1); ist nTo kleiner als nFrom, läuft es rückwärts</summary>
    internal PlineSegment Part(double nFrom, double nTo)
    {
      // The new bulge is the tangent of a quarter of the part's sweep; with nTo < nFrom the sign
      // flips and the arc runs backwards. Example: the first half of a semicircle gives tan(π/8) ≈
      // 0.414.
      double nBulge = IsArc ? Math.Tan(Sweep * (nTo - nFrom) / 4) : 0;
      return new PlineSegment(PointAt(nFrom), PointAt(nTo), nBulge);
    }

    /// <summary>Anteil (0..1) des Punkts auf dem Segment, der ptTest am nächsten liegt</summary>
    internal double ClosestParameter(Point3d ptTest)
    {
      if (!IsArc)
      {
        double dx = EndPoint.X - StartPoint.X, dy = EndPoint.Y - StartPoint.Y, nLen2 = dx * dx + dy * dy;
        // The projection is clamped to the segment; a segment of zero length gives 0.
        return nLen2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((ptTest.X - StartPoint.X) * dx + (ptTest.Y - StartPoint.Y) * dy) / nLen2));
      }
      double nPart = ParameterOnCircle(ptTest);
      if (nPart >= 0 && nPart <= 1) return nPart;
      // A point beyond the ends of the arc is matched to the nearer end.
      return Distance2d(ptTest, StartPoint) <= Distance2d(ptTest, EndPoint) ? 0 : 1;
    }

    /// <summary>Abstand des Punkts vom Segment in der XY-Ebene</summary>
    internal double DistanceTo(Point3d ptTest)
    {
      return Distance2d(ptTest, PointAt(ClosestParameter(ptTest)));
    }

    /// <summary>Schnittpunkte mit einem anderen Segment (in der XY-Ebene); bei überlappenden Stücken deren Enden</summary>
    internal List<Point3d> IntersectWith(PlineSegment oOther, double nTol)
    {
      List<Point3d> lstRet = new List<Point3d>();
      // IntersectLineArc always takes the line first, so the arguments are swapped when this
      // segment is the arc.
      if (IsArc && oOther.IsArc) IntersectArcs(this, oOther, nTol, lstRet);
      else if (IsArc) IntersectLineArc(oOther, this, nTol, lstRet);
      else if (oOther.IsArc) IntersectLineArc(this, oOther, nTol, lstRet);
      else IntersectLines(this, oOther, nTol, lstRet);
      return lstRet;
    }

    #region Hilfen

    private static double Sq(double x) { return x * x; }

    private static double Distance2d(Point3d a, Point3d b) { return Math.Sqrt(Sq(a.X - b.X) + Sq(a.Y - b.Y)); }

    // Anteil des Punkts auf dem Kreis des Bogens in Richtung ptTest (kann außerhalb von 0..1 liegen)
    private double ParameterOnCircle(Point3d ptTest)
    {
      Point3d ptCenter = Center;
      double nStart = Math.Atan2(StartPoint.Y - ptCenter.Y, StartPoint.X - ptCenter.X);
      // In C#, % keeps the sign of the dividend, so the next line brings a negative angle into
      // 0..2π.
      double nAngle = (Math.Atan2(ptTest.Y - ptCenter.Y, ptTest.X - ptCenter.X) - nStart) % (2 * Math.PI);
      if (nAngle < 0) nAngle += 2 * Math.PI;
      double nSweep = Sweep;
      // For a clockwise arc the angle is made negative, so dividing by the negative sweep gives a
      // positive share. Example: sweep −π/2 and angle 3π/2 give −π/2, which is share 1.
      if (nSweep < 0 && nAngle > 0) nAngle -= 2 * Math.PI;
      return nAngle / nSweep;
    }

    // Liegt ein Punkt des Kreises auf dem Bogen (mit Toleranz an den Enden)?
    private bool OnArc(Point3d ptTest, double nTol)
    {
      // The ends are matched by distance, so rounding in the angle cannot drop a point that lies
      // at an end.
      if (Distance2d(ptTest, StartPoint) <= nTol || Distance2d(ptTest, EndPoint) <= nTol) return true;
      double nPart = ParameterOnCircle(ptTest);
      return nPart >= 0 && nPart <= 1;
    }

    private static void AddPoint(List<Point3d> lstPoints, Point3d pt, double nTol)
    {
      // Points closer than nTol to one already in the list are left out.
      if (!lstPoints.Any(p => Distance2d(p, pt) <= nTol)) lstPoints.Add(pt);
    }

    private static void IntersectLines(PlineSegment a, PlineSegment b, double nTol, List<Point3d> lstRet)
    {
      double rx = a.EndPoint.X - a.StartPoint.X, ry = a.EndPoint.Y - a.StartPoint.Y;
      double sx = b.EndPoint.X - b.StartPoint.X, sy = b.EndPoint.Y - b.StartPoint.Y;
      double qx = b.StartPoint.X - a.StartPoint.X, qy = b.StartPoint.Y - a.StartPoint.Y;
      double nLenA = a.Chord, nLenB = b.Chord;
      // A segment without length gives no points.
      if (nLenA == 0 || nLenB == 0) return;
      double nDenom = rx * sy - ry * sx;
      // The cross product scaled by both lengths is the sine of the angle between them, so this
      // tests for parallel lines whatever their size.
      if (Math.Abs(nDenom) <= 1e-12 * nLenA * nLenB)
      {
        // parallel: nur wenn auf einer Geraden, dann die Enden der Überlappung
        if (Math.Abs(qx * ry - qy * rx) / nLenA > nTol) return;
        // t0 and t1 are b's ends as shares along a.
        double t0 = (qx * rx + qy * ry) / (nLenA * nLenA), t1 = ((qx + sx) * rx + (qy + sy) * ry) / (nLenA * nLenA);
        double nFrom = Math.Max(0, Math.Min(t0, t1)), nTo = Math.Min(1, Math.Max(t0, t1)), nEps = nTol / nLenA;
        // Nothing is added if the overlap is shorter than nTol.
        if (nTo < nFrom - nEps) return;
        // Clamping keeps both points on a when the ranges only touch within nTol.
        AddPoint(lstRet, a.PointAt(Math.Min(nFrom, 1)), nTol);
        AddPoint(lstRet, a.PointAt(Math.Max(nTo, 0)), nTol);
        return;
      }
      double t = (qx * sy - qy * sx) / nDenom, u = (qx * ry - qy * rx) / nDenom;
      // t is the share along a and u the share along b; nTol is turned into a share of each
      // length.
      if (t >= -nTol / nLenA && t <= 1 + nTol / nLenA && u >= -nTol / nLenB && u <= 1 + nTol / nLenB)
        AddPoint(lstRet, a.PointAt(Math.Max(0, Math.Min(1, t))), nTol);
    }

    private static void IntersectLineArc(PlineSegment oLine, PlineSegment oArc, double nTol, List<Point3d> lstRet)
    {
      double dx = oLine.EndPoint.X - oLine.StartPoint.X, dy = oLine.EndPoint.Y - oLine.StartPoint.Y, nLen2 = dx * dx + dy * dy;
      if (nLen2 == 0) return;
      Point3d ptCenter = oArc.Center;
      double nRadius = oArc.Radius, nLen = Math.Sqrt(nLen2);
      // Fußpunkt des Lots vom Mittelpunkt auf die Gerade
      double tFoot = ((ptCenter.X - oLine.StartPoint.X) * dx + (ptCenter.Y - oLine.StartPoint.Y) * dy) / nLen2;
      double fx = oLine.StartPoint.X + tFoot * dx, fy = oLine.StartPoint.Y + tFoot * dy;
      double nDist = Math.Sqrt(Sq(fx - ptCenter.X) + Sq(fy - ptCenter.Y));
      if (nDist > nRadius + nTol) return;
      List<double> lstT = new List<double>();
      // The line touches the circle within nTol, so there is a single point at the foot.
      if (nDist >= nRadius - nTol) lstT.Add(tFoot);
      else
      {
        // This is half the chord through the circle, as a share of the line.
        double nOff = Math.Sqrt(nRadius * nRadius - nDist * nDist) / nLen;
        lstT.Add(tFoot - nOff);
        lstT.Add(tFoot + nOff);
      }
      foreach (double t in lstT)
      {
        if (t < -nTol / nLen || t > 1 + nTol / nLen) continue;
        Point3d pt = oLine.PointAt(Math.Max(0, Math.Min(1, t)));
        // A point on the circle counts only if it also lies on the arc.
        if (oArc.OnArc(pt, nTol)) AddPoint(lstRet, pt, nTol);
      }
    }

    private static void IntersectArcs(PlineSegment a, PlineSegment b, double nTol, List<Point3d> lstRet)
    {
      Point3d c1 = a.Center, c2 = b.Center;
      double r1 = a.Radius, r2 = b.Radius, d = Distance2d(c1, c2);
      if (d <= nTol && Math.Abs(r1 - r2) <= nTol)
      {
        // derselbe Kreis: die Enden des einen Bogens, die auf dem anderen liegen
        foreach (Point3d pt in new[] { b.StartPoint, b.EndPoint }) if (a.OnArc(pt, nTol)) AddPoint(lstRet, pt, nTol);
        foreach (Point3d pt in new[] { a.StartPoint, a.EndPoint }) if (b.OnArc(pt, nTol)) AddPoint(lstRet, pt, nTol);
        return;
      }
      // Circles with the same centre but different radii, circles too far apart and a circle
      // inside the other give no points.
      if (d <= nTol || d > r1 + r2 + nTol || d < Math.Abs(r1 - r2) - nTol) return;
      // nA is the distance from c1 to the common chord and nH is half that chord; a slightly
      // negative nH2 from the tolerance becomes 0. Example: r1 = r2 = 5 and d = 6 give nA = 3 and
      // nH = 4.
      double nA = (r1 * r1 - r2 * r2 + d * d) / (2 * d), nH2 = r1 * r1 - nA * nA, nH = nH2 > 0 ? Math.Sqrt(nH2) : 0;
      double ux = (c2.X - c1.X) / d, uy = (c2.Y - c1.Y) / d, mx = c1.X + nA * ux, my = c1.Y + nA * uy;
      List<Point3d> lstCand = new List<Point3d> { new Point3d(mx - nH * uy, my + nH * ux, a.StartPoint.Z) };
      // The second point is added only when it is separate from the first.
      if (nH > nTol) lstCand.Add(new Point3d(mx + nH * uy, my - nH * ux, a.StartPoint.Z));
      foreach (Point3d pt in lstCand)
        if (a.OnArc(pt, nTol) && b.OnArc(pt, nTol)) AddPoint(lstRet, pt, nTol);
    }

    #endregion
  }

  /// <summary>Die Segmente einer Polylinie oder eines Punktzugs</summary>
  public class PlineSegmentCollection : List<PlineSegment>
  {
    // Punkte, die näher beieinander liegen, gelten als gleich (wie beim Befehl OVERKILL)
    private const double _Tolerance = 1e-6;

    /// <summary>Leerer Zug</summary>
    internal PlineSegmentCollection() { }

    /// <summary>Offener Zug durch die Punkte</summary>
    public PlineSegmentCollection(List<Point3d> lstPoints)
    {
      // Fewer than two points give an empty list.
      for (int i = 1; i < lstPoints.Count; i++)
        Add(new PlineSegment(lstPoints[i - 1], lstPoints[i], 0));
    }

    /// <summary>
    /// The cast picks the Curve constructor; without it the call would name this constructor
    /// itself.
    /// </summary>
    public PlineSegmentCollection(Polyline oPline) : this((Curve)oPline) { }

    /// <summary>Segmente einer Polylinie (auch 2D) oder Linie; eine geschlossene endet mit dem schließenden Segment</summary>
    public PlineSegmentCollection(Curve oCurve)
    {
      List<Point3d> lstPoints = new List<Point3d>();
      List<double> lstBulges = new List<double>();
      bool bClosed = false;
      if (oCurve is Polyline)
      {
        Polyline oPline = (Polyline)oCurve;
        for (int i = 0; i < oPline.NumberOfVertices; i++)
        {
          lstPoints.Add(oPline.GetPoint3dAt(i));
          // The bulge at vertex i belongs to the segment from i to i + 1.
          lstBulges.Add(oPline.GetBulgeAt(i));
        }
        bClosed = oPline.Closed;
      }
      else if (oCurve is Polyline2d)
      {
        foreach (object oItem in (Polyline2d)oCurve)
        {
          // die Stützpunkte einer Polylinie außerhalb der Zeichnung sind Objekte, sonst ObjectIds
          Vertex2d oVertex = oItem as Vertex2d ?? (Vertex2d)((ObjectId)oItem).GetObject(OpenMode.ForRead);
          lstPoints.Add(oVertex.Position);
          lstBulges.Add(oVertex.Bulge);
        }
        bClosed = oCurve.Closed;
      }
      else
      {
        // Any other curve becomes one straight segment from its start to its end, even if it is
        // curved.
        lstPoints.Add(oCurve.StartPoint);
        lstPoints.Add(oCurve.EndPoint);
        lstBulges.Add(0);
      }
      for (int i = 1; i < lstPoints.Count; i++)
        Add(new PlineSegment(lstPoints[i - 1], lstPoints[i], lstBulges[i - 1]));
      // The closing segment uses the bulge of the last vertex; a closed polyline with one vertex
      // gets no segment.
      if (bClosed && lstPoints.Count > 1)
        Add(new PlineSegment(lstPoints[lstPoints.Count - 1], lstPoints[0], lstBulges[lstPoints.Count - 1]));
    }

    /// <summary>Keine Segmente?</summary>
    public bool Empty { get { return Count == 0; } }

    /// <summary>Endet der Zug an seinem Anfang?</summary>
    public bool IsClosed { get { return Count > 1 && this[Count - 1].EndPoint.IsEqualTo(this[0].StartPoint); } }

    /// <summary>Anzahl der Stützpunkte</summary>
    public int NumberOfVertices { get { return Empty ? 0 : IsClosed ? Count : Count + 1; } }

    /// <summary>Schließt den Zug mit einem Segment vom Ende zum Anfang</summary>
    public void Close()
    {
      // The closing segment is straight; an empty list stays empty.
      if (Count > 0 && !IsClosed)
        Add(new PlineSegment(this[Count - 1].EndPoint, this[0].StartPoint, 0));
    }

    /// <summary>Stützpunkte; jeder Bogen wird in nArcParts Teile zerlegt</summary>
    public Point3dCollection GetVertices(int nArcParts)
    {
      Point3dCollection lstRet = new Point3dCollection();
      foreach (PlineSegment oSeg in this)
      {
        lstRet.Add(oSeg.StartPoint);
        // Each arc adds nArcParts − 1 inner points; with 8 that is 7.
        if (oSeg.Bulge != 0)
          for (int i = 1; i < nArcParts; i++)
            lstRet.Add(oSeg.PointAt((double)i / nArcParts));
      }
      // In a closed list the last end is the first start, so it is not added twice.
      if (!Empty && !IsClosed) lstRet.Add(this[Count - 1].EndPoint);
      return lstRet;
    }

    /// <summary>Neue (nicht gespeicherte) Polylinie aus den Segmenten</summary>
    public Polyline Create()
    {
      Polyline oPline = new Polyline();
      for (int i = 0; i < Count; i++)
        oPline.AddVertexAt(i, new Point2d(this[i].StartPoint.X, this[i].StartPoint.Y), this[i].Bulge, 0, 0);
      if (IsClosed) oPline.Closed = true;
      else if (!Empty) oPline.AddVertexAt(Count, new Point2d(this[Count - 1].EndPoint.X, this[Count - 1].EndPoint.Y), 0, 0, 0);
      return oPline;
    }

    /// <summary>Länge des Zugs</summary>
    internal double Length { get { return this.Sum(oSeg => oSeg.Length); } }

    #region Teilstücke

    /// <summary>
    /// Das Teilstück zwischen zwei Punkten auf dem Zug (jeder wird auf den nächsten Punkt des Zugs gelotet), vom ersten zum zweiten.
    /// Eine geschlossene Polylinie lässt zwei Wege zu: ptPos wählt den, der an diesem Punkt vorbeiführt; ohne ptPos gilt der kürzere.
    /// </summary>
    /// <returns>Das Teilstück, null, wenn der Zug leer ist oder beide Punkte zusammenfallen</returns>
    public PlineSegmentCollection GetSegments(Point3d ptFrom, Point3d ptTo, Point3d? ptPos)
    {
      if (Empty) return null;
      double nFrom = GetParameterAt(ptFrom), nTo = GetParameterAt(ptTo);
      if (!IsClosed) return Walk(nFrom, nTo);
      if (ptPos == null) return Shorter(nFrom, nTo);
      // The point chosen by ptPos decides the direction, forwards or backwards, before walking.
      return Walk(nFrom, ForwardContains(nFrom, nTo, GetParameterAt(ptPos.Value)) ? Forward(nFrom, nTo) : Backward(nFrom, nTo));
    }

    /// <summary>
    /// Das Teilstück zwischen zwei Punkten auf dem Zug, vom ersten zum zweiten. Bei einer geschlossenen Polylinie wählt nPos den Weg:
    /// größer 0 in Zeichenrichtung der Polylinie, kleiner 0 gegen sie, 0 der kürzere.
    /// </summary>
    /// <returns>Das Teilstück, null, wenn der Zug leer ist oder beide Punkte zusammenfallen</returns>
    public PlineSegmentCollection GetSegments(Point3d ptFrom, Point3d ptTo, short nPos)
    {
      if (Empty) return null;
      double nFrom = GetParameterAt(ptFrom), nTo = GetParameterAt(ptTo);
      if (!IsClosed) return Walk(nFrom, nTo);
      if (nPos > 0) return Walk(nFrom, Forward(nFrom, nTo));
      if (nPos < 0) return Walk(nFrom, Backward(nFrom, nTo));
      return Shorter(nFrom, nTo);
    }

    /// <summary>Parameter (Nummer des Segments + Anteil 0..1) des Punkts auf dem Zug, der ptTest am nächsten liegt</summary>
    internal double GetParameterAt(Point3d ptTest)
    {
      double nBest = double.MaxValue, nParam = 0;
      for (int i = 0; i < Count; i++)
      {
        double t = this[i].ClosestParameter(ptTest);
        // ptTest is moved to the segment's Z, so only the XY distance counts.
        double nDist = this[i].PointAt(t).DistanceTo(new Point3d(ptTest.X, ptTest.Y, this[i].StartPoint.Z));
        // A later segment wins only if it is nearer by more than the tolerance, so a shared vertex
        // keeps the earlier segment: the vertex between segments 0 and 1 gives 1.0.
        if (nDist < nBest - _Tolerance) { nBest = nDist; nParam = i + t; }
      }
      // der Anfang eines geschlossenen Zugs ist auch sein Ende
      if (IsClosed && nParam >= Count - _Tolerance / Math.Max(this[Count - 1].Length, _Tolerance)) nParam = 0;
      return nParam;
    }

    // Ende des Wegs in Zeichenrichtung (geschlossener Zug)
    private double Forward(double nFrom, double nTo) { return nTo < nFrom ? nTo + Count : nTo; }

    // Ende des Wegs gegen die Zeichenrichtung (geschlossener Zug)
    private double Backward(double nFrom, double nTo) { return nTo > nFrom ? nTo - Count : nTo; }

    // Liegt nPos auf dem Weg in Zeichenrichtung von nFrom nach nTo?
    private bool ForwardContains(double nFrom, double nTo, double nPos)
    {
      // Positions are measured forwards from nFrom modulo Count. Example with 4 segments: from 3
      // to 1 is 2 ahead, and position 0 is 1 ahead, so it is on the way.
      return (nPos - nFrom + Count) % Count <= (nTo - nFrom + Count) % Count;
    }

    // der kürzere der beiden Wege eines geschlossenen Zugs
    private PlineSegmentCollection Shorter(double nFrom, double nTo)
    {
      PlineSegmentCollection oForward = Walk(nFrom, Forward(nFrom, nTo)), oBackward = Walk(nFrom, Backward(nFrom, nTo));
      if (oForward == null || oBackward == null) return oForward ?? oBackward;
      // The backward way wins only if it is shorter by more than the tolerance, so ties go
      // forwards.
      return oBackward.Length < oForward.Length - _Tolerance ? oBackward : oForward;
    }

    // Segmente vom Parameter nFrom bis nTo (rückwärts, wenn nTo kleiner ist; bei geschlossenem Zug über den Anfang hinweg)
    private PlineSegmentCollection Walk(double nFrom, double nTo)
    {
      PlineSegmentCollection oRet = new PlineSegmentCollection();
      const double nEps = 1e-9;
      // Equal parameters give direction 0, the loop does not run, and the result is null.
      int nDir = Math.Sign(nTo - nFrom);
      double nCur = nFrom;
      while (nDir > 0 ? nCur < nTo - nEps : nCur > nTo + nEps)
      {
        // The epsilon sends a position at a vertex to the next segment when going forwards and to
        // the previous one when going backwards. Example: going backwards from 2 gives segment 1.
        int k = nDir > 0 ? (int)Math.Floor(nCur + nEps) : (int)Math.Ceiling(nCur - nEps) - 1;
        double nEnd = nDir > 0 ? Math.Min(nTo, k + 1) : Math.Max(nTo, k);
        // After wrapping, k can be negative or at least Count. Example with 4 segments: k = −1
        // becomes segment 3.
        PlineSegment oPart = this[((k % Count) + Count) % Count].Part(nCur - k, nEnd - k);
        // Pieces shorter than the tolerance are left out.
        if (oPart.Chord > _Tolerance || oPart.IsArc && oPart.Length > _Tolerance) oRet.Add(oPart);
        nCur = nEnd;
      }
      return oRet.Empty ? null : oRet;
    }

    #endregion

    /// <summary>Entfernt die Segmente ohne Länge (doppelte Punkte)</summary>
    /// <returns>Anzahl der entfernten Segmente</returns>
    public int CleanDoubles()
    {
      int nCount = 0;
      // Going backwards keeps the indexes still to be visited stable after RemoveAt; the last
      // segment is never removed.
      for (int i = Count - 1; i >= 0 && Count > 1; i--)
      {
        if (this[i].Chord > _Tolerance) continue;
        // der Nachfolger beginnt dort, wo der Vorgänger endet
        if (i > 0 && i < Count - 1) this[i + 1].StartPoint = this[i - 1].EndPoint;
        else if (i == 0) this[1].StartPoint = this[0].StartPoint;
        else this[i - 1].EndPoint = this[i].EndPoint;
        RemoveAt(i);
        nCount++;
      }
      return nCount;
    }

    /// <summary>
    /// Die Segmente als Lisp-Liste: ((Anfangspunkt Endpunkt Bulge) ...), Punkte dreidimensional; null für einen leeren Zug
    /// </summary>
    public ResultBuffer AsResultBuffer()
    {
      // An empty list gives null, not an empty Lisp list.
      if (Empty) return null;
      ResultBuffer rb = new ResultBuffer();
      rb.Add(new TypedValue((int)LispDataType.ListBegin));
      foreach (PlineSegment oSeg in this)
      {
        rb.Add(new TypedValue((int)LispDataType.ListBegin));
        rb.Add(new TypedValue((int)LispDataType.Point3d, oSeg.StartPoint));
        rb.Add(new TypedValue((int)LispDataType.Point3d, oSeg.EndPoint));
        rb.Add(new TypedValue((int)LispDataType.Double, oSeg.Bulge));
        rb.Add(new TypedValue((int)LispDataType.ListEnd));
      }
      rb.Add(new TypedValue((int)LispDataType.ListEnd));
      return rb;
    }

    /// <summary>Zeichnet die Segmente als neue Polylinie im aktuellen Bereich der aktuellen Zeichnung (aktueller Layer)</summary>
    /// <returns>ObjectId der neuen Polylinie, ObjectId.Null für einen leeren Zug</returns>
    public ObjectId Draw(Transaction oTrans)
    {
      if (Empty) return ObjectId.Null;
      Database oDb = Docs.CurrentDb;
      Polyline oPline = Create();
      oPline.SetDatabaseDefaults(oDb);
      // Create drops Z, so the first start point sets the height.
      oPline.Elevation = this[0].StartPoint.Z;
      BlockTableRecord oSpace = (BlockTableRecord)oTrans.GetObject(oDb.CurrentSpaceId, OpenMode.ForWrite);
      ObjectId nId = oSpace.AppendEntity(oPline);
      oTrans.AddNewlyCreatedDBObject(oPline, true);
      return nId;
    }
  }
}
