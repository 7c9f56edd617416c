/*
 * Loads and stores the options of a cleanup routine as typed values under the keys "ScDbGlobals"
 * and then "Global" in the active drawing's named objects dictionary. Values start from the
 * built-in defaults in Standard. FromDwg then overlays whatever the drawing holds, and Save writes
 * the current fields back. Both paths go through ExtDic, which creates the sub-dictionaries and
 * Xrecords on first use. Reading therefore also writes into the drawing.
 */
using braraVia.AutoCAD;
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.StadtCAD
{
  /// <summary>
  /// A value type, so an assignment copies the settings, and changing the copy leaves the original
  /// as it was.
  /// </summary>
  public struct CleanupSettings
  {
    private double _AngleOfArcSegments;
    /// <summary>
    /// Flags are kept as short 0 or 1. Save writes them as Int16 entries, and FromDwg reads them
    /// back as short.
    /// </summary>
    private short _CleanUpPolylines;
    private short _CleanUpDoubleSegments;
    private short _CreateNewPolylines;
    private short _ShowResultOfEach;
    private short _ShowFinalResult;
    private double _ToleranceDoubled;
    private double _ToleranceDeviation;
    private double _ToleranceChordToSpline;

    /// <summary>
    /// The setters store absolute values, so -5 becomes 5. Standard and FromDwg assign the fields
    /// directly and skip this step.
    /// </summary>
    public double AngleOfArcSegments {get {return _AngleOfArcSegments;} set {_AngleOfArcSegments = Math.Abs(value);} }
    public double ToleranceChordToSpline {get {return _ToleranceChordToSpline;} set {_ToleranceChordToSpline = Math.Abs(value);} }
    public double ToleranceDeviation {get {return _ToleranceDeviation;} set {_ToleranceDeviation = Math.Abs(value);} }
    public double ToleranceDoubled {get {return _ToleranceDoubled;} set {_ToleranceDoubled = Math.Abs(value);} }
    /// <summary>
    /// Only a stored 1 reads as true. Any other stored value, such as 2, reads as false.
    /// </summary>
    public bool CleanUpPolylines {get {return _CleanUpPolylines == 1;} set {_CleanUpPolylines = (short)(value ? 1 : 0);} }
    public bool CleanUpDoubleSegments {get {return _CleanUpDoubleSegments == 1;} set {_CleanUpDoubleSegments = (short)(value ? 1 : 0);} }
    public bool CreateNewPolylines {get {return _CreateNewPolylines == 1;} set {_CreateNewPolylines = (short)(value ? 1 : 0);} }
    public bool ShowResultOfEach {get {return _ShowResultOfEach == 1;} set {_ShowResultOfEach = (short)(value ? 1 : 0);} }
    public bool ShowFinalResult {get {return _ShowFinalResult == 1;} set {_ShowFinalResult = (short)(value ? 1 : 0);} }
    
    public static CleanupSettings Standard
    {
      get
      {
        CleanupSettings oCleanupSettings = new CleanupSettings();
        oCleanupSettings._AngleOfArcSegments = 5.0;
        oCleanupSettings._CleanUpDoubleSegments = 1;
        oCleanupSettings._CleanUpPolylines = 1;
        oCleanupSettings._CreateNewPolylines = 0;
        oCleanupSettings._ShowFinalResult = 1;
        oCleanupSettings._ShowResultOfEach = 1;
        oCleanupSettings._ToleranceDeviation = 0.0;
        oCleanupSettings._ToleranceChordToSpline = 0.01;
        oCleanupSettings._ToleranceDoubled = 0.01;
        return oCleanupSettings;
      }
    }

    /// <summary>
    /// Starts from Standard and replaces each field with the drawing's value when one of the
    /// matching type exists.
    /// </summary>
    public static CleanupSettings FromDwg
    {
      get
      {
        CleanupSettings oResults = CleanupSettings.Standard;
        Document oDoc = Docs.CurrentDoc;
        Database oDb = oDoc.Database;
        using (Transaction oTransaction = oDb.TransactionManager.StartTransaction())
        {
          DBDictionary oNamedObjDict = oTransaction.GetObject(oDb.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
          // The named objects dictionary was opened for reading. GetOrCreateDictionary upgrades it
          // to write only when it has to add the key.
          DBDictionary oScDbGlobals = ExtDic.GetOrCreateDictionary(oTransaction, oNamedObjDict, "ScDbGlobals");
          DBDictionary oGlobal = ExtDic.GetOrCreateDictionary(oTransaction, oScDbGlobals, "Global");
          
          // The current field value is passed as the default. ExtDic.GetFirstValue returns it, and
          // stores it in the Xrecord, when the entry is missing or its first value has a different
          // type.
          oResults._AngleOfArcSegments = (double)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_ARC", oResults._AngleOfArcSegments);
          // Example: if ENT_CLEAN_DBL holds Int16 0, the result is short 0 and the flag is off. If
          // it holds Int32 0, int does not match the default's short, so the entry is overwritten
          // with 1 and 1 is returned.
          oResults._CleanUpDoubleSegments = (short)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_DBL", oResults._CleanUpDoubleSegments);
          oResults._CleanUpPolylines = (short)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_ID", oResults._CleanUpPolylines);
          oResults._CreateNewPolylines = (short)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_NEW", oResults._CreateNewPolylines);
          oResults._ShowFinalResult = (short)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_PRT", oResults._ShowFinalResult);
          oResults._ShowResultOfEach = (short)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_TXT", oResults._ShowResultOfEach);
          oResults._ToleranceDeviation = (double)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_ABW", oResults._ToleranceDeviation);
          oResults._ToleranceChordToSpline = (double)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_SPL", oResults._ToleranceChordToSpline);
          oResults._ToleranceDoubled = (double)ExtDic.GetFirstValue(oTransaction, oGlobal, "ENT_CLEAN_TOL", oResults._ToleranceDoubled);
          
          oGlobal.Dispose();
          oScDbGlobals.Dispose();
          oNamedObjDict.Dispose();
          // The commit keeps any dictionaries or default Xrecords created while reading. Without
          // it they are discarded when the transaction ends.
          oTransaction.Commit();
          oTransaction.Dispose();
        }
        return oResults;
      }
    }
    
    #region ------------------------- read / write -------------------------
    
    /// <summary>
    /// Writes every field into the drawing. This creates ScDbGlobals, Global and each Xrecord if
    /// they are absent.
    /// </summary>
    public void Save()
    {
      Document oDoc = Docs.CurrentDoc;
      Database oDb = oDoc.Database;
      using (Transaction oTransaction = oDoc.TransactionManager.StartTransaction())
      {

        DBDictionary oNamedObjDict = oTransaction.GetObject(oDb.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
        DBDictionary oScDbGlobals = ExtDic.GetOrCreateDictionary(oTransaction, oNamedObjDict, "ScDbGlobals");
        DBDictionary oGlobal = ExtDic.GetOrCreateDictionary(oTransaction, oScDbGlobals, "Global");

        // Doubles become Real entries and shorts become Int16 entries. These are the types FromDwg
        // expects, so a later read keeps the saved values.
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_ARC", _AngleOfArcSegments);
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_DBL", _CleanUpDoubleSegments);
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_ID", _CleanUpPolylines);
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_NEW", _CreateNewPolylines);
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_PRT", _ShowFinalResult);
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_TXT", _ShowResultOfEach);
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_ABW", _ToleranceDeviation);
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_SPL", _ToleranceChordToSpline);
        ExtDic.SetFirstValue(oTransaction,  oGlobal, "ENT_CLEAN_TOL", _ToleranceDoubled);
        
        // Without the commit, the written values are rolled back when the using block disposes the
        // transaction.
        oTransaction.Commit();
        oTransaction.Dispose();
      }
    }
    #endregion ----------------------------------------------------------
  }
}
