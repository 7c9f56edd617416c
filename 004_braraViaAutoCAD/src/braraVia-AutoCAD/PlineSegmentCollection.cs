using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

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
      Vector3d vChord = EndPoint - StartPoint;
      if (Bulge == 0 || vChord.Length == 0) return StartPoint + vChord * nPart;
      double nLen = vChord.Length;
      double nSagitta = Bulge * nLen / 2;
      double nRadius = (nLen * nLen / 4 + nSagitta * nSagitta) / (2 * nSagitta);
      Vector3d vLeft = new Vector3d(-vChord.Y / nLen, vChord.X / nLen, 0);
      Point3d ptCenter = StartPoint + vChord * 0.5 + vLeft * (nRadius - nSagitta);
      double nAngle = Math.Atan2(StartPoint.Y - ptCenter.Y, StartPoint.X - ptCenter.X) + 4 * Math.Atan(Bulge) * nPart;
      return new Point3d(ptCenter.X + Math.Abs(nRadius) * Math.Cos(nAngle), ptCenter.Y + Math.Abs(nRadius) * Math.Sin(nAngle), StartPoint.Z);
    }
  }

  /// <summary>Die Segmente einer Polylinie oder eines Punktzugs</summary>
  public class PlineSegmentCollection : List<PlineSegment>
  {
    /// <summary>Offener Zug durch die Punkte</summary>
    public PlineSegmentCollection(List<Point3d> lstPoints)
    {
      for (int i = 1; i < lstPoints.Count; i++)
        Add(new PlineSegment(lstPoints[i - 1], lstPoints[i], 0));
    }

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
        lstPoints.Add(oCurve.StartPoint);
        lstPoints.Add(oCurve.EndPoint);
        lstBulges.Add(0);
      }
      for (int i = 1; i < lstPoints.Count; i++)
        Add(new PlineSegment(lstPoints[i - 1], lstPoints[i], lstBulges[i - 1]));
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
        if (oSeg.Bulge != 0)
          for (int i = 1; i < nArcParts; i++)
            lstRet.Add(oSeg.PointAt((double)i / nArcParts));
      }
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
  }
}
