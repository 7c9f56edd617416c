// Stand-in for the ArcShapeFile library: the vertices of the shape being built, in parts (rings or line strings).
using System.Collections.Generic;

namespace ArcShapeFile
{
    internal struct Vertex
    {
        public double X, Y, Z;
        public Vertex(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    /// <summary>The vertices of the next shape; CreateShape() writes and clears them.</summary>
    public class Vertices
    {
        private readonly List<List<Vertex>> _parts = new List<List<Vertex>>();

        internal Vertices() { }

        /// <summary>Adds a vertex to the current part (z is used by the Z types and the MultiPatch only).</summary>
        public void Add(double x, double y, double z = 0.0)
        {
            if (_parts.Count == 0)
                _parts.Add(new List<Vertex>());
            _parts[_parts.Count - 1].Add(new Vertex(x, y, z));
        }

        /// <summary>Starts a new part: the vertices added next form the next ring or line string of the shape.</summary>
        public void NewPart()
        {
            if (_parts.Count > 0 && _parts[_parts.Count - 1].Count > 0)
                _parts.Add(new List<Vertex>());
        }

        /// <summary>The non-empty parts, then the vertices are cleared.</summary>
        internal List<List<Vertex>> TakeParts()
        {
            List<List<Vertex>> parts = _parts.FindAll(p => p.Count > 0);
            _parts.Clear();
            return parts;
        }

        internal void Clear() { _parts.Clear(); }
    }
}
