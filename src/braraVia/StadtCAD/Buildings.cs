/*
 * Finds building objects in model space and lets the user pick one on screen. A building is either
 * a closed lightweight polyline or a point whose "SC_KOOR" extended data holds its outline
 * coordinates; both kinds carry "StadtCAD_NT" extended data. Selection filters narrow the drawing
 * first, then IsBuilding confirms each candidate by its stored type string and code. GetBasePoints
 * and GetBasePolygon turn either form into a closed outline. SelectOnScreen draws these outlines
 * as transients, highlights the one nearest the cursor while a point is prompted, and returns the
 * chosen building's ObjectId. Both public entry points use the given transaction, else the top
 * one, else a new one they commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using TransientManager = Autodesk.AutoCAD.GraphicsInterface.TransientManager;
using TransientDrawingMode = Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode;

namespace braraVia.StadtCAD
{
    public static class Buildings
    {
        /// <summary>
        /// Pairs a building entity with a polyline built from its outline, which is drawn as a
        /// transient; the type text is read once, when the pair is constructed.
        /// </summary>
        private struct BuildingBase
        {
            public Entity Building;
            public Polyline Base;
            private string _Type;

            public bool IsNull { get { return Building == null; } }
            public string Type { get { return _Type; } }

            public BuildingBase(Entity oBuilding, Polyline oBase)
            {
                Building = oBuilding;
                Base = oBase;
                // The type is looked up by the handle as uppercase hex, the same key IsBuilding
                // uses.
                _Type = BuildingTypeGet(Building.Handle.Value.ToString("X"));
            }

            public void Dispose()
            {
                Base.Dispose();
                Base = null;

                Building.Dispose();
                Building = null;
            }

            /// <summary>
            /// Distance from the cursor to the outline, with 0.1 subtracted when the cursor lies
            /// inside it. This lets an enclosing outline win a near tie. Example: inside A at 2.0
            /// from its edge and outside B at 2.0 from B's edge gives A 1.9 and B 2.0, so A is
            /// picked.
            /// </summary>
            public double GetDistanceTo(Point3d ptPoint)
            {
                double nDistance;

                nDistance = Base.GetClosestPointTo(ptPoint, false).DistanceTo(ptPoint);
                return (braraVia.AutoCAD.Pline.Contains(Base, ptPoint) ? nDistance - .1 : nDistance);
            }
        }

        /// <summary>
        /// With a transaction, selects every object matching BuildingsFilter and keeps those
        /// IsBuilding accepts; an empty collection means none matched. Without one, it calls itself
        /// once with the top transaction or with a new, committed one.
        /// </summary>
        private static ObjectIdCollection GetExistingBuildings(Transaction _tr = null)
        {
            ObjectIdCollection oItems;

            if (_tr != null)
            {
                oItems = new ObjectIdCollection();

                PromptSelectionResult oRes = Docs.CurrentEd.SelectAll(new SelectionFilter(BuildingsFilter));
                if (oRes.Status == PromptStatus.OK && oRes.Value != null && oRes.Value.Count > 0)
                {
                    foreach (ObjectId oID in oRes.Value.GetObjectIds())
                    {
                        Entity oEnt = _tr.GetObject(oID, OpenMode.ForRead) as Entity;

                        if (oEnt != null && IsBuilding(oEnt)) { oItems.Add(oID); }
                    }
                }
            }
            else
            {
                if (Docs.TransactionStarted) { oItems = GetExistingBuildings(Docs.TopTransaction); }
                else 
                {
                    using (Transaction tr = Docs.NewTransaction)
                    {    oItems = GetExistingBuildings(tr);
                    
                        tr.Commit();
                        tr.Dispose();
                    }
                }
            }

            return oItems;
        }

        /// <summary>
        /// Model-space points that carry both the "StadtCAD_NT" and "SC_KOOR" application names.
        /// </summary>
        public static TypedValue[] BuildingsAsPointFilter
        {
            get
            {
                TypedValue[] oFilter = new TypedValue[]{ new TypedValue((int)DxfCode.LayoutName, "Model"),
                    new TypedValue((int)DxfCode.Start, "POINT"),
                    new TypedValue((int)DxfCode.XDataStart),
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "StadtCAD_NT"),
                    new TypedValue((int)DxfCode.XDataStart),
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SC_KOOR")};

                return oFilter;
            }
        }
        /// <summary>
        /// Model-space lightweight polylines with StadtCAD_NT data; "&amp;=" with flag 1 requires
        /// the closed bit to be set.
        /// </summary>
        public static TypedValue[] BuildingsAsPlineFilter
        {
            get
            {
                TypedValue[] oFilter = new TypedValue[]{ new TypedValue((int)DxfCode.LayoutName, "Model"),
                new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int)DxfCode.Operator, "&="),
                new TypedValue((int)DxfCode.PolylineFlag, 1),
                new TypedValue((int)DxfCode.XDataStart),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "StadtCAD_NT")};

                return oFilter;
            }
        }
        /// <summary>
        /// Union of the two filters above: StadtCAD_NT data plus either a point with SC_KOOR data
        /// or a closed lightweight polyline.
        /// </summary>
        public static TypedValue[] BuildingsFilter
        {
            get
            {
                TypedValue[] oFilter = new TypedValue[]{ new TypedValue((int)DxfCode.LayoutName, "Model"),
                new TypedValue((int)DxfCode.XDataStart),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "StadtCAD_NT"),
                    new TypedValue((int)DxfCode.Operator, "<OR"),
                        new TypedValue((int)DxfCode.Operator, "<AND"),
                            new TypedValue((int)DxfCode.Start, "POINT"),
                            new TypedValue((int)DxfCode.XDataStart),
                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SC_KOOR"),
                        new TypedValue((int)DxfCode.Operator, "AND>"),
                        new TypedValue((int)DxfCode.Operator, "<AND"),
                            new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                            new TypedValue((int)DxfCode.Operator, "&="),
                            new TypedValue((int)DxfCode.PolylineFlag, 1),
                        new TypedValue((int)DxfCode.Operator, "AND>"),
                    new TypedValue((int)DxfCode.Operator, "OR>")};

                return oFilter;
            }
        }

        /// <summary>
        /// Reads the "TYPUS" value stored under the hex handle; IsBuilding treats a null result as
        /// not a building.
        /// </summary>
        public static string BuildingTypeGet(string strHandle)
        {
            return LData.GetString(strHandle, "TYPUS");
        }

        public static string BuildingTypeSet(string strHandle, string strNewText = null)
        {
            return LData.SetString(strHandle, "TYPUS", strNewText);            
        }

        /// <summary>
        /// Runs a fresh selection on every access, so repeated reads repeat the scan.
        /// </summary>
        public static ObjectIdCollection ExistingBuildings
        { get { return GetExistingBuildings(); } }

        /// <summary>
        /// Returns null when the outline has no segments; SelectOnScreen discards such entities.
        /// </summary>
        public static Polyline GetBaseAsTransient(Entity oBaseObj)
        {
            PlineSegmentCollection oPline = GetBasePolygon(oBaseObj);

            return oPline.Empty ? null : oPline.Create();
        }

        /// <summary>
        /// For a point, the outline comes from the world-coordinate entries of its SC_KOOR data.
        /// Only the first point is flattened to Z 0, and a last point equal to the first is
        /// dropped. Example: (0,0,5),(10,0,0),(10,10,0),(0,0,0) becomes (0,0,0),(10,0,0),(10,10,0).
        /// The check compares exact types, so subclasses are not read. Other types, or a point
        /// without this data, give null.
        /// </summary>
        public static List<Point3d> GetBasePoints(Entity oBaseObj)
        {
            List<Point3d> lstPoints = null;

            if (oBaseObj.GetType() == typeof(DBPoint))
            {
                DBPoint oDBP = oBaseObj as DBPoint;

                if (EED.Has(oDBP, "SC_KOOR"))
                {
                    ResultBuffer oRB = oDBP.GetXDataForApplication("SC_KOOR");

                    lstPoints = oRB.AsArray().
                        Where(oVal => oVal.TypeCode == (int)DxfCode.ExtendedDataWorldXCoordinate).
                        Select(oVal => (Point3d)oVal.Value).ToList();
                }

                if (lstPoints != null && lstPoints.Count > 0)
                {
                    if (lstPoints[0].Z != 0)
                        lstPoints[0] = new Point3d(lstPoints[0].X, lstPoints[0].Y, 0);
                    if(lstPoints[0].IsEqualTo(lstPoints[lstPoints.Count-1]))
                        lstPoints.RemoveAt(lstPoints.Count-1);
                }
            }
            else if (oBaseObj.GetType() == typeof(Polyline))
            {
                Polyline oPline = oBaseObj as Polyline;
                int nMax = oPline.NumberOfVertices;

                lstPoints = new List<Point3d>();
                // Polyline vertices are copied as 3D points in vertex order.
                for (int n = 0; n < nMax; n++)
                    lstPoints.Add(oPline.GetPoint3dAt(n));
            }

            return lstPoints;
        }

        public static PlineSegmentCollection GetBasePolygon(Entity oBaseObj)
        {
            PlineSegmentCollection lstSegments = null;

            if (oBaseObj is DBPoint) lstSegments = new PlineSegmentCollection(GetBasePoints(oBaseObj));
            else if (oBaseObj is Polyline) lstSegments = new PlineSegmentCollection(oBaseObj as Polyline);

            // Closing the segment list makes the outline return to its first point whatever the
            // source held.
            lstSegments.Close();
            return lstSegments;
        }

        /// <summary>
        /// True only for a point or polyline that has a stored type and for which ScObj.HasCode
        /// also holds.
        /// </summary>
        public static bool IsBuilding(Entity oEnt)
        {
            bool bIs = false;

            if ((oEnt is DBPoint || oEnt is Polyline) &&
                BuildingTypeGet(oEnt.Handle.Value.ToString("X")) != null)
                bIs = ScObj.HasCode(oEnt);

            return bIs;
        }

        /// <summary>
        /// Same transaction handling as GetExistingBuildings. Returns ObjectId.Null when no
        /// building exists, the prompt is cancelled, or an AutoCAD exception ends it.
        /// </summary>
        public static ObjectId SelectOnScreen(Transaction _tr = null, string sPrompt = "")
        {
            ObjectId oID = ObjectId.Null;

            if (_tr != null)
            {
                List<BuildingBase> lstBuildings = new List<BuildingBase>();
                BuildingBase oCurrent = new BuildingBase();

                PromptSelectionResult oRes = Docs.CurrentEd.SelectAll(new SelectionFilter(BuildingsFilter));

                Database db = Docs.CurrentDb;
                // Alpha 255 means the outlines are drawn opaque.
                Transparency oTransparency = new Transparency(255);

                if (oRes.Status == PromptStatus.OK && oRes.Value != null && oRes.Value.Count > 0)
                {
                    foreach (ObjectId oObject in oRes.Value.GetObjectIds())
                    {
                        Entity oEnt = _tr.GetObject(oObject, OpenMode.ForRead) as Entity;

                        if (oEnt != null && IsBuilding(oEnt))
                        {
                            Polyline oBase = GetBaseAsTransient(oEnt);
                            if (oBase != null)
                            {
                                // Color index 1 is red; zero width and continuous linetype give a
                                // thin solid outline until it is highlighted.
                                oBase.ColorIndex = 1;
                                oBase.ConstantWidth = 0;
                                oBase.LineWeight = LineWeight.LineWeight000;
                                oBase.LinetypeId = SymbolUtilityServices.GetLinetypeContinuousId(db);
                                oBase.Transparency = oTransparency;

                                lstBuildings.Add(new BuildingBase(oEnt, oBase));
                            }
                            else { oEnt.Dispose(); }
                        }
                        else { oEnt.Dispose(); }
                    }
                }

                if (lstBuildings.Count > 0)
                {
                    bool bLayLe = false;
                    bool bLayAb = false;

                    LayerTableRecord ltrLe = null;
                    LayerTableRecord ltrAb = null;

                    LayerTable oTable = _tr.GetObject(Docs.CurrentDb.LayerTableId, OpenMode.ForRead) as LayerTable;

                    // Visible "2ddach" and "2dabstand" layers are switched off while picking. The
                    // flags record which ones this method switched off, so only those are switched
                    // back on afterwards.
                    if (oTable.Has("2ddach"))
                    {
                        ltrLe = _tr.GetObject(oTable["2ddach"], OpenMode.ForRead) as LayerTableRecord;
                        if (ltrLe != null && !ltrLe.IsOff)
                        {
                            bLayLe = true;

                            ltrLe.UpgradeOpen();
                            ltrLe.IsOff = true;
                            ltrLe.DowngradeOpen();
                        }
                    }

                    if (oTable.Has("2dabstand"))
                    {
                        ltrAb = _tr.GetObject(oTable["2dabstand"], OpenMode.ForRead) as LayerTableRecord;
                        if (ltrAb != null && !ltrAb.IsOff)
                        {
                            bLayAb = true;

                            ltrAb.UpgradeOpen();
                            ltrAb.IsOff = true;
                            ltrAb.DowngradeOpen();
                        }
                    }


                    TransientManager oTM = TransientManager.CurrentTransientManager;
                    const TransientDrawingMode oDM = TransientDrawingMode.DirectTopmost;
                    IntegerCollection oViews = View.GetViewportNumbers();

                    // Highlight width is view size divided by 60, so it stays constant on screen;
                    // a view size of 120 gives a width of 2.
                    double nOldsize = View.CurrentSize();
                    const double nMeasure = 60;

                    object oOld = Application.GetSystemVariable("OSMODE");
                    // Object snap is disabled so the point monitor follows the raw cursor; the old
                    // value is restored after the prompt.
                    Application.SetSystemVariable("OSMODE", 0);

                    if (sPrompt == "") sPrompt = "\nWählen Sie ein Gebäude: ";

                    foreach (BuildingBase oBuilding in lstBuildings)
                    {
                        // Every outline is added before the handler is attached, because the
                        // handler only updates transients that already exist.
                        oTM.AddTransient(oBuilding.Base, oDM, 128, oViews);
                    }

                    // On each cursor move, finds the nearest outline. When that outline changes,
                    // the previous one is reset to zero width and the new one is widened. When it
                    // stays the same, it is only rescaled if the zoom changed. Either way, the
                    // building type is shown as a tooltip.
                    PointMonitorEventHandler oHandler = delegate(object sender, PointMonitorEventArgs e)
                        {
                            Point3d ptPoint = e.Context.PointComputed ? e.Context.ComputedPoint : e.Context.RawPoint;

                            // The list holds at least one entry here, so First cannot fail.
                            BuildingBase oBuildingBase = lstBuildings.OrderBy(ob => ob.GetDistanceTo(ptPoint)).First();

                            // Outlines are compared by reference, since the struct is copied on
                            // each assignment.
                            if (oCurrent.IsNull || oCurrent.Base != oBuildingBase.Base)
                            {
                                if (!oCurrent.IsNull)
                                {
                                    oCurrent.Base.ConstantWidth = 0;
                                    oTM.UpdateTransient(oCurrent.Base, oViews);
                                }

                                oBuildingBase.Base.ConstantWidth = nOldsize / nMeasure;
                                oTM.UpdateTransient(oBuildingBase.Base, oViews);

                                e.AppendToolTipText(oBuildingBase.Type);

                                oCurrent = oBuildingBase;
                            }
                            else if (!oCurrent.IsNull)
                            {
                                double nSize = View.CurrentSize();

                                if (nSize != nOldsize)
                                {
                                    oCurrent.Base.ConstantWidth = nSize / nMeasure;
                                    oTM.UpdateTransient(oCurrent.Base, oViews);

                                    nOldsize = nSize;
                                }

                                e.AppendToolTipText(oCurrent.Type);
                            }
                        };

                    Docs.CurrentEd.PointMonitor += oHandler;

                    // Enter (None) also accepts the highlighted building; the finally block erases
                    // the transients even if the prompt throws.
                    try
                    {
                        PromptPointResult oPRes = Docs.CurrentEd.GetPoint(sPrompt);

                        if ((oPRes.Status == PromptStatus.OK || oPRes.Status == PromptStatus.None) && !oCurrent.IsNull)
                            oID = oCurrent.Building.ObjectId;
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception)
                    {
                    }
                    finally
                    {
                        foreach (BuildingBase oBuilding in lstBuildings)
                        {
                            oTM.EraseTransient(oBuilding.Base, oViews);
                        }
                    }

                    Docs.CurrentEd.PointMonitor -= oHandler;
                    Application.SetSystemVariable("OSMODE", oOld);

                    // The current selection is cleared before the list's objects are disposed.
                    oCurrent = new BuildingBase();
                    lstBuildings.ForEach(oBuildingBase => oBuildingBase.Dispose());
                    lstBuildings.Clear();

                    if (bLayLe)
                    {
                        // Each layer was downgraded after being switched off, so it must be
                        // reopened for write before it is switched back on.
                        if (!ltrLe.IsWriteEnabled) ltrLe.UpgradeOpen();
                        ltrLe.IsOff = false;
                    }

                    if (bLayAb)
                    {
                        if (!ltrAb.IsWriteEnabled) ltrAb.UpgradeOpen();
                        ltrAb.IsOff = false;
                    }
                }
            }
            else
            {
                // The recursive call receives a transaction, so it takes the branch above.
                if (Docs.TransactionStarted) { oID = SelectOnScreen(Docs.TopTransaction, sPrompt); }
                else
                {
                    using (Transaction tr = Docs.NewTransaction)
                    {
                        oID = SelectOnScreen(tr, sPrompt);

                        tr.Commit();
                        tr.Dispose();
                    }
                }
            }

            return oID;
        }
    }
}
