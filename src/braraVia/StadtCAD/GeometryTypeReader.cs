/*
 * Converts the numeric type codes 1 to 3, given as text or integer, into GeometryType values and
 * back, and gives German display names for the types.
 */
namespace braraVia.StadtCAD
{
    public static class GeometryTypeReader
    {
        public static GeometryType Get(string strType)
        {
            try
            {
                // Any other input, null included, gives UndefinedOrFolder, so Point is never
                // produced from a code.
                switch (strType)
                {
                    case "1": return GeometryType.Polygon;
                    case "2": return GeometryType.Polyline;
                    case "3": return GeometryType.Block;
                    default: return GeometryType.UndefinedOrFolder;
                }
            }
            catch
            {
                return GeometryType.UndefinedOrFolder;
            }
        }

        public static GeometryType Get(int nType)
        {
            try
            {
                switch (nType)
                {
                    case 1: return GeometryType.Polygon;
                    case 2: return GeometryType.Polyline;
                    case 3: return GeometryType.Block;
                    default: return GeometryType.UndefinedOrFolder;
                }
            }
            catch
            {
                return GeometryType.UndefinedOrFolder;
            }
        }

        public static string DisplayName(GeometryType nType)
        {
            switch (nType)
            {
                case GeometryType.Polygon: return "Fläche";
                case GeometryType.Polyline: return "Linie";
                case GeometryType.Block: return "Symbol";
                case GeometryType.UndefinedOrFolder: return "Ordner";
                case GeometryType.Point: return "Punkt";
                // Combined flag values match no case and give an empty name.
                default: return "";
            }
        }

        public static int ToInt(GeometryType nType)
        {
            switch (nType)
            {
                case GeometryType.Polygon: return 1;
                case GeometryType.Polyline: return 2;
                case GeometryType.Block: return 3;
                // Point is written with the same code as Block, and every other value, folders
                // included, becomes 0.
                case GeometryType.Point: return 3;
                default: return 0;
            }
        }
    }
}
