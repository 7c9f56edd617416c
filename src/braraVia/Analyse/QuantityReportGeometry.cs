/*
 * Wraps an SC object for quantity reports. The constructor reads a polyline's geometry through the
 * caller's transaction, and the properties derive length, gross area and net area from it.
 * RemoveNested fills the island list, keeping only the outermost of the candidate geometries.
 * AreaOfIslands, the net area and the island handles all read that list, so it must be filled
 * before they are used. AsRecord and AsMapData turn the result into data records, with AsMapData
 * choosing its table by whether the object is a symbol, polyline or polygon; equality and hashing
 * go by the object id alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.StadtCAD;

namespace braraVia.Analyse
{
   public class QuantityReportGeometry
   {
      #region variables
      private PlineGeometryData _Geometry = null;
      private ScObj _ScObj = null;

      private QuantityReportGeometries _Islands = new QuantityReportGeometries();
      private QuantityReportGeometries _Identic = new QuantityReportGeometries();
      private QuantityReportGeometries _Exclude = new QuantityReportGeometries();
      #endregion
      #region constructor
      public QuantityReportGeometry(Transaction oTrans, ScObj oScObj)
      {
         _ScObj = oScObj;
         // Geometry is built only for correct-data polylines; for any other object _Geometry stays
         // null, so length and areas read 0 and the polygon and polyline checks fail.
         if (oScObj.ValidationState == ScDataState.CorrectData && oScObj.IsPolyline)
         {
            using(DBObject oObject = oTrans.GetObject(oScObj.ObjectId,OpenMode.ForRead))
            {
                Curve oCurve = oObject as Curve;
                _Geometry = new PlineGeometryData(oCurve);
            }
         }
      }
      #endregion
      #region properties
      public double AreaByGeometry { get { return _Geometry != null ? _Geometry.Area : 0.0; } }
      /// <summary>
      /// Net area is the gross area minus the summed gross areas of the kept islands, e.g. 500
      /// minus islands of 120 and 80 gives 300.
      /// </summary>
      public double AreaByIslands { get { return AreaByGeometry - AreaOfIslands; } }
      public double AreaOfIslands {
        get {
             return HasIslands ? _Islands.Sum(oItem => oItem.AreaByGeometry) : 0.0;
        }
      }
      public bool Closed { get { return _Geometry != null && _Geometry.Closed; } }

      public override bool Equals(object obj)
      {
          // Two wrappers of the same object id are equal, so hash-based collections treat repeated
          // wrappers of one object as one item.
          return obj is QuantityReportGeometry && _ScObj.ObjectId == ((QuantityReportGeometry) obj)._ScObj.ObjectId;
      }

      public override int GetHashCode()
      {
          return _ScObj.ObjectId.GetHashCode();
      }

      public QuantityReportGeometries Exclude { get => _Exclude; }
      public PlineGeometryData Geometry { get => _Geometry; }
      public bool HasIslands { get => _Islands.Count > 0; }
      public QuantityReportGeometries Identic { get => _Identic; }
      public QuantityReportGeometries Islands { get => _Islands; }
      /// <summary>
      /// Space-separated hexadecimal handles of the islands, or an empty string when there are
      /// none.
      /// </summary>
      public string IslandsHandlesString { get =>
              HasIslands ? String.Join(" ", Islands.Select(oItem => oItem.ScObj.ObjectId.Handle.Value.ToString("X")).ToArray()) : ""; } 
      public bool IsSubtractFromIsland { get => IsValidPolygon && _ScObj.OvlSubtractFromIsland; }
      public bool IsSubtractFromOverlay { get => IsValidPolygon && _ScObj.OvlSubtractFromOverlay; }
      public bool IsValid { get => ScObj.ValidationState == ScDataState.CorrectData && (IsValidPolygon || IsValidPolyline || _ScObj.IsValidSymbolOrPPO) ; }
      public bool IsValidPolygon { get => _Geometry != null && _Geometry.Length > 0 && _Geometry.Area > 0 && _Geometry.Closed && _ScObj.Topology == GeometryType.Polygon; }
      public bool IsValidPolyline { get => _ScObj.Topology == GeometryType.Polyline && _ScObj.IsPolyline && _Geometry != null && _Geometry.Segments.NumberOfVertices > 1;}
      public double Length { get => _Geometry != null ? _Geometry.Length : 0;  }
      public ScObj ScObj { get { return _ScObj;} }
      #endregion
      #region methods
      public DataRecord AsRecord()
      {
         return new DataRecord () {
                                   { "OBJ", ScObj.ObjectId },
                                   { "CODE", ScObj.ScData.Code },
                                   { "PROF", ScObj.ScData.Prof },
                                   { "LEN", Length},
                                   { "ARE", AreaByGeometry},
                                   { "ARI", AreaByIslands},
                                   { "ISL", Islands.Select(oItem => oItem.ScObj.ObjectId) },
                                   { "OVL", ScObj.OvlType}
                                 };
      }

      public DataRecord AsMapData()
      {
         DataRecord oRecord = new DataRecord();
         // Id is set even for invalid objects, which get no table or fields added here.
         oRecord.Id = _ScObj.ObjectId.OldIdPtr.ToInt64();

         if (IsValid)
         {
            oRecord.Add("OBJID", ScObj.Handle);
            oRecord.Add("SC_NUMMER", _ScObj.Number);
            oRecord.Add("SCHLUESSEL", ScObj.ScData.Code);
            oRecord.Add("PROF_ID", ScObj.ScData.Prof);
            oRecord.Add("PROF_NAME", ScObj.ScData.ProfName);
            oRecord.Add("CODE_SC7", ScObj.ScData.Comb);
            oRecord.Add("TYPUS", ScObj.Name);
            oRecord.Add("LEG1", ScObj.Legend1);
            oRecord.Add("LEG2", ScObj.Legend2);
            oRecord.Add("WERT1", ScObj.Value1);
            oRecord.Add("WERT2", ScObj.Value2);
            oRecord.Add("WERT3", ScObj.Value3);

            if (_ScObj.IsValidSymbolOrPPO)
            {
               oRecord.Table = "SCNT_SYMBOLE";
            }
            // Polyline and polygon tables are assigned after the symbol table, so they take
            // precedence if both tests hold.
            if(IsValidPolyline)
            {
               oRecord.Table = "SCNT_MARKIERUNGEN";
               oRecord.Add("LAENGE", Geometry.Length);
            } 
            else if(IsValidPolygon)
            {
               oRecord.Table = "SCNT_FLAECHEN";
               oRecord.Add("FLAECHEM", AreaByIslands);
               // The same net area divided by 10000, e.g. 25000 becomes 2.5.
               oRecord.Add("FLAECHEQ", AreaByIslands / 10000);
               oRecord.Add("UEBERLAGERUNG", ScObj.OvlType.ToString());
               oRecord.Add("INSEL_LISTE", Islands.Select(oItem => oItem.ScObj.ObjectId.Handle.Value.ToString("X")));
            }
         }
         return oRecord;
      }

      private bool CheckForAnalyse(QuantityReportGeometry oOther)
      {
         // Only a different object of equal or larger gross area can contain the other; this cheap
         // test runs before the geometric containment test.
         return ScObj.ObjectId != oOther.ScObj.ObjectId && AreaByGeometry >= oOther.AreaByGeometry ;
      }

      public bool ContainsCompetitor(QuantityReportGeometry oOther)
      {
         return CheckForAnalyse(oOther) && Geometry.Contains(oOther.Geometry) ;
      }

      public bool ContainsOverlay(QuantityReportGeometry oOther)
      {
         // An overlay must also share the combined code or be an exclusion.
         return ContainsCompetitor(oOther) && ( ScObj.ScData.Comb == oOther.ScObj.ScData.Comb || oOther.ScObj.IsExclusion);
      }

      /// <summary>
      /// Removes islands which are located inside of other islands - only top level islands will remain
      /// </summary>
      /// <param name="lstIslands"></param>
      public void RemoveNested(QuantityReportGeometries lstIslands)
      {
         //---- remove nested handles from list
         if (lstIslands.Count > 0)
         {
           // Largest first, so each taken island is the biggest one not yet covered by an earlier
           // island.
           lstIslands.Sort((o1, o2) => o2.AreaByGeometry.CompareTo(o1.AreaByGeometry));

            QuantityReportGeometry oIsland = lstIslands[0];

            lstIslands.Remove(oIsland);
            Islands.Add(oIsland);
            if (oIsland.ScObj.IsExclusion) Exclude.Add(oIsland);

            while(lstIslands.Count > 0)
            {
              // Drops every remaining candidate inside the current island; candidates inside
              // earlier islands were already dropped. E.g. areas 100 (A), 40 inside A, 30 outside
              // A: A is kept, the 40 is dropped, and the 30 becomes the next island. The passed
              // list ends empty, and results are appended to Islands and Exclude without clearing
              // them.
              lstIslands.Replace( lstIslands.FindAll(oSubItem => !oIsland.Geometry.Contains(oSubItem.Geometry)));

               if (lstIslands.Count > 0)
               {
                  oIsland = lstIslands[0];
                  lstIslands.Remove(oIsland);
                  Islands.Add(oIsland);
                  if (oIsland.ScObj.IsExclusion) Exclude.Add(oIsland);
               }
            }
         }
      }
      #endregion
   }
}
