// Stand-in for the ArcShapeFile library: creates an ESRI shapefile (.shp main file, .shx index, .dbf attribute table)
// and appends one shape with its record per CreateShape(). The headers are kept up to date after every shape.
using System;
using System.Collections.Generic;
using System.IO;

namespace ArcShapeFile
{
    public class ShapeFile
    {
        private const int HeaderSize = 100;
        /// <summary>
        /// The vertices here take no measure, so every M value and each record's M range is written
        /// as this no-data value, and the header's M range as zero; the ArcShapeFile library, by
        /// contrast, lets each vertex carry its own M value.
        /// </summary>
        private const double NoMeasure = -1.0E+39; // shapefile "no data" for M values (less than -10^38)

        private readonly Fields _fields = new Fields();
        private readonly Vertices _vertices = new Vertices();
        private FileStream _shp, _shx;
        private DbfTable _dbf;
        private eShapeType _type;
        private int _records;
        private bool _hasBounds;
        private double _xMin, _yMin, _xMax, _yMax, _zMin, _zMax;

        public ShapeFile() { }

        /// <summary>The attribute fields (columns of the .dbf).</summary>
        public Fields Fields { get { return _fields; } }

        /// <summary>The vertices of the next shape.</summary>
        public Vertices Vertices { get { return _vertices; } }

        /// <summary>
        /// Creates the shapefile fileName (".shp" is added when missing) with its .shx and .dbf.
        /// An existing shapefile is replaced only when overwrite is true; otherwise Open throws an IOException.
        /// </summary>
        public void Open(string fileName, eShapeType shapeType, bool overwrite = false)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("Dateiname fehlt.", nameof(fileName));
            if (!Enum.IsDefined(typeof(eShapeType), shapeType))
                throw new ArgumentOutOfRangeException(nameof(shapeType), shapeType, "Unbekannter Shape-Typ.");
            if (_shp != null)
            {
                Close();
                _fields.List.Clear();
                _vertices.Clear();
            }

