// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Colors): not AutoCAD, only what StadtCAD calls.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, None = 200 }

    public class Color
    {
        Color(ColorMethod method, short index) { ColorMethod = method; ColorIndex = index; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        /// <summary>
        /// The stub stores only an ACI index, with no RGB value such as AutoCAD's Color keeps, so
        /// colours made ByColor can be told apart only by ColorIndex; this test and GetHashCode go
        /// by that index alone and ignore ColorMethod.
        /// </summary>
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer || ColorIndex == 256;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock || ColorIndex == 0;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public static Color FromColorIndex(ColorMethod method, short index)
        {
            if (index == 256) method = ColorMethod.ByLayer; else if (index == 0) method = ColorMethod.ByBlock;
            return new Color(method, index);
        }
        public static Color FromColorIndex(ColorMethod method, int index) { return FromColorIndex(method, (short)index); }
        public override string ToString() { return IsByLayer ? "BYLAYER" : IsByBlock ? "BYBLOCK" : ColorIndex.ToString(); }
        public override bool Equals(object o) { return o is Color c && c.ColorIndex == ColorIndex; }
        public override int GetHashCode() { return ColorIndex; }
    }

    public enum TransparencyMethod { ByLayer = 0, ByBlock = 1, ByAlpha = 2, ErrorValue = 3 }

    /// <summary>An entity's transparency: alpha 255 is opaque, 0 fully clear.</summary>
    public struct Transparency
    {
        readonly TransparencyMethod _method;
        readonly byte _alpha;
        public Transparency(byte alpha) { _method = TransparencyMethod.ByAlpha; _alpha = alpha; }
        public Transparency(TransparencyMethod method) { _method = method; _alpha = 255; }
        public byte Alpha => _alpha;
        public bool IsByAlpha => _method == TransparencyMethod.ByAlpha;
        public bool IsByLayer => _method == TransparencyMethod.ByLayer;
        public bool IsByBlock => _method == TransparencyMethod.ByBlock;
        public bool IsClear => IsByAlpha && _alpha == 0;
        public bool IsSolid => IsByAlpha && _alpha == 255;
        public override string ToString() { return IsByAlpha ? _alpha.ToString() : _method.ToString(); }
        public static bool operator ==(Transparency a, Transparency b) { return a._method == b._method && a._alpha == b._alpha; }
        public static bool operator !=(Transparency a, Transparency b) { return !(a == b); }
        public override bool Equals(object o) { return o is Transparency t && t == this; }
        public override int GetHashCode() { return (int)_method * 256 + _alpha; }
        // DXF group 440
        internal int ToDxf() { return IsByAlpha ? 0x02000000 | _alpha : IsByBlock ? 0x01000000 : 0; }
        internal static Transparency FromDxf(int v) { return (v & 0x02000000) != 0 ? new Transparency((byte)(v & 0xFF)) : new Transparency((v & 0x01000000) != 0 ? TransparencyMethod.ByBlock : TransparencyMethod.ByLayer); }
    }
}
