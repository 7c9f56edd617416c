/*
 * Exposes AutoLISP functions that let a LISP caller build a shapefile step by step through the
 * ArcShapeFile library. All of them share one ShapeFile held in a field, so the calls have an
 * order: SC_SHPCreate first, then field definitions, then for each object its vertices and field
 * values followed by SC_SHPCloseObject, and finally SC_SHPClose. Field definitions are written
 * lazily. SC_SHPCreateField only marks them pending, and the next create-object, close-object,
 * close or add-data call flushes them through ChkFieldDefPending. Every function answers LISP with
 * an integer result buffer holding 1 or 0.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using System.IO;
using ArcShapeFile;
using System.Windows.Forms;

namespace CYRAVEL
{
    public class CYRAVEL
    {
        /// <summary>
        /// AutoLISP result-buffer type codes for real, short integer and text; every result here is
        /// built with rbINT.
        /// </summary>
        private const int rbDOUBLE = 5001;
        private const int rbINT = 5003;
        private const int rbSTRING = 5005;
        /// <summary>
        /// The one file shared by all LISP functions; null until the first SC_SHPCreate and
        /// replaced by each later one.
        /// </summary>
        private ShapeFile _oSHPFile;
        /// <summary>
        /// Set to 1 by a successful create and raised by one for each SC_SHPCreateNewObject.
        /// </summary>
        private short _nVerticeCount;
        /// <summary>
        /// True from the moment a field is added until the definitions have been written to the
        /// file.
        /// </summary>
        private bool _lFieldDefPending = false;

        /// <summary>
        /// Takes (filename [shapetype]), e.g. ("roads" "shppolyline") opens roads.shp as
        /// shpPolyLine; without a type it uses SHPPOLYGONZ, and an unknown name falls to shpNull.
        /// </summary>
        [LispFunction("SC_SHPCreate")]
        public ResultBuffer SC_SHPCreate(ResultBuffer theArgs)
        {
            TypedValue tv1, tv2;
            string SHPType;
            eShapeType shpShapeType;
            int lRetVal = 0;
            string sFileName;

            // The file name is required; calling without arguments throws here.
            tv1 = (TypedValue)theArgs.AsArray().GetValue(0);      //Filnamen holen
            if (theArgs.AsArray().Length > 1)
            {
                tv2 = (TypedValue)theArgs.AsArray().GetValue(1);    //ShapeType holen, wenn vorhanden
                // Upper-casing makes the type name case-insensitive, so "ShpPoint" matches
                // SHPPOINT.
                SHPType = tv2.Value.ToString().ToUpper();
            }
            else
                SHPType = "SHPPOLYGONZ";

            sFileName = tv1.Value.ToString();
            // The check is case-insensitive, so "a.SHP" stays as is while "a" becomes "a.shp".
            if (!sFileName.ToUpper().EndsWith(".SHP"))
                sFileName = sFileName + ".shp";

            switch (SHPType) //Shape-Typ bestimmen
            {
                case "SHPPOINT":
                    shpShapeType = eShapeType.shpPoint;
                    break;
                case "SHPPOLYLINE":
                    shpShapeType = eShapeType.shpPolyLine;
                    break;
                case "SHPPOLYGON":
                    shpShapeType = eShapeType.shpPolygon;
                    break;
                case "SHPMULTIPOINT":
                    shpShapeType = eShapeType.shpMultiPoint;
                    break;
                case "SHPPOINTZ":
                    shpShapeType = eShapeType.shpPointZ;
                    break;
                case "SHPPOLYLINEZ":
                    shpShapeType = eShapeType.shpPolyLineZ;
                    break;
                case "SHPPOLYGONZ":
                    shpShapeType = eShapeType.shpPolygonZ;
                    break;
                case "SHPMULTIPOINTZ":
                    shpShapeType = eShapeType.shpMultiPointZ;
                    break;
                case "SHPPOINTM":
                    shpShapeType = eShapeType.shpPointM;
                    break;
                case "SHPPOLYLINEM":
                    shpShapeType = eShapeType.shpPolyLineM;
                    break;
                case "SHPPOLYGONM":
                    shpShapeType = eShapeType.shpPolygonM;
                    break;
                case "SHPMULTIPOINTM":
                    shpShapeType = eShapeType.shpMultiPointM;
                    break;
                case "SHPMULTIPATCH":
                    shpShapeType = eShapeType.shpMultiPatch;
                    break;
                default:
                    shpShapeType = eShapeType.shpNull;
                    break;
            }

            // A file left open by an earlier create is closed before the field points to the new
            // one.
            if (_oSHPFile != null) _oSHPFile.Close();
            _oSHPFile = new ShapeFile();
            try
            {
                _oSHPFile.Open(sFileName, shpShapeType, true);
            }
            catch (IOException e)
            {
                // Only an IOException is caught and reported; it returns 0 with the counter
                // untouched.
                MessageBox.Show("Ich konnte die Datei " + sFileName + " nicht anlegen!\n" + "(" + e.Message + ")", "Fehler beim Erzeugen der SHP-Datei");
                return new ResultBuffer(new TypedValue(rbINT, lRetVal));
            }

            // Success is judged by the file existing on disk after Open, not by Open returning.
            if (File.Exists(sFileName))
            {
                //Zähler für Dateneintragsversuche
                _nVerticeCount = 1;
                lRetVal = 1;
            }

            return new ResultBuffer(new TypedValue(rbINT, lRetVal));
        }

        /// <summary>
        /// Takes (x y [z [part [parttype]]]); any missing coordinate stays 0.0, so (5 7) adds the
        /// vertex (5, 7, 0).
        /// </summary>
        [LispFunction("SC_SHPAddVertex")]
        public ResultBuffer SC_SHPAddVertex(ResultBuffer theArgs)
        {
            int iArgCount;
            double dX = 0.0, dY = 0.0, dZ = 0.0;
            int lRetVal = 0;
            short nPartNum = 1;
            string sPartType = "RING";

            iArgCount = theArgs.AsArray().Length;

            if (iArgCount > 0)
                dX = System.Convert.ToDouble(((TypedValue)theArgs.AsArray().GetValue(0)).Value.ToString());

            if (iArgCount > 1)
                dY = System.Convert.ToDouble(((TypedValue)theArgs.AsArray().GetValue(1)).Value.ToString());

            if (iArgCount > 2)
                dZ = System.Convert.ToDouble(((TypedValue)theArgs.AsArray().GetValue(2)).Value.ToString());

            if (iArgCount > 3)
                nPartNum = System.Convert.ToInt16(((TypedValue)theArgs.AsArray().GetValue(3)).Value.ToString());

            if (iArgCount > 4)
                sPartType = ((TypedValue)theArgs.AsArray().GetValue(4)).ToString().ToUpper();

            if (_oSHPFile != null)
            {
                // The vertex joins the shape being built and is written only by SC_SHPCloseObject;
                // with no file the call returns 0.
                _oSHPFile.Vertices.Add(dX, dY, dZ);
                lRetVal = 1;
            }

            return new ResultBuffer(new TypedValue(rbINT, lRetVal));
        }

        /// <summary>
        /// Marks the start of the next object and flushes pending field definitions; always returns
        /// 1.
        /// </summary>
        [LispFunction("SC_SHPCreateNewObject")]
        public ResultBuffer SC_SHPCreateNewObject(ResultBuffer theArgs)
        {
            _nVerticeCount += 1;
            ChkFieldDefPending();
            return new ResultBuffer(new TypedValue(rbINT, 1));
        }

        /// <summary>
        /// Writes the collected vertices and field values as one shape record; requires that
        /// SC_SHPCreate has run.
        /// </summary>
        [LispFunction("SC_SHPCloseObject")]
        public ResultBuffer SC_SHPCloseObject(ResultBuffer theArgs)
        {
            // Field definitions must be in the file before the first record is written.
            ChkFieldDefPending();
            _oSHPFile.CreateShape();
            return new ResultBuffer(new TypedValue(rbINT, 1));
        }

        /// <summary>
        /// Flushes pending definitions, then closes the file; requires an earlier SC_SHPCreate.
        /// </summary>
        [LispFunction("SC_SHPClose")]
        public ResultBuffer SC_SHPClose(ResultBuffer theArgs)
        {
            ChkFieldDefPending();
            _oSHPFile.Close();
            return new ResultBuffer(new TypedValue(rbINT, 1));
        }

        /// <summary>
        /// Writes the field definitions at once and clears the flag, so ChkFieldDefPending won't
        /// write them again.
        /// </summary>
        [LispFunction("SC_SHPWriteFieldDef")]
        public ResultBuffer SC_SHPWriteFieldDef(ResultBuffer theArgs)
        {
            _lFieldDefPending = false;
            _oSHPFile.WriteFieldDefs();
            return new ResultBuffer(new TypedValue(rbINT, 1));
        }

        /// <summary>
        /// Takes (name type length [precision]); precision is read only when exactly four arguments
        /// are given, otherwise it is 0.
        /// </summary>
        [LispFunction("SC_SHPCreateField")]
        public ResultBuffer SC_SHPCreateField(ResultBuffer theArgs)
        {
            string sFieldName;
            TypedValue tvFieldType, tvFieldPrecission;
            TypedValue tvFieldName, tvFieldLength;
            eFieldType[] FieldTypesTable = { eFieldType.shpText, eFieldType.shpNumeric, eFieldType.shpDate, eFieldType.shpBoolean, eFieldType.shpMemo };
            short nFieldLength, nFieldPrecession;
            string sFieldTypes;
            int nFieldTypeIndex;
            try
            {
                tvFieldName = (TypedValue)theArgs.AsArray().GetValue(0);        //--> Feldname
                tvFieldType = (TypedValue)theArgs.AsArray().GetValue(1);        //--> Feldtyp
                tvFieldLength = (TypedValue)theArgs.AsArray().GetValue(2);      //--> Feldlänge
                if (theArgs.AsArray().Length == 4)                              
                {
                    tvFieldPrecission = (TypedValue)theArgs.AsArray().GetValue(3);  //--> Feldpräzission (optional)
                    nFieldPrecession = System.Convert.ToInt16(tvFieldPrecission.Value.ToString());
                }
                else
                    nFieldPrecession = 0; //Preset, wenn nicht angegeben

                sFieldName = tvFieldName.Value.ToString();
                sFieldTypes = "CNDLM";
                string sFieldType = tvFieldType.Value.ToString().ToUpper();
                // The one-letter type is looked up in "CNDLM" and that index selects
                // FieldTypesTable, e.g. "n" becomes "N", index 1, shpNumeric.
                nFieldTypeIndex = sFieldType.Length == 1 ? sFieldTypes.IndexOf(sFieldType) : -1;
                if (nFieldTypeIndex == -1)
                {
                    MessageBox.Show("Parameter für Feldtyp falsch!");
                    // A longer string or an unknown letter shows a message and falls back to index
                    // 1, a numeric field.
                    nFieldTypeIndex = 1; //Default wenn der Feldtyp nicht gefunden wurde
                }
                nFieldLength = System.Convert.ToInt16(tvFieldLength.Value.ToString());
                if (_oSHPFile != null)
                {

                    _oSHPFile.Fields.Add(sFieldName, FieldTypesTable[nFieldTypeIndex], nFieldLength, nFieldPrecession);
                    // Defer writing so that several fields can be added before the definitions go
                    // out together.
                    _lFieldDefPending = true;
                }
            }
            finally { }
            return new ResultBuffer(new TypedValue(rbINT, 1));
        }

        /// <summary>
        /// Takes (fieldname value) and stores the value as received on the named field of the
        /// current record; returns 1 only when that field is found.
        /// </summary>
        [LispFunction("SC_SHPAddData")]
        public ResultBuffer SC_SHPAddData(ResultBuffer theArgs)
        {
            int lRetVal = 0;
            TypedValue tvArg1, tvArg2;
            string sFieldName;
            object vFieldValue;

            try
            {
                tvArg1 = (TypedValue)theArgs.AsArray().GetValue(0);  //--> Feldname
                tvArg2 = (TypedValue)theArgs.AsArray().GetValue(1);  //--> Feld-Wert
                sFieldName = tvArg1.Value.ToString();
                vFieldValue = tvArg2.Value;
                if (_oSHPFile != null)
                {
                    // Flush first, so setting a value never runs ahead of the written field
                    // definitions.
                    ChkFieldDefPending();
                    if (_oSHPFile.Fields != null)
                    {
                        // A name that gives no field drops the value, and the call returns 0.
                        if (_oSHPFile.Fields[sFieldName] != null)
                        {
                            _oSHPFile.Fields[sFieldName].Value = vFieldValue;
                            lRetVal = 1;
                        }
                    }
                }
            }
            finally { }
            return new ResultBuffer(new TypedValue(rbINT, lRetVal));
        }

        /// <summary>
        /// Writes the field definitions once per pending batch; each shape and data step calls it
        /// first.
        /// </summary>
        private void ChkFieldDefPending()
        {
            if (_lFieldDefPending)
            {
                _oSHPFile.WriteFieldDefs();
                _lFieldDefPending = false;
            }
        }
    }
}
