/*
 * Exposes object-manager queries, profile handling, visual style names, interactive point picking,
 * a keyword context menu and block-reference lookup to AutoLISP, plus one report command. Each
 * LISP entry point logs its raw argument buffer with WriteLog, then tells argument shapes apart by
 * count and LISP type code, and returns nil for any shape it does not accept. The ObjectManager
 * functions that change or read data call ProtocolInit before the work and ProtocolPrint after it.
 * Results go back to LISP as result buffers built by the Convert helpers: record lists, dotted
 * pairs or flat lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Media;

using braraVia.Common;
using braraVia.Analyse;
using braraVia.AutoCAD;
using braraVia.StadtCAD;

using Convert = braraVia.AutoCAD.Convert;
using doc = Autodesk.AutoCAD.ApplicationServices.Document;
using db  = Autodesk.AutoCAD.DatabaseServices;
using rtm = Autodesk.AutoCAD.Runtime;
using eds = Autodesk.AutoCAD.EditorInput;
using geo = Autodesk.AutoCAD.Geometry;
using gi  = Autodesk.AutoCAD.GraphicsInterface;


namespace braraVia
{
	public partial class ScFunctions : rtm.IExtensionApplication
	{
        /// <summary>
        /// Accepts four argument shapes and returns nil for anything else. The shapes are: nothing
        /// or a single profile ID; three or four atoms (an optional profile, a field name, a value
        /// and a variable name); atoms followed by a list of field names; or a nested list of
        /// profile/code pairs followed by a field list. The shape is chosen from the entry count
        /// num and the type codes of the first and last entries.
        /// </summary>
        [rtm.LispFunction("stadtcad_objmanager_query")]
        public static db.ResultBuffer LispScObjManagerQuery(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_query", rb);
            ProtocolInit();
            string profileID;
            object oVal = null;
            var aVals = (rb == null) ? null : rb.AsArray();
            var bList = Convert.ContainsList(rb);
            string[] fields = null;
            string profID = null;
            string fName = null;
            string fValue = null;
            string fields_var = null;
            int num = Convert.Count(rb);
            string[] queryFields;
            DataRecords result;
            // The assignment inside the condition only runs when num is 1, so oVal stays null for
            // a nil call and the active profile is used.
            if (rb == null || (num == 1 && (oVal = Convert.Nth(rb, 0, rtm.LispDataType.Text)) != null))
            {
                if (oVal != null)
                    profileID = oVal.ToString();
                else
                    profileID = ObjectProfiles.ActiveProfileID;

                // These fixed columns are returned for the shortcut form, queried with field
                // FLAECHE and value "*".
                queryFields = new string[] { "CODE_NR", "TYPUS", "SYMB", "PARENT_ID", "FLAECHE", "PREVIEW" };
                result = ObjectManager.Query(profileID, "FLAECHE", "*", queryFields);
                ProtocolPrint(rb);

                // An empty result set is returned as nil, never as an empty list.
                if (result != null && result.Count > 0)
                    return Convert.GetRecords(result);
                else
                    return null;
            }
            else if ((num == 3 || num == 4) && bList == false)
            {
                // num is reused here as the index of the field name. With three arguments it is 0
                // and the active profile applies. With four it is 1 because entry 0 is the
                // profile. Example: ("FLAECHE" 12 "VAR") gives fName at 0, the value at 1 and the
                // variable name at 2.
                if (num == 3)
                {
                    profID = ObjectProfiles.ActiveProfileID;
                    num = 0;
                }
                else
                {
                    if ((oVal = Convert.Nth(aVals, 0, rtm.LispDataType.Text)) != null)
                        profID = oVal.ToString();
                    num = 1;
                }

                if ((oVal = Convert.Nth(aVals, num, rtm.LispDataType.Text)) != null)
                    fName = oVal.ToString();

                if ((oVal = Convert.Nth(aVals, num + 2, rtm.LispDataType.Text)) != null)
                    fields_var = oVal.ToString();

                // The value can be text, a 16-bit integer or a double. Any other type leaves val
                // null, and the call then returns nil.
                db.TypedValue tval = aVals[num + 1];
                short type = tval.TypeCode;
                object val = null;
                if (type == (short)rtm.LispDataType.Text || type == (short)rtm.LispDataType.Int16 || type == (short)rtm.LispDataType.Double)
                    val = tval.Value;

                if (profID != null && fName != null && val != null && fields_var != null)
                {
                    // This overload gets the variable name string rather than a field array, and
                    // its result is converted with GetList instead of GetRecords.
                    db.ResultBuffer rBuffer = Convert.GetList(ObjectManager.Query(profID, fName, val, fields_var));

                    ProtocolPrint(rb);
                    return rBuffer;
                }
                else
                    return null;
            }
            else if (bList == true && aVals[0].TypeCode != (short)rtm.LispDataType.ListBegin && num > 4)
            {
                // The index of the first list decides the layout. At 2 the form is (name value
                // (fields...)) with the active profile. At 3 it is (profile name value
                // (fields...)). Any other position returns nil.
                int startOfList = Convert.StartOfList(aVals, 0);
                if (startOfList == 2)
                {
                    profID = ObjectProfiles.ActiveProfileID;
                    oVal = Convert.Nth(aVals, 0, rtm.LispDataType.Text);
                    if (oVal != null)
                        fName = oVal.ToString();
                }
                else if (startOfList == 3)
                {
                    oVal = Convert.Nth(aVals, 0, rtm.LispDataType.Text);
                    if (oVal != null)
                        profID = oVal.ToString();

                    oVal = Convert.Nth(aVals, 1, rtm.LispDataType.Text);
                    if (oVal != null)
                        fName = oVal.ToString();

                    oVal = Convert.Nth(aVals, 2, rtm.LispDataType.Text);
                    if (oVal != null)
                        fValue = oVal.ToString();
                }
                else
                    return null;

                object val = null;
                // The match value is always the atom just before the field list, whichever of the
                // two layouts applies.
                db.TypedValue tval = aVals[startOfList - 1];
                short type = tval.TypeCode;
                if (type == (short)rtm.LispDataType.Text || type == (short)rtm.LispDataType.Int16 || type == (short)rtm.LispDataType.Double)
                    val = tval.Value;

                fields = Convert.GetArrayOfStrings(aVals, startOfList);

                // All four parts must be present. A missing profile, name, value or field list
                // yields nil without querying.
                if (profID != null && fName != null && val != null && fields != null)
                {
                    DataRecords r = ObjectManager.Query(profID, fName, val, fields);

                    ProtocolPrint(rb);
                    if (r != null && r.Count > 0)
                        return Convert.GetRecords(r);
                    else
                        return null;
                }
                else
                    return null;
            }
            else if (
        num > 5 &&
                    aVals[0].TypeCode == (short)rtm.LispDataType.ListBegin &&
                    aVals[1].TypeCode == (short)rtm.LispDataType.ListBegin &&
                    aVals[num - 1].TypeCode == (short)rtm.LispDataType.ListEnd)
            {
                // Parses ((profile . code) ...) followed by (field ...) with a state machine held
                // in nLevel. Level 1 is inside the pair list, 2 awaits a profile, 3 awaits a code,
                // 4 lies between the two lists, 5 is inside the field list and 6 is after it.
                // Example: (("P1" . "A") (nil . "B")) ("F1") yields items P1/A and active/B with
                // field F1.
                ScCodes _items = new ScCodes();
                List<string> _fields = new List<string>();
                int nLevel = 0;
                short TypeList = (short)rtm.LispDataType.ListBegin;
                short TypeListEnd = (short)rtm.LispDataType.ListEnd;
                short TypeListEndNil = (short)rtm.LispDataType.DottedPair;
                short TypeText = (short)rtm.LispDataType.Text;
                short TypeNil = (short)rtm.LispDataType.Nil;
                string activeProfileID = ObjectProfiles.ActiveProfileID;

                for (int i = 0; i < num; i++)
                {
                    short type = aVals[i].TypeCode;
                    if (type == TypeList)
                    {
                        // Opening a list clears the pending pair, so a half-read pair never
                        // carries over into the next one.
                        nLevel++;
                        fName = null;
                        profID = null;
                    }
                    else if (type == TypeListEndNil || type == TypeListEnd)
                    {
                        // A pair is stored only when it closes at level 2 with a profile and a
                        // non-blank code. Duplicates are skipped through Contains.
                        if (nLevel == 2 && profID != null && fName != null && fName.Trim() != "" && !_items.Contains(profID, fName))
                            _items.Add(new ScCode(profID, fName));

                        nLevel--;
                        // Closing the outer pair list brings the level to 0. If at least one pair
                        // was read, it jumps to 4 so the next list is read as field names at level
                        // 5. Closing the field list moves from 4 to 6, where later text is
                        // ignored.
                        if (nLevel == 0 && type == TypeListEnd && _items.Count > 0)
                            nLevel = 4;
                        else if (nLevel == 4)
                            nLevel = 6;
                    }
                    else if (nLevel == 2 && type == TypeNil)
                    {
                        // A nil in the profile position stands for the active profile and advances
                        // to the code state just as a text would.
                        profID = activeProfileID;
                        nLevel++;
                    }
                    else if (type == TypeText)
                    {
                        if (nLevel == 2)
                        {
                            profID = aVals[i].Value.ToString().Trim();
                            nLevel++;
                        }
                        else if (nLevel == 3)
                        {
                            fName = aVals[i].Value.ToString().Trim();
                            nLevel--;
                        }
                        else if (nLevel == 5)
                        {
                            string sField = aVals[i].Value.ToString().Trim();
                            if (sField != "")
                                _fields.Add(sField);
                        }
                    }
                    else
                        return null;
                }

                if (_items.Count > 0)
                {
                    // The collected pairs are sorted before being handed to the multi-profile
                    // query.
                    _items.Sort();
                    result = ObjectManager.Query(_items, _fields);

                    ProtocolPrint(rb);
                    if (result != null && result.Count > 0)
                    {
                        // Builds one list per record. Each starts with a "PROF_ID|CODE_NR" key
                        // string followed by a dotted pair for every field, e.g. ("P1|A" ("TYPUS"
                        // . "x") ...), all wrapped in an outer list.
                        db.ResultBuffer rBuffer = new db.ResultBuffer();
                        Convert.ListBegin(rBuffer);
                        foreach (DataRecord item in result)
                        {
                            Convert.ListBegin(rBuffer);
                            rBuffer.Add(Convert.GetTypedValue(item["PROF_ID"] + "|" + item["CODE_NR"]));
                            foreach (var entry in item)
                                Convert.AddDottedPair(rBuffer, entry.Key, entry.Value.ToString());
                            Convert.ListEnd(rBuffer);
                        }
                        Convert.ListEnd(rBuffer);

                        return rBuffer;
                    }
                    else
                        return null;
                }
            }

            // Reached when no shape matched, or when the nested form produced no pairs.
            return null;
        }

        /// <summary>
        /// Writes a new value into the TYPUS field of one object. Two strings mean (code value) and
        /// pass a null profile to FieldPut. Three strings mean (profile code value). Returns
        /// FieldPut's result, or false for any other argument count.
        /// </summary>
        [rtm.LispFunction("stadtcad_objmanager_rename")]
        public static bool LispScObjManagerRename(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_rename", rb);
            ProtocolInit();

            string[] aVals = Convert.GetArrayOfStrings(rb, 0);
            if (aVals != null && (aVals.Length == 2 || aVals.Length == 3))
            {
                bool r;
                if (aVals.Length == 2)
                    r = ObjectManager.FieldPut(null, aVals[0], "TYPUS", aVals[1]);
                else
                    r = ObjectManager.FieldPut(aVals[0], aVals[1], "TYPUS", aVals[2]);

                ProtocolPrint(rb);
                return r;
            }
            else
                return false;
        }

        /// <summary>
        /// Looks up the root item of a code through ObjectManager.RootOf. One string is the code in
        /// the active profile, and two strings are profile and code. Any other count returns nil
        /// without calling RootOf.
        /// </summary>
        [rtm.LispFunction("stadtcad_objmanager_rootitem")]
        public static string LispScObjManagerRootItem(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_rootitem", rb);
            ProtocolInit();

            string[] aVals = Convert.GetArrayOfStrings(rb, 0);
            if (aVals != null && (aVals.Length == 1 || aVals.Length == 2))
            {
                string profID;
                string codeNr;

                if (aVals.Length == 1)
                {
                    profID = ObjectProfiles.ActiveProfileID;
                    codeNr = aVals[0];
                }
                else
                {
                    profID = aVals[0];
                    codeNr = aVals[1];
                }
                string result = ObjectManager.RootOf(profID, codeNr);
                ProtocolPrint(rb);

                return result;
            }
            else
                return null;
        }

        /// <summary>
        /// Calls SelectObject for any geometry type. No arguments means the active profile with a
        /// null code, one string means a code in the active profile, and two strings mean profile
        /// and code. Three or more strings leave profID null and return nil. Unlike the
        /// neighbouring functions it does not call ProtocolInit or ProtocolPrint.
        /// </summary>
        [rtm.LispFunction("stadtcad_objmanager_select")]
        public static db.ResultBuffer LispScObjManagerSelect(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_select", rb);
            string profID = null;
            string codeNr = null;
            var aVals = Convert.GetArrayOfStrings(rb, 0);

            if (aVals == null)
                profID = ObjectProfiles.ActiveProfileID;
            else
            {
                if (aVals.Length == 1)
                {
                    profID = ObjectProfiles.ActiveProfileID;
                    codeNr = aVals[0];
                }
                else if (aVals.Length == 2)
                {
                    profID = aVals[0];
                    codeNr = aVals[1];
                }
            }

            if (profID != null)
            {
                var result = ObjectManager.SelectObject(profID, codeNr, GeometryType.Any);
                // Only a two-element result is passed on, as a single dotted pair of its two
                // strings; any other length gives nil.
                if (result.Length == 2)
                {
                    db.ResultBuffer rBuffer = new db.ResultBuffer();
                    Convert.AddDottedPair(rBuffer, result[0], result[1]);
                    return rBuffer;
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the object manager's template record, and only when called without arguments.
        /// Any argument, or an empty template, gives nil.
        /// </summary>
        [rtm.LispFunction("stadtcad_objmanager_template")]
        public static db.ResultBuffer LispScObjManagerTemplate(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_template", rb);
            ProtocolInit();

            if (rb == null)
            {
                DataRecord r = ObjectManager.GetTemplate();
                ProtocolPrint(rb);
                if (r != null && r.Count > 0)
                    return Convert.GetRecord(r);
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Gets or sets ObjectManager.UseDotNetForQuery. Without arguments it returns the current
        /// flag. With one argument it accepts the short 0 or 1, nil or T, stores the flag and
        /// returns true.
        /// </summary>
        [rtm.LispFunction("stadtcad_objmanager_usedotnet")]
        public static bool LispScObjManagerUseDotNet(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_usedotnet", rb);
            if (rb == null)
                return ObjectManager.UseDotNetForQuery;
            else if (rb.AsArray().Length == 1)
            {
                bool r = true;
                int iVal = -1;
                db.TypedValue oVal = rb.AsArray()[0];

                switch (oVal.TypeCode)
                {
                    case (short)rtm.LispDataType.Int16:
                        iVal = braraVia.Common.Convert.ToInt(oVal.Value);
                        break;
                    case (short)rtm.LispDataType.Nil:
                        iVal = 0;
                        break;
                    case (short)rtm.LispDataType.T_atom:
                        iVal = 1;
                        break;
                    default:
                        r = false;
                        break;
                }

                // Other types, or integers outside 0 and 1, leave the setting unchanged and return
                // false. For example, 2 gives iVal 2 and therefore false.
                if (r == true && (iVal == 0 || iVal == 1))
                    ObjectManager.UseDotNetForQuery = (iVal == 1);
                else
                    r = false;

                return r;
            }
            else
                return false;
        }

        /// <summary>
        /// Runs the summary report with null arguments and opens the produced file only if a path
        /// was returned and exists on disk.
        /// </summary>
        [rtm.CommandMethod("ScReportSummary")]
        public static void CmdScReportSummary()
        {
            db.ObjectId[] ids = null;
            string file = Export.ReportSummaryDatabase(null, ids);
            if (file != null && File.Exists(file))
                braraVia.Common.Windows.OpenFile(file);
        }

        /// <summary>
        /// A LISP boolean arrives as either the T atom or nil, so only those two type codes count.
        /// </summary>
        static bool IsBoolean(db.TypedValue oVal) { return (oVal.TypeCode == (short)rtm.LispDataType.T_atom) || (oVal.TypeCode == (short)rtm.LispDataType.Nil); }
        /// <summary>
        /// Only T counts as true; nil and every other type code are false.
        /// </summary>
        static bool IsTrue(db.TypedValue oVal) { return (oVal.TypeCode == (short)rtm.LispDataType.T_atom); }

        /// <summary>
        /// Returns visual style names from VisualStyles.ListNames. No arguments passes false for
        /// both flags, one boolean sets the first flag, and two booleans set both. Any other shape,
        /// such as a text argument, returns nil.
        /// </summary>
        [rtm.LispFunction("visualstyles_listnames")]
        public static db.ResultBuffer LispScVisualStylesListNames(db.ResultBuffer rb)
        {
            WriteLog("visualstyles_listnames", rb);
            db.TypedValue[] aVals;
            List<string> result = null;

            if (rb == null)
                result = VisualStyles.ListNames(null, false, false);
            else
            {
                aVals = rb.AsArray();
                if (aVals.Length == 1 && IsBoolean(aVals[0]))
                    result = VisualStyles.ListNames(null, IsTrue(aVals[0]), false);
                else
                {
                    aVals = rb.AsArray();
                    if (aVals.Length == 2 && IsBoolean(aVals[0]) && IsBoolean(aVals[1]))
                        result = VisualStyles.ListNames(null, IsTrue(aVals[0]), IsTrue(aVals[1]));
                }
            }
            if (result != null)
                return Convert.GetList(result.ToArray());
            else
                return null;
        }

        /// <summary>
        /// Collects candidate points and returns one of them. A single candidate is returned
        /// without prompting. Two or more are marked on screen and the user picks, and the
        /// candidate nearest the picked spot is returned. No candidates, or cancelling the prompt,
        /// gives nil.
        /// </summary>
        [rtm.LispFunction("autocad_point_fromlist")]
        public static object LispScAutoCADPointFromList(db.ResultBuffer rb)
        {
            WriteLog("autocad_point_fromlist", rb);
            if (rb != null)
            {
                int iMarkColor = 1;     //AutoCAD system color, red
                double dMarkSize = 30;
                string sPrompt = "\nWählen Sie den gewünschten Punkt: ";

                geo.Point3dCollection lstPoints = new geo.Point3dCollection();
                db.TypedValue[] aVals = rb.AsArray();
                int num;
                // The first three arguments may come in any order. A short or int sets the marker
                // colour, a double sets the marker size and a text sets the prompt. A single 2D or
                // 3D point adds a candidate, with 2D points lifted to Z 0.
                for (num = 0; num < 3; num++)
                {
                    if (aVals.Length > num)
                    {
                        if (aVals[num].TypeCode == (short)rtm.LispDataType.Int16)
                            iMarkColor = braraVia.Common.Convert.ToInt(aVals[num].Value);
                        else if (aVals[num].TypeCode == (short)rtm.LispDataType.Int32)
                            iMarkColor = braraVia.Common.Convert.ToInt(aVals[num].Value);
                        else if (aVals[num].TypeCode == (short)rtm.LispDataType.Double)
                            dMarkSize = braraVia.Common.Convert.ToDouble(aVals[num].Value);
                        else if (aVals[num].TypeCode == (short)rtm.LispDataType.Text)
                            sPrompt = aVals[num].Value.ToString();
                        else if (aVals[num].TypeCode == (short)rtm.LispDataType.Point3d)
                            lstPoints.Add((geo.Point3d)aVals[num].Value);
                        else if (aVals[num].TypeCode == (short)rtm.LispDataType.Point2d)
                            lstPoints.Add(Points.To3d((geo.Point2d)aVals[num].Value, 0));
                        else if (aVals[num].TypeCode == (short)rtm.LispDataType.ListBegin)
                        {
                            foreach (var p in Convert.GetArrayOfPoints(aVals, num))
                            {
                                lstPoints.Add(p);
                            }
                            break;
                        }
                        else
                            return null;
                    }
                    else
                        break;
                }
                // The num > 2 check is true only when the loop ran through all three slots without
                // a break. Example: (1 30.0 "Pick" ((0 0 0) (10 0 0))) sets colour, size and
                // prompt, then reads both points from the list at index 3.
                if (num > 2 && aVals.Length > 3 && aVals[3].TypeCode == (short)rtm.LispDataType.ListBegin && aVals.Length > 4 && aVals[4].TypeCode == (short)rtm.LispDataType.Point3d)
                {
                    foreach (var p in Convert.GetArrayOfPoints(aVals, 3))
                    {
                        lstPoints.Add(p);
                    }
                }

                if (lstPoints.Count > 1)
                {
                    doc doc = Docs.CurrentDoc;
                    geo.Point3d pMarker = geo.Point3d.Origin;
                    bool bFound = false;
                    // The document stays locked while the prompt is open, and the transaction
                    // spans the marker and line work.
                    using (doc.LockDocument())
                    using (var t = doc.Database.TransactionManager.StartTransaction())
                    {
                        eds.Editor ed = doc.Editor;
                        var markID = Symbols.GetOrCreateCross(doc.Database);

                        var tm = gi.TransientManager.CurrentTransientManager;
                        var lstMarkers = new List<long>();

                        // One transient marker is drawn per candidate. Their IDs are kept so
                        // exactly these markers are removed afterwards.
                        foreach (geo.Point3d Loc in lstPoints)
                            lstMarkers.Add(TransientMarkers.Add(Loc, markID, dMarkSize, 0, iMarkColor, true, "PointFromList"));

                        eds.PromptPointOptions ptOptions = new eds.PromptPointOptions(sPrompt);
                        // Enter without a point gives a status other than OK, so bFound stays
                        // false and nil is returned.
                        ptOptions.AllowNone = true;
                        ptOptions.UseBasePoint = false;
                        ptOptions.UseDashedLine = false;

                        // A transient line in the marker colour is drawn in every viewport from
                        // GetViewportNumbers. The PointMonitor handler below moves it on each
                        // cursor update.
                        db.Line oLine = new db.Line(geo.Point3d.Origin, geo.Point3d.Origin);
                        oLine.ColorIndex = iMarkColor;
                        var arrViews = View.GetViewportNumbers();
                        tm.AddTransient(oLine, gi.TransientDrawingMode.Main, 128, arrViews);
                        eds.PointMonitorEventHandler handler = delegate(object sender, eds.PointMonitorEventArgs e)
                        {
                            // Here we just jig a line from the base point to the cursor.
                            oLine.StartPoint = e.Context.BasePoint;
                            oLine.EndPoint = e.Context.RawPoint;
                            tm.UpdateTransient(oLine, arrViews);
                        };

                        // The handler is attached only for the duration of GetPoint and detached
                        // after the markers and line are cleared.
                        ed.PointMonitor += handler;
                        SystemSounds.Asterisk.Play();
                        eds.PromptPointResult pPtRes = ed.GetPoint(ptOptions);
                        if (pPtRes.Status == eds.PromptStatus.OK)
                        {
                            // The picked point itself is not returned. Points.Nearest replaces it
                            // with a point from the candidate list.
                            pMarker = Points.Nearest(lstPoints, pPtRes.Value);
                            bFound = true;
                        }

                        // Markers and the rubber-band line are removed whether or not a point was
                        // picked.
                        TransientMarkers.Remove(doc, lstMarkers, true);

                        tm.EraseTransient(oLine, arrViews);
                        oLine.Dispose();
                        ed.PointMonitor -= handler;
                    }

                    if (bFound)
                        return pMarker;
                    else
                        return null;
                }
                else if (lstPoints.Count == 1)
                    return lstPoints[0];
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Shows the keyword context menu with the string arguments as its keywords. Returns false
        /// without showing anything when no strings are given.
        /// </summary>
        [rtm.LispFunction("stadtcad_contextmenu_show")]
        public static bool LispScContextMenuShow(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_contextmenu_show", rb);
            string[] aKeywords = Convert.GetArrayOfStrings(rb, 0);

            if (aKeywords != null && aKeywords.Length > 0)
            {
                KeywordContextMenu.ShowCurrent(aKeywords);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reports whether the current keyword context menu is visible; any arguments are ignored.
        /// </summary>
        [rtm.LispFunction("stadtcad_contextmenu_isvisible")]
        public static bool LispScContextMenuIsVisible(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_contextmenu_isvisible", rb);
            return KeywordContextMenu.IsCurrentVisible;
        }

        /// <summary>
        /// Closes the current keyword context menu and returns true unconditionally.
        /// </summary>
        [rtm.LispFunction("stadtcad_contextmenu_close")]
        public static bool LispScContextMenuClose(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_contextmenu_close", rb);
            KeywordContextMenu.CloseCurrent();

            return true;
        }

        /// <summary>
        /// Finds block references and returns their object IDs. The arguments are a block name, or
        /// an attribute name followed by the block name, then an optional T or nil flag, then nil
        /// or a list of attribute filter values. The flag sets all. The position i of the trailing
        /// nil or list is found by the chain of checks below.
        /// </summary>
        [rtm.LispFunction("autocad_blocks_selectreferences")]
        public static db.ResultBuffer LispScAutoCADBlocksSelectReferences(db.ResultBuffer rb)
        {
            WriteLog("autocad_blocks_selectreferences", rb);
            if (rb == null)
                return null;

            db.ResultBuffer rBuffer = null;
            db.ObjectIdCollection oIDs = new db.ObjectIdCollection();
            db.TypedValue[] aVals = rb.AsArray();
            db.TypedValue[] attribs = null;
            int nVals = aVals.Length;
            int i = 0;
            string blockname = null;
            string attribname = null;
            bool all = false;
            bool hasAttribName = false;
            short TText = (short)rtm.LispDataType.Text;
            short TTrue = (short)rtm.LispDataType.T_atom;
            short Nil = (short)rtm.LispDataType.Nil;
            short ListBegin = (short)rtm.LispDataType.ListBegin;

            // Without an attribute name, the second entry must be a flag or a list. Two leading
            // texts instead mark the attribute-name form.
            if ((nVals == 1 && aVals[0].TypeCode == TText) ||
                (nVals > 1 && aVals[1].TypeCode == TTrue) ||
                (nVals > 1 && aVals[1].TypeCode == Nil) ||
                (nVals > 1 && aVals[1].TypeCode == ListBegin))
                blockname = aVals[0].Value.ToString();
            else if (nVals > 1 && aVals[0].TypeCode == TText && aVals[1].TypeCode == TText)
            {
                hasAttribName = true;
                attribname = aVals[0].Value.ToString();
                blockname = aVals[1].Value.ToString();
            }
            else
                return null;

            // A missing flag before a list leaves all false. A shape with neither flag nor list in
            // the expected place returns nil.
            if (nVals > 1 && hasAttribName == false && (aVals[1].TypeCode == Nil || aVals[1].TypeCode == TTrue))
                all = aVals[1].TypeCode == TTrue;
            else if (nVals > 2 && hasAttribName != false && (aVals[2].TypeCode == Nil || aVals[2].TypeCode ==TTrue))
                all = aVals[2].TypeCode == TTrue;
            else if ((hasAttribName == false && nVals > 1 && aVals[1].TypeCode == ListBegin) ||
                     (hasAttribName != false && nVals > 2 && aVals[2].TypeCode == ListBegin))
                all = false;
            else
                return null;

            // Example: ("BLK" T ("A" "B")) gives i = 2. ("ATTR" "BLK" nil) also gives i = 2, and a
            // nil there leaves attribs null, so no attribute filter is passed.
            if (hasAttribName == false && nVals > 1 && (aVals[1].TypeCode == ListBegin || aVals[1].TypeCode == Nil))
                i = 1;
            else if (hasAttribName == false && nVals > 2 && (aVals[2].TypeCode == ListBegin || aVals[2].TypeCode == Nil))
                i = 2;
            else if (hasAttribName != false && nVals > 2 && (aVals[2].TypeCode == ListBegin || aVals[2].TypeCode == Nil))
                i = 2;
            else if (hasAttribName != false && nVals > 3 && (aVals[3].TypeCode == ListBegin || aVals[3].TypeCode == Nil))
                i = 3;
            else
                return null;
            if (aVals[i].TypeCode == ListBegin)
            {
                try
                {
                    // The array size leaves out the list start at i and the last entry, which
                    // closes the list. With "BLK", list start, "A", "B" and list end, the length
                    // is 5 and i is 1, so two values are copied. If the arithmetic gives a
                    // negative size, the allocation throws and the catch returns nil.
                    attribs = new db.TypedValue[aVals.Length - (i + 2)];
                    nVals = aVals.Length - 1;
                    for (int idx = i + 1; idx < nVals; idx++)
                    {
                        db.TypedValue val = aVals[idx];
                        attribs[idx - i - 1] = val;
                    }
                }
                catch { return null; }
            }

            oIDs = Blocks.GetReferences(attribname, blockname, all, attribs);
            // Only a non-empty ID set builds a buffer. Otherwise rBuffer stays null and nil goes
            // back to LISP.
            if (oIDs.Count > 0)
            {
                rBuffer = new db.ResultBuffer();
                foreach (db.ObjectId oId in oIDs)
                    rBuffer.Add(new db.TypedValue((int)rtm.LispDataType.ObjectId, oId));
            }

            return rBuffer;
        }

        /// <summary>
        /// Without arguments it returns the active profile ID. With one non-empty text naming an
        /// existing profile, it activates that profile only if it is not already active, then
        /// returns the active ID. Any other input returns nil and leaves the active profile
        /// unchanged.
        /// </summary>
        [rtm.LispFunction("stadtcad_objprof_currentid")]
        public static string LispScObjprofCurrentId(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_currentid", rb);
            object oVal = null;

            if (rb == null)
            {
                return ObjectProfiles.ActiveProfileID;
            }
            else if (Convert.Count(rb) == 1 && (oVal = Convert.Nth(rb, 0, rtm.LispDataType.Text)) != null)
            {
                string id = oVal.ToString();
                if (id != "" && ObjectProfiles.Exists(id))
                {
                    if (ObjectProfiles.ActiveProfileID != oVal.ToString())
                        ObjectProfiles.Activate(oVal.ToString());

                    return ObjectProfiles.ActiveProfileID;
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Without arguments it returns the active profile's description. With one text it looks up
        /// that ID in ObjectProfiles.Installed and returns nil when no profile is found.
        /// </summary>
        [rtm.LispFunction("stadtcad_objprof_desc")]
        public static string LispScObjprofDesc(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_desc", rb);
            if (rb == null)
            {
                return ObjectProfiles.ActiveProfile.Desc;
            }
            else if (Convert.Count(rb) == 1 && Convert.Nth(rb, 0, rtm.LispDataType.Text) != null)
            {
                var profile = ObjectProfiles.Installed[Convert.Nth(rb, 0, rtm.LispDataType.Text).ToString()];
                if (profile != null)
                    return profile.Desc;
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// True only for exactly one text argument naming an existing profile. Non-text or extra
        /// arguments give false.
        /// </summary>
        [rtm.LispFunction("stadtcad_objprof_exists")]
        public static bool LispScObjprofExist(db.ResultBuffer rb)
        {
            WriteLog("stadtcad_objprof_exists", rb);
            object oProfID = Convert.Nth(rb, 0, rtm.LispDataType.Text);
            return (Convert.Count(rb) == 1 && oProfID != null && ObjectProfiles.Exists((string)oProfID));
        }
        
    }
}
