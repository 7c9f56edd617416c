/*
 * Functions callable from AutoLISP, each bound to a LISP name by the LispFunction attribute. Each
 * one first passes its name and raw arguments to WriteLog, then turns the ResultBuffer into a
 * TypedValue array and checks the argument count and type codes. The entity functions open a
 * transaction from Acad.Docs, read the entity as a Curve, hand it to polyline helpers and commit.
 * Results go back as a bool, a string or a ResultBuffer, and returning null gives nil in LISP. The
 * two plotparam functions work only on text arguments and file paths and use no transaction.
 */
#region Using lines...
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Microsoft.Win32;
using braraVia.AutoCAD;
using Common = braraVia.Common;
using Acad = braraVia.AutoCAD;
using app = Autodesk.AutoCAD.ApplicationServices.Application;
#endregion 

namespace braraVia
{
    public partial class ScFunctions : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        #region Fields

        /// <summary />
        private static DateTime _Start = DateTime.Now;
        /// <summary />
        private static bool _PrintProtocol = StadtCAD.ScError.DbActive;

        #endregion

        #region Delegates

        /// <summary />
        private delegate void Invoker();
        /// <summary />
        private delegate void PosInvoker(int nPos);

        #endregion

        #region [ Function Polyline Defintions ]

        /// <summary />
        [LispFunction("polyline_containspoint")]
        public static bool LispScPolylineContainsPoint(ResultBuffer rb)
        {
            // Logging comes before any validation, so calls that are later rejected are still
            // recorded.
            WriteLog("polyline_containspoint", rb);


            TypedValue[] arrArgs;
            bool bResult = false;

            if (rb != null)
            {
                arrArgs = rb.AsArray();
                // Only one shape is accepted: an entity name followed by a 2D or 3D point. Any
                // other shape returns false, and the caller cannot tell that apart from "point not
                // contained".
                if (arrArgs.Length != 2 || arrArgs[0].TypeCode != (int)LispDataType.ObjectId ||(arrArgs[1].TypeCode != (int)LispDataType.Point2d && arrArgs[1].TypeCode != (int)LispDataType.Point3d))
                    return false;
            }
            else
                return false;

            // This cast is safe because the type code was checked above.
            ObjectId oid =(ObjectId)arrArgs[0].Value;

            Point3d ptTest;
            // A 2D point is converted with To3d so that one Point3d reaches Contains whichever
            // point type was passed.
            if (arrArgs[1].TypeCode == (int)LispDataType.Point3d)
                ptTest =(Point3d)arrArgs[1].Value;
            else
                ptTest = ((Point2d)arrArgs[1].Value).To3d();


            using (Transaction oTrans = Acad.Docs.NewTransaction)
            {
                // The cast with as yields null for entities that are not curves, and bResult then
                // stays false.
                Curve oCurve = oTrans.GetObject(oid, OpenMode.ForRead) as Curve;

                if (oCurve != null)
                {

                    bResult = oCurve.Contains(ptTest);
                    oCurve.Dispose();
                }
                // The commit runs even though nothing was changed, so the transaction always ends
                // through Commit rather than through disposal alone.
                oTrans.Commit();
            }
            return bResult;
        }

