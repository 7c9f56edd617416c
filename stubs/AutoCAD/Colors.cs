// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Colors): not AutoCAD, only what StadtCAD calls.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, None = 200 }

    public class Color
    {
        Color(ColorMethod method, short index) { ColorMethod = method; ColorIndex = index; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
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
}