            string shpPath = fileName.EndsWith(".shp", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".shp";
            string basePath = shpPath.Substring(0, shpPath.Length - 4);
            bool upper = shpPath.EndsWith(".SHP", StringComparison.Ordinal);
            if (!overwrite && File.Exists(shpPath))
                throw new IOException("Die Datei " + shpPath + " existiert bereits.");

            _type = shapeType;
            _records = 0;
            _hasBounds = false;
            try
            {
                _shp = new FileStream(shpPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                _shx = new FileStream(basePath + (upper ? ".SHX" : ".shx"), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                _dbf = new DbfTable(basePath + (upper ? ".DBF" : ".dbf"), basePath + (upper ? ".DBT" : ".dbt"));
                WriteHeaders();
            }
            catch
            {
                Release();
                throw;
            }
        }

        /// <summary>Writes the field definitions into the .dbf (CreateShape and Close also do it for fields added since).</summary>
        public void WriteFieldDefs()
        {
            CheckOpen();
            _dbf.Define(_fields.List);
        }

        /// <summary>Writes the vertices as the next shape and the fields' values as its record, then clears both.</summary>
        public void CreateShape()
        {
            CheckOpen();
            _dbf.Define(_fields.List);
            byte[] content = BuildShape(_vertices.TakeParts());

            long offset = _shp.Length;
            _shp.Position = offset;
            WriteInt32BE(_shp, _records + 1);
            WriteInt32BE(_shp, content.Length / 2);
            _shp.Write(content, 0, content.Length);

            _shx.Position = HeaderSize + 8L * _records;
            WriteInt32BE(_shx, (int)(offset / 2));
            WriteInt32BE(_shx, content.Length / 2);

            _records++;
            _dbf.AddRecord();
            WriteHeaders();
            _fields.ResetValues();
        }

        /// <summary>Completes and closes the files; vertices not made into a shape are dropped.</summary>
        public void Close()
        {
            if (_shp == null)
                return;
            try
            {
                _dbf.Define(_fields.List);
                WriteHeaders();
            }
            finally
            {
                Release();
                _vertices.Clear();
            }
        }

        private void CheckOpen()
        {
            if (_shp == null)
                throw new InvalidOperationException("Die Shape-Datei ist nicht geöffnet.");
        }

        private void Release()
        {
            if (_shp != null) _shp.Dispose();
            if (_shx != null) _shx.Dispose();
            if (_dbf != null) _dbf.Dispose();
            _shp = _shx = null;
            _dbf = null;
        }

        #region Main file and index

        private bool HasZ
        {
            get
            {
                return _type == eShapeType.shpPointZ || _type == eShapeType.shpPolyLineZ || _type == eShapeType.shpPolygonZ ||
                       _type == eShapeType.shpMultiPointZ || _type == eShapeType.shpMultiPatch;
            }
        }

        private bool HasM
        {
            get
            {
                return HasZ || _type == eShapeType.shpPointM || _type == eShapeType.shpPolyLineM ||
                       _type == eShapeType.shpPolygonM || _type == eShapeType.shpMultiPointM;
            }
        }

        private void WriteHeaders()
        {
            WriteHeader(_shp, _shp.Length < HeaderSize ? HeaderSize : _shp.Length);
            WriteHeader(_shx, HeaderSize + 8L * _records);
            _shp.Flush();
            _shx.Flush();
        }

        private void WriteHeader(FileStream s, long fileLength)
        {
            MemoryStream ms = new MemoryStream(HeaderSize);
            WriteInt32BE(ms, 9994);
            for (int i = 0; i < 5; i++)
                WriteInt32BE(ms, 0);
            WriteInt32BE(ms, (int)(fileLength / 2));
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(1000);
            w.Write((int)_type);
            w.Write(_hasBounds ? _xMin : 0.0);
            w.Write(_hasBounds ? _yMin : 0.0);
            w.Write(_hasBounds ? _xMax : 0.0);
            w.Write(_hasBounds ? _yMax : 0.0);
            w.Write(_hasBounds && HasZ ? _zMin : 0.0);
            w.Write(_hasBounds && HasZ ? _zMax : 0.0);
            w.Write(0.0);
            w.Write(0.0);
            w.Flush();
            s.Position = 0;
            s.Write(ms.ToArray(), 0, HeaderSize);
            if (s.Length < fileLength)
                s.SetLength(fileLength);
        }

        /// <summary>The record content of a shape of the file's type; no vertices (or type Null) give a null shape.</summary>
        private byte[] BuildShape(List<List<Vertex>> parts)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            if (parts.Count == 0 || _type == eShapeType.shpNull)
            {
                w.Write(0);
                w.Flush();
                return ms.ToArray();
            }

            w.Write((int)_type);
            switch (_type)
            {
                case eShapeType.shpPoint:
                case eShapeType.shpPointZ:
                case eShapeType.shpPointM:
                    {
                        Vertex v = parts[0][0];
                        Extend(v);
                        w.Write(v.X);
                        w.Write(v.Y);
                        if (HasZ)
                            w.Write(v.Z);
                        if (HasM)
                            w.Write(NoMeasure);
                        break;
                    }
                case eShapeType.shpMultiPoint:
                case eShapeType.shpMultiPointZ:
                case eShapeType.shpMultiPointM:
                    {
                        List<Vertex> points = new List<Vertex>();
                        parts.ForEach(p => points.AddRange(p));
                        WriteBox(w, points);
                        w.Write(points.Count);
                        WritePoints(w, points);
                        break;
                    }
                default:
                    {
                        bool polygon = _type == eShapeType.shpPolygon || _type == eShapeType.shpPolygonZ || _type == eShapeType.shpPolygonM;
                        if (polygon || _type == eShapeType.shpMultiPatch)
                            parts.ForEach(CloseRing);
                        if (polygon)
                            OrientRings(parts);
                        List<Vertex> points = new List<Vertex>();
                        parts.ForEach(p => points.AddRange(p));
                        WriteBox(w, points);
                        w.Write(parts.Count);
                        w.Write(points.Count);
                        int start = 0;
                        foreach (List<Vertex> p in parts)
                        {
                            w.Write(start);
                            start += p.Count;
                        }
                        if (_type == eShapeType.shpMultiPatch)
                            foreach (List<Vertex> p in parts)
                                w.Write(5); // part type: Ring
                        WritePoints(w, points);
                        break;
                    }
            }
            w.Flush();
            return ms.ToArray();
        }

        private void WriteBox(BinaryWriter w, List<Vertex> points)
        {
            double xMin = double.MaxValue, yMin = double.MaxValue, xMax = double.MinValue, yMax = double.MinValue;
            foreach (Vertex v in points)
            {
                xMin = Math.Min(xMin, v.X); yMin = Math.Min(yMin, v.Y);
                xMax = Math.Max(xMax, v.X); yMax = Math.Max(yMax, v.Y);
                Extend(v);
            }
            w.Write(xMin); w.Write(yMin); w.Write(xMax); w.Write(yMax);
        }

        /// <summary>X and Y of all points, then Z range and values (Z types), then M range and values (no data).</summary>
        private void WritePoints(BinaryWriter w, List<Vertex> points)
        {
            foreach (Vertex v in points)
            {
                w.Write(v.X);
                w.Write(v.Y);
            }
            if (HasZ)
            {
                double zMin = double.MaxValue, zMax = double.MinValue;
                foreach (Vertex v in points)
                {
                    zMin = Math.Min(zMin, v.Z);
                    zMax = Math.Max(zMax, v.Z);
                }
                w.Write(zMin);
                w.Write(zMax);
                foreach (Vertex v in points)
                    w.Write(v.Z);
            }
            if (HasM)
            {
                w.Write(NoMeasure);
                w.Write(NoMeasure);
                for (int i = 0; i < points.Count; i++)
                    w.Write(NoMeasure);
            }
        }

        private void Extend(Vertex v)
        {
            if (!_hasBounds)
            {
                _xMin = _xMax = v.X;
                _yMin = _yMax = v.Y;
                _zMin = _zMax = v.Z;
                _hasBounds = true;
                return;
            }
            _xMin = Math.Min(_xMin, v.X); _xMax = Math.Max(_xMax, v.X);
            _yMin = Math.Min(_yMin, v.Y); _yMax = Math.Max(_yMax, v.Y);
            _zMin = Math.Min(_zMin, v.Z); _zMax = Math.Max(_zMax, v.Z);
        }

        private static void WriteInt32BE(Stream s, int value)
        {
            s.WriteByte((byte)(value >> 24));
            s.WriteByte((byte)(value >> 16));
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        #endregion

        #region Rings

        /// <summary>A ring of three or more vertices ends on its first vertex.</summary>
        private static void CloseRing(List<Vertex> ring)
        {
            if (ring.Count < 3)
                return;
            Vertex a = ring[0], b = ring[ring.Count - 1];
            if (a.X != b.X || a.Y != b.Y || a.Z != b.Z)
                ring.Add(a);
        }

        /// <summary>
        /// Shapefile polygons have their outer rings clockwise and their holes counter-clockwise: a ring that lies
        /// in an odd number of the shape's other rings is a hole (an island), any other ring is an outer ring.
        /// </summary>
        private static void OrientRings(List<List<Vertex>> rings)
        {
            int n = rings.Count;
            double[][] boxes = new double[n][];
            for (int i = 0; i < n; i++)
                boxes[i] = Box(rings[i]);
            bool[] hole = new bool[n];
            for (int i = 0; i < n; i++)
            {
                int depth = 0;
                for (int j = 0; j < n; j++)
                    if (j != i && BoxInBox(boxes[i], boxes[j]) && RingInRing(rings[i], rings[j]))
                        depth++;
                hole[i] = depth % 2 == 1;
            }
            for (int i = 0; i < n; i++)
            {
                double area = SignedArea(rings[i]);
                if ((!hole[i] && area > 0.0) || (hole[i] && area < 0.0))
                    rings[i].Reverse();
            }
        }

        private static double[] Box(List<Vertex> ring)
        {
            double[] b = { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
            foreach (Vertex v in ring)
            {
                b[0] = Math.Min(b[0], v.X); b[1] = Math.Min(b[1], v.Y);
                b[2] = Math.Max(b[2], v.X); b[3] = Math.Max(b[3], v.Y);
            }
            return b;
        }

        private static bool BoxInBox(double[] inner, double[] outer)
        {
            return inner[0] >= outer[0] && inner[1] >= outer[1] && inner[2] <= outer[2] && inner[3] <= outer[3];
        }

        /// <summary>Twice the signed area (positive: counter-clockwise).</summary>
        private static double SignedArea(List<Vertex> ring)
        {
            double a = 0.0;
            for (int i = 0; i < ring.Count; i++)
            {
                Vertex p = ring[i], q = ring[(i + 1) % ring.Count];
                a += p.X * q.Y - q.X * p.Y;
            }
            return a;
        }

        /// <summary>The first vertex of inner that is not on outer's boundary decides whether inner lies in outer.</summary>
        private static bool RingInRing(List<Vertex> inner, List<Vertex> outer)
        {
            double[] b = Box(outer);
            double eps = 1e-9 * Math.Max(1.0, Math.Max(b[2] - b[0], b[3] - b[1]));
            foreach (Vertex v in inner)
            {
                int c = Locate(v, outer, eps);
                if (c != 0)
                    return c > 0;
            }
            return false;
        }

        /// <summary>1 inside, -1 outside, 0 on the boundary of the ring.</summary>
        private static int Locate(Vertex p, List<Vertex> ring, double eps)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                Vertex a = ring[i], b = ring[j];
                double dx = b.X - a.X, dy = b.Y - a.Y, len = Math.Sqrt(dx * dx + dy * dy);
                double cross = (p.X - a.X) * dy - (p.Y - a.Y) * dx;
                if (Math.Abs(cross) <= eps * Math.Max(len, 1.0) &&
                    p.X >= Math.Min(a.X, b.X) - eps && p.X <= Math.Max(a.X, b.X) + eps &&
                    p.Y >= Math.Min(a.Y, b.Y) - eps && p.Y <= Math.Max(a.Y, b.Y) + eps)
                    return 0;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside ? 1 : -1;
        }

        #endregion
    }
}
