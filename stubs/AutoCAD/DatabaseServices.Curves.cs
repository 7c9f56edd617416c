// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): the curves StadtCAD works on (LWPOLYLINE, 2D POLYLINE
// with its vertices, LINE), with their geometry computed for real in their plane (the XY plane at their elevation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum SegmentType { Line = 0, Arc = 1, Coincident = 2, Point = 3, Empty = 4 }
    public enum Poly2dType { SimplePoly = 0, FitCurvePoly = 1, QuadSplinePoly = 2, CubicSplinePoly = 3 }
    public enum Vertex2dType { SimpleVertex = 0, CurveFitVertex = 1, SplineFitVertex = 2, SplineControlVertex = 3 }

    public abstract class Curve : Entity
    {
        /// <summary>The curve's lines and arcs in its plane.</summary>
        internal abstract Path2d Path { get; }
        internal virtual double Z => 0;
        /// <summary>
        /// Points come out at (X, Y, Z) in world coordinates whatever Normal holds, while AutoCAD
        /// maps a polyline's 2D points through the plane of its normal to world coordinates, so the
        /// two agree only where Normal is the Z axis.
        /// </summary>
        internal Point3d P3(Point2d p) { return new Point3d(p.X, p.Y, Z); }
        double Tol => 1e-8 * Path.Size;
        void CheckParam(double p)
        {
            if (p < StartParam - 1e-10 || p > EndParam + 1e-10) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
        }

        public bool Closed => ClosedCore;
        internal virtual bool ClosedCore => Path.Closed;
        public virtual bool IsPeriodic => false;
        public virtual bool IsPlanar => true;
        /// <summary>The enclosed area, without sign; an open curve counts as closed by a straight line.</summary>
        public virtual double Area => Math.Abs(Path.SignedArea);
        public Point3d StartPoint => GetPointAtParameter(StartParam);
        public Point3d EndPoint => GetPointAtParameter(EndParam);
        public virtual double StartParam => 0;
        public virtual double EndParam => Path.EndParam;
        public virtual Point3d GetPointAtParameter(double value) { CheckParam(value); return P3(Path.PointAt(value)); }
        public virtual double GetParameterAtPoint(Point3d point)
        {
            double d, p = Path.ClosestParam(point.Convert2d(), out d);
            if (d > Tol || Math.Abs(point.Z - Z) > Tol) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            return p;
        }
        public virtual double GetDistanceAtParameter(double value) { CheckParam(value); return Path.DistAt(value); }
        public virtual double GetParameterAtDistance(double dist)
        {
            if (dist < -Tol || dist > GetDistanceAtParameter(EndParam) + Tol) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            return Path.ParamAtDist(dist);
        }
        public double GetDistAtPoint(Point3d point) { return GetDistanceAtParameter(GetParameterAtPoint(point)); }
        public Point3d GetPointAtDist(double dist) { return GetPointAtParameter(GetParameterAtDistance(dist)); }
        /// <summary>
        /// The extend argument is ignored here and the point never lies beyond the curve's ends,
        /// unlike AutoCAD, which with extend set projects onto the curve extended past its ends.
        /// </summary>
        public virtual Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            double d;
            return P3(Path.PointAt(Path.ClosestParam(givenPoint.Convert2d(), out d)));
        }
        public virtual Vector3d GetFirstDerivative(double value) { CheckParam(value); Vector2d v = Path.DerivativeAt(value); return new Vector3d(v.X, v.Y, 0); }
        public Vector3d GetFirstDerivative(Point3d point) { return GetFirstDerivative(GetParameterAtPoint(point)); }
        /// <summary>The curve offset by offsetDist to the right of its direction (left where negative), as one new curve of the same
        /// kind, not in the database; empty where nothing is left.</summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            DBObjectCollection res = new DBObjectCollection();
            Path2d p = Path.Offset(offsetDist);
            if (p != null) res.Add(CopyPropertiesTo(FromPath(p)));
            return res;
        }
        internal abstract Curve FromPath(Path2d p);

        internal override List<Point3d> ExtentPoints() { return Path.Extremes().Select(P3).ToList(); }
        internal override List<Path2d> Paths() { return new List<Path2d> { Path }; }
        internal override List<Point3d> SamplePoints() { return Path.Samples(Math.PI / 36).Select(P3).ToList(); }
    }

    public class Polyline : Curve
    {
        internal struct Vtx { public Point2d P; public double Bulge, StartWidth, EndWidth; }
        List<Vtx> _v = new List<Vtx>();
        bool _closed, _plinegen;
        double _constWidth;
        public Polyline() { }
        public Polyline(int vertices) { }
        internal override string DxfName => "LWPOLYLINE";
        internal override string ClassName => "AcDbPolyline";
        internal override void CloneFixup() { _v = new List<Vtx>(_v); }
        internal override Path2d Path => new Path2d(_v.Select(v => v.P), _v.Select(v => v.Bulge), _closed);
        internal override double Z => Elevation;
        internal override Curve FromPath(Path2d p)
        {
            Polyline pl = new Polyline { Elevation = Elevation, Normal = Normal, Closed = p.Closed };
            for (int i = 0; i < p.Pts.Count; i++) pl.AddVertexAt(i, p.Pts[i], p.Bulges[i], 0, 0);
            return pl;
        }

        public new bool Closed { get { return _closed; } set { _closed = value; } }
        internal override bool ClosedCore => _closed;
        public int NumberOfVertices => _v.Count;
        public double Elevation { get; set; }
        public double Thickness { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public bool Plinegen { get { return _plinegen; } set { _plinegen = value; } }
        public double Length => Path.Length;
        public bool HasBulges => _v.Any(v => v.Bulge != 0);
        public bool HasWidth => _v.Any(v => v.StartWidth != 0 || v.EndWidth != 0);
        public bool IsOnlyLines => !HasBulges;
        /// <summary>The width of all segments where they have the same, else 0.</summary>
        public double ConstantWidth
        {
            get { return _v.Count > 0 && _v.All(v => v.StartWidth == _v[0].StartWidth && v.EndWidth == _v[0].StartWidth) ? _v[0].StartWidth : _v.Count == 0 ? _constWidth : 0; }
            set { _constWidth = value; for (int i = 0; i < _v.Count; i++) { Vtx v = _v[i]; v.StartWidth = v.EndWidth = value; _v[i] = v; } }
        }

        void Check(int index, int max) { if (index < 0 || index >= max) throw new Runtime.Exception(ErrorStatus.InvalidIndex, "eInvalidIndex"); }
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            Check(index, _v.Count + 1);
            _v.Insert(index, new Vtx { P = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }
        public void RemoveVertexAt(int index) { Check(index, _v.Count); _v.RemoveAt(index); }
        public Point2d GetPoint2dAt(int index) { Check(index, _v.Count); return _v[index].P; }
        public Point3d GetPoint3dAt(int index) { Check(index, _v.Count); return P3(_v[index].P); }
        public void SetPointAt(int index, Point2d pt) { Check(index, _v.Count); Vtx v = _v[index]; v.P = pt; _v[index] = v; }
        public double GetBulgeAt(int index) { Check(index, _v.Count); return _v[index].Bulge; }
        public void SetBulgeAt(int index, double bulge) { Check(index, _v.Count); Vtx v = _v[index]; v.Bulge = bulge; _v[index] = v; }
        public double GetStartWidthAt(int index) { Check(index, _v.Count); return _v[index].StartWidth; }
        public double GetEndWidthAt(int index) { Check(index, _v.Count); return _v[index].EndWidth; }
        public void SetStartWidthAt(int index, double width) { Check(index, _v.Count); Vtx v = _v[index]; v.StartWidth = width; _v[index] = v; }
        public void SetEndWidthAt(int index, double width) { Check(index, _v.Count); Vtx v = _v[index]; v.EndWidth = width; _v[index] = v; }

        /// <summary>Line, Arc, Coincident (zero length); Point for a single vertex or the last vertex of an open polyline; Empty without vertices.</summary>
        public SegmentType GetSegmentType(int index)
        {
            if (_v.Count == 0) return SegmentType.Empty;
            Check(index, _v.Count);
            Path2d p = Path;
            if (_v.Count == 1 || index >= p.NumSegs) return SegmentType.Point;
            Seg s = p.Seg(index);
            return s.Chord <= Tolerance.Global.EqualPoint ? SegmentType.Coincident : s.IsArc ? SegmentType.Arc : SegmentType.Line;
        }
        Seg SegAt(int index, SegmentType type)
        {
            if (GetSegmentType(index) != type) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            return Path.Seg(index);
        }
        public LineSegment3d GetLineSegmentAt(int index) { Seg s = SegAt(index, SegmentType.Line); return new LineSegment3d(P3(s.A), P3(s.B)); }
        public LineSegment2d GetLineSegment2dAt(int index) { Seg s = SegAt(index, SegmentType.Line); return new LineSegment2d(s.A, s.B); }
        public CircularArc3d GetArcSegmentAt(int index)
        {
            Seg s = SegAt(index, SegmentType.Arc);
            Point3d c = P3(s.Center);
            return new CircularArc3d(c, s.Sweep > 0 ? Vector3d.ZAxis : -Vector3d.ZAxis, P3(s.A) - c, s.Radius, 0, Math.Abs(s.Sweep));
        }
        public CircularArc2d GetArcSegment2dAt(int index)
        {
            Seg s = SegAt(index, SegmentType.Arc);
            return new CircularArc2d(s.Center, s.Radius, 0, Math.Abs(s.Sweep), s.A - s.Center, s.Sweep < 0);
        }

        /// <summary>Takes over a 2D polyline (simple vertices); with transferId it replaces it in the drawing under its ObjectId.</summary>
        public void ConvertFrom(Entity entity, bool transferId)
        {
            Polyline2d src = entity as Polyline2d;
            if (src == null) throw new Runtime.Exception(ErrorStatus.WrongObjectType, "eWrongObjectType");
            entity.CopyPropertiesTo(this);
            _v.Clear();
            foreach (Vertex2d v in src.Vertices) _v.Add(new Vtx { P = new Point2d(v.Position.X, v.Position.Y), Bulge = v.Bulge, StartWidth = v.StartWidth, EndWidth = v.EndWidth });
            _closed = src.Closed; Elevation = src.Elevation; Thickness = src.Thickness; Normal = src.Normal; _plinegen = src.LinetypeGenerationOn;
            _xdata = src._xdata == null ? null : new ResultBuffer(src._xdata.AsArray());
            if (!transferId || src._db == null) return;
            Database db = src._db;
            long h = src._handle;
            foreach (Vertex2d v in src._verts) if (v._db == db) { db._objects.Remove(v._handle); db._order.Remove(v); }
            db._order[db._order.IndexOf(src)] = this;
            db._objects[h] = this;
            _db = db; _handle = h; _owner = src._owner; _xdict = src._xdict; PaperSpace = src.PaperSpace;
            src._db = null; src._handle = 0;
        }

        /// <summary>
        /// Normal is left as it is and the points are flattened back into the XY plane at the new
        /// elevation, whereas AutoCAD turns a polyline's normal with the matrix, so a transform
        /// that tilts the plane gives other geometry here.
        /// </summary>
        public override void TransformBy(Matrix3d m)
        {
            double s = m.Scale2;
            bool mirror = m.Det2 < 0;
            for (int i = 0; i < _v.Count; i++)
            {
                Vtx v = _v[i];
                v.P = new Point3d(v.P.X, v.P.Y, Elevation).TransformBy(m).Convert2d();
                if (mirror) v.Bulge = -v.Bulge;
                v.StartWidth *= s; v.EndWidth *= s;
                _v[i] = v;
            }
            Elevation = new Point3d(0, 0, Elevation).TransformBy(m).Z;
        }
        internal short Flags => (short)((_closed ? 1 : 0) | (_plinegen ? 128 : 0));
        internal override object FilterValue(int code)
        {
            switch (code)
            {
                case 70: return Flags;
                case 90: return _v.Count;
                case 38: return Elevation;
                case 39: return Thickness;
                case 43: return ConstantWidth;
            }
            return base.FilterValue(code);
        }

        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            if (w.R12) { DxfOutR12(w); return; }
            w.Write(100, "AcDbPolyline");
            w.Write(90, _v.Count);
            w.Write(70, Flags);
            bool constant = _v.Count > 0 && _v.All(v => v.StartWidth == _v[0].StartWidth && v.EndWidth == _v[0].StartWidth);
            if (constant) w.Write(43, _v[0].StartWidth);
            if (Elevation != 0) w.Write(38, Elevation);
            if (Thickness != 0) w.Write(39, Thickness);
            foreach (Vtx v in _v)
            {
                w.WritePoint(10, v.P);
                if (!constant) { w.Write(40, v.StartWidth); w.Write(41, v.EndWidth); }
                if (v.Bulge != 0) w.Write(42, v.Bulge);
            }
            if (Normal != Vector3d.ZAxis) w.WritePoint(210, new Point3d(Normal.X, Normal.Y, Normal.Z));
        }
        // Release 12 has no LWPOLYLINE: a POLYLINE whose VERTEXes and SEQEND follow the xdata (DxfOutFollowers)
        void DxfOutR12(DxfWriter w)
        {
            w.Write(66, 1);
            w.WritePoint(10, new Point3d(0, 0, Elevation));
            w.Write(70, Flags);
            if (Thickness != 0) w.Write(39, Thickness);
            if (ConstantWidth != 0) { w.Write(40, ConstantWidth); w.Write(41, ConstantWidth); }
            if (Normal != Vector3d.ZAxis) w.WritePoint(210, new Point3d(Normal.X, Normal.Y, Normal.Z));
        }
        internal override void DxfOutFollowers(DxfWriter w)
        {
            if (!w.R12) return;
            foreach (Vtx v in _v)
            {
                w.Write(0, "VERTEX"); w.Write(8, Layer);
                w.WritePoint(10, new Point3d(v.P.X, v.P.Y, Elevation));
                if (v.StartWidth != 0) w.Write(40, v.StartWidth);
                if (v.EndWidth != 0) w.Write(41, v.EndWidth);
                if (v.Bulge != 0) w.Write(42, v.Bulge);
                w.Write(70, 0);
            }
            w.Write(0, "SEQEND"); w.Write(8, Layer);
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            switch (code)
            {
                case 10: _v.Add(new Vtx { P = r.ReadPoint(value).Convert2d(), StartWidth = _constWidth, EndWidth = _constWidth }); break;
                case 40: case 41: case 42:
                    if (_v.Count == 0) break;
                    Vtx v = _v[_v.Count - 1];
                    double d = DxfReader.ParseDouble(value);
                    if (code == 40) v.StartWidth = d; else if (code == 41) v.EndWidth = d; else v.Bulge = d;
                    _v[_v.Count - 1] = v;
                    break;
                case 43: _constWidth = DxfReader.ParseDouble(value); break;
                case 70: short f = DxfReader.ParseShort(value); _closed = (f & 1) != 0; _plinegen = (f & 128) != 0; break;
                case 38: Elevation = DxfReader.ParseDouble(value); break;
                case 39: Thickness = DxfReader.ParseDouble(value); break;
                case 210: Normal = r.ReadPoint(210, value).GetAsVector(); break;
                case 90: case 91: break;
                default: base.DxfIn(code, value, r); break;
            }
        }
    }

    public abstract class Vertex : Entity { }

    public class Vertex2d : Vertex
    {
        short _flags;
        public Vertex2d() { }
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent)
        {
            Position = position; Bulge = bulge; StartWidth = startWidth; EndWidth = endWidth; Tangent = tangent;
        }
        internal override string DxfName => "VERTEX";
        internal override string ClassName => "AcDb2dVertex";
        public Point3d Position { get; set; }
        public double Bulge { get; set; }
        public double StartWidth { get; set; }
        public double EndWidth { get; set; }
        public double Tangent { get; set; }
        public bool TangentUsed { get { return (_flags & 2) != 0; } set { _flags = (short)(value ? _flags | 2 : _flags & ~2); } }
        public Vertex2dType VertexType => (_flags & 16) != 0 ? Vertex2dType.SplineControlVertex : (_flags & 8) != 0 ? Vertex2dType.SplineFitVertex
            : (_flags & 1) != 0 ? Vertex2dType.CurveFitVertex : Vertex2dType.SimpleVertex;
        internal override List<Point3d> ExtentPoints() { return new List<Point3d> { Position }; }
        public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); }
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            w.Write(100, "AcDbVertex"); w.Write(100, "AcDb2dVertex");
            w.WritePoint(10, Position);
            if (StartWidth != 0) w.Write(40, StartWidth);
            if (EndWidth != 0) w.Write(41, EndWidth);
            if (Bulge != 0) w.Write(42, Bulge);
            w.Write(70, _flags);
            if (TangentUsed) w.Write(50, Tangent * 180 / Math.PI);
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            switch (code)
            {
                case 10: Position = r.ReadPoint(value); break;
                case 40: StartWidth = DxfReader.ParseDouble(value); break;
                case 41: EndWidth = DxfReader.ParseDouble(value); break;
                case 42: Bulge = DxfReader.ParseDouble(value); break;
                case 70: _flags = DxfReader.ParseShort(value); break;
                case 50: Tangent = DxfReader.ParseDouble(value) * Math.PI / 180; break;
                default: base.DxfIn(code, value, r); break;
            }
        }
    }

    /// <summary>A 2D polyline (DXF POLYLINE) owning its Vertex2d objects; enumerating it gives their ObjectIds, or the Vertex2d
    /// objects themselves while the polyline is not in a database (as the offset curves).</summary>
    public class Polyline2d : Curve, IEnumerable
    {
        internal List<Vertex2d> _verts = new List<Vertex2d>();
        short _flags;
        short _curveType;
        internal long _seqend;
        public Polyline2d() { }
        public Polyline2d(Poly2dType type, Point3dCollection vertices, double elevation, bool closed, double startWidth, double endWidth, DoubleCollection bulges)
        {
            PolyType = type; Elevation = elevation; Closed = closed; DefaultStartWidth = startWidth; DefaultEndWidth = endWidth;
            for (int i = 0; i < vertices.Count; i++)
                _verts.Add(new Vertex2d(new Point3d(vertices[i].X, vertices[i].Y, elevation), bulges != null && i < bulges.Count ? bulges[i] : 0, startWidth, endWidth, 0));
        }
        internal override string DxfName => "POLYLINE";
        internal override string ClassName => "AcDb2dPolyline";
        internal IEnumerable<Vertex2d> Vertices => _verts.Where(v => !v.IsErased && v.VertexType != Vertex2dType.SplineControlVertex);
        internal override Path2d Path => new Path2d(Vertices.Select(v => new Point2d(v.Position.X, v.Position.Y)), Vertices.Select(v => v.Bulge), Closed);
        internal override double Z => Elevation;
        internal override Curve FromPath(Path2d p)
        {
            Polyline2d pl = new Polyline2d { Elevation = Elevation, Normal = Normal, Closed = p.Closed };
            for (int i = 0; i < p.Pts.Count; i++) pl._verts.Add(new Vertex2d(new Point3d(p.Pts[i].X, p.Pts[i].Y, Elevation), p.Bulges[i], 0, 0, 0));
            return pl;
        }
        internal override void CloneFixup() { _verts = _verts.Where(v => !v.IsErased).Select(v => (Vertex2d)v.Clone()).ToList(); _seqend = 0; }
        internal override void OnAdded()
        {
            foreach (Vertex2d v in _verts) if (v._db == null) { _db.Add(v, _handle); v.Layer = Layer; }
            if (_seqend == 0) _seqend = _db._nextHandle++;
        }

        public new bool Closed { get { return (_flags & 1) != 0; } set { _flags = (short)(value ? _flags | 1 : _flags & ~1); } }
        internal override bool ClosedCore => Closed;
        public double Elevation { get; set; }
        public double Thickness { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double DefaultStartWidth { get; set; }
        public double DefaultEndWidth { get; set; }
        public double Length => Path.Length;
        public bool LinetypeGenerationOn { get { return (_flags & 128) != 0; } set { _flags = (short)(value ? _flags | 128 : _flags & ~128); } }
        public Poly2dType PolyType
        {
            get { return (_flags & 4) != 0 ? (_curveType == 5 ? Poly2dType.QuadSplinePoly : Poly2dType.CubicSplinePoly) : (_flags & 2) != 0 ? Poly2dType.FitCurvePoly : Poly2dType.SimplePoly; }
            set
            {
                _flags = (short)(_flags & ~6 | (value == Poly2dType.FitCurvePoly ? 2 : value == Poly2dType.SimplePoly ? 0 : 4));
                _curveType = (short)(value == Poly2dType.QuadSplinePoly ? 5 : value == Poly2dType.CubicSplinePoly ? 6 : 0);
            }
        }
        public double ConstantWidth
        {
            get { var v = Vertices.ToList(); return v.Count > 0 && v.All(x => x.StartWidth == v[0].StartWidth && x.EndWidth == v[0].StartWidth) ? v[0].StartWidth : 0; }
            set { foreach (Vertex2d v in _verts) { v.StartWidth = v.EndWidth = value; } DefaultStartWidth = DefaultEndWidth = value; }
        }
        /// <summary>Appends the vertex; in a database it gets its ObjectId there.</summary>
        public ObjectId AppendVertex(Vertex2d vertexToAppend)
        {
            _verts.Add(vertexToAppend);
            if (_db != null && vertexToAppend._db == null) { _db.Add(vertexToAppend, _handle); vertexToAppend.Layer = Layer; }
            return vertexToAppend.ObjectId;
        }
        public IEnumerator GetEnumerator()
        {
            return _db == null ? _verts.Where(v => !v.IsErased).ToList().GetEnumerator() : (IEnumerator)_verts.Where(v => !v.IsErased).Select(v => v.ObjectId).ToList().GetEnumerator();
        }

        /// <summary>
        /// As with Polyline, Normal is not transformed here, unlike AutoCAD.
        /// </summary>
        public override void TransformBy(Matrix3d m)
        {
            bool mirror = m.Det2 < 0;
            foreach (Vertex2d v in _verts) { v.Position = v.Position.TransformBy(m); if (mirror) v.Bulge = -v.Bulge; }
            Elevation = new Point3d(0, 0, Elevation).TransformBy(m).Z;
        }
        internal override object FilterValue(int code)
        {
            switch (code)
            {
                case 70: return _flags;
                case 66: return (short)1;
                case 39: return Thickness;
                case 40: return DefaultStartWidth;
                case 41: return DefaultEndWidth;
            }
            return base.FilterValue(code);
        }
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            w.Write(100, "AcDb2dPolyline");
            w.Write(66, 1);
            w.WritePoint(10, new Point3d(0, 0, Elevation));
            if (Thickness != 0) w.Write(39, Thickness);
            w.Write(70, _flags);
            if (DefaultStartWidth != 0) w.Write(40, DefaultStartWidth);
            if (DefaultEndWidth != 0) w.Write(41, DefaultEndWidth);
            if (_curveType != 0) w.Write(75, _curveType);
            if (Normal != Vector3d.ZAxis) w.WritePoint(210, new Point3d(Normal.X, Normal.Y, Normal.Z));
        }
        internal override void DxfOutFollowers(DxfWriter w)
        {
            foreach (Vertex2d v in _verts.Where(x => !x.IsErased)) { v.Layer = Layer; w.Object(v); }
            w.Write(0, "SEQEND"); w.Write(5, _seqend.ToString("X")); w.Write(330, Handle.ToString()); w.Write(100, "AcDbEntity"); w.Write(8, Layer);
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            switch (code)
            {
                case 10: Elevation = r.ReadPoint(value).Z; break;
                case 39: Thickness = DxfReader.ParseDouble(value); break;
                case 70: _flags = DxfReader.ParseShort(value); break;
                case 40: DefaultStartWidth = DxfReader.ParseDouble(value); break;
                case 41: DefaultEndWidth = DxfReader.ParseDouble(value); break;
                case 75: _curveType = DxfReader.ParseShort(value); break;
                case 210: Normal = r.ReadPoint(210, value).GetAsVector(); break;
                case 66: break;
                default: base.DxfIn(code, value, r); break;
            }
        }
    }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }
        internal override string DxfName => "LINE";
        internal override string ClassName => "AcDbLine";
        public new Point3d StartPoint { get; set; }
        public new Point3d EndPoint { get; set; }
        public double Thickness { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public Vector3d Delta => EndPoint - StartPoint;
        public double Length => Delta.Length;
        public double Angle => Path2d.Norm(Math.Atan2(Delta.Y, Delta.X));
        internal override Path2d Path => new Path2d(new[] { StartPoint.Convert2d(), EndPoint.Convert2d() }, null, false);
        internal override double Z => StartPoint.Z;
        internal override Curve FromPath(Path2d p) { return new Line(new Point3d(p.Pts[0].X, p.Pts[0].Y, StartPoint.Z), new Point3d(p.Pts[1].X, p.Pts[1].Y, EndPoint.Z)); }

        // a line's parameter is the distance from its start, as in AutoCAD
        public override double Area => 0;
        public override double EndParam => Length;
        public override Point3d GetPointAtParameter(double value)
        {
            if (value < -1e-10 || value > Length + 1e-10) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            return Length == 0 ? StartPoint : StartPoint + Delta * (value / Length);
        }
        double Project(Point3d p) { return Length == 0 ? 0 : (p - StartPoint).DotProduct(Delta) / Length; }
        public override double GetParameterAtPoint(Point3d point)
        {
            double t = Project(point);
            if (t < -1e-8 || t > Length + 1e-8 || (StartPoint + Delta.GetNormal() * t).DistanceTo(point) > 1e-8 * Math.Max(1, Length))
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            return Math.Max(0, Math.Min(Length, t));
        }
        public override double GetDistanceAtParameter(double value) { GetPointAtParameter(value); return value; }
        public override double GetParameterAtDistance(double dist) { GetPointAtParameter(dist); return dist; }
        public override Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            double t = Project(givenPoint);
            if (!extend) t = Math.Max(0, Math.Min(Length, t));
            return Length == 0 ? StartPoint : StartPoint + Delta.GetNormal() * t;
        }
        public override Vector3d GetFirstDerivative(double value) { GetPointAtParameter(value); return Delta.GetNormal(); }
        internal override List<Point3d> ExtentPoints() { return new List<Point3d> { StartPoint, EndPoint }; }
        /// <summary>
        /// Normal stays unchanged here, while AutoCAD transforms a line's normal together with its
        /// points.
        /// </summary>
        public override void TransformBy(Matrix3d m) { StartPoint = StartPoint.TransformBy(m); EndPoint = EndPoint.TransformBy(m); }
        internal override object FilterValue(int code)
        {
            if (code == 10) return StartPoint;
            if (code == 11) return EndPoint;
            if (code == 39) return Thickness;
            return base.FilterValue(code);
        }
        internal override void DxfOut(DxfWriter w)
        {
            base.DxfOut(w);
            w.Write(100, "AcDbLine");
            if (Thickness != 0) w.Write(39, Thickness);
            w.WritePoint(10, StartPoint);
            w.WritePoint(11, EndPoint);
            if (Normal != Vector3d.ZAxis) w.WritePoint(210, new Point3d(Normal.X, Normal.Y, Normal.Z));
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            switch (code)
            {
                case 10: StartPoint = r.ReadPoint(value); break;
                case 11: EndPoint = r.ReadPoint(11, value); break;
                case 39: Thickness = DxfReader.ParseDouble(value); break;
                case 210: Normal = r.ReadPoint(210, value).GetAsVector(); break;
                default: base.DxfIn(code, value, r); break;
            }
        }
    }
}
