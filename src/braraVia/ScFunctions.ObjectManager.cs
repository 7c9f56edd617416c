/*
 * Makes object-manager operations callable as AutoLISP functions. Each entry point first calls
 * WriteLog and ProtocolInit, then reads the ResultBuffer of LISP arguments into a profile id, an
 * object code and field names, and hands them to ObjectManager. ScConv converts the results back
 * into LISP values, mostly lists of dotted pairs. When the profile is left out,
 * ObjectProfiles.ActiveProfileID is used in most call forms. Which call form was used is decided
 * by the item count and the type codes (Text, T_atom, Nil, embedded lists), so one function
 * accepts several forms. Argument shapes that fit no form mostly return nil or false instead of
 * throwing.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.StadtCAD;
using System;
using System.Collections.Generic;
using ScConv = braraVia.AutoCAD.Convert;

namespace braraVia
{
    public partial class ScFunctions
    {
        #region ObjManager-Funktionen

        /// <summary>
        /// Adds or updates one object record. The arguments are a flat sequence of dotted pairs,
        /// optionally preceded by a profile string. Without arguments, both profile and record stay
        /// null and are still passed to ObjectManager.AppendOrUpdate, whose answer is returned.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_addorupdate")]
        public static bool LispScObjManagerAddOrUpdate(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_addorupdate", rb);
            ProtocolInit();
            DataRecord record = null;
            string profile = null;
            //1. Der erste Eintrag kann optional das Profil sein(stadtcad_objmanager_addorupdate "StadtCAD.Default" '("GEOMETRY_ID" . "712a5725-31c7-11e9-9a87-00155dbd36d1") '("BAUNR" . 1000011) '("PARENT_ID" . "IDX5_SA:1101001") '("TYPUS" . "MULDENAU") '("PROF_TYP" . "Rohr") '("UNTEN" . 70.72) '("OBEN" . 66.719) '("MATERIAL" . 3) '("HINWEIS" . "Gemessen") '("STATUS" . 0) '("PROF_XML" . "<Profiles><Profile type=\"Rohr\" dn=\"PROF:DN:650\" material=\"PROF:MAT3\" wallthickness=\"0.0\" innercode=\"Typ1\"/></Profiles>"))
            //2. Die weiteren Einträge enthalten die Werte der Felder des Objekts.

            if (rb != null)
            {
                // x is the index where the field pairs start: 0 when no profile string leads, 1
                // when the first item is text and is taken as the profile.
                int x = 0;
                TypedValue[] values = rb.AsArray();
                // Only a leading Text item counts as the profile. A call starting with a dotted
                // pair, e.g. ('("BAUNR" . 1000011) ...), writes into the active profile.
                if (values[0].TypeCode == (int)LispDataType.Text)
                {
                    // Concatenating with "" turns the value into a string, and a null value into
                    // an empty string rather than null.
                    profile = "" + values[0].Value;
                    x = 1;
                }
                else
                    profile = ObjectProfiles.ActiveProfileID;
                // Builds the DataRecord from index x onward, so the profile string is never read
                // as a field.
                record = ScConv.GetRecord(values, x);
            }

            bool ret = ObjectManager.AppendOrUpdate(profile, record);
            ProtocolPrint(rb);
            return (ret);
        }

        /// <summary>
        /// Deletes an object by code. With one text argument, a null profile is passed to
        /// ObjectManager.Delete. With two, they are profile and code, and the profile must pass
        /// ObjectProfiles.Exists first. Any other count returns false.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_delete")]
        public static bool LispScObjManagerDelete(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_delete", rb);
            ProtocolInit();
            object oGCode;
            if (ScConv.Count(rb) == 1)
            {
                oGCode = ScConv.Nth(rb, 0, LispDataType.Text);
                // The && order means a non-text argument, for which Nth returns null, ends the
                // call before Delete runs.
                bool ret = oGCode != null && ObjectManager.Delete(null, oGCode.ToString());
                ProtocolPrint(rb);
                return (ret);
            }
            else if (ScConv.Count(rb) == 2)
            {
                object oProfile = ScConv.Nth(rb, 0, LispDataType.Text);
                oGCode = ScConv.Nth(rb, 1, LispDataType.Text);
                // An unknown profile stops the chain at ObjectProfiles.Exists, so Delete only ever
                // sees an existing profile.
                bool ret = oProfile != null && oGCode != null && ObjectProfiles.Exists(oProfile.ToString()) && ObjectManager.Delete(oProfile.ToString(), oGCode.ToString());
                ProtocolPrint(rb);
                return (ret);
            }
            return false;
        }

        /// <summary>
        /// Deletes a whole category. All arguments are read as strings: one string is a category in
        /// the active profile, two are profile then category. Other counts return false.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_deletecategory")]
        public static bool LispScObjManagerDeleteCategory(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_deletecategory", rb);
            ProtocolInit();
            string[] values = ScConv.GetArrayOfStrings(rb, 0);
            if (values != null && (values.Length == 1 || values.Length == 2))
            {
                string profile; string category;
                if (values.Length == 1)
                {
                    profile = ObjectProfiles.ActiveProfileID;
                    category = values[0];
                }
                else
                {
                    profile = values[0];
                    category = values[1];
                }
                bool ret = ObjectManager.DeleteCategory(profile, category);
                ProtocolPrint(rb);
                return (ret);
            }
            return false;
        }

        /// <summary>
        /// Same argument forms and checks as stadtcad_objmanager_delete, but it queries
        /// ObjectManager.Exists, so nothing is changed.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_exists")]
        public static bool LispScObjManagerExists(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_exists", rb);
            ProtocolInit();
            object oGCode;
            if (ScConv.Count(rb) == 1)
            {
                oGCode = ScConv.Nth(rb, 0, LispDataType.Text);
                bool ret = oGCode != null && ObjectManager.Exists(null, oGCode.ToString());
                ProtocolPrint(rb);
                return (ret);
            }
            else if (ScConv.Count(rb) == 2)
            {
                object oProfile = ScConv.Nth(rb, 0, LispDataType.Text);
                oGCode = ScConv.Nth(rb, 1, LispDataType.Text);
                bool ret = oProfile != null && oGCode != null && ObjectProfiles.Exists(oProfile.ToString()) && ObjectManager.Exists(oProfile.ToString(), oGCode.ToString());
                ProtocolPrint(rb);
                return (ret);
            }
            return false;
        }

        /// <summary>
        /// Returns the field definitions from ObjectManager.FieldInfo(null) as LISP records. It
        /// answers only when called without arguments; any argument gives nil.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_fieldlist")]
        public static ResultBuffer LispScObjManagerFieldList(ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_fieldlist", rb);
            ProtocolInit();
            if (rb == null)
            {
                ResultBuffer ret = ScConv.GetRecords(ObjectManager.FieldInfo(null));
                ProtocolPrint(rb);
                return (ret);
            }
            return (null);
        }

        /// <summary>
        /// Gibt einen oder mehr Feldwerte aus einem spezifischen Objekt zurück.
        /// (stadtcad_objmanager_getfields pOrGCode oNameOrPKeyVal fieldname1 fieldname2 fieldname3 ...)
        /// (stadtcad_objmanager_getfields pOrGCode oNameOrPKeyVal '("FeldName1" "FeldName2" "FeldName3" ...))
        /// (stadtcad_objmanager_getfields pnameOrProfile oNameOrPKeyVal '("FeldName1" "FeldName2" "FeldName3" ...))
        /// Sind Objekt UND Profil nicht explizit angegeben, wird auf das aktive Profil zugegriifen
        /// </summary>
        /// <param name="rb"></param>
        /// <returns>List von dottedPairs oder ein einzelner Text</returns>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_getfields")]
        public static object LispScObjManagerGetFields(ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_getfields", rb);
            ProtocolInit();

            // A call without arguments returns nil before the arrays below are read.
            if (rb == null) return null;

            //Anzahl 
            int count = ScConv.Count(rb);
            TypedValue[] values = rb.AsArray();
            // The last raw item selects the old call form: a trailing T atom, as in
            // (stadtcad_objmanager_getfields "X1" T), asks for all fields of one object.
            TypedValue lastItem = values[values.Length - 1];


            // Old way
            if (count > 1 && count <= 3 && lastItem.TypeCode == (int)LispDataType.T_atom)
            {
                string profile = null;
                string objectname = null;
                // From here on, count holds the index of the object name. With two items, the name
                // is at index 0 and the active profile is used. With three, the profile is at 0
                // and the name at 1.
                if (count == 2) // (stadtcad_objmanager_getfields code_nr "field1" )
                {
                    profile = ObjectProfiles.ActiveProfileID;
                    count = 0;
                }
                else
                {// (stadtcad_objmanager_getfields profile code_nr "field1" )
                    object profile_result = ScConv.Nth(values, 0, LispDataType.Text);
                    if (profile_result != null)
                        profile = profile_result.ToString();
                    count = 1;
                }

                object objname_result = ScConv.Nth(values, count, LispDataType.Text);
                if (objname_result != null)
                    objectname = objname_result.ToString();

                if (profile != null && objectname != null)
                {
                    // FieldsGet without a field list returns every field of the object, and
                    // GetRecord converts them to dotted pairs.
                    ResultBuffer ret = ScConv.GetRecord(ObjectManager.FieldsGet(profile, objectname));
                    ProtocolPrint(rb);
                    return (ret);
                }
                return (null);
            }

            // New way
            if (count >= 2)
            {
                // (stadtcad_objmanager_getfields '(code_nr "field1" "field2" ...))
                if (ScConv.ContainsList(values))
                {
                    // StartOfList gives the index where the quoted field list begins. For ("X1"
                    // ("A" "B")), the one text before the list is the object name in the active
                    // profile. For ("P" "X1" ("A" "B")), the two texts before it are profile and
                    // name. Any other layout returns nil.
                    int list_start = ScConv.StartOfList(values, 0);
                    TypedValue objname = values[0];
                    TypedValue field1 = values[1];
                    string profile = null;
                    string objectname = null;

                    if (list_start == 1 && objname.TypeCode == (int)LispDataType.Text)
                    {
                        objectname = "" + objname.Value;
                        profile = ObjectProfiles.ActiveProfileID;

                    }
                    // (stadtcad_objmanager_getfields '(profile code_nr "field1" "field2" ...))
                    else if (list_start == 2 && objname.TypeCode == (int)LispDataType.Text && field1.TypeCode == (int)LispDataType.Text)
                    {
                        profile = "" + objname.Value;
                        objectname = "" + field1.Value;
                    }
                    else return (null);

                    if (profile != null && objectname != null && list_start > 0)
                    {
                        // Reads the field names from the list start onward. A missing or empty
                        // field list ends in nil.
                        string[] fields = ScConv.GetArrayOfStrings(values, list_start);
                        if (fields != null && fields.Length > 0)
                        {
                            SortedList<string, object> list = ObjectManager.FieldsGet(profile, objectname, fields);

                            // ProtocolPrint runs before the emptiness check, so a lookup that
                            // finds nothing is still printed and then returns nil.
                            ProtocolPrint(rb);
                            if (list != null && list.Count > 0)
                            {
                                ResultBuffer ret = new ResultBuffer();
                                ScConv.ListBegin(ret);
                                // The result follows the order of the requested names, not the
                                // sorted order of list, and includes every requested name. E.g.
                                // asking for "baunr" and "xy" when only BAUNR exists gives a BAUNR
                                // pair with its value and an XY pair with null.
                                foreach (string name in fields)
                                {
                                    // Names are upper-cased both for the lookup and for the
                                    // returned key, so a lower-case request matches an upper-case
                                    // field key.
                                    string upper = name.ToUpper();

                                    if (list.ContainsKey(upper))
                                        ScConv.AddDottedPair(ret, upper, list[upper]);
                                    else
                                        ScConv.AddDottedPair(ret, upper, null);
                                }
                                ScConv.ListEnd(ret);
                                return (ret);
                            }
                        }
                    }
                    return (null);
                }
                else
                {
                    // (stadtcad_objmanager_getfields '("code_nr" "fieldname"))
                    // (stadtcad_objmanager_getfields '("profile" "code_nr" "fieldname"))
                    string[] textvalues = ScConv.GetArrayOfStrings(values, 0);
                    object ret_val = null;
                    if (textvalues != null && textvalues.Length == 2)
                        ret_val = ObjectManager.FieldGet(null, textvalues[0], textvalues[1]);
                    else if (textvalues != null && textvalues.Length == 3)
                        ret_val = ObjectManager.FieldGet(textvalues[0], textvalues[1], textvalues[2]);

                    ProtocolPrint(rb);
                    return (ret_val);
                }
            }
            return (null);
        }


        // Same as above, but values returned as a associative list of plain strings.
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_getfieldsasstring")]
        public static object LispScObjManagerGetFieldsAsString(ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_getfieldsasstring", rb);
            ProtocolInit();
            if (rb == null)
                return (null);

            TypedValue[] values = rb.AsArray();
            string code_nr = null;
            string profile = null;

            // The whole-object form is chosen by a T atom anywhere or by a single lone string.
            // Only ("X1"), ("X1" T) and ("P" "X1" T) set profile and code; other shapes return
            // nil.
            if (ScConv.ContainsType(values, LispDataType.T_atom) || (values.Length == 1) && (values[0].TypeCode == (int)LispDataType.Text))
            {
                if (values.Length == 1 || (values.Length == 2 && values[0].TypeCode == (int)LispDataType.Text && values[1].TypeCode == (int)LispDataType.T_atom))
                {
                    profile = ObjectProfiles.ActiveProfileID;
                    code_nr = "" + values[0].Value;
                }
                else if (values.Length == 3 && values[0].TypeCode == (int)LispDataType.Text && values[1].TypeCode == (int)LispDataType.Text && values[2].TypeCode == (int)LispDataType.T_atom)
                {
                    profile = "" + values[0].Value;
                    code_nr = "" + values[1].Value;
                }

                if (profile != null && code_nr != null)
                {
                    ResultBuffer ret = new ResultBuffer();
                    ScConv.ListBegin(ret);
                    // PROF_ID always leads the result, followed by the object's fields in the
                    // list's sorted order.
                    ScConv.AddDottedPair(ret, "PROF_ID", profile);

                    SortedList<string, object> list = ObjectManager.FieldsGet(profile, code_nr);
                    ProtocolPrint(rb);

                    // When no fields are found, the result still names the request, e.g.
                    // (("PROF_ID" . "P") ("CODE_NR" . "X1")).
                    if (list != null && list.Count > 0)
                    {
                        foreach (KeyValuePair<string, object> item in list)
                            ScConv.AddDottedPair(ret, item.Key, item.Value.ToString());
                    }
                    else
                        ScConv.AddDottedPair(ret, "CODE_NR", code_nr);

                    ScConv.ListEnd(ret);
                    return (ret);
                }
                return (null);
            }
            else
            {
                // Handles calls without a T atom. Two strings are code and field in the active
                // profile, three are profile, code and field. The single value comes back as a
                // string, or nil when FieldGet finds nothing.
                string[] textvalues = ScConv.GetArrayOfStrings(rb, 0);
                if (textvalues != null && (textvalues.Length == 2 || textvalues.Length == 3))
                {
                    string fieldname = null;
                    if (textvalues.Length == 2)
                    {
                        profile = ObjectProfiles.ActiveProfileID;
                        code_nr = textvalues[0];
                        fieldname = textvalues[1];
                    }
                    else
                    {
                        profile = textvalues[0];
                        code_nr = textvalues[1];
                        fieldname = textvalues[2];
                    }

                    if (profile != null && code_nr != null && fieldname != null)
                    {
                        object val = ObjectManager.FieldGet(profile, code_nr, fieldname);
                        ProtocolPrint(rb);
                        return (val == null ? null : val.ToString());
                    }
                    return (null);
                }

                // Reached only when the plain-string reading did not give two or three strings. A
                // list starting at index 1 means a code alone in the active profile; otherwise the
                // first two items are profile and code.
                if (ScConv.ContainsList(rb))
                {
                    int list_start = ScConv.StartOfList(values, 0);
                    if (list_start == 1)
                    {
                        profile = ObjectProfiles.ActiveProfileID;
                        object val = ScConv.Nth(rb, 0, LispDataType.Text);
                        if (val != null)
                            code_nr = val.ToString();
                    }
                    else
                    {
                        object val = ScConv.Nth(rb, 0, LispDataType.Text);
                        if (val != null)
                            profile = val.ToString();

                        val = ScConv.Nth(rb, 1, LispDataType.Text);
                        if (val != null)
                            code_nr = val.ToString();
                    }



                    string[] fields = ScConv.GetArrayOfStrings(values, list_start);

                    if (profile != null && code_nr != null && fields != null && fields.Length > 0)
                    {
                        SortedList<string, object> list = ObjectManager.FieldsGet(profile, code_nr, fields);

                        ProtocolPrint(rb);
                        if (list != null && list.Count > 0)
                        {
                            ResultBuffer ret = new ResultBuffer();
                            ScConv.ListBegin(ret);

                            foreach (string name in fields)
                            {
                                string fieldname = name;

                                // Unlike getfields, the lookup uses the name as passed and only
                                // the output key is upper-cased. Whether a lower-case name matches
                                // depends on the key comparison of the list FieldsGet returns. A
                                // missing field yields an empty string instead of null.
                                if (list.ContainsKey(fieldname))
                                    ScConv.AddDottedPair(ret, fieldname.ToUpper(), list[fieldname].ToString());
                                else
                                    ScConv.AddDottedPair(ret, fieldname.ToUpper(), "");
                            }
                            ScConv.ListEnd(ret);
                            return (ret);
                        }
                    }
                    return (null);
                }
                return (null);
            }
        }

        /// <summary>
        /// Lists the object codes of a profile: the active profile without arguments, otherwise the
        /// first text argument. Returns one LISP list of strings, or nil when the first argument is
        /// not text.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_list")]
        public static ResultBuffer LispScObjManagerList(ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_list", rb);
            ProtocolInit();

            string profile = null;
            object profile_result = null;
            if (rb == null)
                profile = ObjectProfiles.ActiveProfileID;
            else if ((profile_result = ScConv.Nth(rb, 0, LispDataType.Text)) != null)
                profile = profile_result.ToString();

            if (profile != null)
            {
                List<string> list = ObjectManager.List(profile);
                ProtocolPrint(rb);
                // An empty result gives nil rather than an empty LISP list.
                if (list.Count > 0)
                {
                    ResultBuffer ret = new ResultBuffer();
                    ScConv.ListBegin(ret);
                    foreach (string item in list)
                        ret.Add(new TypedValue((int)LispDataType.Text, item));
                    ScConv.ListEnd(ret);
                    return (ret);
                }
                return (null);
            }
            return (null);
        }

        /// <summary>
        /// Returns an object's TYPUS field as its name, or "Unbekanntes Objekt" when that field has
        /// no value. Accepts profile and code, a code alone in the active profile, or an entity
        /// name. No arguments or more than two give nil.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_name")]
        public static string LispScObjManagerName(ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_name", rb);
            ProtocolInit();
            int count;
            if (rb != null && (count = ScConv.Count(rb)) > 0 && count <= 2)
            {
                string[] values;
                object oCode = null;
                string profile = null;
                string code = null;

                string none = "Unbekanntes Objekt";

                // (stadtcad_objmanager_name profile_name pkeyval)
                if (count == 2 && (values = ScConv.GetArrayOfStrings(rb, 0)) != null)
                {
                    profile = values[0];
                    code = values[1];
                    oCode = ObjectManager.FieldGet(profile, code, "TYPUS");
                    ProtocolPrint(rb);
                    return (oCode == null ? none : oCode.ToString());
                }

                // (stadtcad_objmanager_name pkeyval)
                if (count == 1 && (oCode = ScConv.Nth(rb, 0, LispDataType.Text)) != null)
                {
                    profile = ObjectProfiles.ActiveProfileID;
                    code = oCode.ToString();
                    oCode = ObjectManager.FieldGet(profile, code, "TYPUS");
                    ProtocolPrint(rb);
                    return (oCode == null ? none : oCode.ToString());
                }

                //(stadtcad_objmanager_name eref)
                if (count == 1 && (oCode = ScConv.Nth(rb, 0, LispDataType.ObjectId)) != null)
                {
                    ResultBuffer rbOP = null;
                    ResultBuffer rbNT = null;
                    // The object is opened read-only just to copy out both xdata buffers. The
                    // transaction is committed once reading is done.
                    using (Transaction t = Docs.NewTransaction)
                    {
                        ObjectId id = (ObjectId)oCode;
                        using (DBObject dbObj = t.GetObject(id, OpenMode.ForRead))
                        {
                            rbOP = dbObj.GetXDataForApplication("StadtCAD_OP");
                            rbNT = dbObj.GetXDataForApplication("StadtCAD_NT");
                        }
                        t.Commit();
                    }

                    // Without a code in StadtCAD_NT, the call returns nil rather than the fallback
                    // name, since there is no object to look up.
                    if ((code = braraVia.AutoCAD.EED.FirstGC1000(rbNT)) == null)
                        return (null);
                    // Missing profile xdata falls back to the active profile.
                    if ((profile = braraVia.AutoCAD.EED.FirstGC1000(rbOP)) == null)
                        profile = braraVia.StadtCAD.ObjectProfiles.ActiveProfileID;
                    if (code != null && profile != null)
                    {
                        oCode = ObjectManager.FieldGet(profile, code, "TYPUS");
                        ProtocolPrint(rb);
                        return (oCode == null ? none : oCode.ToString());
                    }
                    return (null);
                }
                return (null);
            }
            return (null);
        }

        /// <summary>
        /// Picks a new object code through ObjectManager.SelectNewCode. Accepted forms are
        /// ("code"), ("code" T|nil), ("profile" "code") and ("profile" "code" T|nil). The trailing
        /// atom sets allow_profile_change, which is true unless nil is given. Without arguments,
        /// the active profile, an empty code and true are used.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_new")]
        public static ResultBuffer LispScObjManagerNew(ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_new", rb);
            ProtocolInit();
            ResultBuffer values = null;
            string[] data = null;
            if (rb != null)
            {
                string profile = null;
                string code = "";
                bool allow_profile_change = true;

                bool valid_args = false;
                TypedValue[] items = rb.AsArray();
                int n = items.Length;

                if (n == 1 && items[0].TypeCode == (int)LispDataType.Text)
                {
                    code = "" + items[0].Value;
                    valid_args = true;
                }
                else if (n == 2 && items[0].TypeCode == (int)LispDataType.Text && (items[1].TypeCode == (int)LispDataType.T_atom || items[1].TypeCode == (int)LispDataType.Nil))
                {
                    code = "" + items[0].Value;
                    allow_profile_change = items[1].TypeCode == (int)LispDataType.T_atom;
                    valid_args = true;
                }
                else if (n == 2 && items[0].TypeCode == (int)LispDataType.Text && items[1].TypeCode == (int)LispDataType.Text)
                {
                    profile = "" + items[0].Value;
                    code = "" + items[1].Value;
                    valid_args = true;
                }
                else if (n == 3 && items[0].TypeCode == (int)LispDataType.Text && items[1].TypeCode == (int)LispDataType.Text && (items[2].TypeCode == (int)LispDataType.T_atom || items[2].TypeCode == (int)LispDataType.Nil))
                {
                    profile = "" + items[0].Value;
                    code = "" + items[1].Value;
                    allow_profile_change = items[2].TypeCode == (int)LispDataType.T_atom;
                    valid_args = true;
                }

                if (valid_args)
                {
                    // An empty profile string falls back to the active profile just like an
                    // omitted one.
                    if (profile == null || profile == "")
                        profile = ObjectProfiles.ActiveProfileID;

                    data = ObjectManager.SelectNewCode(profile, code, allow_profile_change);
                }
            }
            else
                data = ObjectManager.SelectNewCode(ObjectProfiles.ActiveProfileID, "", true);

            // Only a three-element answer becomes a result, read in order as profile, code and
            // parent id: (("PROFILE" . p) ("CODE_NR" . c) ("PARENT_ID" . parent)). Anything else,
            // including unrecognised arguments, returns nil.
            if (data != null && data.Length == 3)
            {
                values = new ResultBuffer();
                values.Add(new TypedValue((int)LispDataType.ListBegin));
                ScConv.AddDottedPair(values, "PROFILE", data[0]);
                ScConv.AddDottedPair(values, "CODE_NR", data[1]);
                ScConv.AddDottedPair(values, "PARENT_ID", data[2]);
                values.Add(new TypedValue((int)LispDataType.ListEnd));
            }

            return (values);
        }

        /// <summary>
        /// Asks ObjectManager.GetNewCode for the next code. One text argument uses the active
        /// profile; two texts are the profile and then the value passed on. Other shapes still
        /// print the protocol and return nil, and a call without arguments returns nil directly.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("stadtcad_objmanager_next")]
        public static string LispScObjManagerNext(ResultBuffer rb)
        {
            WriteLog("stadtcad_objmanager_next", rb);
            ProtocolInit();
            if (rb != null)
            {
                TypedValue[] items = rb.AsArray();
                int n = items.Length;
                string code = null;

                if (n == 1 && items[0].TypeCode == (int)LispDataType.Text)
                    code = ObjectManager.GetNewCode(ObjectProfiles.ActiveProfileID, "" + items[0].Value);
                else if (n == 2 && items[0].TypeCode == (int)LispDataType.Text && items[1].TypeCode == (int)LispDataType.Text)
                    code = ObjectManager.GetNewCode("" + items[0].Value, "" + items[1].Value);

                ProtocolPrint(rb);
                return (code);

            }
            return (null);
        }

        #endregion //ObjManager-Funktionen

    }
}