        /// <summary />
        [LispFunction("polyline_getpoints")]
        public static ResultBuffer LispScPolylineGetPoints(ResultBuffer rb)
        {
            WriteLog("polyline_getpoints", rb);

            // With no arguments the function returns nil.
            if (rb == null)
                return null;

            TypedValue[] arrArgs = rb.AsArray();
            int nCount = arrArgs.Length;
            // Because && binds tighter than ||, the first clause reads (nCount != 2 && nCount !=
            // 3), and the third clause only tests arrArgs[2] when there are three arguments. For
            // example, (polyline_getpoints ent 0.5) and (polyline_getpoints ent 1 T) pass, while
            // (polyline_getpoints ent "a") returns nil.
            if (nCount != 2 && nCount != 3 || arrArgs[0].TypeCode != (int)LispDataType.ObjectId || 
                (arrArgs[1].TypeCode != (int)LispDataType.Double && arrArgs[1].TypeCode != (int)LispDataType.Int16)||
                (nCount != 2 && arrArgs[2].TypeCode != (int)LispDataType.T_atom && arrArgs[2].TypeCode != (int)LispDataType.Nil))
                return null;

            Point3dCollection lstPoints = null;

            using (Transaction tr = Acad.Docs.NewTransaction)
            {
                Curve oCurve = tr.GetObject((ObjectId)arrArgs[0].Value, OpenMode.ForRead) as Curve;
                if (oCurve != null)
                {
                    try
                    {
                        if (nCount == 2)
                            lstPoints = oCurve.GetPoints(System.Convert.ToDouble(arrArgs[1].Value));
                        else
                            lstPoints = oCurve.GetPoints(System.Convert.ToDouble(arrArgs[1].Value), arrArgs[2].TypeCode == (int)LispDataType.T_atom);
                    }
                    catch(Autodesk.AutoCAD.Runtime.Exception)
                    {
                    }
                    finally
                    {
                        // The finally block disposes the curve whether GetPoints succeeded or
                        // threw an AutoCAD runtime exception. After such an exception lstPoints
                        // stays null.
                        oCurve.Dispose();
                        oCurve = null;
                    }
                }
                tr.Commit();
            }
            // Both a null result and an empty point collection come back to LISP as nil.
            if (lstPoints != null && lstPoints.Count > 0)
            {
                ResultBuffer rbPoints = new ResultBuffer();
                foreach (Point3d pt in lstPoints)
                {
                    // The points are added as consecutive Point3d values with no ListBegin or
                    // ListEnd around them.
                    rbPoints.Add(new TypedValue((int)LispDataType.Point3d, pt));
                }
                return rbPoints;
            }
            else
                return null;
        }

