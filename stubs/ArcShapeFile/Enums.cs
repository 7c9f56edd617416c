// Stand-in for the ArcShapeFile library: the shape and field types its callers name.
namespace ArcShapeFile
{
    /// <summary>Shape type of a shapefile; the values are the type codes of the ESRI shapefile format.</summary>
    public enum eShapeType
    {
        shpNull = 0,
        shpPoint = 1,
        shpPolyLine = 3,
        shpPolygon = 5,
        shpMultiPoint = 8,
        shpPointZ = 11,
        shpPolyLineZ = 13,
        shpPolygonZ = 15,
        shpMultiPointZ = 18,
        shpPointM = 21,
        shpPolyLineM = 23,
        shpPolygonM = 25,
        shpMultiPointM = 28,
        shpMultiPatch = 31
    }

    /// <summary>Type of an attribute field: dBase C, N, D, L and M.</summary>
    public enum eFieldType
    {
        shpText,
        shpNumeric,
        shpDate,
        shpBoolean,
        shpMemo
    }
}
