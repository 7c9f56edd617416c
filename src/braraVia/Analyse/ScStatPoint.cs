/*
 * Wraps an AutoCAD entity as a statistic geometry of point type. The entity is passed unchanged to
 * the ScStatGeometry base.
 */
using braraVia.AutoCAD;
using braraVia.StadtCAD;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.Analyse
{
    //============================================================================
    public class ScStatPoint : ScStatGeometry
    {
        public ScStatPoint(Autodesk.AutoCAD.DatabaseServices.Entity oEnt)
            : base(oEnt)
        {
            _Type = GeometryType.Point;
        }
    }
}
