// Stand-in for AutoCAD's .NET API: not AutoCAD, the plane geometry behind the stand-in's curves. A path is a polyline's
// vertices with bulges (lines and arcs); it gives areas, lengths, parameters, closest points, containment, intersections and offsets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    internal struct Seg
    {
        public readonly Point2d A, B;
        public readonly double Bulge;
        public Seg(Point2d a, Point2d b, double bulge) { A = a; B = b; Bulge = bulge; }
        public double Chord => A.GetDistanceTo(B);
        public bool IsArc => Bulge != 0 && Chord > 1e-12;
        /// <summary>The arc's angle, positive counterclockwise.</summary>
        public double Sweep => 4 * Math.Atan(Bulge);
        public double Radius => Chord * (1 + Bulge * Bulge) / (4 * Math.Abs(Bulge));
        public Point2d Center
        {
            get
            {
                Vector2d d = B - A, n = new Vector2d(-d.Y, d.X) * ((1 - Bulge * Bulge) / (4 * Bulge));
                return new Point2d((A.X + B.X) / 2 + n.X, (A.Y + B.Y) / 2 + n.Y);
            }
        }
        public double StartAngle { get { Point2d c = Center; return Math.Atan2(A.Y - c.Y, A.X - c.X); } }
        public double Length => IsArc ? Radius * Math.Abs(Sweep) : Chord;
        public Point2d At(double t)
        {
            if (!IsArc) return A + (B - A) * t;
            Point2d c = Center;
            double r = Radius, a = StartAngle + t * Sweep;
            return new Point2d(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a));
        }
        /// <summary>Derivative by the parameter t (0..1).</summary>
        public Vector2d Derivative(double t)
        {
            if (!IsArc) return B - A;
            double a = StartAngle + t * Sweep, k = Radius * Sweep;
            return new Vector2d(-Math.Sin(a) * k, Math.Cos(a) * k);
        }
        /// <summary>The parameter t (0..1) of the segment's point nearest p.</summary>
        public double Closest(Point2d p)
        {
            if (!IsArc)
            {
                Vector2d d = B - A;
                double l2 = d.DotProduct(d);
                return l2 == 0 ? 0 : Math.Max(0, Math.Min(1, (p - A).DotProduct(d) / l2));
            }
            double t = ParamOnCircle(p);
            if (t >= 0 && t <= 1) return t;
            return p.GetDistanceTo(A) <= p.GetDistanceTo(B) ? 0 : 1;
        }
        /// <summary>The parameter of the point of the arc's circle in the direction of p (may lie outside 0..1).</summary>
        public double ParamOnCircle(Point2d p)
        {
            Point2d c = Center;
            double s = Sweep, a = Math.Atan2(p.Y - c.Y, p.X - c.X) - StartAngle;
            a = Path2d.Norm(a);
            if (s < 0 && a > 0) a -= 2 * Math.PI;
            return a / s;
        }
        /// <summary>Signed area between the arc and its chord, positive where a counterclockwise arc bulges out.</summary>
        public double ArcArea { get { if (!IsArc) return 0; double s = Math.Abs(Sweep), r = Radius; return Math.Sign(Sweep) * r * r / 2 * (s - Math.Sin(s)); } }
    }

    internal class Path2d
    {
        public readonly List<Point2d> Pts = new List<Point2d>();
        public readonly List<double> Bulges = new List<double>();
        public bool Closed;
        public Path2d() { }
        public Path2d(IEnumerable<Point2d> pts, IEnumerable<double> bulges, bool closed)
        {
            Pts.AddRange(pts);
            if (bulges != null) Bulges.AddRange(bulges);
            while (Bulges.Count < Pts.Count) Bulges.Add(0);
            Closed = closed;
        }
        public static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }
        public static double Cross(Vector2d a, Vector2d b) { return a.X * b.Y - a.Y * b.X; }

        public int NumSegs => Pts.Count < 2 ? 0 : Closed ? Pts.Count : Pts.Count - 1;
        public Seg Seg(int i) { return new Seg(Pts[i], Pts[(i + 1) % Pts.Count], Bulges[i]); }
        public IEnumerable<Seg> Segs => Enumerable.Range(0, NumSegs).Select(Seg);
        public double EndParam => Pts.Count == 0 ? 0 : Closed && Pts.Count > 1 ? Pts.Count : Pts.Count - 1;
        public double Size { get { var e = Extremes(); return e.Count == 0 ? 1 : Math.Max(1, Math.Max(e.Max(p => Math.Abs(p.X)), e.Max(p => Math.Abs(p.Y)))); } }

        /// <summary>Area, positive counterclockwise; an open path counts as closed by a straight line, as AutoCAD counts it.</summary>
        public double SignedArea
        {
            get
            {
                int n = Pts.Count;
                if (n < 2) return 0;
                double a = 0;
                for (int i = 0; i < n; i++) { Point2d p = Pts[i], q = Pts[(i + 1) % n]; a += p.X * q.Y - q.X * p.Y; }
                return a / 2 + Segs.Sum(s => s.ArcArea);
            }
        }
        public double Length => Segs.Sum(s => s.Length);

        int Index(double param, out double t)
        {
            int n = NumSegs;
            int i = (int)Math.Floor(param);
            if (i >= n) i = n - 1;
            if (i < 0) i = 0;
            t = param - i;
            return i;
        }
        public Point2d PointAt(double param)
        {
            if (NumSegs == 0) return Pts[0];
            double t; int i = Index(param, out t);
            return Seg(i).At(t);
        }
        public Vector2d DerivativeAt(double param)
        {
            if (NumSegs == 0) return new Vector2d(0, 0);
            double t; int i = Index(param, out t);
            return Seg(i).Derivative(t);
        }
        public double DistAt(double param)
        {
            if (NumSegs == 0) return 0;
            double t; int i = Index(param, out t);
            double d = 0;
            for (int k = 0; k < i; k++) d += Seg(k).Length;
            return d + t * Seg(i).Length;
        }
        public double ParamAtDist(double dist)
        {
            for (int k = 0; k < NumSegs; k++)
            {
                double l = Seg(k).Length;
                if (dist <= l || k == NumSegs - 1) return k + (l == 0 ? 0 : dist / l);
                dist -= l;
            }
            return 0;
        }
        /// <summary>The parameter of the path's point nearest p.</summary>
        public double ClosestParam(Point2d p, out double distance)
        {
            distance = Pts.Count > 0 ? p.GetDistanceTo(Pts[0]) : double.MaxValue;
            double best = 0;
            for (int k = 0; k < NumSegs; k++)
            {
                Seg s = Seg(k);
                double t = s.Closest(p), d = p.GetDistanceTo(s.At(t));
                if (d < distance - 1e-12) { distance = d; best = k + t; }
            }
            return best;
        }

        /// <summary>1 inside, 0 on the boundary (within tol), -1 outside; the path counts as closed.</summary>
        public int Locate(Point2d p, double tol)
        {
            double dist;
            ClosestParam(p, out dist);
            if (dist <= tol) return 0;
            if (Pts.Count < 3 && Segs.All(s => !s.IsArc)) return -1;
            // winding number: each segment's angle as seen from p; an arc adds a full turn where p lies between it and its chord
            double w = 0;
            int n = Pts.Count;
            for (int k = 0; k < n; k++)
            {
                Seg s = k < NumSegs ? Seg(k) : new Seg(Pts[n - 1], Pts[0], 0);
                if (!Closed && k == n - 1 && s.Chord == 0) continue;
                Vector2d a = s.A - p, b = s.B - p;
                w += Math.Atan2(Cross(a, b), a.DotProduct(b));
                if (s.IsArc && p.GetDistanceTo(s.Center) < s.Radius)
                {
                    Vector2d chord = s.B - s.A;
                    if (Math.Sign(Cross(chord, p - s.A)) == Math.Sign(Cross(chord, s.At(0.5) - s.A))) w += Math.Sign(s.Sweep) * 2 * Math.PI;
                }
            }
            return Math.Abs(Math.Round(w / (2 * Math.PI))) >= 1 ? 1 : -1;
        }

        /// <summary>The vertices and the extreme points of the arcs.</summary>
        public List<Point2d> Extremes()
        {
            List<Point2d> res = new List<Point2d>(Pts);
            foreach (Seg s in Segs.Where(x => x.IsArc))
                for (int q = 0; q < 4; q++)
                {
                    double t = s.ParamOnCircle(s.Center + new Vector2d(Math.Cos(q * Math.PI / 2), Math.Sin(q * Math.PI / 2)));
                    if (t > 0 && t < 1) res.Add(s.At(t));
                }
            return res;
        }
        /// <summary>The vertices and points on the arcs at most maxAngle apart.</summary>
        public List<Point2d> Samples(double maxAngle)
        {
            List<Point2d> res = new List<Point2d>();
            for (int k = 0; k < Pts.Count; k++)
            {
                res.Add(Pts[k]);
                if (k >= NumSegs) continue;
                Seg s = Seg(k);
                if (!s.IsArc) continue;
                int m = (int)Math.Ceiling(Math.Abs(s.Sweep) / maxAngle);
                for (int j = 1; j < m; j++) res.Add(s.At((double)j / m));
            }
            return res;
        }

        // ---------- intersections ----------
        /// <summary>The points where the carriers of two segments meet (the line through a line, the full circle of an arc).</summary>
        public static List<Point2d> CarrierIntersect(Seg s1, Seg s2)
        {
            if (!s1.IsArc && !s2.IsArc) return LineLine(s1.A, s1.B, s2.A, s2.B);
            if (!s1.IsArc) return LineCircle(s1.A, s1.B, s2.Center, s2.Radius);
            if (!s2.IsArc) return LineCircle(s2.A, s2.B, s1.Center, s1.Radius);
            return CircleCircle(s1.Center, s1.Radius, s2.Center, s2.Radius);
        }
        internal static List<Point2d> LineLine(Point2d a, Point2d b, Point2d c, Point2d d)
        {
            Vector2d r = b - a, s = d - c;
            double den = Cross(r, s);
            if (Math.Abs(den) <= 1e-12 * r.Length * s.Length) return new List<Point2d>();
            double t = Cross(c - a, s) / den;
            return new List<Point2d> { a + r * t };
        }
        internal static List<Point2d> LineCircle(Point2d a, Point2d b, Point2d c, double r)
        {
            Vector2d d = b - a, f = a - c;
            double A = d.DotProduct(d), B = 2 * f.DotProduct(d), C = f.DotProduct(f) - r * r, disc = B * B - 4 * A * C;
            var res = new List<Point2d>();
            if (A == 0 || disc < -1e-12 * A * r * r) return res;
            disc = Math.Sqrt(Math.Max(0, disc));
            res.Add(a + d * ((-B - disc) / (2 * A)));
            if (disc > 0) res.Add(a + d * ((-B + disc) / (2 * A)));
            return res;
        }
        internal static List<Point2d> CircleCircle(Point2d c1, double r1, Point2d c2, double r2)
        {
            var res = new List<Point2d>();
            double d = c1.GetDistanceTo(c2);
            if (d == 0 || d > r1 + r2 + 1e-12 || d < Math.Abs(r1 - r2) - 1e-12) return res;
            double a = (r1 * r1 - r2 * r2 + d * d) / (2 * d), h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
            Vector2d u = (c2 - c1) * (1 / d);
            Point2d m = c1 + u * a;
            res.Add(m + new Vector2d(-u.Y, u.X) * h);
            if (h > 0) res.Add(m - new Vector2d(-u.Y, u.X) * h);
            return res;
        }
        static bool OnSeg(Seg s, Point2d p, double tol) { return p.GetDistanceTo(s.At(s.Closest(p))) <= tol; }
        /// <summary>The points where two paths meet; extendFirst/extendSecond take a one-segment straight path as its whole line.</summary>
        public static List<Point2d> Intersect(Path2d p1, Path2d p2, bool extendFirst, bool extendSecond)
        {
            var res = new List<Point2d>();
            double tol = 1e-9 * Math.Max(p1.Size, p2.Size);
            bool x1 = extendFirst && p1.NumSegs == 1 && !p1.Seg(0).IsArc, x2 = extendSecond && p2.NumSegs == 1 && !p2.Seg(0).IsArc;
            foreach (Seg a in p1.Segs)
                foreach (Seg b in p2.Segs)
                {
                    if (a.Chord == 0 || b.Chord == 0) continue;
                    foreach (Point2d p in CarrierIntersect(a, b))
                        if ((x1 || OnSeg(a, p, tol)) && (x2 || OnSeg(b, p, tol)) && !res.Any(q => q.GetDistanceTo(p) <= tol)) res.Add(p);
                }
            return res;
        }

        // ---------- offset ----------
        class El
        {
            public bool Arc; public Point2d S, E, C; public double R, Sweep; public Vector2d Dir;
            public Seg Carrier => Arc ? new Seg(S, E, Math.Tan(Sweep / 4)) : new Seg(S, E, 0);
        }
        /// <summary>The path offset by d to the right of its direction (to the left where d is negative): lines shifted, arcs
        /// about the same centre, corners joined where the neighbours meet; pieces that turn over drop out. Null if nothing is left.</summary>
        public Path2d Offset(double d)
        {
            List<El> els = new List<El>();
            for (int i = 0; i < NumSegs; i++)
            {
                Seg s = Seg(i);
                if (s.Chord <= 1e-12) continue;
                if (!s.IsArc)
                {
                    Vector2d dir = s.B - s.A, n = new Vector2d(dir.Y, -dir.X) * (d / dir.Length);
                    els.Add(new El { S = s.A + n, E = s.B + n, Dir = dir });
                }
                else
                {
                    Point2d c = s.Center;
                    double r = s.Radius, r2 = r + (s.Sweep > 0 ? d : -d);
                    if (r2 <= 1e-9) continue;
                    els.Add(new El { Arc = true, C = c, R = r2, Sweep = s.Sweep, S = c + (s.A - c) * (r2 / r), E = c + (s.B - c) * (r2 / r) });
                }
            }
            double tol = 1e-9 * Size;
            while (els.Count > 0)
            {
                int m = els.Count;
                // joints: joint k is where element k starts (one point, or two joined by a straight piece where the neighbours do not meet)
                List<Point2d>[] j = new List<Point2d>[m + 1];
                for (int k = 0; k <= m; k++)
                {
                    if (!Closed && k == 0) { j[k] = new List<Point2d> { els[0].S }; continue; }
                    if (!Closed && k == m) { j[k] = new List<Point2d> { els[m - 1].E }; continue; }
                    if (Closed && k == m) { j[k] = j[0]; continue; }
                    El e1 = els[(k - 1 + m) % m], e2 = els[k];
                    if (m == 1 && Closed) { j[k] = new List<Point2d> { e2.S }; continue; }
                    Point2d mid = e1.E + (e2.S - e1.E) * 0.5;
                    if (e1.E.GetDistanceTo(e2.S) <= tol) { j[k] = new List<Point2d> { mid }; continue; }
                    List<Point2d> c = CarrierIntersect(e1.Carrier, e2.Carrier);
                    j[k] = c.Count == 0 ? new List<Point2d> { e1.E, e2.S } : new List<Point2d> { c.OrderBy(p => p.GetDistanceTo(mid)).First() };
                }
                double[] sweeps = new double[m];
                int bad = -1;
                for (int k = 0; k < m && bad < 0; k++)
                {
                    El e = els[k];
                    Point2d a = j[k].Last(), b = j[k + 1].First();
                    if (!e.Arc) { if ((b - a).DotProduct(e.Dir) <= 0) bad = k; continue; }
                    double s = Norm(Math.Atan2(b.Y - e.C.Y, b.X - e.C.X) - Math.Atan2(a.Y - e.C.Y, a.X - e.C.X));
                    if (e.Sweep < 0 && s > 0) s -= 2 * Math.PI;
                    // an arc trimmed past itself would turn the other way round: it drops out
                    if (a.GetDistanceTo(b) <= tol || Math.Abs(Math.Abs(s) - Math.Abs(e.Sweep)) > Math.PI) bad = k;
                    sweeps[k] = s;
                }
                // each piece must keep its distance from the path (else it belongs to a part that has turned over)
                for (int k = 0; k < m && bad < 0; k++)
                {
                    El e = els[k];
                    Point2d a = j[k].Last(), b = j[k + 1].First(), mid;
                    if (!e.Arc) mid = a + (b - a) * 0.5;
                    else { double an = Math.Atan2(a.Y - e.C.Y, a.X - e.C.X) + sweeps[k] / 2; mid = new Point2d(e.C.X + e.R * Math.Cos(an), e.C.Y + e.R * Math.Sin(an)); }
                    double dist;
                    ClosestParam(mid, out dist);
                    if (Math.Abs(dist - Math.Abs(d)) > 1e-6 * Math.Max(1, Math.Abs(d))) bad = k;
                }
                if (bad >= 0) { els.RemoveAt(bad); continue; }
                Path2d res = new Path2d { Closed = Closed };
                for (int k = 0; k < m; k++)
                {
                    if (j[k].Count == 2) { res.Pts.Add(j[k][0]); res.Bulges.Add(0); }
                    res.Pts.Add(j[k].Last()); res.Bulges.Add(els[k].Arc ? Math.Tan(sweeps[k] / 4) : 0);
                }
                if (!Closed) { res.Pts.Add(j[m][0]); res.Bulges.Add(0); }
                return res;
            }
            return null;
        }
    }
}
