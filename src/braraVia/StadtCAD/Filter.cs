using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.StadtCAD
{
    /// <summary>
    /// Selection filter lists for entities that carry extended data registered under the
    /// application name "StadtCAD_NT"; the XDataStart entry followed by that name is what requires
    /// it. Each property builds a new array on every access, so a caller can change the array it
    /// gets without affecting later callers. Entry order matters: an "&amp;=" operator applies only
    /// to the entry right after it, and every "&lt;OR", "&lt;AND" and "&lt;NOT" needs its matching
    /// closing entry. The LayoutName "Model" entry limits matches to model space. In
    /// AllScPolygonsOfModelspace, the Int16 entries test the polyline flag bits. A POLYLINE is kept
    /// only if none of the bits 8, 16, 32 and 64 is set. The final "&amp;=" 1 sits outside the OR,
    /// so both LWPOLYLINE and POLYLINE must have the closed bit set. For example, flags 1 passes,
    /// flags 0 fails as open, and flags 9 (1 + 8) fails on bit 8.
    /// </summary>
    public static class Filter
    {
        /// <summary>
        /// Gets the typed values for all Sc objects.
        /// </summary>
        /// <value>
        /// The typed values to select all sc objects
        /// </value>
        public static TypedValue[] AllScObj => new TypedValue[] { new TypedValue((int)DxfCode.XDataStart), 
                                                              new TypedValue((int)DxfCode.ExtendedDataRegAppName, "StadtCAD_NT") };

        /// <summary>
        /// Gets the typed values for all Sc obj of model space.
        /// </summary>
        /// <value>
        /// The typed values to select all sc objects in modelspace
        /// </value>
        public static TypedValue[] AllScObjOfModelSpace => new TypedValue[] {   new TypedValue((int)DxfCode.LayoutName, "Model"),
                                                                          new TypedValue((int)DxfCode.XDataStart), 
                                                                          new TypedValue((int)DxfCode.ExtendedDataRegAppName, "StadtCAD_NT") };

        /// <summary>
        /// Gets the typed values for all sc blocks.
        /// </summary>
        /// <value>
        /// The typed values to select all sc objects of type block
        /// </value>
        public static TypedValue[] AllScBlocks => new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT"), new TypedValue((int)DxfCode.XDataStart), new TypedValue((int)DxfCode.ExtendedDataRegAppName, "StadtCAD_NT") };

        /// <summary>
        /// Gets the typed values for all sc points.
        /// </summary>
        /// <value>
        /// The typed values to select all sc objects of type block and point
        /// </value>
        public static TypedValue[] AllScPoints => new TypedValue[] { new TypedValue((int)DxfCode.Operator, "<OR"),
                                                               new TypedValue((int)DxfCode.Start, "INSERT"),
                                                               new TypedValue((int)DxfCode.Start, "POINT"),
                                                               new TypedValue((int)DxfCode.Operator, "OR>"),
                                                               new TypedValue((int)DxfCode.XDataStart), 
                                                               new TypedValue((int)DxfCode.ExtendedDataRegAppName, "StadtCAD_NT") };


        /// <summary>
        /// Gets the typed values for all polygons of modelspace.
        /// </summary>
        /// <value>
        /// The typed values to select all closed sc polylines of modelspace
        /// </value>
        public static TypedValue[] AllScPolygonsOfModelspace => new TypedValue[] { new TypedValue((int)DxfCode.LayoutName, "Model"),
                                                                             new TypedValue((int)DxfCode.Operator, "<OR") , 
                                                                             new TypedValue((int)DxfCode.Start, "LWPOLYLINE") , 
                                                                             new TypedValue((int)DxfCode.Operator, "<AND") , 
                                                                             new TypedValue((int)DxfCode.Start, "POLYLINE") ,     
                                                                             new TypedValue((int)DxfCode.Operator, "<NOT") , 
                                                                             new TypedValue((int)DxfCode.Operator, "&=") ,
                                                                             new TypedValue((int)DxfCode.Int16, 8) , 
                                                                             new TypedValue((int)DxfCode.Operator, "NOT>") ,
                                                                             new TypedValue((int)DxfCode.Operator, "<NOT") ,
                                                                             new TypedValue((int)DxfCode.Operator, "&=") ,
                                                                             new TypedValue((int)DxfCode.Int16, 16) , 
                                                                             new TypedValue((int)DxfCode.Operator, "NOT>") ,
                                                                             new TypedValue((int)DxfCode.Operator, "<NOT") ,
                                                                             new TypedValue((int)DxfCode.Operator, "&=") ,
                                                                             new TypedValue((int)DxfCode.Int16, 32) , 
                                                                             new TypedValue((int)DxfCode.Operator, "NOT>") ,
                                                                             new TypedValue((int)DxfCode.Operator, "<NOT") ,
                                                                             new TypedValue((int)DxfCode.Operator, "&=") ,
                                                                             new TypedValue((int)DxfCode.Int16, 64) , 
                                                                             new TypedValue((int)DxfCode.Operator, "NOT>") ,
                                                                             new TypedValue((int)DxfCode.Operator, "AND>") , 
                                                                             new TypedValue((int)DxfCode.Operator, "OR>") ,  
                                                                             new TypedValue((int)DxfCode.Operator, "&=") ,
                                                                             new TypedValue((int)DxfCode.Int16, 1) , 
                                                                             new TypedValue((int)DxfCode.XDataStart), 
                                                                             new TypedValue((int)DxfCode.ExtendedDataRegAppName, "StadtCAD_NT") };
    }
}
