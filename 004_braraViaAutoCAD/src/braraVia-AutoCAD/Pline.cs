using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
  /// <summary>Polylinien</summary>
  public static class Pline
  {
    /// <summary>Verläuft die Polylinie im Uhrzeigersinn?</summary>
    public static bool IsClockwise(Curve oCurve)
    {
      return Points.SignedArea(GetPoints(oCurve, 8)) < 0;
    }

    /// <summary>Stützpunkte; jeder Bogen wird in nArcParts Teile zerlegt</summary>
    public static Point3dCollection GetPoints(Curve oCurve, int nArcParts)
    {
      return new PlineSegmentCollection(oCurve).GetVertices(nArcParts);
    }

    /// <summary>Liegt der Punkt in der (geschlossen gedachten) Polylinie oder auf ihr?</summary>
    public static bool Contains(Polyline oPline, Point3d ptTest)
    {
      return Points.Contains(GetPoints(oPline, 8), ptTest);
    }
  }
}
