/*
 * Wraps one AutoCAD entity for the statistics analysis by pairing a definition object built from
 * the entity with a geometry wrapper whose concrete class the constructor picks from the entity
 * kind and that definition. Nearly every property first checks the geometry's Type or exact
 * runtime class, then casts to the polygon, polyline or block wrapper, and falls back to 0, an
 * empty string, false or (for validity checks) true when the check fails. Boolean flags classify
 * polygons by their OvlType code and by size, length and vertex limits, while the Text properties
 * format the same values as display strings. All of them read Geometry and ScInfo on each call, so
 * replacing Geometry through its setter changes every result at once.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.StadtCAD;

namespace braraVia.Analyse
{
    public class ScStatisticObj
    {
        /// <summary>
        /// Set by both constructors; the public setter lets callers swap it, and the derived
        /// properties read it on each call.
        /// </summary>
        private ScStatGeometry _Geometry = null;
        /// <summary>
        /// Gets or sets the Geometry.
        /// </summary>
        public ScStatGeometry Geometry
        {
            get { return _Geometry; }
            set { _Geometry = value; }
        }

        /// <summary>
        /// Read-only after construction; holds the expected geometry (GeomDef, HasSymb, IsValid),
        /// which is compared against the actual geometry throughout.
        /// </summary>
        private ScStatisticObjDef _ScInfo = null;
        /// <summary>
        /// Gets the ScInfo.
        /// </summary>
        public ScStatisticObjDef ScInfo
        {
            get { return _ScInfo; }
        }

        public bool ReadyForIslands
        {
            get
            {
                // The && order matters: the ScStatPolygon cast runs only after IsPolygon has
                // confirmed that both definition and geometry are polygons, and the layout must
                // equal "Model" exactly, as an ordinal string comparison.
                return (_Geometry.Layout == "Model" && this.IsPolygon && ((ScStatPolygon)this.Geometry).Area > 0);
            }
        }

        /// <summary>
        /// Gets Area.
        /// </summary>
        public double Area
        {
            get
            {
                // Area is reported only when definition and actual geometry agree on Polygon; a
                // closed polyline under a Polyline definition, or a polygon geometry under another
                // definition, yields 0.
                if (_ScInfo.GeomDef == GeometryType.Polygon && _Geometry.Type == GeometryType.Polygon) return ((ScStatPolygon)_Geometry).Area;
                else return 0;
            }
        }

        /// <summary>
        /// Gets AreaReal.
        /// </summary>
        public double AreaReal
        {
            get
            {
                // Same agreement rule as Area; IsNegativeArea tests this value for a sign below
                // zero.
                if (_ScInfo.GeomDef == GeometryType.Polygon && _Geometry.Type == GeometryType.Polygon) return ((ScStatPolygon)_Geometry).AreaReal;
                else return 0;
            }
        }

        /// <summary>
        /// Gets HasIdenticWithoutOverlay.
        /// </summary>
        public bool HasIdenticWithoutOverlay
        {
            get
            {
                bool bResult = false;
                if (this.Geometry.Type == GeometryType.Polygon)
                {
                    ScStatPolygon oPoly = this.Geometry as ScStatPolygon;
                    // True only with at least one identical polygon and an OvlType of 0 or 2; for
                    // example NumberOfIdentical 3 with OvlType 1 gives false.
                    if (oPoly.NumberOfIdentical > 0) bResult = oPoly.OvlType == 0 || oPoly.OvlType == 2;
                }
                return bResult;
            }
        }

        /// <summary>
        /// Gets HasPolygonErrors.
        /// </summary>
        public bool HasPolygonErrors
        {
            get
            {
                return (this.Geometry.Type == GeometryType.Polygon && (this.Geometry as ScStatPolygon).NumberOfErrors > 0);
            }
        }

        /// <summary>
        /// Gets IsClosedPolyline.
        /// </summary>
        public bool IsClosedPolyline
        {
            get
            {
                // Needs a Polyline definition and a closed polyline wrapper; the constructor
                // builds a polyline wrapper for a closed curve whenever the definition is not
                // Polygon.
                return (_ScInfo.GeomDef == GeometryType.Polyline && _Geometry.Type == GeometryType.Polyline && ((ScStatPolyline)_Geometry).Closed);
            }
        }

        /// <summary>
        /// Gets IsExclude.
        /// </summary>
        public bool IsExclude
        {
            get
            {
                if (this.Geometry.Type == GeometryType.Polygon)
                {
                    int iVal = ((ScStatPolygon)this.Geometry).OvlType;
                    // OvlType 2 or 3 counts as exclude; 2 also satisfies IsSubtractFromIsland and
                    // IsSubtractFromOverlay, so these flags overlap.
                    return (iVal == 2 || iVal == 3);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets IsIsland.
        /// </summary>
        public bool IsIsland
        {
            get
            {
                if ((this.Geometry.Type == GeometryType.Polygon))
                {
                    int iVal = ((ScStatPolygon)this.Geometry).OvlType;
                    // OvlType -1 or 1 counts as island; 1 is also IsOverlay and -1 is also
                    // IsSubtractFromIsland.
                    return (iVal == -1 || iVal == 1);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets IsNegativeArea.
        /// </summary>
        public bool IsNegativeArea
        {
            get
            {
                return (AreaReal < 0);
            }
        }

        /// <summary>
        /// Gets IsOverlay.
        /// </summary>
        public bool IsOverlay
        {
            get
            {
                if ((this.Geometry.Type == GeometryType.Polygon)) return ((ScStatPolygon)this.Geometry).OvlType == 1;
                else return false;
            }
        }

        /// <summary>
        /// Gets IsOpenPolygon.
        /// </summary>
        public bool IsOpenPolygon
        {
            get
            {
                // The constructor builds a polygon wrapper only for closed curves, so a polyline
                // wrapper under a Polygon definition marks a curve that was not closed.
                return (this.Geometry.Type == GeometryType.Polyline && this.ScInfo.GeomDef == GeometryType.Polygon);
            }
        }

        /// <summary>
        /// Gets IsPolygon.
        /// </summary>
        public bool IsPolygon
        {
            get
            {
                // Stricter than the Type checks elsewhere because it also demands a valid
                // definition; ReadyForIslands depends on it.
                return this.ScInfo.IsValid && (this.ScInfo.GeomDef == GeometryType.Polygon && this.Geometry.Type == GeometryType.Polygon);
            }
        }

        /// <summary>
        /// Gets IsSubtractFromIsland.
        /// </summary>
        public bool IsSubtractFromIsland
        {
            get
            {
                if ((this.Geometry.Type == GeometryType.Polygon))
                {
                    int iVal = ((ScStatPolygon)this.Geometry).OvlType;
                    // OvlType -1, 0 or 2 qualifies; 1 and 3 do not.
                    return (iVal == -1 || iVal == 0 || iVal == 2);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets IsSubtractFromOverlay.
        /// </summary>
        public bool IsSubtractFromOverlay
        {
            get
            {
                // Any OvlType of 1 or higher, so 1, 2 and 3 all qualify.
                if ((this.Geometry.Type == GeometryType.Polygon)) return ((ScStatPolygon)this.Geometry).OvlType >= 1;
                else return false;
            }
        }

        /// <summary>
        /// Gets IsTooShort.
        /// </summary>
        public bool IsTooShort
        {
            get
            {
                // The threshold is one drawing unit, e.g. a polyline of length 0.8 is too short
                // and one of 1.0 is not; Length reports 0 for wrappers that are not exactly
                // ScStatPolygon or ScStatPolyline, so such geometry also counts as too short.
                return ((this.Geometry.Type == GeometryType.Polygon || _Geometry.Type == GeometryType.Polyline) && Length < 1);
            }
        }

        /// <summary>
        /// Gets IsTooSmall.
        /// </summary>
        public bool IsTooSmall
        {
            get
            {
                // Uses Area, which is 0 unless the definition is also Polygon, so a polygon
                // geometry under another definition always counts as too small.
                return (this.Geometry.Type == GeometryType.Polygon && Area < 1);
            }
        }

        /// <summary>
        /// Gets IsTwoVertexPolygon.
        /// </summary>
        public bool IsTwoVertexPolygon
        {
            get
            {
                // NumberVertices returns 0 unless the wrapper is exactly ScStatPolygon or
                // ScStatPolyline, so only those classes can reach 2.
                return (this.Geometry.Type == GeometryType.Polygon && this.NumberVertices == 2);
            }
        }

        /// <summary>
        /// Gets Length.
        /// </summary>
        public double Length
        {
            get
            {
                // Exact GetType comparisons rather than is-checks, so classes derived from these
                // wrappers fall through to 0; both cases read Length through the ScStatPolyline
                // cast.
                if (_Geometry.GetType() == typeof(ScStatPolygon) || _Geometry.GetType() == typeof(ScStatPolyline)) return ((ScStatPolyline)_Geometry).Length;
                else return 0;
            }
        }

        /// <summary>
        /// Gets NumberIslands.
        /// </summary>
        public int NumberIslands
        {
            get
            {
                // Exact class match only; any other wrapper reports 0 islands, and NumberIdentical
                // below follows the same rule.
                if (_Geometry.GetType() == typeof(ScStatPolygon)) return ((ScStatPolygon)_Geometry).NumberOfIslands;
                else return 0;
            }
        }

        /// <summary>
        /// Gets NumberIdentical.
        /// </summary>
        public int NumberIdentical
        {
            get
            {
                if (_Geometry.GetType() == typeof(ScStatPolygon)) return ((ScStatPolygon)_Geometry).NumberOfIdentical;
                else return 0;
            }
        }

        /// <summary>
        /// Gets NumberVertices.
        /// </summary>
        public int NumberVertices
        {
            get
            {
                if (_Geometry.GetType() == typeof(ScStatPolyline) || _Geometry.GetType() == typeof(ScStatPolygon)) return ((ScStatPolyline)_Geometry).NumberOfVertices;
                else return 0;
            }
        }

        /// <summary>
        /// Gets TextArea.
        /// </summary>
        public string TextArea
        {
            // Two fixed decimals, e.g. an area of 3.5 gives "3.50"; the format follows the current
            // culture, so the decimal separator may be a comma.
            get { return Area.ToString("0.00"); }
        }

        /// <summary>
        /// Gets TextAreaReal.
        /// </summary>
        public string TextAreaReal
        {
            get { return AreaReal.ToString("0.00"); }
        }

        /// <summary>
        /// Gets TextBlockName.
        /// </summary>
        public string TextBlockName
        {
            get
            {
                if (_Geometry.Type == GeometryType.Block)
                {
                    return ((ScStatBlock)_Geometry).DisplayName;
                }
                else return "";
            }
        }


        /// <summary>
        /// Gets TextGeomTypeHasToBe.
        /// </summary>
        public string TextGeomTypeHasToBe
        {
            get
            {
                // A block under a symbol-carrying definition is reported as expected type Block,
                // so expected and actual texts match in that case; otherwise the definition's own
                // text is used.
                if (_ScInfo.HasSymb && _Geometry.Type == GeometryType.Block) return GeometryTypeReader.DisplayName(GeometryType.Block);
                else return _ScInfo.TextGeomType;
            }
        }

        /// <summary>
        /// Gets TextGeomTypeIs.
        /// </summary>
        public string TextGeomTypeIs
        {
            get
            {
                // Undefined geometry gets a fixed invalid marker; a closed polyline under a
                // Polyline definition is shown as Polygon, matching IsClosedPolyline.
                if (_Geometry.Type == GeometryType.Undefined) return "*** ungültig ***";
                else if (
                    ScInfo.GeomDef == GeometryType.Polyline &&
                    (Geometry.Type == GeometryType.Polyline &&
                    ((ScStatPolyline)Geometry).Closed)
                    )
                    return GeometryTypeReader.DisplayName(GeometryType.Polygon);
                else return GeometryTypeReader.DisplayName(_Geometry.Type);
            }
        }

        /// <summary>
        /// Gets TextImageKey.
        /// </summary>
        public string TextImageKey
        {
            get
            {
                // Checks run in priority order: missing code, invalid definition, undefined
                // geometry, then geometry kind; closed polylines share the Polygon key and blocks
                // share the Point key.
                if (_ScInfo.Code == null || _ScInfo.Code == "") return "Error";
                else if (!_ScInfo.IsValid) return "Unknown";
                else if (_Geometry.Type == GeometryType.Undefined) return "Geometry";
                else if (_Geometry.Type == GeometryType.Polygon || IsClosedPolyline) return "Polygon";
                else if (_Geometry.Type == GeometryType.Polyline) return "Polyline";
                else if (_Geometry.Type == GeometryType.Block || _Geometry.Type == GeometryType.Point) return "Point";
                else return "Unknown";
            }
        }

        /// <summary>
        /// Gets TextIslands.
        /// </summary>
        public string TextIslands
        {
            get
            {
                // Same Polygon agreement rule as Area; otherwise empty, as is TextIdentical below.
                if (_ScInfo.GeomDef == GeometryType.Polygon && _Geometry.Type == GeometryType.Polygon) return ((ScStatPolygon)_Geometry).ListOfIslands;
                else return "";
            }
        }

        /// <summary>
        /// Gets TextIdentical.
        /// </summary>
        public string TextIdentical
        {
            get
            {
                if (_ScInfo.GeomDef == GeometryType.Polygon && _Geometry.Type == GeometryType.Polygon) return ((ScStatPolygon)_Geometry).ListOfIdentical;
                else return "";
            }
        }

        /// <summary>
        /// Gets TextLength.
        /// </summary>
        public string TextLength
        {
            get { return Length.ToString("0.00"); }
        }

        /// <summary>
        /// Gets TextNumberIslands.
        /// </summary>
        public string TextNumberIslands
        {
            get { return NumberIslands.ToString(); }
        }

        /// <summary>
        /// Gets TextNumberIdentical.
        /// </summary>
        public string TextNumberIdentical
        {
            get { return NumberIdentical.ToString(); }
        }

        /// <summary>
        /// Gets TextNumberVertices.
        /// </summary>
        public string TextNumberVertices
        {
            get { return NumberVertices.ToString(); }
        }

        /// <summary>
        /// Gets TextOvlType.
        /// </summary>
        public string TextOvlType
        {
            get
            {
                if (_Geometry.GetType() == typeof(ScStatPolygon)) return ((ScStatPolygon)_Geometry).TextIslandType;
                else return "";
            }
        }

        /// <summary>
        /// Gets TextValidPolygon.
        /// </summary>
        public string TextValidPolygon
        {
            get
            {
                if (_Geometry.GetType() == typeof(ScStatPolygon)) return ((ScStatPolygon)_Geometry).TextValidPolygon;
                else return "";
            }
        }


        /// <summary>
        /// Gets if Polygon is ValidPolygon.
        /// </summary>
        public bool ValidPolygon
        {
            get
            {
                // Non-polygon wrappers count as valid, so this flag fails only for an exact
                // ScStatPolygon with errors, whereas HasPolygonErrors checks Type instead of the
                // exact class.
                if (_Geometry.GetType() == typeof(ScStatPolygon)) return ((ScStatPolygon)_Geometry).NumberOfErrors == 0;
                else return true;
            }
        }

        /// <summary>
        /// Gets ValidTopology.
        /// </summary>
        public bool ValidTopology
        {
            get
            {
                // An invalid definition is not checked further and yields true here.
                if (_ScInfo.IsValid)
                {
                    bool bResult = false;
                    // Combined mask of both linear kinds; the bitwise test below accepts a
                    // geometry whose type bits all lie inside it, so a Polyline definition takes
                    // either a polyline or a polygon.
                    GeometryType geomLinear = GeometryType.Polygon | GeometryType.Polyline;
                    if (_Geometry != null && _ScInfo != null) {
                        // Tried in order: Polygon definitions need polygon geometry, Polyline
                        // definitions take either linear kind, Block definitions take points or
                        // blocks, and any symbol-carrying definition also accepts a block.
                        if (_ScInfo.GeomDef == GeometryType.Polygon && _Geometry.Type == GeometryType.Polygon) bResult = true;
                        else if (_ScInfo.GeomDef == GeometryType.Polyline && (geomLinear & _Geometry.Type) == _Geometry.Type) bResult = true;
                        else if (_ScInfo.GeomDef == GeometryType.Block && (_Geometry.Type == GeometryType.Point || _Geometry.Type == GeometryType.Block)) bResult = true;
                        else if (_ScInfo.HasSymb && _Geometry.Type == GeometryType.Block) bResult = true;
                    }
                    return bResult;
                }
                return true;
            }
        }

        /// <summary>
        /// Builds the definition first because the wrapper choice depends on its GeomDef: a closed
        /// Polyline or Polyline2d becomes a polygon only under a Polygon definition and a polyline
        /// otherwise, blocks and points get their own wrappers, and anything else a generic one.
        /// </summary>
        public ScStatisticObj(Entity oEnt)
        {
            _ScInfo = new ScStatisticObjDef(oEnt);
            if (oEnt is Polyline || oEnt is Polyline2d)
                _Geometry = ((Curve)oEnt).Closed && _ScInfo.GeomDef == GeometryType.Polygon ? new ScStatPolygon(oEnt) : new ScStatPolyline(oEnt);
            else if (oEnt is BlockReference)
                _Geometry = new ScStatBlock(oEnt);
            else if (oEnt is DBPoint)
                _Geometry = new ScStatPoint(oEnt);
            else
                _Geometry = new ScStatGeometry(oEnt);
        }

        /// <summary>
        /// Assembles an object from parts already built; nothing here checks that geometry and
        /// definition match, and the flags above report any disagreement.
        /// </summary>
        public ScStatisticObj(ScStatGeometry oGeom, ScStatisticObjDef oInfo)
        {
            _Geometry = oGeom;
            _ScInfo = oInfo;
        }
    }
}
