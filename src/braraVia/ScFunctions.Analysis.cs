/*
 * Exposes AutoCAD LISP functions for area and island analysis of closed polylines, topology
 * filtering, table export, a stored start-up flag and quantity reports kept per document or per
 * numeric id. Each entry point first logs its name and arguments through WriteLog, flattens the
 * ResultBuffer into a TypedValue array, and picks a branch by argument count and type codes. It
 * then calls into Analyse or ScObj and hands back a LISP list, string, number, boolean or null.
 * The report functions share GetReport for resolving a report from no argument (current document)
 * or a leading id. The readers check HasResult before returning data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;

namespace braraVia
{
    using braraVia.Common;
    using braraVia.AutoCAD;
    using braraVia.StadtCAD;
    using Convert = braraVia.AutoCAD.Convert;

    public partial class ScFunctions : IExtensionApplication
    {
        /// <summary>
        /// Called with no arguments it only reads the stored "Extras/CallSignothekAtStart" value;
        /// with an argument it turns the first value into "0" or "1", stores it and returns the
        /// matching boolean.
        /// </summary>
        [LispFunction("stadtcad_signothek_callatstart")]
        static public bool LispScSignothekCallAtStart(ResultBuffer rb)
        {
            WriteLog("stadtcad_signothek_callatstart", rb);
            bool bReadCallAtStart = false;

            if (rb == null)
            {
                // A missing value comes back as null and leaves the result false; only the exact
                // string "1" counts as true.
                object oValue = ScProduct.ScSubKeyValueGet("Extras", "CallSignothekAtStart");

                if (oValue != null && oValue.ToString() == "1")
                    bReadCallAtStart = true;
            }
            else
            {
                string sValue = "0";
                TypedValue[] oArrVal = rb.AsArray();

                // Only the first argument is read; any further arguments are ignored.
                TypedValue oVal = oArrVal[0];

                // This test stands alone and the Nil test starts a new if/else chain, so T keeps
                // "1" because none of the later branches match a T atom.
                if (oVal.TypeCode == (int)LispDataType.T_atom)      // True
                    sValue = "1";

                if (oVal.TypeCode == (int)LispDataType.Nil)      // False
                    sValue = "0";

                else if (oVal.TypeCode == (int)LispDataType.Text && oVal.Value.ToString() == "1") 
                    sValue = "1";

                else if (oVal.TypeCode == (int)LispDataType.Text && oVal.Value.ToString() == "0") 
                    sValue = "0";

                else if (oVal.TypeCode == (int)LispDataType.Int16 && System.Convert.ToInt16(oVal.Value) == 1) 
                    sValue = "1";

                else if (oVal.TypeCode == (int)LispDataType.Int16 && System.Convert.ToInt16(oVal.Value) == 0) 
                    sValue = "0";

                // Any value not matched above, such as the text "yes" or a real number, keeps the
                // default "0", so it switches the flag off.
                if (sValue == "1")
                    bReadCallAtStart = true;
                else
                    bReadCallAtStart = false;

                // The value is written on every call with an argument, as the same "0"/"1" string
                // that the read branch compares against.
                ScProduct.ScSubKeyValueSet("Extras", "CallSignothekAtStart", sValue);
            }

            return bReadCallAtStart;
        }

        /// <summary>
        /// Report ids may arrive from LISP as a real, a 16- or 32-bit integer or a string, so all
        /// four count as a usable id.
        /// </summary>
        private static bool IsNumberOrText(TypedValue oVal)
        {
// number, integer or text:
            return oVal.TypeCode == (int)LispDataType.Double || oVal.TypeCode == (int)LispDataType.Int32 ||
                    oVal.TypeCode == (int)LispDataType.Int16 || oVal.TypeCode == (int)LispDataType.Text;
        }

        /// <summary>
        /// Returns 0 for any other type code; otherwise the conversion is left to
        /// Common.Convert.ToInt.
        /// </summary>
        private static int GetInt(TypedValue oVal)
        {
            if (IsNumberOrText(oVal))
                return Common.Convert.ToInt(oVal.Value);

            return 0;
        }

        /// <summary>
        /// With no arguments this gives the current document's report if one exists. Otherwise the
        /// loop stops after its first element, so only args[0] is used as the id, and later
        /// arguments stay free for the caller. For example, (stadtcad_scanalyse_report_name 3 "A")
        /// looks up report 3. The result is null when no report matches or the first argument is
        /// not a number or text.
        /// </summary>
        private static Analyse.QuantityReport GetReport(ResultBuffer rb)
        {
            Analyse.QuantityReport oReport = null;

            if (rb == null)
            {
                if (Analyse.QuantityReports.Has(Docs.CurrentDoc))
                    oReport = Analyse.QuantityReports.Get(Docs.CurrentDoc);
            }
            else
            {
                TypedValue[] oArrVal = rb.AsArray();

                foreach (TypedValue oVal in oArrVal)
                {
                    if (oArrVal.Length >= 1 && IsNumberOrText(oVal))
                    {
                        int nId = GetInt(oVal);

                        if (Analyse.QuantityReports.Has(nId))
                            oReport = Analyse.QuantityReports.Get(nId);
                    }
                    break;
                }
            }

            return oReport;
        }

        /// <summary>
        /// Returns the island area of one closed polyline as a double. It gives 0.0 when the entity
        /// is found but is not a closed Polyline or Polyline2d, and null when the arguments are not
        /// a single live ObjectId.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_area")]
        static public object LispScAnalyseArea(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_area", rb);
            double d = 0;

            if (rb != null)
            {
                TypedValue[] oArrVal = rb.AsArray();

                if (oArrVal.Length == 1 && oArrVal[0].TypeCode == (int)LispDataType.ObjectId && !Objects.Erased((ObjectId)oArrVal[0].Value))
                {
                    {
                        using (Transaction oTransaction = Docs.NewTransaction)
                        {
                            Entity oEnt = oTransaction.GetObject((ObjectId)oArrVal[0].Value, OpenMode.ForRead) as Entity;

                            Type oTypeData = oEnt.GetType();

                            // GetType is compared for exact equality, so only these two classes
                            // pass; types derived from them, and Polyline3d, give 0.
                            if ((oTypeData == typeof(Polyline) || oTypeData == typeof(Polyline2d)))
                            {
                                Curve crv = (Curve)oEnt;

                                if (crv.Closed)
                                    d = Analyse.Islands.Get(crv).Area;
                            }
                            oEnt.Dispose();
                            // The object was opened read-only; committing just ends the
                            // transaction.
                            oTransaction.Commit();
                        }
                    }
                    // Returning inside this branch keeps 0.0 for "valid id, wrong or open entity"
                    // apart from null for bad arguments.
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// The arguments from index 0 are turned into records for the overlap table export. When
        /// there are no arguments, or they give no records, any existing overlap table is deleted
        /// and null is returned.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_exportoverlaptable")]
        static public string LispScAnalyseExportOverlapTable(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_exportoverlaptable", rb);
            DataRecords records = new DataRecords();
            if (rb != null && (records = Convert.GetRecords(rb.AsArray(), 0)) != null)
                return Analyse.Export.ExportOverlapTable(records);
            else
            {
                Analyse.Export.ExportOverlapTableDelete(null);
                return null;
            }
        }
        /// <summary>
        /// Deletes the overlap table only when called with no arguments; any argument returns false
        /// without deleting anything.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_deleteoverlaptable")]
        static public bool LispScAnalyseExportDeleteTable(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_deleteoverlaptable", rb);
            if (rb == null)
                return Analyse.Export.ExportOverlapTableDelete(null);
            else
                return false;
        }
        /// <summary>
        /// An optional leading text argument is taken as the output directory, and the records then
        /// start at index 1 instead of 0. For example, ("C:\\out" rec1 rec2) gives sDir "C:\\out"
        /// and reads records from index 1. Null is returned when no records result.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_exportstrucmeasureanalysistable")]
        static public string LispScAnalyseExportStrucMeasureAnalysisTable(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_exportstrucmeasureanalysistable", rb);
            if (rb != null)
            {
                int iArg = 0;
                string sDir = null;
                TypedValue[] arrArgs = rb.AsArray();

                if (arrArgs[0].TypeCode == (int)LispDataType.Text)
                {
                    sDir = arrArgs[0].Value.ToString();
                    iArg = 1;
                }

                // sDir stays null when no directory text was given, and it is passed on as null.
                DataRecords records = Convert.GetRecords(arrArgs, iArg);

                if (records != null && records.Count > 0)
                    return Analyse.Export.ExportToDbf(sDir, "nutzwert_overview", records, "_stat_sn");
            }
            return null;
        }
        /// <summary>
        /// Returns the ObjectIds whose topology matches a bit mask: 1 for points and blocks, 2 for
        /// lines and 4 for areas. The default 7 keeps all three. Positions 0 and 1 of the flattened
        /// arguments may each hold an Int16 mask, a selection set or an id list. For example, (ss
        /// 4) keeps only the areas in the selection set.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_filterfortopology")]
        static public ResultBuffer LispScAnalyseFilterForTopology(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_filterfortopology", rb);
            int iArgCount = 0;
            int iTopology = 7;
            TypedValue[] arrArgs = null;
            ObjectId[] arrObjects = null;

            // Fallback source of objects: the valid objects of the current document's report, used
            // only when that report has a result.
            ScFunctions.Invoker EmptyAnalysis = delegate
            {
                Analyse.QuantityReport oReport = Analyse.QuantityReports.Get(Docs.CurrentDoc);

                if (oReport != null && oReport.HasResult)
                    arrObjects = oReport.ValidObjects.Select(oItem => oItem.ScObj.ObjectId).ToArray();
            };

            // Reads the selection set at the given argument position into arrObjects, which the
            // delegate captures.
            ScFunctions.PosInvoker GetSelectionSet = delegate(int iArg)
            {
                SelectionSet oSelectionSet = (SelectionSet)arrArgs[iArg].Value;
                arrObjects = oSelectionSet.GetObjectIds();
            };

            // Process Parameter
            if (rb != null)
            {
                arrArgs = rb.AsArray();
                iArgCount = arrArgs.Length;

                switch (arrArgs[0].TypeCode)
                {
                    case (int)LispDataType.Int16: iTopology = System.Convert.ToInt32(arrArgs[0].Value); break;
                    case (int)LispDataType.SelectionSet: GetSelectionSet(0); break;
                    case (int)LispDataType.ListBegin: arrObjects = Convert.GetArrayOfObjectIds(arrArgs, 0); break;
                    default: break;
                }

                // topology specified or selection set !
                if (iArgCount == 1)
                {
                    // The report fallback applies only with no arguments or a single argument,
                    // such as just a mask; with two arguments an empty object set stays empty and
                    // gives null.
                    if (arrObjects == null || arrObjects.Length == 0)
                        EmptyAnalysis();
                }
                else
                {
                    switch (arrArgs[1].TypeCode)
                    {
                        case (int)LispDataType.Int16: iTopology = System.Convert.ToInt32(arrArgs[1].Value); break;
                        case (int)LispDataType.SelectionSet: GetSelectionSet(1); break;
                        case (int)LispDataType.ListBegin: arrObjects = Convert.GetArrayOfObjectIds(arrArgs, 1); break;
                        default: break;
                    }
                }
            }
            else
                EmptyAnalysis();

            if (arrObjects != null && arrObjects.Length > 0)
            {
                // For example, 5 (binary 101) sets bPoint and bArea but not bLine.
                bool bPoint = (iTopology & 1) == 1;
                bool bLine = (iTopology & 2) == 2;
                bool bArea = (iTopology & 4) == 4;
                ScObjDatas oDatas;
                // Entries that are not IsValid are dropped before filtering.
                List<ScObj> oListObjects = ScObj.FromObjList(arrObjects, out oDatas).FindAll(oItem => oItem.IsValid);

                if (oListObjects.Count > 0)
                {
                    // Once valid objects exist, the list is returned even if no topology matches,
                    // so the caller gets an empty list rather than null.
                    ResultBuffer oRB = new ResultBuffer();
                    Convert.ListBegin(oRB);

                    foreach (ScObj oScObj in oListObjects)
                    {
                        GeometryType eType = oScObj.Topology;

                        // && binds tighter than ||, so each geometry type is tested only against
                        // its own bit, and blocks share the point bit.
                        if ((eType == GeometryType.Point || eType == GeometryType.Block) && bPoint || eType == GeometryType.Line && bLine || eType == GeometryType.Area && bArea)
                            oRB.Add(Convert.GetTypedValue(oScObj.ObjectId));
                    }
                    Convert.ListEnd(oRB);
                    return oRB;
                }
            }

            // Null means no objects were given or found, or none of them were valid.
            return null;
        }
        /// <summary>
        /// For one live, closed Polyline or Polyline2d (exact class), returns a nested list. It
        /// holds the pairs AREAOBJ and AREAISL, then the lists ISLANDS, IGNORED and EXCLUDE, each
        /// headed by its label. Null is returned for other entities or bad arguments.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_islands")]
        static public ResultBuffer LispScAnalyseIslands(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_islands", rb);
            if (rb != null)
            {
                TypedValue[] oArrVal = rb.AsArray();

                if (oArrVal.Length == 1 && oArrVal[0].TypeCode == (int)LispDataType.ObjectId && !Objects.Erased((ObjectId)oArrVal[0].Value))
                {
                    bool bSuccess = false;
                    ResultBuffer oRes = null;
                    Analyse.IslandData oIslData = null;

                    try
                    {
                        {
                            using (Transaction oTransaction = Docs.NewTransaction)
                            {
                                Entity oEnt = oTransaction.GetObject((ObjectId)oArrVal[0].Value, OpenMode.ForRead) as Entity;

                                Type oTypeData = oEnt.GetType();

                                if ((oTypeData == typeof(Polyline) || oTypeData == typeof(Polyline2d)))
                                {
                                    Curve crv = (Curve)oEnt;

                                    if (crv.Closed)
                                    {
                                        oIslData = Analyse.Islands.Get(crv);

                                        oRes = new ResultBuffer();
                                        Convert.ListBegin(oRes);

                                        // AREAOBJ carries AreaGeometry and AREAISL carries Area,
                                        // both from the same island data.
                                        Convert.AddDottedPair(oRes, "AREAOBJ", oIslData.AreaGeometry);
                                        Convert.AddDottedPair(oRes, "AREAISL", oIslData.Area);

                                        Convert.ListBegin(oRes);
                                            oRes.Add(Convert.GetTypedValue("ISLANDS"));
                                            // A null collection still gives its labelled sub-list,
                                            // holding only the label string.
                                            if (oIslData.Islands != null)
                                                foreach (object o in oIslData.Islands)
                                                    oRes.Add(Convert.GetTypedValue(o));
                                        Convert.ListEnd(oRes);

                                        Convert.ListBegin(oRes);
                                            // The Identic collection is reported under the label
                                            // IGNORED.
                                            oRes.Add(Convert.GetTypedValue("IGNORED"));
                                            if (oIslData.Identic != null)
                                                foreach (object o in oIslData.Identic)
                                                    oRes.Add(Convert.GetTypedValue(o));
                                        Convert.ListEnd(oRes);

                                        Convert.ListBegin(oRes);
                                            oRes.Add(Convert.GetTypedValue("EXCLUDE"));
                                            if (oIslData.Exclude != null)
                                                foreach (object o in oIslData.Exclude)
                                                    oRes.Add(Convert.GetTypedValue(o));
                                        Convert.ListEnd(oRes);

                                        // Closes the outer list opened at the top, so the list
                                        // begin and end calls stay balanced.
                                        Convert.ListEnd(oRes);

                                        bSuccess = true;
                                        crv.Dispose();
                                    }
                                }
                                oEnt.Dispose();
                                oTransaction.Commit();
                            }
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception)
                    {
                        // bSuccess is set only after the whole list is built, so a runtime
                        // exception during building discards the partial buffer. An exception
                        // after that point still returns the finished list, and other exception
                        // types are not caught here.
                        if (!bSuccess)
                            oRes = null;
                    }
                    return oRes;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the value of ScObj.GetOffsetDir for a Polyline or Polyline2d given as the single
        /// ObjectId argument. It gives 0 for any other entity, for bad arguments, or when an
        /// AutoCAD runtime exception is raised.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_offsetdir")]
        static public int LispScAnalyseOffsetDir(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_offsetdir", rb);
            int d = 0;

            if (rb != null)
            {
                TypedValue[] oArrVal = rb.AsArray();

                if (oArrVal.Length == 1 && oArrVal[0].TypeCode == (int)LispDataType.ObjectId)
                {
                    {
                        try
                        {
                            using (Transaction oTransaction = Docs.NewTransaction)
                            {
                                DBObject oEnt = oTransaction.GetObject((ObjectId)oArrVal[0].Value, OpenMode.ForRead);

                                // Unlike the area and islands functions, 'is' also accepts classes
                                // derived from these two, and erased objects are not filtered out
                                // in advance.
                                if (oEnt != null && (oEnt is Polyline || oEnt is Polyline2d))
                                {
                                    d = ScObj.GetOffsetDir(oEnt as Curve);
                                    oEnt.Dispose();
                                }

                                oTransaction.Commit();      // Commit & Dispose
                            }
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception)
                            {   }

                    }
                }
            }
            return d;
        }

        /// <summary>
        /// Runs an analysis and returns the report id as a string, or null when a given id has no
        /// report. The branches are tested in order, and the argument count tells the forms apart.
        /// A LISP id list flattens to ListBegin, ids, ListEnd, so a bare list has at least 3
        /// elements and an id followed by a list has at least 4.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_analyse")]
        static public object LispScAnalyseReportAnalyse(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_analyse", rb);
            if (rb == null)
            {
                // With no arguments, the current document's report is created if needed and then
                // analysed as a whole.
                Analyse.QuantityReport report = Analyse.QuantityReports.GetOrCreate(Docs.CurrentDoc);
                report.Analyse();
                return report.Id.ToString();
            }
            else
            {
                // scanalyse_report_analyse
                // (int Id)
                // (int Id SelectionSet)
                // (SelectionSet)
                // (int Id ObjectId...)
                // (ObjectId...)    latest id

                TypedValue[] args = rb.AsArray();

                if (args.Length == 1 && IsNumberOrText(args[0]))
                {
                    int idReport = GetInt(args[0]);
                    Analyse.QuantityReport oReport = Analyse.QuantityReports.Get(idReport);

                    if (oReport != null)
                    {
                        oReport.Analyse();
                        return oReport.Id.ToString();
                    }
                    return null;
                }
                else if (args.Length == 1 && args[0].TypeCode == (int)LispDataType.SelectionSet)
                {
                    SelectionSet oSelectionSet = (SelectionSet)args[0].Value;
                    ObjectId[] oArrObjects = oSelectionSet.GetObjectIds();

                    Analyse.QuantityReport oReport = Analyse.QuantityReports.GetOrCreate(Docs.CurrentDoc);
                    oReport.Analyse(oArrObjects);
                    return oReport.Id.ToString();
                }
                else if (args.Length >= 3 && Convert.GetArrayOfObjectIds(args, 0) != null)
                {
                    Analyse.QuantityReport oReport = Analyse.QuantityReports.GetOrCreate(Docs.CurrentDoc);
                    oReport.Analyse(Convert.GetArrayOfObjectIds(args, 0));
                    return oReport.Id.ToString();
                }
                else if (args.Length == 2 && IsNumberOrText(args[0]) && args[1].TypeCode == (int)LispDataType.SelectionSet)
                {
                    int idReport = GetInt(args[0]);
                    SelectionSet oSelectionSet = (SelectionSet)args[1].Value;
                    ObjectId[] oArrObjects = oSelectionSet.GetObjectIds();

                    Analyse.QuantityReport oReport = Analyse.QuantityReports.Get(idReport);

                    if (oReport != null)
                    {
                        oReport.Analyse(oArrObjects);
                        return oReport.Id.ToString();
                    }
                    return null;
                }
                else if (args.Length > 3 && IsNumberOrText(args[0]) && Convert.GetArrayOfObjectIds(args, 1) != null)
                {
                    int idReport = GetInt(args[0]);

                    Analyse.QuantityReport oReport = Analyse.QuantityReports.Get(idReport);

                    if (oReport != null)
                    {
                        oReport.Analyse(Convert.GetArrayOfObjectIds(args, 1));
                        return oReport.Id.ToString();
                    }
                    return null;
                }
            }
            return null;
        }

        // stadtcad_scanalyse_report_getorcreate
        // no params
        [LispFunction("stadtcad_scanalyse_report_getorcreate")]
        static public object LispScAnalyseReportGetOrCreate(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_getorcreate", rb);
            if (rb == null)
                return Analyse.QuantityReports.GetOrCreate(null).Id.ToString();
            return null;
        }
        /// <summary>
        /// Lists the ObjectIds of the report's invalid objects; when there are none this is an
        /// empty list, not null. The report must have a result.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_invalidobjects")]
        static public object LispScAnalyseReportInvalidObjects(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_invalidobjects", rb);
            Analyse.QuantityReport oReport = GetReport(rb);

            if (oReport != null && oReport.HasResult)
            {
                rb = new ResultBuffer();

                Convert.ListBegin(rb);
                foreach (Analyse.QuantityReportGeometry oGeometry in oReport.InvalidObjects)
                    rb.Add(new TypedValue((int)LispDataType.ObjectId, oGeometry.ScObj.ObjectId));
                Convert.ListEnd(rb);

                return rb;
            }
            return null;
        }
        /// <summary>
        /// With no arguments it reads the current document's ReadIslands flag. A single T or nil
        /// sets that flag on the current document's report and returns it, and a single id reads
        /// the flag of that report. False also covers "no such report" and any other argument form.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_islands")]
        static public bool LispScAnalyseReportIslands(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_islands", rb);
            Document oDoc = Docs.CurrentDoc;

            if (rb == null)     //  -> current report
            {
                if (Analyse.QuantityReports.Has(oDoc))
                {
                    Analyse.QuantityReport oReport = Analyse.QuantityReports.Get(oDoc);
                    return oReport.ReadIslands;
                }
                return false;
            }

            TypedValue[] args = rb.AsArray();

            if (args.Length > 2)
                return false;

            if (args.Length == 1 && (args[0].TypeCode == (int)LispDataType.Nil || args[0].TypeCode == (int)LispDataType.T_atom))
            {
                // Setting the flag never creates a report; without one for the current document
                // the call returns false.
                if (Analyse.QuantityReports.Has(oDoc))
                {
                    Analyse.QuantityReport oReport = Analyse.QuantityReports.Get(oDoc);
                    oReport.ReadIslands = (args[0].TypeCode == (int)LispDataType.T_atom);
                    return oReport.ReadIslands;
                }
                return false;
            }
            else if (args.Length == 1 && IsNumberOrText(args[0]))
            {
                int idReport = GetInt(args[0]);

                // An id only reads the flag; there is no form here that sets it for a report
                // chosen by id.
                if (Analyse.QuantityReports.Has(idReport))
                    return Analyse.QuantityReports.Get(idReport).ReadIslands;

                return false;
            }
            else
                return false;
        }
        /// <summary>
        /// Lists the island ObjectIds from the report's GetIslands, or returns null when there are
        /// none or the report has no result.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_islandsobjects")]
        static public ResultBuffer LispScAnalyseReportIslandsObjects(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_islandsobjects", rb);
            Analyse.QuantityReport oReport = GetReport(rb);

            if (oReport != null && oReport.HasResult)
            {
                ObjectIdCollection oColl = oReport.GetIslands();

                if (oColl.Count > 0)
                {
                    rb = new ResultBuffer();

                    Convert.ListBegin(rb);

                        foreach (ObjectId oId in oColl)
                            rb.Add(Convert.GetTypedValue(oId));

                    Convert.ListEnd(rb);

                    return rb;
                }
            }
            return null;
        }
        /// <summary>
        /// The valid objects are turned into map data and then into LISP records by
        /// Convert.AddRecords; null is returned while the report has no result.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_mapdata")]
        static public object LispScAnalyseReportMapData(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_mapdata", rb);
            Analyse.QuantityReport oReport = GetReport(rb);

            if (oReport != null && oReport.HasResult)
                return Convert.AddRecords(oReport.ValidObjects.AsMapData());

            return null;
        }
        /// <summary>
        /// Gets or sets a report name. The report comes from the first argument, and a second text
        /// argument sets the name. For example, (stadtcad_scanalyse_report_name 2 "Plan") renames
        /// report 2 and returns "Plan". A second argument that is not text returns null and leaves
        /// the name unchanged.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_name")]
        static public string LispScAnalyseReportName(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_name", rb);
            Analyse.QuantityReport oReport = GetReport(rb);

            if (oReport != null)
            {
                if (Convert.Count(rb) > 1)
                {
                    TypedValue[] values = rb.AsArray();

                    if (values[1].TypeCode == (int)LispDataType.Text)
                    {
                        oReport.Name = values[1].Value.ToString();
                        return oReport.Name;
                    }
                    return null;
                }
                return oReport.Name;
            }
            return null;
        }
        /// <summary>
        /// Same get-or-set pattern as the name function above, applied to the report's Path.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_path")]
        static public string LispScAnalyseReportPath(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_path", rb);
            Analyse.QuantityReport oReport = GetReport(rb);

            if (oReport != null)
            {
                if (Convert.Count(rb) > 1)
                {
                    TypedValue[] values = rb.AsArray();

                    if (values[1].TypeCode == (int)LispDataType.Text)
                    {
                        oReport.Path = values[1].Value.ToString();
                        return oReport.Path;
                    }
                    return null;
                }
                return oReport.Path;
            }
            return null;
        }
    }
}
