// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what StadtCAD calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public class Tolerance
    {
        public Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
        public double EqualVector { get; }
        public double EqualPoint { get; }
        public static Tolerance Global { get; set; } = new Tolerance(1e-12, 1e-10);
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public double DistanceTo(Point3d p) { return (p - this).Length; }
        public bool IsEqualTo(Point3d p) { return IsEqualTo(p, Tolerance.Global); }
        public bool IsEqualTo(Point3d p, Tolerance tol) { return DistanceTo(p) <= tol.EqualPoint; }
        public Point2d Convert2d() { return new Point2d(X, Y); }
        /// <summary>
        /// This stub ignores the plane's Normal: it only subtracts PointOnPlane and keeps X and Y.
        /// AutoCAD instead expresses the point in the plane's own coordinate system, so results
        /// differ for any plane that is not parallel to XY.
        /// </summary>
        public Point2d Convert2d(Plane plane) { Vector3d v = this - plane.PointOnPlane; return new Point2d(v.X, v.Y); }
        public double[] ToArray() { return new[] { X, Y, Z }; }
        public Point3d Add(Vector3d v) { return this + v; }
        public Point3d Subtract(Vector3d v) { return this - v; }
        public Vector3d GetVectorTo(Point3d p) { return p - this; }
        public Vector3d GetAsVector() { return new Vector3d(X, Y, Z); }
        public Point3d TransformBy(Matrix3d m) { return m.Apply(this); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3d operator +(Point3d a, Vector3d v) { return new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z); }
        public static Point3d operator -(Point3d a, Vector3d v) { return new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z); }
        public static bool operator ==(Point3d a, Point3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point3d p && p == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Point2d Origin => new Point2d(0, 0);
        public double this[int i] => i == 0 ? X : Y;
        public double DistanceTo(Point2d p) { return (p - this).Length; }
        public double GetDistanceTo(Point2d p) { return (p - this).Length; }
        public Vector2d GetVectorTo(Point2d p) { return p - this; }
        public bool IsEqualTo(Point2d p) { return DistanceTo(p) <= Tolerance.Global.EqualPoint; }
        public bool IsEqualTo(Point2d p, Tolerance tol) { return DistanceTo(p) <= tol.EqualPoint; }
        public double[] ToArray() { return new[] { X, Y }; }
        public static Vector2d operator -(Point2d a, Point2d b) { return new Vector2d(a.X - b.X, a.Y - b.Y); }
        public static Point2d operator +(Point2d a, Vector2d v) { return new Point2d(a.X + v.X, a.Y + v.Y); }
        public static Point2d operator -(Point2d a, Vector2d v) { return new Point2d(a.X - v.X, a.Y - v.Y); }
        public static bool operator ==(Point2d a, Point2d b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point2d a, Point2d b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point2d p && p == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 7; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y); }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public bool IsZeroLength() { return Length <= Tolerance.Global.EqualVector; }
        public Vector3d GetNormal() { double l = Length; return l == 0 ? this : new Vector3d(X / l, Y / l, Z / l); }
        public Vector3d Negate() { return -this; }
        public double DotProduct(Vector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
        public double GetAngleTo(Vector3d v) { return Math.Acos(Math.Max(-1, Math.Min(1, GetNormal().DotProduct(v.GetNormal())))); }
        public bool IsEqualTo(Vector3d v) { return (this - v).Length <= Tolerance.Global.EqualVector; }
        public Vector3d TransformBy(Matrix3d m) { return m.Apply(new Point3d(X, Y, Z)) - m.Apply(Point3d.Origin); }
        public static Vector3d operator *(Vector3d v, double f) { return new Vector3d(v.X * f, v.Y * f, v.Z * f); }
        public static Vector3d operator *(double f, Vector3d v) { return v * f; }
        public static Vector3d operator /(Vector3d v, double f) { return new Vector3d(v.X / f, v.Y / f, v.Z / f); }
        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.X, -a.Y, -a.Z); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3d v && v == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public double Angle { get { double a = Math.Atan2(Y, X); return a < 0 ? a + 2 * Math.PI : a; } }
        public static Vector2d XAxis => new Vector2d(1, 0);
        public static Vector2d YAxis => new Vector2d(0, 1);
        public Vector2d GetNormal() { double l = Length; return l == 0 ? this : new Vector2d(X / l, Y / l); }
        public Vector2d GetPerpendicularVector() { return new Vector2d(-Y, X); }
        public double DotProduct(Vector2d v) { return X * v.X + Y * v.Y; }
        public double GetAngleTo(Vector2d v) { return Math.Acos(Math.Max(-1, Math.Min(1, GetNormal().DotProduct(v.GetNormal())))); }
        public static Vector2d operator *(Vector2d v, double f) { return new Vector2d(v.X * f, v.Y * f); }
        public static Vector2d operator *(double f, Vector2d v) { return v * f; }
        public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.X + b.X, a.Y + b.Y); }
        public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.X - b.X, a.Y - b.Y); }
        public static Vector2d operator -(Vector2d a) { return new Vector2d(-a.X, -a.Y); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y); }
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
    }

    public class Plane
    {
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }
        public Plane(Point3d origin, Vector3d normal) { PointOnPlane = origin; Normal = normal.GetNormal(); }
        public Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
    }

    /// <summary>A 4x4 transformation, row-major as AutoCAD's.</summary>
    public struct Matrix3d
    {
        readonly double[] _m;
        Matrix3d(double[] m) { _m = m; }
        double[] M => _m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        public double this[int row, int column] => M[row * 4 + column];
        public static Matrix3d Identity => new Matrix3d(null);
        public static Matrix3d Displacement(Vector3d v) { return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 }); }
        public static Matrix3d Scaling(double f, Point3d center) { return Scaling(new Scale3d(f), center); }
        internal static Matrix3d Scaling(Scale3d s, Point3d c)
        {
            return new Matrix3d(new double[] { s.X, 0, 0, c.X * (1 - s.X), 0, s.Y, 0, c.Y * (1 - s.Y), 0, 0, s.Z, c.Z * (1 - s.Z), 0, 0, 0, 1 });
        }
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double[] r = { t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y,
                           t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X,
                           t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c };
            double[] m = new double[16];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) m[i * 4 + j] = r[i * 3 + j];
                m[i * 4 + 3] = center[i] - (r[i * 3] * center.X + r[i * 3 + 1] * center.Y + r[i * 3 + 2] * center.Z);
            }
            m[15] = 1;
            return new Matrix3d(m);
        }
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.M, y = b.M, m = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) m[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new Matrix3d(m);
        }
        public Matrix3d PreMultiplyBy(Matrix3d left) { return left * this; }
        public Matrix3d PostMultiplyBy(Matrix3d right) { return this * right; }
        public Matrix3d Inverse()
        {
            // affine inverse: the 3x3 part inverted, the translation moved back
            double[] m = M;
            double a = m[0], b = m[1], c = m[2], d = m[4], e = m[5], f = m[6], g = m[8], h = m[9], k = m[10];
            double det = a * (e * k - f * h) - b * (d * k - f * g) + c * (d * h - e * g);
            double[] r = { (e * k - f * h) / det, (c * h - b * k) / det, (b * f - c * e) / det,
                           (f * g - d * k) / det, (a * k - c * g) / det, (c * d - a * f) / det,
                           (d * h - e * g) / det, (b * g - a * h) / det, (a * e - b * d) / det };
            double[] n = new double[16];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) n[i * 4 + j] = r[i * 3 + j];
                n[i * 4 + 3] = -(r[i * 3] * m[3] + r[i * 3 + 1] * m[7] + r[i * 3 + 2] * m[11]);
            }
            n[15] = 1;
            return new Matrix3d(n);
        }
        internal Point3d Apply(Point3d p)
        {
            double[] m = M;
            return new Point3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3], m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7], m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }
        // the planar part as entities in the XY plane take it: rotation angle, uniform scale, mirrored
        internal double Det2 { get { double[] m = M; return m[0] * m[5] - m[1] * m[4]; } }
        internal double Scale2 => Math.Sqrt(Math.Abs(Det2));
        internal double Angle2 { get { double[] m = M; return Math.Atan2(m[4], m[0]); } }
        public override string ToString() { return "(" + string.Join(",", M.Select(v => v.ToString(CultureInfo.InvariantCulture))) + ")"; }
    }

    public class LineSegment3d
    {
        public LineSegment3d(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
        public Point3d MidPoint => StartPoint + (EndPoint - StartPoint) * 0.5;
        public double Length => StartPoint.DistanceTo(EndPoint);
        public Vector3d Direction => (EndPoint - StartPoint).GetNormal();
        public override string ToString() { return StartPoint + "-" + EndPoint; }
    }

    public class LineSegment2d
    {
        public LineSegment2d(Point2d start, Point2d end) { StartPoint = start; EndPoint = end; }
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public Point2d MidPoint => StartPoint + (EndPoint - StartPoint) * 0.5;
        public double Length => StartPoint.GetDistanceTo(EndPoint);
        public Vector2d Direction => (EndPoint - StartPoint).GetNormal();
        public override string ToString() { return StartPoint + "-" + EndPoint; }
    }

    /// <summary>An arc turning counterclockwise about Normal from StartAngle to EndAngle, angles taken from ReferenceVector.</summary>
    public class CircularArc3d
    {
        public CircularArc3d(Point3d center, Vector3d normal, Vector3d referenceVector, double radius, double startAngle, double endAngle)
        {
            Center = center; Normal = normal.GetNormal(); ReferenceVector = referenceVector.GetNormal(); Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        }
        public Point3d Center { get; }
        public Vector3d Normal { get; }
        public Vector3d ReferenceVector { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
        Point3d At(double a)
        {
            Vector3d y = Normal.CrossProduct(ReferenceVector);
            return Center + ReferenceVector * (Radius * Math.Cos(a)) + y * (Radius * Math.Sin(a));
        }
        public Point3d StartPoint => At(StartAngle);
        public Point3d EndPoint => At(EndAngle);
        /// <summary>
        /// The tolerance argument is ignored here. The length is simply Radius times the parameter
        /// span, so radius 2 from 0 to π/2 gives π, with no check that the parameters lie on the
        /// arc.
        /// </summary>
        public double GetLength(double fromParameter, double toParameter, double tolerance) { return Radius * Math.Abs(toParameter - fromParameter); }
        public override string ToString() { return "Arc " + Center + " r=" + Radius.ToString(CultureInfo.InvariantCulture); }
    }

    /// <summary>An arc from StartAngle to EndAngle (counterclockwise, or clockwise if IsClockWise), angles taken from ReferenceVector.</summary>
    public class CircularArc2d
    {
        public CircularArc2d(Point2d center, double radius, double startAngle, double endAngle, Vector2d referenceVector, bool isClockWise)
        {
            Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; ReferenceVector = referenceVector.GetNormal(); IsClockWise = isClockWise;
        }
        public Point2d Center { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
        public Vector2d ReferenceVector { get; }
        public bool IsClockWise { get; }
        Point2d At(double a)
        {
            double r = ReferenceVector.Angle + (IsClockWise ? -a : a);
            return new Point2d(Center.X + Radius * Math.Cos(r), Center.Y + Radius * Math.Sin(r));
        }
        public Point2d StartPoint => At(StartAngle);
        public Point2d EndPoint => At(EndAngle);
        public double GetLength(double fromParameter, double toParameter) { return Radius * Math.Abs(toParameter - fromParameter); }
        public override string ToString() { return "Arc " + Center + " r=" + Radius.ToString(CultureInfo.InvariantCulture); }
    }

    public class Point3dCollection : IList<Point3d>
    {
        readonly List<Point3d> _l = new List<Point3d>();
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { _l.AddRange(points); }
        public int Count => _l.Count;
        public Point3d this[int i] { get { return _l[i]; } set { _l[i] = value; } }
        public int Add(Point3d p) { _l.Add(p); return _l.Count - 1; }
        public void Insert(int i, Point3d p) { _l.Insert(i, p); }
        public bool Contains(Point3d p) { return _l.Contains(p); }
        public int IndexOf(Point3d p) { return _l.IndexOf(p); }
        public bool Remove(Point3d p) { return _l.Remove(p); }
        public void RemoveAt(int i) { _l.RemoveAt(i); }
        public void Clear() { _l.Clear(); }
        public void CopyTo(Point3d[] a, int i) { _l.CopyTo(a, i); }
        /// <summary>
        /// The body is empty in this stub because the points live only in a managed list. AutoCAD's
        /// Point3dCollection wraps native memory that Dispose frees.
        /// </summary>
        public void Dispose() { }
        public IEnumerator<Point3d> GetEnumerator() { return _l.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        void ICollection<Point3d>.Add(Point3d p) { _l.Add(p); }
        bool ICollection<Point3d>.IsReadOnly => false;
    }

    public class Point2dCollection : IList<Point2d>
    {
        readonly List<Point2d> _l = new List<Point2d>();
        public Point2dCollection() { }
        public Point2dCollection(Point2d[] points) { _l.AddRange(points); }
        public int Count => _l.Count;
        public Point2d this[int i] { get { return _l[i]; } set { _l[i] = value; } }
        public int Add(Point2d p) { _l.Add(p); return _l.Count - 1; }
        public void Insert(int i, Point2d p) { _l.Insert(i, p); }
        public bool Contains(Point2d p) { return _l.Contains(p); }
        public int IndexOf(Point2d p) { return _l.IndexOf(p); }
        public bool Remove(Point2d p) { return _l.Remove(p); }
        public void RemoveAt(int i) { _l.RemoveAt(i); }
        public void Clear() { _l.Clear(); }
        public void CopyTo(Point2d[] a, int i) { _l.CopyTo(a, i); }
        /// <summary>
        /// The body is empty in this stub, whose points live only in a managed list, while
        /// AutoCAD's collection is a disposable wrapper over native memory.
        /// </summary>
        public void Dispose() { }
        public IEnumerator<Point2d> GetEnumerator() { return _l.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        void ICollection<Point2d>.Add(Point2d p) { _l.Add(p); }
        bool ICollection<Point2d>.IsReadOnly => false;
    }

    public class IntegerCollection : IList<int>
    {
        readonly List<int> _l = new List<int>();
        public IntegerCollection() { }
        public IntegerCollection(int[] values) { _l.AddRange(values); }
        public int Count => _l.Count;
        public int this[int i] { get { return _l[i]; } set { _l[i] = value; } }
        public int Add(int v) { _l.Add(v); return _l.Count - 1; }
        public void Insert(int i, int v) { _l.Insert(i, v); }
        public bool Contains(int v) { return _l.Contains(v); }
        public int IndexOf(int v) { return _l.IndexOf(v); }
        public bool Remove(int v) { return _l.Remove(v); }
        public void RemoveAt(int i) { _l.RemoveAt(i); }
        public void Clear() { _l.Clear(); }
        public void CopyTo(int[] a, int i) { _l.CopyTo(a, i); }
        /// <summary>
        /// The body is empty in this stub, whose values live only in a managed list, while
        /// AutoCAD's collection is a disposable wrapper over native memory.
        /// </summary>
        public void Dispose() { }
        public IEnumerator<int> GetEnumerator() { return _l.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        void ICollection<int>.Add(int v) { _l.Add(v); }
        bool ICollection<int>.IsReadOnly => false;
    }

    public class DoubleCollection : IList<double>
    {
        readonly List<double> _l = new List<double>();
        public DoubleCollection() { }
        public DoubleCollection(double[] values) { _l.AddRange(values); }
        public int Count => _l.Count;
        public double this[int i] { get { return _l[i]; } set { _l[i] = value; } }
        public int Add(double v) { _l.Add(v); return _l.Count - 1; }
        public void Insert(int i, double v) { _l.Insert(i, v); }
        public bool Contains(double v) { return _l.Contains(v); }
        public int IndexOf(double v) { return _l.IndexOf(v); }
        public bool Remove(double v) { return _l.Remove(v); }
        public void RemoveAt(int i) { _l.RemoveAt(i); }
        public void Clear() { _l.Clear(); }
        public void CopyTo(double[] a, int i) { _l.CopyTo(a, i); }
        /// <summary>
        /// The body is empty in this stub, whose values live only in a managed list, while
        /// AutoCAD's collection is a disposable wrapper over native memory.
        /// </summary>
        public void Dispose() { }
        public IEnumerator<double> GetEnumerator() { return _l.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        void ICollection<double>.Add(double v) { _l.Add(v); }
        bool ICollection<double>.IsReadOnly => false;
    }
}