        /// <summary />
        [LispFunction("polyline_getsegments")]
        public static ResultBuffer LispScPolylineGetSegments(ResultBuffer rb)
        {
            WriteLog("polyline_getsegments", rb);

            // rbResult stays null, and so returns nil, for any argument shape that none of the
            // branches below match.
            ResultBuffer rbResult = null;

            if (rb != null)
            {

                TypedValue[] arrArgs = rb .AsArray();
                int nCount = arrArgs.Length;
                ObjectId oid;
                PlineSegmentCollection oSegs;
                Point3d ptTp1, ptTp2, ptPos;

                // Dispatch is on argument count and types. There are five forms: (ent), (ent T),
                // (ent p1 p2), (ent p1 p2 p3) and (ent p1 p2 n), where n is an integer.
                if (nCount == 1 && arrArgs[0].TypeCode == (int)LispDataType.ObjectId)
                {
                    oid =(ObjectId)arrArgs[0].Value;
                    // Erased entities are skipped before a transaction is opened, and the result
                    // is then nil.
                    if (!oid.Erased())
                    {
                        using (Transaction oTrans = Acad.Docs.NewTransaction)
                        {
                            Curve oCurve = oTrans.GetObject(oid, OpenMode.ForRead) as Curve;

                            // In the single-argument form the segments come from SelectSection on
                            // the curve rather than from a new PlineSegmentCollection.
                            if (oCurve != null && (oSegs = oCurve.SelectSection()) != null)
                                rbResult = oSegs.AsResultBuffer();

                            oTrans.Commit();
                        }
                    }
                }
                else if (nCount == 3 && arrArgs[0].TypeCode == (int)LispDataType.ObjectId && 
                    arrArgs[1].TypeCode == (int)LispDataType.Point3d && arrArgs[2].TypeCode == (int)LispDataType.Point3d)
                {
                    oid =(ObjectId)arrArgs[0].Value;
                    ptTp1 =(Point3d)arrArgs[1].Value;
                    ptTp2 =(Point3d)arrArgs[2].Value;

                    if (!oid.Erased())
                    {
                        using (Transaction oTrans = Acad.Docs.NewTransaction)
                        {
                            Curve oCurve = oTrans.GetObject(oid, OpenMode.ForRead) as Curve;
                            // With two points, GetSegments receives null as its third argument.
                            if (oCurve != null && (oSegs = new PlineSegmentCollection(oCurve).GetSegments(ptTp1, ptTp2, null)) != null)
                                rbResult = oSegs.AsResultBuffer();

                            oTrans.Commit();
                        }
                    }
                }

                else if (nCount == 4 && arrArgs[0].TypeCode == (int)LispDataType.ObjectId &&
                    arrArgs[1].TypeCode == (int)LispDataType.Point3d && arrArgs[2].TypeCode == (int)LispDataType.Point3d && arrArgs[3].TypeCode == (int)LispDataType.Point3d)
                {
                    oid =(ObjectId)arrArgs[0].Value;
                    ptTp1 =(Point3d)arrArgs[1].Value;
                    ptTp2 =(Point3d)arrArgs[2].Value;
                    ptPos =(Point3d)arrArgs[3].Value;

                    if (!oid.Erased())
                    {
                        using (Transaction oTrans = Acad.Docs.NewTransaction)
                        {
                            Curve oCurve = oTrans.GetObject(oid, OpenMode.ForRead) as Curve;

                            // This call differs from the two-point branch only in passing ptPos as
                            // the third argument.
                            if (oCurve != null && (oSegs = new PlineSegmentCollection(oCurve).GetSegments(ptTp1, ptTp2, ptPos)) != null)
                                rbResult = oSegs.AsResultBuffer();

                            oTrans.Commit();
                        }
                    }
                }

                else if (nCount == 4 && arrArgs[0].TypeCode == (int)LispDataType.ObjectId &&
                    arrArgs[1].TypeCode == (int)LispDataType.Point3d && arrArgs[2].TypeCode == (int)LispDataType.Point3d && arrArgs[3].TypeCode == (int)LispDataType.Int16)
                {
                    oid =(ObjectId)arrArgs[0].Value;
                    ptTp1 =(Point3d)arrArgs[1].Value;
                    ptTp2 =(Point3d)arrArgs[2].Value;
                    // The two four-argument branches are told apart only by the type code of the
                    // fourth argument: a Point3d goes to the previous branch and an Int16 to this
                    // one.
                    Int16 nPos = (Int16)arrArgs[3].Value;

                    if (!oid.Erased())
                    {
                        using (Transaction oTrans = Acad.Docs.NewTransaction)
                        {
                            Curve oCurve = oTrans.GetObject(oid, OpenMode.ForRead) as Curve;

                            if (oCurve != null && (oSegs = new PlineSegmentCollection(oCurve).GetSegments(ptTp1, ptTp2, nPos)) != null)
                                rbResult = oSegs.AsResultBuffer();

                            oTrans.Commit();
                        }
                    }
                }
                else if (nCount == 2 && arrArgs[0].TypeCode == (int)LispDataType.ObjectId && arrArgs[1].TypeCode == (int)LispDataType.T_atom)
                {
                    oid =(ObjectId)arrArgs[0].Value;
                    if (!oid.Erased())
                    {
                        using (Transaction oTrans = Acad.Docs.NewTransaction)
                        {
                            Curve oCurve = oTrans.GetObject(oid, OpenMode.ForRead) as Curve;

                            if (oCurve != null && (oSegs = new PlineSegmentCollection(oCurve)) != null)
                            {
                                // CleanDoubles runs only in the (ent T) form, before the
                                // collection is converted to a ResultBuffer.
                                oSegs.CleanDoubles();
                                rbResult = oSegs.AsResultBuffer();
                            }
                            oTrans.Commit();
                        }
                    }
                }
            }
            return rbResult;
        }

        /// <summary />
        [LispFunction("polyline_isclockwise")]
        public static bool LispScPolylineIsClockwise(ResultBuffer rb)
        {
            WriteLog("polyline_isclockwise", rb);

            bool bResult = false;

            if (rb != null)
            {
                TypedValue[] arrArgs = rb.AsArray();
                int nLength = arrArgs.Length;

                // Two input forms are supported: a single entity name, or a quoted list of 2D or
                // 3D points, which arrives framed by ListBegin and ListEnd.
                if (nLength == 1 && arrArgs[0].TypeCode == (int)LispDataType.ObjectId)
                {
                    using (Transaction oTrans = Acad.Docs.NewTransaction)
                    {
                        Curve oCurve = oTrans.GetObject((ObjectId)arrArgs[0].Value, OpenMode.ForRead) as Curve;
                        if (oCurve != null)
                        {
                            bResult = oCurve.IsClockwise();
                            oCurve.Dispose();
                        }
                        oTrans.Commit();
                    }
                }
                else if (nLength > 2 && arrArgs[0].TypeCode == (int)LispDataType.ListBegin && arrArgs[nLength - 1].TypeCode == (int)LispDataType.ListEnd)
                {
                    bool bSuccess = true;
                    TypedValue oValue;
                    Int16 nTypeCode2D = (Int16)LispDataType.Point2d;
                    Int16 nTypeCode3D = (Int16)LispDataType.Point3d;
                    Point3dCollection lstPoints = new Point3dCollection();

                    // The loop skips the ListBegin and ListEnd markers. For '((0 0) (1 0) (1 1)),
                    // nLength is 5 and ni runs from 1 to 3.
                    for (int ni = 1; ni < nLength - 1; ni++)
                    {
                        oValue = arrArgs[ni];
                        if (oValue.TypeCode == nTypeCode2D)
                            lstPoints.Add (((Point2d)oValue.Value).To3d());
                        else if (oValue.TypeCode == nTypeCode3D)
                            lstPoints.Add((Point3d)oValue.Value);
                        else
                        {
                            // A single element that is not a point ends the loop, and the function
                            // returns false without testing the orientation.
                            bSuccess = false;
                            break;
                        }
                    }
                    if (bSuccess)
                        bResult = lstPoints.IsClockwise();
                }
            }
            return bResult;
        }

