/*
 * Gathers statistics on every StadtCAD object in the drawing, and the constructor starts the run
 * at once. Analyse selects the matching entities inside one shared transaction, clears old error
 * markers and prepares the marker block definitions. It then wraps each entity by its geometry
 * kind and registers it with its object definition. Results are kept in Objects and
 * UsedDefinitions: Recalculate rebuilds them, and Remove drops single entries. Two switches are
 * stored through ScProduct under the ScAnalysis subkey and cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;


using braraVia.StadtCAD;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.Forms;

namespace braraVia.Analyse
{
  // Klasse Statistic

  public class Statistic
  {
    // Static areas 
    private static int _ReadSonder = ReadSonderGet();
    /// <summary>
    /// Both switches are read once when the type initializes; the setters then keep the cache and
    /// the stored setting in step.
    /// </summary>
    private static int _ReadErrors = ReadErrorsGet();

    public static bool ReadSonder
    {
      get { return _ReadSonder == 1; }
      set { ReadSonderSet(value); }
    }
    public static int ReadSonderGet()
    {
      int retVal = 0;

      object oRegVal = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticAnalyseSpecialTypus");
      // Only a stored int counts, so a missing value or any other type leaves the switch at 0,
      // which means off.
      if (oRegVal != null && oRegVal.GetType() == typeof(int)) retVal = System.Convert.ToInt32(oRegVal);

      return retVal;
    }
    public static int ReadSonderSet(bool doRead)
    {
      // Writes 1 or 0 and updates the cache, so the getter sees the new value without reading the
      // setting again.
      int retVal = doRead ? 1 : 0;
      ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticAnalyseSpecialTypus", retVal);
      _ReadSonder = retVal;
      return retVal;
    }
    public static bool ReadErrors
    {
      get { return _ReadErrors == 1; }
      set { ReadErrorsSet(value); }
    }
    public static int ReadErrorsGet()
    {
      int retVal = 0;

      object oRegVal = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticAnalysePolygonGeometry");
      if (oRegVal != null && oRegVal.GetType() == typeof(int)) retVal = System.Convert.ToInt32(oRegVal);

      return retVal;
    }
    public static int ReadErrorsSet(bool doRead)
    {
      int retVal = doRead ? 1 : 0;
      ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticAnalysePolygonGeometry", retVal);
      _ReadErrors = retVal;
      return retVal;
    }

    public static void InitMarkers()
    {
      // Looks up the two marker block definitions in the current database, creating them if
      // needed, and keeps their ids in the static properties.
      Database acCurDb = Docs.CurrentDb;

      BlockDefCrosses = braraVia.AutoCAD.Symbols.GetOrCreateErrorCross(acCurDb);
      BlockDefDoubles = braraVia.AutoCAD.Symbols.GetOrCreateErrorDouble(acCurDb);
    }

    public static void PurgeOldErrors()
    {
      // Runs before InitMarkers in each analysis, so markers from an earlier run do not stay in
      // the drawing.
      PlineErrorMarkerCollection.RemoveAll(Docs.CurrentDoc, true);

    }



    internal static Transaction CurrentTransaction { get; set; }

    internal static ObjectId BlockDefCrosses { get; set; }
    internal static ObjectId BlockDefDoubles { get; set; }

    private Document _AcadDoc = null;


    #region Public area
    // Eigenschaften der Klasse Statistic
    public Document AcadDoc { get { return _AcadDoc; } }
    public bool HasScObjects { get { return Objects.Count > 0; } }
    public ScStatisticObjs Objects { get { return _Objects; } }
    public string SelectedNode { get { return _SelectedNode; } set { _SelectedNode = value; } }
    public ScStatisticObjDefs UsedDefinitions { get { return _Used; } }
    /// <summary>
    /// A new list is built on every read, with one entry per used definition, sorted by profile
    /// name.
    /// </summary>
    public ScStatisticProfs UsedProfiles { get { return ListOfUsedProfiles(); } }

    private ScStatisticObjs _Objects = new ScStatisticObjs();
    private ScStatisticObjDefs _Used = new ScStatisticObjDefs();
    private string _SelectedNode = null;
    public Statistic(Document oDoc)
    {
      _AcadDoc = oDoc;
      // Creating a Statistic scans the drawing at once; Recalculate repeats the scan later.
      this.Analyse();
    }

    // Operationen der Klasse Statistic
    private void Analyse()
    {
      // The using statement assigns the shared static transaction, so code called during the run
      // can reach it through CurrentTransaction.
      using (CurrentTransaction = Docs.NewTransaction)
      {
        StadtCAD.DBServer.AvoidDestroy = true;
        DateTime time0 = DateTime.Now;

        PromptSelectionResult oTypSel = Docs.CurrentEd.SelectAll(new SelectionFilter(Filter.AllScObj));
        SelectionSet oSelSet = null;
        int objCount = 0;

        // The assignments in the condition keep the selection set and its count. If the selection
        // fails or is empty, this block is skipped, but the transaction is still committed below.
        if (oTypSel.Status == PromptStatus.OK && (objCount = (oSelSet = oTypSel.Value).Count) > 0)
        {
          ProgressMeter pmp = new ProgressMeter();
          pmp.SetLimit(objCount);
          pmp.Start("Ich analysiere die StadtCAD-Objekte ...");

          PurgeOldErrors();
          InitMarkers();


          foreach (ObjectId oObj in oSelSet.GetObjectIds())
          {
            pmp.MeterProgress();
            // Entities are opened only for reading and are disposed once their wrapper has been
            // built.
            Entity oEnt = CurrentTransaction.GetObject(oObj, OpenMode.ForRead) as Entity;
            ObjectInfo(oEnt);
            oEnt.Dispose();
          }

          if (TransientMarkers.HasMarkers(Docs.CurrentDoc))
            TransientMarkers.SetAutoScale(Docs.CurrentDoc, true);

          pmp.Stop();
          pmp.Dispose();
          pmp = null;
          // Islands are updated only after every object has been collected.
          if (Islands.ReadIslands) _Objects.UpdateIslands(CurrentTransaction);

          int iSortBy = StatisticPalette.DetailsLastSort;
          // The second argument is true only when the last stored sort index is zero or positive.
          _Objects.Sort(iSortBy, iSortBy >= 0);
          _Used.Sort(0, true);

          // The elapsed time prints like 00:01:05.40, which is hours, minutes, seconds and
          // hundredths.
          Docs.CurrentEd.WriteMessage("\nDauer der Analyse: " + DateTime.Now.Subtract(time0).ToString(@"hh\:mm\:ss\.ff") + "\n");
        }

        oSelSet = null;

        CurrentTransaction.Commit();
        CurrentTransaction.Dispose();
        // AvoidDestroy stays set for the whole run and is reset just before DestroyInstance.
        StadtCAD.DBServer.AvoidDestroy = false;
        DBServer.DestroyInstance();
      }
    }

    private ScStatisticObj ObjectInfo(Entity oEnt)
    {
      ScStatisticObjDef oDef = _Used.Add(oEnt);
      string StatObjType = oEnt.GetType().Name;
      ScStatGeometry oStatObj = null;
      // Matching is by exact runtime type name. A polyline becomes a polygon only if it is closed
      // and its definition's geometry is Polygon; otherwise it stays a polyline.
      if (StatObjType == "Polyline" || StatObjType == "Polyline2d")
      {
        Curve oCurve = oEnt as Curve;
        if (oCurve.Closed && oDef.GeomDef == GeometryType.Polygon)
          oStatObj = new ScStatPolygon(oEnt);
        else
          oStatObj = new ScStatPolyline(oEnt);
      }
      else if (StatObjType == "BlockReference")
        oStatObj = new ScStatBlock(oEnt);
      else if (StatObjType == "DBPoint")
        oStatObj = new ScStatPoint(oEnt);
      else
        oStatObj = new ScStatGeometry(oEnt);      //default

      // Returns the entry created for this entity together with its definition.
      return _Objects.Add(oStatObj, oDef);
    }
    private ScStatisticProfs ListOfUsedProfiles()
    {
      ScStatisticProfs objRetVal = new ScStatisticProfs();

      if (HasScObjects && _Used.Count > 0)
      {
        foreach (ScStatisticObjDef oStatDef in UsedDefinitions)
        {
          if (oStatDef.IsOld)
            objRetVal.Add(null);    //da gibt es in Statistic.mdb kein zugehöriges Profil
          else
            objRetVal.Add(oStatDef.Profile);
        }
      }

      objRetVal.Sort(delegate(ScStatisticProf oProf1, ScStatisticProf oProf2)
      {
        return braraVia.Common.Convert.CompareTo(oProf1.Name, oProf2.Name, true);
      });

      return objRetVal;
    }

    public void Recalculate()
    {
      // Both lists are emptied first, so the new run does not add to the previous results.
      _Objects.Clear();
      _Used.Clear();
      this.Analyse();
    }

    /// <summary>
    /// Without a transaction, only the lists change. With one, the entity is also erased from the
    /// drawing, even if it is not in Objects.
    /// </summary>
    public void Remove(ObjectId oObj, Transaction _tr = null)
    {
      //auch aus Liste löschen
      ScStatisticObj oStatObj = _Objects[oObj];
      if (oStatObj != null)
      {
        // The definition entry is found by the profile and code of the object being removed.
        _Used.Remove(oStatObj.ScInfo.Profile, oStatObj.ScInfo.Code);
        _Objects.Remove(oStatObj);
      }

      //aus Zeichnung löschen
      if (_tr != null)
        braraVia.AutoCAD.Objects.Erase(_tr, oObj);
    }
    #endregion


  }
}
