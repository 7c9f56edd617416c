/*
 * Exposes object-profile, shape-name, transparency, view, clipboard and font helpers to AutoLISP,
 * plus one command that exports selected polygons to a polygon shapefile. Each LISP function first
 * logs its name and arguments through WriteLog, then inspects the ResultBuffer by count and type
 * code. It answers nil (null or false) for any argument shape it does not recognise. The profile
 * functions all read the shared ObjectProfiles state: the Installed collection looked up by ID
 * text, and the active profile. The export command runs a QuantityReport over the selection,
 * writes one shape per valid polygon with its islands as extra parts, and fills a fixed attribute
 * set per shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using braraVia.StadtCAD;
using braraVia.Analyse;
using ArcShapeFile;
using Convert = braraVia.AutoCAD.Convert;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
        #region LISP Functions

        /// <summary>
        /// Gibt eine Liste der Objektprofile und deren Profilschlüssel aus.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_list")]
        public static ResultBuffer LispScObjprofList(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_list", rb);

            // The result is one LISP list of dotted pairs, bracketed by ListBegin and ListEnd, so
            // the caller gets ((ID . Name) ...).
            ResultBuffer rbResult = new ResultBuffer();

            string[] selKeys;

            // keine Parameter
            if (rb == null)
            {
                rbResult.Add(new TypedValue((int)LispDataType.ListBegin));
                // Sorting is done on the shared Installed collection before it is enumerated, so
                // the pairs come out ordered by profile name.
                ObjectProfiles.Installed.SortByName();
                foreach (ObjectProfile oObjProf in ObjectProfiles.Installed)
                {
                    // Each pair puts the profile ID first, so a LISP assoc on the result maps an
                    // ID to its display name.
                    rbResult.AddDottedPair(oObjProf.ID, oObjProf.Name);
                }
                rbResult.Add(new TypedValue((int)LispDataType.ListEnd));
                return rbResult;
            }

            // Profilschlüssel als Liste von Strings
            selKeys = rb.GetArrayOfStrings(0);
            // When the first argument cannot be read as a string array, the function returns nil
            // instead of querying records; otherwise the keys are passed on as a list and the
            // recordsets are converted back into LISP records.
            if (selKeys != null)
                return Convert.GetRecords(ObjectProfiles.Installed.GetRecordsets(selKeys.ToList()));
            else
                return null;
        }

        /// <summary>
        /// Loggt sich im Objektprofilsystem ein.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_login")]
        public static bool LispScObjProfLogin(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_login", rb);
            // A login is only attempted when no arguments are given; any argument makes the call
            // return false without touching the password state.
            if (rb == null)
                return OVPassword.Login();
            else
                return false;
        }

        /// <summary>
        /// Liefert den Namen des aktiven Objektprofils.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_name")]
        public static string LispScObjprofName(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_name", rb);

            if (rb == null)
            {
                return ObjectProfiles.ActiveProfileName;
            }

            // Exactly one argument is accepted when the profile is named; two or more arguments
            // give nil.
            if (rb.Count() != 1)
                return null;

            // The single argument is read as text and used as the lookup key in the installed
            // collection; a key with no match gives null, and the function then returns nil.
            ObjectProfile oObjProf = ObjectProfiles.Installed[rb.Nth(0, LispDataType.Text).ToString()];
            if (oObjProf != null)
                return oObjProf.Name;
            
            return null;
        }

        /// <summary>
        /// Liefert oder setzt und validiert das Passwort des Objektprofilsystems.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_password")]
        public static string LispScObjprofPassword(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_password", rb);

            // null ergibt aktuelles Passwort
            if (rb == null)
                return OVPassword.Get();

            // The arguments are flattened into an array, so the branches below can check both the
            // count and the LISP type of each value.
            TypedValue[] rbValues = rb.AsArray();

            // Wert des Passworts
            if (rbValues.Length == 1 && (rbValues[0].TypeCode == (int)LispDataType.Text || rbValues[0].TypeCode == (int)LispDataType.Nil))
            {
                string sPassword;
                // Passing nil counts as setting an empty password; for example
                // (stadtcad_objprof_password nil) calls Set with "" and returns "" if Set accepts
                // it.
                if (rbValues[0].TypeCode == (int)LispDataType.Text)
                    sPassword = rbValues[0].Value.ToString();
                else
                    sPassword = "";
                // The password string is only echoed back when Set reports success; a rejected
                // value gives nil.
                return OVPassword.Set(sPassword) ? sPassword : null;
            }

            // neues Password erzeugen
            if (rbValues.Length == 1 && rbValues[0].TypeCode == (int)LispDataType.T_atom)
                return OVPassword.New();
            
            // Reached for more than one argument or a single argument that is neither text, nil
            // nor T.
            return null;
        }

        /// <summary>
        /// Liefert den Pfad zur Vorschau für das aktive oder ein via ID angegebenes Objektprofil.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_previewpath")]
        public static string LispScObjprofPreviewPath(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_previewpath", rb);

            // The preview path is built as ScProductDataPath + "GFK" + separator + profile number
            // + separator. For example, number 12 on Windows gives the data path followed by
            // GFK\12\, with a trailing separator.
            ObjectProfile oObjProf = null;

            // aktiver Schlüssel
            if (rb == null)
                return ScProduct.ScProductDataPath + "GFK" + System.IO.Path.DirectorySeparatorChar + ObjectProfiles.ActiveProfile.Number.ToString() + System.IO.Path.DirectorySeparatorChar;
            
            // via ID
            if (rb.Count() != 1)
                return null;

            // Only the number of the found profile goes into the path; an ID that is not installed
            // yields nil.
            oObjProf = ObjectProfiles.Installed[rb.Nth(0, LispDataType.Text).ToString()];
            if (oObjProf != null)
                return ScProduct.ScProductDataPath + "GFK" + System.IO.Path.DirectorySeparatorChar + oObjProf.Number.ToString() + System.IO.Path.DirectorySeparatorChar;
            
            return null;
        }

        /// <summary>
        /// Liefert die Eigenschaften für das aktive oder angegebene Objektprofil.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_props")]
        public static ResultBuffer LispScObjprofProperties(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_props", rb);

            // The profile stays null when more than one argument is passed, and the function then
            // falls through to nil.
            ObjectProfile oObjProf = null;
            ResultBuffer rbProps;

            // aktives Profilschema
            if (rb == null)
                oObjProf = ObjectProfiles.ActiveProfile;
            // Profilschema via ID bestimmen
            else if (rb.Count() == 1)
                oObjProf = ObjectProfiles.Installed[rb.Nth(0, LispDataType.Text).ToString()];

            // Objektprofil gefunden
            if (oObjProf != null)
            {
                // The properties are returned as one association list with fixed upper-case keys,
                // so LISP code can read single values with assoc, for example (cdr (assoc "TABLE"
                // props)).
                rbProps = new ResultBuffer();
                rbProps.Add(new TypedValue((int)LispDataType.ListBegin));

                // The order of the pairs is fixed but does not matter to assoc; the key strings
                // are what callers depend on.
                rbProps.AddDottedPair("NAME", oObjProf.Name);
                rbProps.AddDottedPair("ID", oObjProf.ID);
                rbProps.AddDottedPair("DESC", oObjProf.Desc);
                rbProps.AddDottedPair("TABLE", oObjProf.Table);
                rbProps.AddDottedPair("NUMBER", oObjProf.Number);
                rbProps.AddDottedPair("LEG1", oObjProf.Leg1);
                rbProps.AddDottedPair("LEG2", oObjProf.Leg2);
                rbProps.AddDottedPair("WERT1", oObjProf.Wert1);
                rbProps.AddDottedPair("WERT2", oObjProf.Wert2);
                rbProps.AddDottedPair("WERT3", oObjProf.Wert3);

                rbProps.Add(new TypedValue((int)LispDataType.ListEnd));
                return rbProps;
            }
            return null;
        }

        /// <summary>
        /// Aktualisiert die Liste der verfügbaren Objektprofile.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_rebuildlist")]
        public static bool LispScObjprofRebuildList(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_rebuildlist", rb);

            // ohne NULL-Parameter
            if (rb == null)
            {
                // A rebuild runs only when the call has no arguments; any argument leaves the
                // installed list untouched and returns false.
                ObjectProfiles.Installed.Rebuild();
                return true;
            }
            return false;

        }

        /// <summary>
        /// Setzt das Objektprofil.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_select")]
        public static string LispScObjprofSelect(ResultBuffer rb)
        {
            // The result of ObjectProfiles.Select is passed straight back, so its string or null
            // becomes the LISP result.
            WriteLog("stadtcad_objprof_select", rb);

            //kein Parameter bedeutet aktuelles Objektprofil
            if (rb == null)
                return ObjectProfiles.Select(ObjectProfiles.ActiveProfileID, false);

            // rb is known to be non-null here, so the arguments are read as an array and the first
            // one decides which form of the call this is.
            TypedValue[] rbValues = rb.AsArray();

            // T als einziger Parameter bedeutet Profilauswahl im Dialog
            TypedValue value = rbValues[0];
            // A leading T reselects the active profile with the dialog shown, and any further
            // arguments are not looked at.
            if (value.TypeCode == (int)LispDataType.T_atom)
                return ObjectProfiles.Select(ObjectProfiles.ActiveProfileID, true);

            // String gefolgt optionalem T Parameter für Dialog
            if (value.TypeCode == (int)LispDataType.Text)
            {
                // The text argument is the profile ID to select; the dialog flag stays false
                // unless a second argument is exactly T.
                string sProfID = value.Value.ToString();
                bool bSelect = false;

                // Two arguments allow an optional dialog flag; a second value that is not T is
                // accepted but leaves the dialog off. Three or more arguments give nil.
                if (rbValues.Length == 2)
                {
                    value = rbValues[1];
                    if (value.TypeCode == (int)LispDataType.T_atom)
                        bSelect = true;
                }
                else if (rbValues.Length > 2)
                    return null;

                return ObjectProfiles.Select(sProfID, bSelect);
            }

            // alle anderen Parameter ergeben Fehlerstatus
            return null;
        }

        /// <summary>
        /// Liefert den Tabellennamen im aktiven oder angegebenen Profilschema.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_tablename")]
        public static string LispScObjprofTableName(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_tablename", rb);

            ObjectProfile oObjProf = null;
            
            // aktiver Schlüssel
            if (rb == null)
            {
                // Without arguments the table name of the active profile is returned; with one ID
                // argument the table of that profile is returned.
                return ObjectProfiles.ActiveProfileTable;
            }

            // Exactly one argument is required for the lookup form; any other count returns nil.
            if (rb.Count() != 1)
                return null;

            oObjProf = ObjectProfiles.Installed[rb.Nth(0, LispDataType.Text).ToString()];
            if (oObjProf != null)
                return oObjProf.Table;

            return null;
        }

        /// <summary>
        /// Liefert den Pfad der Tabellendatei im aktiven oder angegebenen Profilschema.
        /// </summary>
        [LispFunctionAttribute("stadtcad_objprof_tablefile")]
        public static string LispScObjprofTableFile(ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_tablefile", rb);

            // The table-file form mirrors the table-name form but returns FullPath: with no
            // arguments it uses the active profile, and with one ID argument the installed profile
            // of that ID.
            ObjectProfile oObjProf = null;

            // aktiver Schlüssel
            if (rb == null)
                return ObjectProfiles.ActiveProfile.FullPath;

            if (rb.Count() != 1)
                return null;

            oObjProf = ObjectProfiles.Installed[rb.Nth(0, LispDataType.Text).ToString()];
            if (oObjProf != null)
                return oObjProf.FullPath;

            return null;
        }

        /// <summary>
        /// Liefert die Shape Namen zum angegebenen SHX zurück.
        /// </summary>
        [LispFunctionAttribute("shx_get_names")]
        public static ResultBuffer LispScSHXGetNames(ResultBuffer rb)
        {
            WriteLog("shx_get_names", rb);
            List<string> oList;

            if (rb != null)
            {
                TypedValue[] trvb = rb.AsArray();
                // Exactly one argument is accepted, and it must be text naming the SHX file.
                if (trvb.GetLength(0) == 1)
                {
                    TypedValue oRbItemValue = trvb[0];
                    // The conditions are checked left to right, so the SHX file is only read for a
                    // text argument. A null or empty name list makes the function return nil
                    // rather than an empty LISP list.
                    if ((oRbItemValue.TypeCode == (int)LispDataType.Text) && (oList = SHX.GetShapeNamesFromSHX(oRbItemValue.Value.ToString())) != null && oList.Count > 0)
                    {
                        ResultBuffer oResult = new ResultBuffer();
                        oResult.Add(new TypedValue((int)LispDataType.ListBegin));
                        // Each shape name becomes one text element of a flat LISP list.
                        foreach (string s in oList)
                            oResult.Add(new TypedValue((int)LispDataType.Text, s));
                        oResult.Add(new TypedValue((int)LispDataType.ListEnd));
                        return oResult;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gibt den Transparenzwert zurück.
        /// </summary>
        [LispFunctionAttribute("autocad_transparency_select")]
        public static object LispScTransparencySelect(ResultBuffer rb)
        {
            WriteLog("autocad_transparency_select", rb);

            // -1 marks "no start value"; the dialog is shown only when the value ends up at 0 or
            // above. The caption defaults to the fixed prompt text.
            int iTransparency = -1;
            string sInfo = "Neuer Transparenzwert";

            if (rb != null)
            {
                TypedValue[] rbValues = rb.AsArray();
                // One argument is either the start value (an Int16) or a caption (text), and a
                // lone caption starts the dialog at 0.
                if (rbValues.Length == 1)
                {
                    if (rbValues[0].TypeCode == (int)LispDataType.Int16)
                        iTransparency = System.Convert.ToInt32(rbValues[0].Value);
                    else if (rbValues[0].TypeCode == (int)LispDataType.Text)
                    {
                        sInfo = rbValues[0].Value.ToString();
                        iTransparency = 0;
                    }
                    else
                        return null;
                }
                else if (rbValues.Length == 2)
                {
                    // With two arguments each slot can be an integer or a text, in either order.
                    // For example ("Layer" 40) gives caption "Layer" and start value 40. Two texts
                    // leave the value at -1, so no dialog appears and nil is returned.
                    if (rbValues[0].TypeCode == (int)LispDataType.Int16)
                        iTransparency = System.Convert.ToInt32(rbValues[0].Value);
                    else if (rbValues[0].TypeCode == (int)LispDataType.Text)
                        sInfo = rbValues[0].Value.ToString();
                    else
                        return null;

                    // A later integer or text overwrites the earlier one of the same kind, so (10
                    // 20) starts the dialog at 20 with the default caption.
                    if (rbValues[1].TypeCode == (int)LispDataType.Int16)
                        iTransparency = System.Convert.ToInt32(rbValues[1].Value);
                    else if (rbValues[1].TypeCode == (int)LispDataType.Text)
                        sInfo = rbValues[1].Value.ToString();
                    else
                        return null;
                }
            }
            else
                iTransparency = 0;

            // A negative start value, whether passed in or left at -1, skips the dialog entirely
            // and returns nil.
            if (iTransparency > -1)
            {
                braraVia.Forms.TransparencyInput oDialog = new braraVia.Forms.TransparencyInput();

                oDialog.Transparency = iTransparency;
                oDialog.Text = sInfo;
                
                // The dialog is modal; only OK carries its transparency value over, and any other
                // result sets the value back to -1 so that nil is returned.
                System.Windows.Forms.DialogResult dlgOK = oDialog.ShowDialog();

                if (dlgOK == System.Windows.Forms.DialogResult.OK)
                    iTransparency = oDialog.Transparency;
                else
                    iTransparency = -1;

                // The form is disposed before the result is returned, so the value must be read
                // from it first.
                oDialog.Dispose();

                if (iTransparency > -1)
                    return iTransparency;
                else
                    return null;
            }

            return null;
        }

        #endregion

        #region Private

        /// <summary>
        /// Appends the outer ring of one report geometry to the shape's current part as X/Y pairs;
        /// the Z value is dropped.
        /// </summary>
        private static void CreatePolygon(ShapeFile oShapeFile, QuantityReportGeometry oObj)
        {
            Point3dCollection pnts = oObj.Geometry.Segments.GetVertices(5);
            // At least three vertices are needed for a ring; with fewer, nothing is written to the
            // shape's current part.
            if (pnts.Count > 2)
            {
                foreach (Point3d p in pnts)
                    oShapeFile.Vertices.Add(p.X, p.Y);
                // The first vertex is added again at the end so the ring is closed. For example, a
                // triangle A,B,C is written as A,B,C,A.
                oShapeFile.Vertices.Add(pnts[0].X, pnts[0].Y);
            }
        }

        #endregion

        #region Custom

        /// <summary>
        /// Interactive command: asks for a selection, analyses it as a quantity report, and writes
        /// the valid polygons to a shapefile next to the current drawing.
        /// </summary>
        [CommandMethod("TestStadtCAD")]
        public static void TestStadtCAD()
        {
            const string FILENAME = "_polygon.shp";
            const string FIELD_OBJECT_ID = "OBJID";
            const string FIELD_SYMBOL_NUMBER = "SC_NUMMER";
            const string FIELD_SYMBOL_NAME = "SCHLUESSEL";
            const string FIELD_PROF_ID = "PROF_ID";
            const string FIELD_PROF_NAME = "PROF_NAME";
            const string FIELD_PROF_CODE = "CODE_SC7";
            const string FIELD_SYMBOL_DISPLAY_NAME = "TYPUS";
            const string FIELD_LEGEND_1 = "LEG1";
            const string FIELD_LEGEND_2 = "LEG2";
            const string FIELD_VALUE_1 = "WERT1";
            const string FIELD_VALUE_2 = "WERT2";
            const string FIELD_VALUE_3 = "WERT3";
            const string FIELD_AREA_ISLAND = "FLAECHEM";
            const string FIELD_AREA = "FLAECHEQ";
            const string FIELD_OVL = "UEBERLAGER";
            const string FIELD_ISLANDS = "INSELLISTE";

            // Nothing happens when the selection is cancelled or empty, or when the report finds
            // no result; no message is written in those cases.
            PromptSelectionResult res = Docs.CurrentEd.GetSelection();
            if (res.Status == PromptStatus.OK)
            {
                if (res.Value.Count > 0)
                {
                    QuantityReport report = new QuantityReport(Docs.CurrentDoc);
                    report.Analyse(res.Value.GetObjectIds());

                    if (report.HasResult)
                    {
                        using (ProgressMeter progress = new ProgressMeter())
                        {
                            // The meter limit equals the number of valid polygons, matching the
                            // one MeterProgress call per polygon in the loop.
                            progress.SetLimit(report.ValidPolygons.Count);

                            try
                            {
                                progress.Start("Ich exportiere die Polygone...");

                                ShapeFile polygons = new ShapeFile();
                                // The file name is the drawing name without extension plus
                                // "_polygon.shp"; for example, Plan.dwg gives Plan_polygon.shp in
                                // the drawing's folder.
                                string sFile = System.IO.Path.Combine(Docs.CurrentDocDir, System.IO.Path.GetFileNameWithoutExtension(report.Document.Name) + FILENAME);
                                polygons.Open(sFile, eShapeType.shpPolygon, true);
                                // The text widths and the numeric precisions set here bound what
                                // the loop may write. ISLANDS is 250 characters wide, and its
                                // value is cut to fit below.
                                polygons.Fields.Add(FIELD_OBJECT_ID, eFieldType.shpText, 20);
                                polygons.Fields.Add(FIELD_SYMBOL_NUMBER, eFieldType.shpText, 250);
                                polygons.Fields.Add(FIELD_SYMBOL_NAME, eFieldType.shpText, 10);
                                polygons.Fields.Add(FIELD_PROF_ID, eFieldType.shpText, 20);
                                polygons.Fields.Add(FIELD_PROF_NAME, eFieldType.shpText, 250);
                                polygons.Fields.Add(FIELD_PROF_CODE, eFieldType.shpText, 30);
                                polygons.Fields.Add(FIELD_SYMBOL_DISPLAY_NAME, eFieldType.shpText, 250);
                                polygons.Fields.Add(FIELD_LEGEND_1, eFieldType.shpText, 250);
                                polygons.Fields.Add(FIELD_LEGEND_2, eFieldType.shpText, 250);
                                polygons.Fields.Add(FIELD_VALUE_1, eFieldType.shpNumeric, 10, 2);
                                polygons.Fields.Add(FIELD_VALUE_2, eFieldType.shpNumeric, 10, 2);
                                polygons.Fields.Add(FIELD_VALUE_3, eFieldType.shpNumeric, 10, 2);
                                polygons.Fields.Add(FIELD_AREA_ISLAND, eFieldType.shpNumeric, 10, 2);
                                polygons.Fields.Add(FIELD_AREA, eFieldType.shpNumeric, 10, 4);
                                polygons.Fields.Add(FIELD_OVL, eFieldType.shpText, 1);
                                polygons.Fields.Add(FIELD_ISLANDS, eFieldType.shpText, 250);

                                // The field objects are fetched once after they are defined, so
                                // each shape only sets Value on them instead of looking them up
                                // again by name.
                                ArcShapeFile.Field fieldObjectId = polygons.Fields[FIELD_OBJECT_ID];
                                ArcShapeFile.Field fieldSymbolNumber = polygons.Fields[FIELD_SYMBOL_NUMBER];
                                ArcShapeFile.Field fieldSymbolName = polygons.Fields[FIELD_SYMBOL_NAME];
                                ArcShapeFile.Field fieldProfId = polygons.Fields[FIELD_PROF_ID];
                                ArcShapeFile.Field fieldProfName = polygons.Fields[FIELD_PROF_NAME];
                                ArcShapeFile.Field fieldProfCode = polygons.Fields[FIELD_PROF_CODE];
                                ArcShapeFile.Field fieldSymbolDisplayName = polygons.Fields[FIELD_SYMBOL_DISPLAY_NAME];
                                ArcShapeFile.Field fieldLegend1 = polygons.Fields[FIELD_LEGEND_1];
                                ArcShapeFile.Field fieldLegend2 = polygons.Fields[FIELD_LEGEND_2];
                                ArcShapeFile.Field fieldValue1 = polygons.Fields[FIELD_VALUE_1];
                                ArcShapeFile.Field fieldValue2 = polygons.Fields[FIELD_VALUE_2];
                                ArcShapeFile.Field fieldValue3 = polygons.Fields[FIELD_VALUE_3];
                                ArcShapeFile.Field fieldIsland = polygons.Fields[FIELD_AREA_ISLAND];
                                ArcShapeFile.Field fieldArea = polygons.Fields[FIELD_AREA];
                                ArcShapeFile.Field fieldOvl = polygons.Fields[FIELD_OVL];
                                ArcShapeFile.Field fieldIslands = polygons.Fields[FIELD_ISLANDS];

                                // The field definitions are written before any shape is created,
                                // so every attribute column exists before the first record.
                                polygons.WriteFieldDefs();

                                string sIslands;

                                foreach (QuantityReportGeometry polygon in report.ValidPolygons)
                                {
                                    progress.MeterProgress();
                                    try
                                    {
                                        // The outer ring goes into the first part, and each island
                                        // goes into a new part opened by NewPart before its
                                        // vertices are added.
                                        CreatePolygon(polygons, polygon);
                                        if (polygon.HasIslands)
                                        {
                                            foreach (QuantityReportGeometry island in polygon.Islands)
                                            {
                                                polygons.Vertices.NewPart();
                                                CreatePolygon(polygons, island);
                                            }
                                        }
                                        // Attribute values are set after the geometry and before
                                        // CreateShape, which writes the geometry and the current
                                        // field values as one record.
                                        fieldObjectId.Value = polygon.ScObj.Handle;
                                        fieldSymbolNumber.Value = polygon.ScObj.Number;
                                        fieldSymbolName.Value = polygon.ScObj.ScData.Code;
                                        fieldProfId.Value = polygon.ScObj.ScData.Prof;
                                        fieldProfName.Value = polygon.ScObj.ScData.ProfName;
                                        fieldProfCode.Value = polygon.ScObj.ScData.Comb;
                                        fieldSymbolDisplayName.Value = polygon.ScObj.Name;
                                        fieldLegend1.Value = polygon.ScObj.Legend1;
                                        fieldLegend2.Value = polygon.ScObj.Legend2;
                                        // The three values are rounded to 2 decimals, matching the
                                        // numeric precision declared for those fields.
                                        fieldValue1.Value = Math.Round(polygon.ScObj.Value1, 2);
                                        fieldValue2.Value = Math.Round(polygon.ScObj.Value2, 2);
                                        fieldValue3.Value = Math.Round(polygon.ScObj.Value3, 2);
                                        fieldIsland.Value = Math.Round(polygon.AreaByIslands, 2);
                                        // The same island-adjusted area is stored twice: once
                                        // rounded to 2 decimals, and once divided by 10000 and
                                        // rounded to 4 decimals. For example, 25000.0 is written
                                        // as 25000.00 and 2.5000.
                                        fieldArea.Value = Math.Round(polygon.AreaByIslands / 10000d, 4);
                                        fieldOvl.Value = polygon.ScObj.OvlType.ToString();
                                        sIslands = polygon.IslandsHandlesString;
                                        // The island handle list is cut to the 250-character field
                                        // width, so a 300-character list keeps only its first 250
                                        // characters.
                                        if (sIslands.Length > 250)
                                            sIslands = sIslands.Substring(0, 250);
                                        fieldIslands.Value = sIslands;
                                        polygons.CreateShape();
                                    }
                                    catch (System.Exception exInner)
                                    {
                                        // An error on one polygon is reported with its handle, and
                                        // the loop goes on with the next polygon, so one bad
                                        // geometry does not stop the export.
                                        report.Document.Editor.WriteMessage("\nFehler beim Erzeugen der Umgrenzung für Objekt " + polygon.ScObj.Handle + ": " + exInner.Message);
                                    }
                                }
                                // The shapefile is closed only after all polygons are processed;
                                // an error outside the per-polygon block jumps to the outer catch.
                                polygons.Close();
                            }
                            catch (System.Exception ex)
                            {
                                report.Document.Editor.WriteMessage("\nFehler: " + ex.Message);
                            }
                            finally
                            {
                                // The progress meter is stopped in finally, so it ends whether the
                                // export succeeded or failed.
                                progress.Stop();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ->AutoCAD

        #region Lisp

        /// <summary>
        /// Moves the view so that the given points or objects can be seen. The type of the first
        /// argument decides the form: a 2D or 3D point, an object id, a selection set, or a handle
        /// string.
        /// </summary>
        [LispFunction("view_ensurevisible")]
        public static void LispScViewEnsureVisible(ResultBuffer rb)
        {
            WriteLog("view_ensurevisible", rb);

            if (rb != null)
            {
                TypedValue[] rbValues = rb.AsArray();

                if (rbValues.Length > 0)
                {
                    TypedValue tv = rbValues[0];
                    // Only the first argument is looked at for the single-value forms; any later
                    // arguments are not read.
                    if (tv.TypeCode == (int)LispDataType.Point2d)
                        View.EnsureVisible((Point2d)tv.Value);
                    else if (tv.TypeCode == (int)LispDataType.Point3d)
                        View.EnsureVisible((Point3d)tv.Value);
                    else if (tv.TypeCode == (int)LispDataType.ObjectId)
                        View.EnsureVisible(new ObjectId[] { (ObjectId)tv.Value }, null);
                    else if (tv.TypeCode == (int)LispDataType.SelectionSet)
                        View.EnsureVisible(((SelectionSet)tv.Value).GetObjectIds(), null);
                    else if (tv.TypeCode == (int)LispDataType.Text)
                        View.EnsureVisible(new ObjectId[] { Convert.HandleToObjectId((string)tv.Value) }, null);
                    else
                    {
                        // When the first value is none of the single types, the arguments are
                        // tried as a list of object ids and then as a list of points. A list that
                        // yields neither does nothing.
                        ObjectId[] ids = null;
                        Point3d[] pnts;
                        // The ids are only used when the conversion gives a non-empty array;
                        // otherwise the same arguments are parsed again as points.
                        if (Convert.ContainsList(rbValues) && (ids = Convert.GetArrayOfObjectIds(rbValues, 0)) != null && ids.Length > 0)
                            View.EnsureVisible(ids, null);
                        else if (Convert.ContainsList(rbValues) && (pnts = Convert.GetArrayOfPoints(rbValues, 0)) != null && pnts.Length > 0)
                            View.EnsureVisible(pnts);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current view extents as a LISP list of two 2D points, minimum first, for
        /// calls without arguments; any argument gives nil.
        /// </summary>
        [LispFunction("view_extents")]
        public static ResultBuffer LispScViewExtents(ResultBuffer rb)
        {
            WriteLog("view_extents", rb);

            if (rb == null)
            {
                ResultBuffer rbExtents = new ResultBuffer();
                Extents2d ext = View.GetCurrentViewExtents();

                // The ListBegin and ListEnd calls wrap both corners in a single list, so LISP
                // receives ((minx miny) (maxx maxy)).
                rbExtents.ListBegin();
                rbExtents.Add(new TypedValue((int)LispDataType.Point2d, ext.MinPoint));
                rbExtents.Add(new TypedValue((int)LispDataType.Point2d, ext.MaxPoint));
                rbExtents.ListEnd();

                return rbExtents;
            }

            return null;
        }

        /// <summary>
        /// Reports whether one 2D or 3D point lies within the current view; any other arguments
        /// return false.
        /// </summary>
        [LispFunction("view_pointisvisible")]
        public static bool LispScViewIsVisible(ResultBuffer rb)
        {
            WriteLog("view_pointisvisible", rb);

            if (rb != null)
            {
                TypedValue[] rbValues = rb.AsArray();

                TypedValue tv;
                // Exactly one argument is accepted, and tv is assigned inside the condition so
                // that its type code can be tested again below.
                if (rbValues.Length == 1 && ((tv = rbValues[0]).TypeCode == (int)LispDataType.Point2d || tv.TypeCode == (int)LispDataType.Point3d))
                {
                    if (tv.TypeCode == (int)LispDataType.Point3d)
                        return View.IsVisible((Point3d)tv.Value);
                    else
                        return View.IsVisible((Point2d)tv.Value);
                }
            }

            return false;
        }

        [LispFunction("clipboard_text_get")]
        public static string LispScClipboardTextGet(ResultBuffer rb)
        {
            WriteLog("clipboard_text_get", rb);

            // The clipboard text is read only for calls without arguments; any argument gives nil.
            if (rb == null)
                return Common.Clipboard.TextGet();
            
            return null;
        }

        [LispFunction("clipboard_text_set")]
        public static string LispScClipboardTextSet(ResultBuffer rb)
        {
            WriteLog("clipboard_text_set", rb);

            // Exactly one argument is expected, and it must be readable as text.
            if (rb.Count() == 1)
            {

                object value;
                string text = null;

                // The clipboard is written only when the first argument reads as text; otherwise
                // text stays null and nil is returned.
                if ((value = rb.Nth(0, LispDataType.Text)) != null)
                {
                    text = value.ToString();
                    Common.Clipboard.TextSet(text);
                }

                // The text that was placed on the clipboard is returned, so the call can be
                // chained in LISP.
                return text;
            }
            
            return null;
        }

        [LispFunction("windows_fontpath")]
        public static string LispScWindowsFontPath( ResultBuffer rb )
        {
            WriteLog("windows_fontpath", rb);

            // Pfad der Systemfonts zurückliefern
            if ( rb == null )
            {
                // With no arguments, the system font folder path is returned; with one text
                // argument, the file name of that font is returned.
                return Common.Fonts.Path;
            }
            
            object fontname;
            // The font name must be the only argument and must read as text; anything else returns
            // nil.
            if (rb.Count() == 1 && (fontname = rb.Nth( 0, LispDataType.Text )) != null )
            {
                return Common.Fonts.GetFontFileName( fontname.ToString() );    
            }
            
            return null;
        }

        [LispFunction("windows_fontinstalled")]
        public static bool LispScWindowsFontInstalled(ResultBuffer rb)
        {
            WriteLog("windows_fontinstalled", rb);

            object fontname;
            // Answers true or false for exactly one text argument naming a font; other argument
            // shapes give false.
            if (rb.Count() == 1 && (fontname = rb.Nth(0, LispDataType.Text)) != null)
            {
                return Common.Fonts.IsInstalled(fontname.ToString());
            }

            return false;
        }

        #endregion

        #endregion
    }

}
