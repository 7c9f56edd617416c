/*
 * Checks the polyline geometry helpers on squares built from four corners: containment, area,
 * orientation, and the points an arc segment yields. Square closes the segment list and puts the
 * optional bulge on the closing segment. For a counter-clockwise square that segment is the left
 * edge, so a bulge of 1 turns it into a half circle outside the square.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;
using Xunit;

namespace StadtCAD.Tests
{
    public class GeometryRulesTests
    {
        /// <summary>
        /// The corners run counter-clockwise unless bClockwise reverses them.
        /// </summary>
        static Polyline Square(double x0, double y0, double x1, double y1, bool bClockwise = false, double nBulge = 0)
        {
            var pts = new List<Point3d> { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0) };
            if (bClockwise) pts.Reverse();
            PlineSegmentCollection oSegs = new PlineSegmentCollection(pts);
            oSegs.Close();
            oSegs[oSegs.Count - 1].Bulge = nBulge;
            return oSegs.Create();
        }

        [Fact]
        public void ContainmentCountsTheBoundaryAndFollowsArcs()
        {
            PlineGeometryData oOuter = new PlineGeometryData(Square(0, 0, 100, 100));
            Assert.True(oOuter.Contains(new PlineGeometryData(Square(0, 0, 50, 50))));       // sharing two edges
            Assert.False(oOuter.Contains(new PlineGeometryData(Square(90, 90, 110, 110))));
            // the closing edge bulges out as a half circle: a square beside the straight edge lies inside it
            PlineGeometryData oArc = new PlineGeometryData(Square(0, 0, 100, 100, false, 1));
            // The half circle on the 100-long edge has radius 50, so it adds pi*50*50/2 = 1250*pi
            // to the square's 10000.
            Assert.Equal(10000 + System.Math.PI * 1250, oArc.Area, 6);
            // The square from x -40 to -1 lies inside the bulge, which reaches x -50, but outside
            // the plain square.
            Assert.True(oArc.Contains(new PlineGeometryData(Square(-40, 40, -1, 60))));
            Assert.False(oOuter.Contains(new PlineGeometryData(Square(-40, 40, -1, 60))));
            // A clockwise square of the same size elsewhere counts as the same size, so position
            // and vertex order do not matter.
            Assert.True(oOuter.SameSizeAs(new PlineGeometryData(Square(200, 0, 300, 100, true))));
        }

        [Fact]
        public void ClockwiseAndVerticesFollowTheVertexOrderAndBulges()
        {
            Assert.False(Pline.IsClockwise(Square(0, 0, 10, 10)));
            Assert.True(Pline.IsClockwise(Square(0, 0, 10, 10, true)));
            Polyline oArc = Square(0, 0, 10, 10, false, 1);
            PlineSegmentCollection oSegs = new PlineSegmentCollection(oArc);
            // Closing adds no vertex, so the four corners stay four.
            Assert.Equal(4, oSegs.NumberOfVertices);
            Point3dCollection pts = oSegs.GetVertices(2);
            Assert.Equal(5, pts.Count);                                  // the arc's middle point is added
            // For the 10-wide square the arc's middle lies 5 left of the edge's midpoint (0, 5),
            // which gives (-5, 5).
            Assert.Equal(-5, pts[4].X, 9);
            Assert.Equal(5, pts[4].Y, 9);
            // (-4, 5) lies only inside the arc, so Contains follows the bulge.
            Assert.True(Pline.Contains(oArc, new Point3d(-4, 5, 0)));
        }
    }
}