        /// <summary />
        [LispFunction("polyline_showerrors")]
        public static object LispScPolylineShowErrors(ResultBuffer rb)
        {
            WriteLog("polyline_showerrors", rb);


            // With one argument, the function returns a list of error points for that curve. With
            // a quoted list of entities, it places markers in the drawing and returns T.
            if (rb != null && rb.Count() == 1)
            {
                object objValue = rb.Nth(0, LispDataType.ObjectId);
                // If Nth gives null for the first argument, no transaction is opened and the
                // result is nil.
                if (objValue != null)
                {
                    ResultBuffer rbRes = new ResultBuffer();
                    using (Transaction oTrans = Acad.Docs.NewTransaction)
                    {

                        Curve oCurve = oTrans.GetObject((ObjectId)objValue, OpenMode.ForRead) as Curve;
                        if (oCurve != null)
                        {
                            PlineErrorData oData = oCurve.ShowErrors();

                            // The doubled points come first, followed by the self-intersection
                            // points, all in one flat list with nothing marking where one group
                            // ends.
                            rbRes.ListBegin();

                            foreach (Point3d p in oData.ListOfDoubledPoints)
                                rbRes.Add(p.GetTypedValue ());

                            foreach (Point3d p in oData.ListOfSelfIntersectionPoints)
                                rbRes.Add(p.GetTypedValue());

                            rbRes.ListEnd();
                            oCurve.Dispose();
                        }
                        oTrans.Commit();
                    }
                    // If the entity is not a curve, the ResultBuffer built here is returned with
                    // nothing added to it.
                    return rbRes;
                }
                else
                    return null;
            }
            else if (rb != null && rb.Count() > 2)
            {
                TypedValue[] arrArgs = rb.AsArray();
                if (arrArgs[0].TypeCode == (int)LispDataType.ListBegin && arrArgs[arrArgs.Length - 1].TypeCode == (int)LispDataType.ListEnd)
                {
                    // List of entity names
                    ObjectIdCollection oids = new ObjectIdCollection();
                    ObjectId oid;
                    for (int ni = 1; ni < arrArgs.Length - 1; ni++)
                    {
                        TypedValue oValue = arrArgs[ni];
                        // Only non-erased AcDbPolyline and AcDb2dPolyline entities are accepted.
                        // The first element that fails this check returns nil before any marker is
                        // created.
                        if (oValue.TypeCode == (int)LispDataType.ObjectId && ((oid =(ObjectId)oValue.Value).ObjectClass.Name == "AcDbPolyline" ||
                            oid.ObjectClass.Name == "AcDb2dPolyline") && oid.Erased() == false)
                        {
                            oids.Add(oid);
                        }
                        else
                            return null;
                    }
                    if (oids.Count > 0)
                    {

                        using (Transaction oTrans = Acad.Docs.NewTransaction)
                        {


                            // The two marker symbols are fetched or created once in the current
                            // database and then shared by all the curves in the loop.
                            Database dbSc = Acad.Docs.CurrentDb;
                            // create overkill symbols
                            ObjectId oidDouble = dbSc.GetOrCreateErrorDouble();
                            ObjectId oidCross = dbSc.GetOrCreateErrorCross();


                            // Each curve is passed to PlineErrorMarkerCollection.Add together with
                            // both symbol ids, inside the same transaction.
                            foreach (ObjectId oidLoop in oids)
                            {
                                Curve oCurve = oTrans.GetObject(oidLoop, OpenMode.ForRead) as Curve;
                                // Make the markers
                                Acad.PlineErrorMarkerCollection.Add(oCurve, oidCross, oidDouble);
                                oCurve.Dispose();
                            }
                            oTrans.Commit();
                        }

                        // T is returned once the loop has finished, whether or not any errors were
                        // marked.
                        return true;
                    }
                }
                return null;
            }
            else
                return null;
        }

