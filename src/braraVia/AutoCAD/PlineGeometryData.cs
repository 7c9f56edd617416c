using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>Geometrie einer Polylinie für Flächen- und Inselanalysen</summary>
  public class PlineGeometryData
  {
    public PlineGeometryData(Curve oCurve)
    {
      ObjectId = oCurve.ObjectId;
      Segments = new PlineSegmentCollection(oCurve);
      Closed = oCurve.Closed;
      Area = oCurve.Area;
      // The distance at the end parameter is the length of the whole curve.
      Length = oCurve.GetDistanceAtParameter(oCurve.EndParam);
    }

    public ObjectId ObjectId { get; private set; }
    public PlineSegmentCollection Segments { get; private set; }
    public bool Closed { get; private set; }
    public double Area { get; private set; }
    public double Length { get; private set; }

    /// <summary>Liegt die andere Geometrie ganz in dieser (auch auf ihrem Rand)?</summary>
    public bool Contains(PlineGeometryData oOther)
    {
      // Arcs count as 8 parts each, and only vertices are tested, so an arc of the other geometry
      // that bulges past the boundary between its vertices is not noticed.
      return Points.Contains(Segments.GetVertices(8), oOther.Segments.GetVertices(8));
    }

    /// <summary>Gleiche Fläche und Länge (auf 4 Stellen)?</summary>
    public bool SameSizeAs(PlineGeometryData oOther)
    {
      // Rounding can split close values: 1.23454 and 1.23456 become 1.2345 and 1.2346 and count as
      // different.
      return Math.Round(Area, 4) == Math.Round(oOther.Area, 4) && Math.Round(Length, 4) == Math.Round(oOther.Length, 4);
    }
  }
}
