/*
 * Exposes quantity reports, project folders and AutoCAD application settings to AutoLISP through
 * functions registered with LispFunction. Most entry points first log their name and arguments
 * through WriteLog. They then inspect the ResultBuffer by argument count and type code, and answer
 * with a ResultBuffer, a string, a bool or null, which LISP receives as nil. Reports are shared
 * state kept in QuantityReports and are found either by the current document or by a numeric id.
 * That id is handed back to LISP as a string so later calls can address the same report.
 * Initialize runs when the assembly is loaded and builds the profile and project indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using braraVia.AutoCAD;
using braraVia.Analyse;
using braraVia.StadtCAD;
using braraVia.Common;
using Convert = braraVia.AutoCAD.Convert;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        #region Quantity Report

        /// <summary>
        /// Picks the form of the call from the argument count and types. With no arguments it lists
        /// the current document's report objects. One number or text lists report objects by id.
        /// One selection set stores its objects in the current document's report, creating it if
        /// needed. An id plus a selection set stores them in an existing report. A list of object
        /// ids, optionally preceded by an id, does the same. Forms that store objects return the
        /// report id as a string, and unknown ids return nil.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_objects")]
        public static object LispScAnalyseReportObjects(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_objects", rb);

            // A call without arguments arrives as a null buffer, so this branch reads the report
            // of the current document instead of parsing arguments.
            if (rb == null)
            {
                if (QuantityReports.Has(Docs.CurrentDoc))
                {
                    QuantityReport report = QuantityReports.Get(Docs.CurrentDoc);

                    // A report without objects yields nil rather than an empty list, so LISP can
                    // test the result directly.
                    if (report.Objects.Count() > 0)
                    {
                        rb = new ResultBuffer();

                        // ListBegin and ListEnd wrap the ids so LISP receives them as one list,
                        // not as separate return values.
                        Convert.ListBegin(rb);

                        foreach (ObjectId oId in report.Objects)
                            rb.Add(new TypedValue((int)LispDataType.ObjectId, oId));

                        Convert.ListEnd(rb);

                        return rb;
                    }
                }

                return null;
            }

            TypedValue[] args = rb.AsArray();
            ObjectId[] oIds;

            // The report id may come as a number or as text, and GetInt turns either into the
            // integer key used by QuantityReports.
            if (args.Length == 1 && IsNumberOrText(args[0]))
            {
                int iReportId = GetInt(args[0]);

                if (QuantityReports.Has(iReportId))
                {
                    QuantityReport report = QuantityReports.Get(iReportId);

                    if (report.Objects.Count() > 0)
                    {
                        rb = new ResultBuffer();

                        Convert.ListBegin(rb);

                        foreach (ObjectId oId in report.Objects)
                            rb.Add(new TypedValue((int)LispDataType.ObjectId, oId));

                        Convert.ListEnd(rb);

                        return rb;
                    }
                }

                return null;
            }
            else if (args.Length == 1 && args[0].TypeCode == (int)LispDataType.SelectionSet)
            {
                SelectionSet ss = (SelectionSet)args[0].Value;
                QuantityReport report = QuantityReports.GetOrCreate(Docs.CurrentDoc);
                // Assigning Objects replaces the report's whole object set; earlier objects are
                // not kept.
                report.Objects = ss.GetObjectIds();

                // The id goes back as a string so the LISP caller can pass it to the other report
                // functions.
                return report.Id.ToString();
            }
            else if (args.Length == 2 && args[1].TypeCode == (int)LispDataType.SelectionSet)
            {
                int iReportId = GetInt(args[0]);

                if (QuantityReports.Has(iReportId))
                {
                    QuantityReport report = QuantityReports.Get(iReportId);

                    SelectionSet ss = (SelectionSet)args[1].Value;
                    report.Objects = ss.GetObjectIds();

                    return report.Id.ToString();
                }

                return null;
            }
            else if (args.Length >= 3 && (oIds = Convert.GetArrayOfObjectIds(args, 0)) != null)
            {
                QuantityReport report = QuantityReports.GetOrCreate(Docs.CurrentDoc);
                report.Objects = oIds;

                return report.Id.ToString();
            }
            else if (args.Length > 3 && IsNumberOrText(args[0]) && (oIds = Convert.GetArrayOfObjectIds(args, 1)) != null)
            {
                int iReportId = GetInt(args[0]);

                if (QuantityReports.Has(iReportId))
                {
                    QuantityReport report = QuantityReports.Get(iReportId);
                    report.Objects = oIds;

                    return report.Id.ToString();
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// GetReport resolves the report from the arguments. Nil is returned both for an unknown
        /// report and for one whose HasResult is false, so callers cannot tell these cases apart.
        /// Each used definition record is appended inside one outer list.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_useddefs")]
        public static object LispScAnalyseReportUsedDefs(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_useddefs", rb);

            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                rb = new ResultBuffer();

                Convert.ListBegin(rb);

                report.UsedDefinitions.AsRecords().ForEach(d => Convert.AddRecord(rb, d));

                Convert.ListEnd(rb);

                return rb;
            }

            return null;
        }

        [LispFunction("stadtcad_scanalyse_report_validdata")]
        public static object LispScAnalyseReportValidData(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_validdata", rb);

            QuantityReport report = GetReport(rb);
            // AddRecords builds the whole buffer from the report's records itself, so no ListBegin
            // or ListEnd is needed here.
            if (report != null && report.HasResult)
                return Convert.AddRecords(report.AsRecords());

            return null;
        }

        /// <summary>
        /// Returns the ObjectId of the ScObj held by each valid report entry, as one list.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_validobjects")]
        public static object LispScAnalyseReportValidObjects(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_validobjects", rb);

            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
            {
                rb = new ResultBuffer();

                Convert.ListBegin(rb);

                foreach (QuantityReportGeometry qrg in report.ValidObjects)
                    rb.Add(new TypedValue((int)LispDataType.ObjectId, qrg.ScObj.ObjectId));

                Convert.ListEnd(rb);

                return rb;
            }

            return null;
        }

        /// <summary>
        /// The valid* functions below share one pattern: resolve the report, require HasResult and
        /// convert one collection of the report to records.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_validpolygons")]
        public static object LispScAnalyseReportValidPolygons(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_validpolygons", rb);

            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
                return Convert.AddRecords(report.ValidPolygons.AsRecords());

            return null;
        }

        [LispFunction("stadtcad_scanalyse_report_validpolylines")]
        public static object LispScAnalyseReportValidPolylines(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_validpolylines", rb);

            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
                return Convert.AddRecords(report.ValidPolylines.AsRecords());

            return null;
        }

        [LispFunction("stadtcad_scanalyse_report_validpoints")]
        public static object LispScAnalyseReportValidPoints(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_validpoints", rb);

            QuantityReport report = GetReport(rb);
            // The LISP name speaks of points, but the collection read here is ValidSymbols.
            if (report != null && report.HasResult)
                return Convert.AddRecords(report.ValidSymbols.AsRecords());

            return null;
        }

        [LispFunction("stadtcad_scanalyse_report_validpointsorppos")]
        public static object LispScAnalyseReportValidPointsOrPPOs(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_validpointsorppos", rb);

            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
                return Convert.AddRecords(report.ValidSymbolsOrPPOs.AsRecords());

            return null;
        }

        [LispFunction("stadtcad_scanalyse_report_validppos")]
        public static object LispScAnalyseReportValidPPOs(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_validppos", rb);

            QuantityReport report = GetReport(rb);
            if (report != null && report.HasResult)
                return Convert.AddRecords(report.ValidPPOs.AsRecords());

            return null;
        }

        /// <summary>
        /// Both registered names call this method. A leading text that is not a known report id is
        /// taken as a file name, and the remaining arguments choose the source. The source is a
        /// report id, a selection set, a list of object ids or a list of records.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_reportsummary")]
        [LispFunction("stadtcad_scanalyse_report_summary")]
        public static string LispScAnalyseReportSummary(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_summary", rb);

            if (rb == null)
            {
                // The typed local selects the ObjectId[] overload; a bare null literal would not
                // resolve between it and the DataRecords overload.
                ObjectId[] oIds = null;

                return Export.ReportSummaryDatabase(null, oIds);
            }

            int i = 0;
            string filename = null;

            TypedValue[] args = rb.AsArray();

            // For example, ("summary" 3) sets filename to "summary" and i to 1, so the next check
            // reads report id 3 from args[1]. A text that is itself a known report id skips this
            // branch and is handled as an id below.
            if (args[0].TypeCode == (int)LispDataType.Text && !QuantityReports.Has(GetInt(args[0])))
            {
                filename = args[0].Value.ToString();
                i = 1;
                if (args.Length == 1) return Export.ReportSummaryDatabase(filename, (ObjectId[])null);
            }
            else if (IsNumberOrText(args[0]))
            {
                if (QuantityReports.Has(GetInt(args[0])))
                    return QuantityReports.Get(GetInt(args[0])).CreateReportSummaryDatabase();
                else return null;
            }

            // Because && binds tighter than ||, Int16 and Int32 pass unconditionally and text
            // passes only when it names an existing report, which the next line checks again for
            // the numeric cases.
            if (args[i].TypeCode == (int)LispDataType.Int16 || args[i].TypeCode == (int)LispDataType.Int32 || args[i].TypeCode == (int)LispDataType.Text && QuantityReports.Has(GetInt(args[i])))
            {
                if (QuantityReports.Has(GetInt(args[i])))
                    return QuantityReports.Get(GetInt(args[i])).CreateReportSummaryDatabase(filename);
                else return null;
            }
            else if (args[i].TypeCode == (int)LispDataType.SelectionSet)
            {
                SelectionSet ss = (SelectionSet)args[i].Value;

                // An empty selection set falls through to the final nil.
                if (ss.Count > 0)
                    return Export.ReportSummaryDatabase(filename, ss.GetObjectIds());
            }
            else
            {
                // With fewer than three arguments no object id list is attempted and the arguments
                // are read as records straight away.
                ObjectId[] oIds = args.Length > 2 ? Convert.GetArrayOfObjectIds(args, i) : null;

                if (oIds != null)
                    return Export.ReportSummaryDatabase(filename, oIds);

                // Object ids take priority; records are only read when no id list could be taken
                // from position i.
                DataRecords qrRecords = Convert.GetRecords(args, i);

                if (qrRecords != null && qrRecords.Count > 0)
                    return Export.ReportSummaryDatabase(filename, qrRecords);
            }

            return null;
        }

        /// <summary>
        /// With no arguments it writes the current document's report. With an id it writes that
        /// report. With an id and a text it passes the text to WriteDXF. The result of WriteDXF is
        /// returned, or nil when the report does not exist or the arguments match no form.
        /// </summary>
        [LispFunction("stadtcad_scanalyse_report_writedxf")]
        public static string LispScAnalyseReportWriteDXF(ResultBuffer rb)
        {
            WriteLog("stadtcad_scanalyse_report_writedxf", rb);

            if (rb == null)
            {
                if (QuantityReports.Has(Docs.CurrentDoc))
                {
                    QuantityReport report = QuantityReports.Get(Docs.CurrentDoc);

                    return report.WriteDXF();
                }

                return null;
            }

            TypedValue[] args = rb.AsArray();

            if (args.Length == 1 && IsNumberOrText(args[0]))
            {
                int iReportId = GetInt(args[0]);

                if (QuantityReports.Has(iReportId))
                    return QuantityReports.Get(iReportId).WriteDXF();
                else return null;
            }
            else if (args.Length == 2 && IsNumberOrText(args[0]) && args[1].TypeCode == (int)LispDataType.Text)
            {
                int iReportId = GetInt(args[0]);

                if (QuantityReports.Has(iReportId))
                    return QuantityReports.Get(iReportId).WriteDXF(args[1].Value.ToString());
                else return null;
            }

            return null;
        }

        #endregion

        #region Projects

        /// <summary>
        /// A single argument that is not text falls back to the current drawing, just like a call
        /// with no arguments; two or more arguments give nil.
        /// </summary>
        [LispFunction("stadtcad_project_getactive")]
        public static string LispScProjectGetActive(ResultBuffer rb)
        {
            WriteLog("stadtcad_project_getactive", rb);

            if (rb == null) return Projects.ProjectName(Docs.CurrentFile);
            else if (Convert.Count(rb) == 1)
            {
                object oFilename = Convert.Nth(rb, 0, LispDataType.Text);

                if (oFilename == null) return Projects.ProjectName(Docs.CurrentFile);
                else return Projects.ProjectName(oFilename.ToString());
            }
            else return null;
        }

        /// <summary>
        /// Only the call without arguments is answered; any argument yields nil.
        /// </summary>
        [LispFunction("stadtcad_projects_list")]
        public static ResultBuffer LispScProjectsList(ResultBuffer rb)
        {
            WriteLog("stadtcad_projects_list", rb);

            if (rb == null) return Convert.GetRecord(Projects.GetProjects());
            else return null;
        }

        /// <summary>
        /// Builds an association list of dotted pairs with six fixed keys, each mapped to one
        /// folder property of oFolders. LISP code reads the folders by these keys, so changing a
        /// key changes what callers find.
        /// </summary>
        private static ResultBuffer ProjectFoldersAsResultBuffer(ProjectFolders oFolders)
        {
            ResultBuffer rb = new ResultBuffer();

            Convert.ListBegin(rb);

            Convert.AddDottedPair(rb, "Z_PFAD", oFolders.Zeichnungen);
            Convert.AddDottedPair(rb, "R_PFAD", oFolders.Grundlagen);
            Convert.AddDottedPair(rb, "S_PFAD", oFolders.Dokumentation);
            Convert.AddDottedPair(rb, "T_PFAD", oFolders.Verfahren);
            Convert.AddDottedPair(rb, "K_PFAD", oFolders.JPG_PDF);
            Convert.AddDottedPair(rb, "M_PFAD", oFolders.Plot);

            Convert.ListEnd(rb);

            return rb;
        }

        /// <summary>
        /// With exactly one non-text argument it uses the project of the current drawing. If that
        /// project has no folders, folders built from the drawing file itself are returned. A text
        /// argument names the project. Every other call without a text name gets
        /// GetProjectFolders(false).
        /// </summary>
        [LispFunction("stadtcad_project_folders")]
        public static ResultBuffer LispScProjectFolders(ResultBuffer rb)
        {
            WriteLog("stadtcad_project_folders", rb);

            object oName = Convert.Nth(rb, 0, LispDataType.Text);
            string strName = oName == null ? null : oName.ToString();

            if (strName == null && Convert.Count(rb) == 1)
            {
                ProjectFolders folders = Projects.GetProjectFolders(Projects.ProjectName(Docs.CurrentFile));

                if (folders.IsEmpty)
                    folders = new ProjectFolders(Docs.CurrentFile);

                return ProjectFoldersAsResultBuffer(folders);
            }
            else if (strName == null)
                return ProjectFoldersAsResultBuffer(Projects.GetProjectFolders(false));
            else
               return ProjectFoldersAsResultBuffer(Projects.GetProjectFolders(strName));
        }

        /// <summary>
        /// The argument count selects the lookup. A non-text filename falls back to the current
        /// drawing, and a non-text project type is passed on as null. Three or more arguments give
        /// nil.
        /// </summary>
        [LispFunction("stadtcad_project_datafolder")]
        public static string LispScProjectDataFolder(ResultBuffer rb)
        {
            WriteLog("stadtcad_project_datafolder", rb);

            switch (Convert.Count(rb))
            {
                case 0:
                    return Projects.GetDrawingDataDir(Docs.CurrentFile);

                case 1:
                    object oFilename = Convert.Nth(rb, 0, LispDataType.Text);
                    return Projects.GetDrawingDataDir(oFilename == null ? Docs.CurrentFile : oFilename.ToString());

                case 2:
                    object oFilename2 = Convert.Nth(rb, 0, LispDataType.Text);
                    object oProjectType = Convert.Nth(rb, 1, LispDataType.Text);
                    return Projects.GetProjectFolderByDrawingFolder(oFilename2 == null ? Docs.CurrentFile : oFilename2.ToString(), oProjectType == null ? null : oProjectType.ToString());

                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same key layout as project_folders, but from GetProjectFolders(true), and only
        /// for a call without arguments.
        /// </summary>
        [LispFunction("stadtcad_project_tabpagenames")]
        public static ResultBuffer LispScProjectTabPageNames(ResultBuffer rb)
        {
            WriteLog("stadtcad_project_tabpagenames", rb);

            if (rb == null)
                return ProjectFoldersAsResultBuffer(Projects.GetProjectFolders(true));
            else return null;
        }

        #endregion

        #region Application

        /// <summary>
        /// Returns true only when exactly one non-empty text was given and the caption was set; any
        /// other call changes nothing and returns false.
        /// </summary>
        [LispFunction("autocad_caption")]
        public static bool LispScAutoCADCaption(ResultBuffer rb)
        {
            WriteLog("autocad_caption", rb);

            if (rb != null)
            {
                TypedValue[] args = rb.AsArray();

                if (args.Length == 1 && args[0].TypeCode == (int)LispDataType.Text && args[0].Value.ToString() != string.Empty)
                {
                    AcadApp.SetAcadCaption(args[0].Value.ToString());
                    // The window is disabled and then enabled again right after setting the
                    // caption, so it ends up enabled.
                    Windows.SetWindowEnabled(AcadApp.AcadIntPtr, false);
                    Windows.SetWindowEnabled(AcadApp.AcadIntPtr, true);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// No arguments or a single nil give the support paths, and a single T gives the search
        /// paths. The strings are added without ListBegin or ListEnd, unlike the hatch and linetype
        /// file lists.
        /// </summary>
        [LispFunction("autocad_searchpaths")]
        public static ResultBuffer LispScAutoCADSearchPaths(ResultBuffer rb)
        {
            WriteLog("autocad_searchpaths", rb);

            if (rb == null || (rb.AsArray().Length == 1 && rb.AsArray()[0].TypeCode == (int)LispDataType.Nil))
            {
                ResultBuffer rbRes = new ResultBuffer();
                AcadApp.AcadSupportPaths.ForEach(s => rbRes.Add(Convert.GetTypedValue(s)));
                return rbRes;
            }
            else if (rb.AsArray().Length == 1 && rb.AsArray()[0].TypeCode == (int)LispDataType.T_atom)
            {
                ResultBuffer rbRes = new ResultBuffer();
                AcadApp.AcadSearchPaths.ForEach(s => rbRes.Add(Convert.GetTypedValue(s)));
                return rbRes;
            }

            return null;
        }

        /// <summary>
        /// The file names are returned as one LISP list; any argument gives nil.
        /// </summary>
        [LispFunction("autocad_hatchpatternfiles")]
        public static ResultBuffer LispScAutoCADHatchPatternFiles(ResultBuffer rb)
        {
            WriteLog("autocad_hatchpatternfiles", rb);

            if (rb == null)
            {
                ResultBuffer rbRes = new ResultBuffer();
                Convert.ListBegin(rbRes);
                Hatches.HatchFiles.ForEach(s => rbRes.Add(Convert.GetTypedValue(s)));
                Convert.ListEnd(rbRes);
                return rbRes;
            }

            return null;
        }

        /// <summary>
        /// Each pattern becomes a sublist of dotted pairs with keys 1 for name, 2 for description
        /// and 3 for file name, all inside one outer list. The progress meter's limit is the
        /// pattern count, it advances once per pattern, and it is stopped and disposed before
        /// returning.
        /// </summary>
        [LispFunction("autocad_hatchpatterns")]
        public static ResultBuffer LispScAutoCADHatchPatterns(ResultBuffer rb)
        {
            WriteLog("autocad_hatchpatterns", rb);

            if (rb == null)
            {
                ResultBuffer rbRes = new ResultBuffer();
                List<HatchPatternName> HatchPatterns = Hatches.HatchPatterns;

                Convert.ListBegin(rbRes);

                ProgressMeter oMeter = new ProgressMeter();
                oMeter.SetLimit(HatchPatterns.Count);
                oMeter.Start("Ich suche Schraffurmuster...");

                foreach (HatchPatternName pattern in HatchPatterns)
                {
                    oMeter.MeterProgress();

                    Convert.ListBegin(rbRes);
                    Convert.AddDottedPair(rbRes, 1, pattern.PatternName);
                    Convert.AddDottedPair(rbRes, 2, pattern.Description);
                    Convert.AddDottedPair(rbRes, 3, pattern.FileName);
                    Convert.ListEnd(rbRes);
                }

                Convert.ListEnd(rbRes);

                oMeter.Stop();
                oMeter.Dispose();
                oMeter = null;

                return rbRes;
            }

            return null;
        }

        [LispFunction("autocad_ismap")]
        public static bool LispScAutoCADIsMap(ResultBuffer rb)
        {
            WriteLog("autocad_ismap", rb);

            return AcadApp.AcadIsMap;
        }

        /// <summary>
        /// The linetype file names are returned as one LISP list; any argument gives nil.
        /// </summary>
        [LispFunction("autocad_linetypefiles")]
        public static ResultBuffer LispScAutoCADLinetypeFiles(ResultBuffer rb)
        {
            WriteLog("autocad_linetypefiles", rb);

            if (rb == null)
            {
                ResultBuffer rbRes = new ResultBuffer();
                Convert.ListBegin(rbRes);
                Linetypes.LinetypeFiles.ForEach(s => rbRes.Add(Convert.GetTypedValue(s)));
                Convert.ListEnd(rbRes);
                return rbRes;
            }

            return null;
        }

        /// <summary>
        /// Builds the same sublist layout as autocad_hatchpatterns with a fourth pair, key 4,
        /// holding the linetype definition.
        /// </summary>
        [LispFunction("autocad_linetypepatterns")]
        public static ResultBuffer LispScAutoCADLinetypePatterns(ResultBuffer rb)
        {
            WriteLog("autocad_linetypepatterns", rb);

            if (rb == null)
            {
                ResultBuffer rbRes = new ResultBuffer();

                Convert.ListBegin(rbRes);

                // The local variable is named Linetypes, which shadows the class, so the class is
                // written with its full namespace.
                List<LinetypeDefinition> Linetypes = braraVia.AutoCAD.Linetypes.LinetypePatterns;

                ProgressMeter oMeter = new ProgressMeter();
                oMeter.SetLimit(Linetypes.Count);
                oMeter.Start("Ich suche Linientypen...");

                foreach (LinetypeDefinition linetype in Linetypes)
                {
                    oMeter.MeterProgress();

                    Convert.ListBegin(rbRes);
                    Convert.AddDottedPair(rbRes, 1, linetype.PatternName);
                    Convert.AddDottedPair(rbRes, 2, linetype.Description);
                    Convert.AddDottedPair(rbRes, 3, linetype.FileName);
                    Convert.AddDottedPair(rbRes, 4, linetype.Definition);
                    Convert.ListEnd(rbRes);
                }

                Convert.ListEnd(rbRes);

                oMeter.Stop();
                oMeter.Dispose();
                oMeter = null;

                return rbRes;
            }

            return null;
        }

        /// <summary>
        /// The module names are added as a flat sequence without list markers.
        /// </summary>
        [LispFunction("autocad_modules")]
        public static ResultBuffer LispScAppModules(ResultBuffer rb)
        {
            WriteLog("autocad_modules", rb);

            if (rb == null)
            {
                rb = new ResultBuffer();

                foreach (string module in AcadApp.AcadModules)
                    rb.Add(Convert.GetTypedValue(module));

                return rb;
            }

            return null;
        }

        /// <summary>
        /// Unlike the other entry points it does not log the call, and it ignores its arguments.
        /// </summary>
        [LispFunction("autocad_product_key")]
        public static string LispScAppProductKey(ResultBuffer rb)
        {
            return AcadApp.AcadKey;
        }
        #endregion

        /// <summary>
        /// Called by AutoCAD when the assembly loads. The object profile index is created before
        /// the installed profiles are reindexed. The reported profile count is read after both
        /// steps, so it reflects the reindexed set.
        /// </summary>
        public void Initialize()
        {
            Docs.CurrentEd.WriteMessage("\n" + Properties.Version.Name + "-Funktionsbibliothek wird geladen...");
            Docs.CurrentEd.WriteMessage("\nIch überprüfe die Datenbanken...");

            ObjectProfiles.CreateIndex();
            ObjectProfiles.Installed.Reindex(false);

            Projects.CreateIndex();

            Docs.CurrentEd.WriteMessage("\nEs stehen " + ObjectProfiles.Installed.Count.ToString() + " Objektprofile zur Verfügung...");
        }

        /// <summary>
        /// Nothing is released on unload.
        /// </summary>
        public void Terminate()
        {
        }

        /// <summary>
        /// Records each LISP call with its argument text, using the marker "&lt;leer&gt;" when the
        /// function was called without arguments.
        /// </summary>
        private static void WriteLog(string strLisp, ResultBuffer rb)
        {
            ScError.AddLisp(strLisp, rb == null ? "<leer>" : rb.ToString());
        }
    }
}