        /// <summary />
        [LispFunction("polygon_showerrors")]
        public static object LispScPolygonShowErrors(ResultBuffer rb)
        {
            WriteLog("polygon_showerrors", rb);


            // This function accepts only the list form, which needs at least ListBegin, one item
            // and ListEnd. A single entity name returns nil.
            if (rb != null && rb.Count() > 2)
            {
                TypedValue[] arrArgs = rb.AsArray();
                if (arrArgs[0].TypeCode == (int)LispDataType.ListBegin && arrArgs[arrArgs.Length - 1].TypeCode == (int)LispDataType.ListEnd)
                {
                    // List of entity names
                    ObjectIdCollection oids = new ObjectIdCollection();
                    ObjectId oid;
                    for (int ni = 1; ni < arrArgs.Length - 1; ni++)
                    {
                        TypedValue oValue = arrArgs[ni];
                        // The entity filter is the same as in polyline_showerrors: any unsupported
                        // or erased element rejects the whole list.
                        if (oValue.TypeCode == (int)LispDataType.ObjectId && ((oid = (ObjectId)oValue.Value).ObjectClass.Name == "AcDbPolyline" ||
                            oid.ObjectClass.Name == "AcDb2dPolyline") && oid.Erased() == false)
                        {
                            oids.Add(oid); 
                        }
                        else
                            return null;
                    }

                    if (oids.Count > 0)
                        return Acad.Pline.ExportPolygonErrors(oids);

                }
                return null;
            }
            else
                return null;

        }
        #endregion

        #region [ PlotParam LISP functions ]

        /// <summary />
        [LispFunction("plotparam_decompress")]
        public static string LispScPlotParamDecompress(ResultBuffer rb)
        {
            WriteLog("plotparam_decompress", rb);

            if (rb != null)
            {
                TypedValue[] arrArgs = rb.AsArray();       
                 // For this one-dimensional array, GetLength(0) equals Length.
                 int nLength = arrArgs.GetLength(0);

                 TypedValue oValue;
                 // With one text argument, the decompressed text is returned directly as a string.
                 if (nLength == 1)
                 {
                     oValue = arrArgs[0];
                     if (oValue.TypeCode == (int)LispDataType.Text)
                         return Acad.Plot.DecompressPlotParam(oValue.Value .ToString ());
                     else
                         return null;
                 }
                 else if (arrArgs.GetLength(0) == 2)
                 {
                     oValue = arrArgs[0];
                     TypedValue oValue2 = arrArgs[1];
                     if (oValue.TypeCode == (int)LispDataType.Text && oValue2.TypeCode == (int)LispDataType.Text)
                     {
                         string strPath = oValue.Value .ToString ();
                         string strFnOut = oValue2.Value .ToString ();
                         // With two text arguments, the first is passed as the source and the
                         // second as the output file name. On success the output name is returned,
                         // otherwise nil.
                         if (Acad.Plot.DecompressPlotParam(strPath, strFnOut))
                             return strFnOut;
                         else
                             return null;
                     }
                     else
                         return null;
                 }
                 else
                     return null;
            }
            else
                return null;
        }

        /// <summary />
        [LispFunction("plotparam_compress")]
        public static bool LispScPlotParamCompress(ResultBuffer rb)
        {
            WriteLog("plotparam_compress", rb);

            if (rb != null)
            {
                TypedValue[] arrArgs = rb.AsArray();
                int nLength = arrArgs.GetLength(0);

                if (nLength == 2)
                {
                    TypedValue oValue = arrArgs[0];
                    TypedValue oValue2 = arrArgs[1];
                    // The source file must exist before CompressPlotParam is called. If it is
                    // missing, or either argument is not text, the result is false.
                    if (oValue.TypeCode == (int)LispDataType.Text && oValue2.TypeCode == (int)LispDataType.Text && System.IO.File.Exists(oValue.Value.ToString()))
                        return Acad.Plot.CompressPlotParam(oValue.Value.ToString(), oValue2.Value.ToString());
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }
        #endregion 
    }
}
