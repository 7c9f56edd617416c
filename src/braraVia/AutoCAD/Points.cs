using System;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
  /// <summary>Punktlisten als Polygone</summary>
  public static class Points
  {
    private const double _Tolerance = 1e-6;

    /// <summary>Liegen alle inneren Punkte im äußeren Polygon oder auf seinem Rand?</summary>
    public static bool Contains(Point3dCollection lstOuter, Point3dCollection lstInner)
    {
      // An empty inner list gives false.
      return lstInner.Count > 0 && lstInner.Cast<Point3d>().All(pt => Contains(lstOuter, pt));
    }

    /// <summary>Liegt der Punkt im Polygon oder auf seinem Rand?</summary>
    public static bool Contains(Point3dCollection lstPolygon, Point3d ptTest)
    {
      int n = lstPolygon.Count;
      bool bInside = false;
      for (int i = 0, j = n - 1; i < n; j = i++)
      {
        Point3d a = lstPolygon[i], b = lstPolygon[j];
        // Points on the boundary within the tolerance count as inside, before the ray test.
        if (DistanceToSegment(ptTest, a, b) <= _Tolerance) return true;
        // The first condition keeps a.Y and b.Y apart, so the division never divides by zero.
        if ((a.Y > ptTest.Y) != (b.Y > ptTest.Y) && ptTest.X < (b.X - a.X) * (ptTest.Y - a.Y) / (b.Y - a.Y) + a.X)
          bInside = !bInside;
      }
      return bInside;
    }

    /// <summary>Doppelte Fläche mit Vorzeichen: positiv gegen, negativ im Uhrzeigersinn</summary>
    public static double SignedArea(Point3dCollection lstPolygon)
    {
      double nSum = 0;
      for (int i = 0, j = lstPolygon.Count - 1; i < lstPolygon.Count; j = i++)
        nSum += (lstPolygon[j].X - lstPolygon[i].X) * (lstPolygon[j].Y + lstPolygon[i].Y);
      return nSum;
    }

    /// <summary>Der Punkt in der Ebene mit der Höhe nZ</summary>
    public static Point3d To3d(this Point2d pt, double nZ = 0)
    {
      return new Point3d(pt.X, pt.Y, nZ);
    }

    /// <summary>Der Punkt der Liste, der ptRef am nächsten liegt (ptRef selbst bei leerer Liste)</summary>
    public static Point3d Nearest(this Point3dCollection lstPoints, Point3d ptRef)
    {
      if (lstPoints == null || lstPoints.Count == 0) return ptRef;
      // OrderBy is stable, so with equal distances the earlier point wins.
      return lstPoints.Cast<Point3d>().OrderBy(pt => pt.DistanceTo(ptRef)).First();
    }

    private static double DistanceToSegment(Point3d pt, Point3d a, Point3d b)
    {
      double dx = b.X - a.X, dy = b.Y - a.Y, nLen2 = dx * dx + dy * dy;
      double t = nLen2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((pt.X - a.X) * dx + (pt.Y - a.Y) * dy) / nLen2));
      double ex = a.X + t * dx - pt.X, ey = a.Y + t * dy - pt.Y;
      return Math.Sqrt(ex * ex + ey * ey);
    }
  }
}
