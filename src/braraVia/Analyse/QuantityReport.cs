/*
 * Builds a quantity analysis for one drawing by turning selected objects into geometry records,
 * working out island areas between polygons, and exporting the results. Analyse either selects all
 * matching objects in model space or takes given ids, then RunAnalyse fills the analysed objects,
 * the used definitions and the geometry list. Every filtered property and export depends on that
 * geometry list. GetIslands writes shared extended data under one registered application name to
 * outer polygons and to cloned island entities, and keeps the clones' ids in _Islands until
 * ClearIslands or Clear empties it.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using braraVia.StadtCAD;
using braraVia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace braraVia.Analyse
{
  public class QuantityReport
  {
    /// <summary>
    /// Registered application name under which island extended data is written, selected and
    /// removed.
    /// </summary>
    private const string _MapKey = "AcMap_E615D161-C9D7-11d3-839F-0060B0FB6B57";

    /// <summary>
    /// Hash code of the owning document, which Document uses to look the document up again through
    /// Docs.Get.
    /// </summary>
    private int _Id;
    private string _Name;
    private string _Path;

    public List<ScObj> AnalyzedObjects { get { return _AnalyzedObjects; } }
    /// <summary>
    /// Resolves the document on each access, so it can return whatever Docs.Get gives for a
    /// document that has since closed.
    /// </summary>
    public Document Document { get { return Docs.Get(_Id); } }
    public QuantityReportGeometries GeometryData { get { return _GeometryData; } }
    /// <summary>
    /// This property and the filtered ones below build a new list on every call and give an empty
    /// list while no analysis result exists, so changing what they return leaves GeometryData
    /// untouched.
    /// </summary>
    public QuantityReportGeometries GraphicObjects { get { return HasResult ? new QuantityReportGeometries(GeometryData) : new QuantityReportGeometries(); } }
    public int Id { get { return _Id; } }
    public QuantityReportGeometries InvalidObjects { get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => !oObj.IsValid)) : new QuantityReportGeometries(); } }
    /// <summary>
    /// Only the file name without its extension is stored, so a full drawing path given here
    /// becomes just "plan" for a file plan.dwg.
    /// </summary>
    public string Name { get { return _Name; } set { _Name = System.IO.Path.GetFileNameWithoutExtension(value); } }
    public ObjectId[] Objects { get; set; }
    /// <summary>
    /// Only the directory part is kept; together with Name it lets GetFileName rebuild sibling file
    /// names next to the drawing.
    /// </summary>
    public string Path { get { return _Path; } set { _Path = System.IO.Path.GetDirectoryName(value); } }
    public bool ReadIslands { get; set; }
    public ScObjDatas UsedDefinitions { get { return _UsedDefinitions; } }
    public QuantityReportGeometries ValidObjects { get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.IsValid)) : new QuantityReportGeometries(); } }
    public QuantityReportGeometries ValidPolygons { get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.IsValidPolygon)) : new QuantityReportGeometries(); } }
    public QuantityReportGeometries ValidPolylines { get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.IsValidPolyline)) : new QuantityReportGeometries(); } }
    public QuantityReportGeometries ValidSymbolsOrPPOs { get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.ScObj.IsValidSymbolOrPPO)) : new QuantityReportGeometries(); } }
    public QuantityReportGeometries ValidPPOs { get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.ScObj.IsForPresentation)) : new QuantityReportGeometries(); } }
    public QuantityReportGeometries ValidSymbols { get { return HasResult ? new QuantityReportGeometries(GeometryData.FindAll(oObj => oObj.ScObj.IsValidSymbol)) : new QuantityReportGeometries(); } }

    public QuantityReport() : this(Docs.CurrentDoc) { }

    private ScObjDatas _UsedDefinitions = null;
    private List<ScObj> _AnalyzedObjects = null;
    private QuantityReportGeometries _GeometryData = new QuantityReportGeometries();
    private ObjectIdCollection _Islands = new ObjectIdCollection();

    /// <summary>
    /// Registers the new report with QuantityReports and takes both Path and Name from the
    /// document's full file name.
    /// </summary>
    public QuantityReport(Document oDoc)
    {
      this.ReadIslands = true;
      QuantityReports.Add(this);
      this._Id = oDoc.GetHashCode();
      this.Objects = new ObjectId[0];
      Path = oDoc.Name;
      Name = oDoc.Name;
    }

    public void Analyse()
    {
      // Replaces Objects with every matching object in model space, or clears them if the
      // selection finds nothing, before analysing.
      SetObjects(Filter.AllScObjOfModelSpace);
      RunAnalyse();
    }

    public void Analyse(IEnumerable<ObjectId> lstObjects)
    {
      // An empty or null id list resets the whole report, including Objects, instead of analysing.
      if (lstObjects != null && lstObjects.Count() > 0)
      {
        this.Objects = lstObjects.ToArray();
        RunAnalyse();
      }
      else Clear(false);
    }

    public DataRecords AsRecords() { return AsRecords(ValidObjects); }
    /// <summary>
    /// An empty list yields an empty record set.
    /// </summary>
    public DataRecords AsRecords(List<QuantityReportGeometry> lstItems)
    {
      var lstRecords = new DataRecords();
      if (lstItems.Count > 0) lstRecords.AddRange(lstItems.Select(oItem => oItem.AsRecord()));
      return lstRecords;
    }

    /// <summary>
    /// With the default true, Objects keeps its ids so RunAnalyse can analyse them again; false
    /// also forgets the selection.
    /// </summary>
    public void Clear(bool doClearListsOnly = true)
    {
      if(!doClearListsOnly) this.Objects = new ObjectId[0];
      if (_AnalyzedObjects != null) _AnalyzedObjects.Clear();
      if (_UsedDefinitions != null) _UsedDefinitions.Clear();
      if (_GeometryData != null) _GeometryData.Clear();
      ClearIslands(false);
    }

    public void ClearIslandData()
    {
      using (var doclock = Document.LockDocument())
      {
        using (var oTrans = Docs.NewTransactionIn(Document.Database))
        {
          ClearIslandData(oTrans);
          oTrans.Commit();
        }
      }
    }
    /// <summary>
    /// Setting XData to a buffer that holds only the application name removes that application's
    /// extended data from each tagged object, while other applications' data stays; objects that
    /// refuse the write are skipped silently.
    /// </summary>
    private void ClearIslandData(Transaction oTrans)
    {
      // Selects every object in the drawing that carries extended data for _MapKey.
      var arrFilter = new TypedValue[] { new TypedValue((int)DxfCode.XDataStart), new TypedValue((int)DxfCode.ExtendedDataRegAppName, _MapKey) };
      var oPSR = Document.Editor.SelectAll(new SelectionFilter(arrFilter));
      if (oPSR.Status == PromptStatus.OK && oPSR.Value.Count > 0)
      {
        var rb = new ResultBuffer();
        rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, _MapKey));
        foreach (ObjectId oId in oPSR.Value.GetObjectIds())
        {
          using (DBObject oObj = oTrans.GetObject(oId, OpenMode.ForWrite))
          {
            try
            {
              oObj.XData = rb;
            }
            catch { }
          }
        }
      }
    }

    public void ClearIslands(bool doPurgeLayer=false)
    {
      if (_Islands.Count > 0)
      {
        _Islands.Clear();
      }
    }

    /// <summary>
    /// Returns null when no analysis result exists; otherwise the export writes a .dbf file named
    /// after the drawing from the used definitions.
    /// </summary>
    public string CreateReportSummaryDatabase()
    {
      if(HasResult) return Export.ReportSummaryDatabase(GetFileName(".dbf"), _UsedDefinitions.Cast<ScObj>().ToList());
      else return null;
    }

    public string CreateReportSummaryDatabase(string strDestFile)
    {
      if (HasResult) return Export.ReportSummaryDatabase(strDestFile, _UsedDefinitions.Cast<ScObj>().ToList());
      else return null;
    }

    public string GetFileName(string strExt=null)
    {
      // Returns the original document path for Name with extension strExt. If strExt is not given or empty, the extension will be .dwg
      if (strExt == null || strExt == "") strExt = ".dwg";
      else if (!strExt.Contains(".")) strExt = "." + strExt;
      // For example, with Name "plan" and strExt "csv", the extension becomes ".csv" and the
      // result is plan.csv inside Path.
      return System.IO.Path.Combine(Path, Name + strExt);
    }

    /// <summary>
    /// Builds the extended data written to polygons: application name, the integer 2, the polygon's
    /// sequence number, then -1 for an island clone or 1 for the outer polygon. The same number
    /// links an outer polygon to its islands.
    /// </summary>
    private ResultBuffer GetIslandsData(int nId, bool isIsland)
    {
      TypedValue[] arrFilter = new TypedValue[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, _MapKey), 
                                                  new TypedValue((int)DxfCode.ExtendedDataInteger32, 2),
                                                  new TypedValue((int)DxfCode.ExtendedDataInteger32, nId), 
                                                  new TypedValue((int)DxfCode.ExtendedDataInteger32, isIsland ? -1 : 1) };
      return new ResultBuffer(arrFilter);
    }
    /// <summary>
    /// Write failures are swallowed, so an object that cannot take extended data is left untagged
    /// without notice.
    /// </summary>
    private void SetIslandsData(Transaction oTrans, ObjectId nObj, int nId, bool isIsland)
    {
      using (DBObject oObj = oTrans.GetObject(nObj, OpenMode.ForWrite))
      {
        try
        {
          oObj.XData = GetIslandsData(nId, isIsland);
        }
        catch { }
      }
    }
    /// <summary>
    /// For each island of the outer polygon, adds a clone of the island entity to the block table
    /// record that owns the original, tags it with -1 and the outer polygon's number, and records
    /// its new id in _Islands. The original island is opened for write but left unchanged.
    /// </summary>
    private void GetIslands(Transaction oTrans, QuantityReportGeometry oPoly, int nId)
    {
      foreach (ObjectId nObj in oPoly.Islands.Select(oIslObj => oIslObj.ScObj.ObjectId))
      {
        using (DBObject oObj = oTrans.GetObject(nObj, OpenMode.ForWrite))
        {
          try
          {
            var oBtr = oTrans.GetObject(oObj.OwnerId, OpenMode.ForWrite) as BlockTableRecord;
            var oEnt = oObj.Clone() as Entity;
            // The clone is passed through DeleteAllOfSc before it gets the island tag and is
            // appended.
            oEnt.DeleteAllOfSc();
            oEnt.XData = GetIslandsData(nId, true);
            ObjectId nId2 = oBtr.AppendEntity(oEnt);
            oTrans.AddNewlyCreatedDBObject(oEnt, true);
            _Islands.Add(nId2);
          }
          catch { }
        }
      }
    }
    /// <summary>
    /// Recreates island tagging from scratch: earlier tags in the drawing are removed, the outer
    /// polygons that have islands are numbered 1, 2, 3 in list order, and each gets its island
    /// clones. Without a result or without islands it returns an empty collection.
    /// </summary>
    public ObjectIdCollection GetIslands()
    {
      ClearIslands(false);

      var lstGeom = new QuantityReportGeometries(ValidPolygons.FindAll(oObj => oObj.HasIslands));
      if (lstGeom.Count > 0)
      {
        // The application name must be registered before extended data using it can be written.
        EED.RegApp(Document, _MapKey);
        using (Document.LockDocument())
        {
          using (var oTrans = Docs.NewTransactionIn(Document.Database))
          {
            // Old tags are removed in the same transaction, so stale numbers from an earlier run
            // do not mix with the new ones.
            ClearIslandData(oTrans);
            int nId = 0;
            foreach (QuantityReportGeometry oGeom in lstGeom)
            {
              nId++;
              SetIslandsData(oTrans, oGeom.ScObj.ObjectId, nId, false);
              GetIslands(oTrans, oGeom, nId);
            }
            oTrans.Commit();
          }
        }
      }

      // Returns the report's own collection, so a later ClearIslands or Clear empties what the
      // caller holds.
      return _Islands;
    }

    public QuantityReportGeometry GetObject(ObjectId nObj)
    {
      // Returns null both without a result and when the id was not analysed; with duplicate ids
      // the first match wins.
      if(HasResult && _GeometryData.Any(oItem => oItem.ScObj.ObjectId == nObj)) return _GeometryData.FirstOrDefault(oItem => oItem.ScObj.ObjectId == nObj);
      else return null;
    }
    /// <summary>
    /// True as soon as at least one geometry record exists, even if none of them is valid.
    /// </summary>
    public bool HasResult { get { return _GeometryData.Count > 0; } }

    private void RunAnalyse()
    {
      // Clears earlier results but keeps Objects, and erased ids are dropped before analysis.
      Clear(true);
      var arrObj = Objects.ToList().FindAll(nObj => !nObj.Erased()).ToArray();
      if (arrObj.Length > 0)
      {
        using (var oTrans = Docs.NewTransactionIn(Document))
        {
          // Also fills _UsedDefinitions through the out parameter, which the summary database
          // export reads later.
          _AnalyzedObjects = ScObj.FromObjList(arrObj, out _UsedDefinitions);
          if (_AnalyzedObjects.Count > 0)
          {
            using (ProgressMeter oPM = new ProgressMeter())
            {
              oPM.SetLimit(3);
              oPM.Start("Ich lese die Geometriedaten aus...");
              oPM.MeterProgress();
              // One geometry record is built for each analysed object inside the open transaction.
              _AnalyzedObjects.ForEach(oItem => _GeometryData.Add(new QuantityReportGeometry(oTrans, oItem)));

              QuantityReportGeometries lstPoly = new QuantityReportGeometries(_GeometryData.FindAll(oObj => oObj.IsValidPolygon));
              // The negated comparison sorts polygons by descending area, so areas 10, 50, 30 are
              // processed as 50, 30, 10 and larger polygons handle their contained ones first.
              lstPoly.Sort(delegate (QuantityReportGeometry o1, QuantityReportGeometry o2) { return -o1.AreaByGeometry.CompareTo(o2.AreaByGeometry); });
              oPM.MeterProgress();
              // Candidate sets: polygons that can be subtracted as competitor islands and polygons
              // that can be subtracted as overlay islands.
              var lstCompetitors = new QuantityReportGeometries(lstPoly.FindAll(oItem => oItem.IsSubtractFromIsland));
              var lstOverlay = new QuantityReportGeometries(lstPoly.FindAll(oItem => oItem.IsSubtractFromOverlay));
              oPM.MeterProgress();
              QuantityReportGeometries lstForDel = new QuantityReportGeometries();
              oPM.Stop();

              if (ReadIslands)
              {
                // Fuer die Flaechenraumdarstellung und insbesondere die Flaechenart-Bilanzierung muessen im Fall von Inseln aus dem Flaecheninhalt die Inseln[1] rausgerechnet werden.
                // Z.B. Wohnbauflaeche und Wald -> Ueberlagerung -> groessere Flaeche wird die kleinere quasi rausgestanzt.
                oPM.SetLimit(lstPoly.Count);
                oPM.Start("Ich berechne die Inselflächen ...");
                foreach (QuantityReportGeometry oGeom in lstPoly)
                {
                  oPM.MeterProgress();
                  lstForDel.Clear();
                  QuantityReportGeometries lstToCheck;
                  // The containing polygon's IslandDetection setting decides which candidate set
                  // and which containment test apply.
                  if (oGeom.ScObj.IslandDetection) // Konkurrent
                  {
                    lstToCheck = new QuantityReportGeometries(lstCompetitors.FindAll(oItem => oGeom.ContainsCompetitor(oItem)));
                  }
                  else // Ueberlagerung
                  {
                    lstToCheck = new QuantityReportGeometries(lstOverlay.FindAll(oItem => oGeom.ContainsOverlay(oItem)));
                  }
                  if (lstToCheck.Count > 0)
                  {
                    foreach (QuantityReportGeometry oItem in lstToCheck)
                    {
                      // A contained polygon the same size as the container is recorded as
                      // identical and is not subtracted; every other one is passed to
                      // RemoveNested.
                      if (oGeom.Geometry.SameSizeAs(oItem.Geometry)) oGeom.Identic.Add(oItem);
                      else lstForDel.Add(oItem);
                    }
                    if (lstForDel.Count > 0) oGeom.RemoveNested(lstForDel);
                  } // if (lstToCheck.Count > 0)
                } // foreach (QuantityReportGeometry oGeom in lstPoly)
              }
              oPM.Stop();
            } // using (ProgressMeter oPM = new ProgressMeter())
          }
        }
      }
    }

    /// <summary>
    /// Any ids found replace Objects; if the selection fails or is empty, the whole report is
    /// reset.
    /// </summary>
    public void SetObjects(TypedValue[] arrFilter)
    {
      using (Docs.NewTransactionIn(Document))
      {
        Editor oEdi = Document.Editor;
        PromptSelectionResult oPSR = oEdi.SelectAll(new SelectionFilter(arrFilter));
        if (oPSR.Status == PromptStatus.OK && oPSR.Value != null && oPSR.Value.Count > 0) Objects = oPSR.Value.GetObjectIds();
        else Clear(false);
      }
    }

    public string WriteDXF()
    {
      return WriteDXF(null);
    }

    public string WriteDXF(string strFileName)
    {
      // Any given name has its extension replaced with .dxf; without a name the file sits next to
      // the drawing.
      if (strFileName == null || strFileName == "") strFileName = GetFileName(".dxf");
      else strFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(strFileName), System.IO.Path.GetFileNameWithoutExtension(strFileName) + ".dxf");

      if (HasResult)
      {
        ObjectIdCollection oIDs = new ObjectIdCollection();
        // Hatches are left out of the export.
        foreach(QuantityReportGeometry oItem in GraphicObjects) if (!oItem.ScObj.IsHatch) oIDs.Add(oItem.ScObj.ObjectId);

        if (oIDs.Count > 0)
        {
          try
          {
            // An existing file is deleted first so a failed write cannot leave an older file to be
            // reported as the result.
            if (File.Exists(strFileName)) File.Delete(strFileName);
            // Copies the chosen objects into a new database with the origin as base point and
            // writes it as DXF with 8 decimal places in the AC1009 format.
            using (var oNewDb = Document.Database.Wblock(oIDs, Point3d.Origin))
              oNewDb.DxfOut(strFileName, 8, DwgVersion.AC1009);
          }
          catch (Autodesk.AutoCAD.Runtime.Exception ex)
          {
            Document.Editor.WriteMessage("\nKann die Objekte nicht nach " + strFileName + " schreiben: " + ex.Message + "\n");
            strFileName = null;
          }
        }
      }
      // Returns null when nothing was written, including when no result exists or every object was
      // a hatch.
      return File.Exists(strFileName) ? strFileName : null;
    }
  }
}
