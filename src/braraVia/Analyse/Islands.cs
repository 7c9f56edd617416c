using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using braraVia.Common;
using braraVia.AutoCAD;
using braraVia.StadtCAD;

namespace braraVia.Analyse
{
   /// <summary>
   /// Analyses islands of a polygon
   /// </summary>
   public static class Islands
   {
      #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [read islands].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [read islands]; otherwise, <c>false</c>.
        /// </value>
        public static bool ReadIslands
      {
         // Backed by a value read once from the settings subkey at class initialisation. The
         // setter persists the new value and refreshes the cache.
         get { return _ReadIslands == 1; }
         set { ReadIslandsSet(value); }
      }

      #endregion
      #region Methods

        /// <summary>
        /// Reads the islands get.
        /// </summary>
        /// <returns></returns>
        public static int ReadIslandsGet()
      {
         //--- check flags
         int returnValue = 0;
         // Only a stored value of type int counts; any other type, or a missing value, yields 0.
         object tempValue = ScProduct.ScSubKeyValueGet(@"\ScAnalysis", "ScStatisticAnalyseIslands");
         if (tempValue != null && tempValue.GetType() == typeof(int))
         {
            returnValue = System.Convert.ToInt32(tempValue);
         }

         return returnValue;
      }

        /// <summary>
        /// Reads the islands set.
        /// </summary>
        /// <param name="doRead">if set to <c>true</c> [do read].</param>
        /// <returns></returns>
        public static int ReadIslandsSet(bool doRead)
      {
         //--- update flag for RAM
         int returnValue = doRead ? 1 : 0;
         // Writes 1 or 0 to the settings first, then updates the cached field and returns the new
         // value.
         ScProduct.ScSubKeyValueSet(@"\ScAnalysis", "ScStatisticAnalyseIslands", returnValue);

         return _ReadIslands = returnValue;
      }

        /// <summary>
        /// Gets the data of the island.
        /// </summary>
        /// <param name="oCurve">The o curve.</param>
        /// <returns></returns>
        public static IslandData Get(Curve oCurve)
      {
         return new IslandData(oCurve);
      }

        /// <summary>
        /// Gets the area of the island.
        /// </summary>
        /// <param name="oCurve">the island object</param>
        /// <returns></returns>
        public static double GetArea(Curve oCurve)
      {
         return new IslandData(oCurve).Area;
      }

        /// <summary>
        /// checks, if oCurve is an island
        /// </summary>
        /// <param name="strThisProf">this profile id</param>
        /// <param name="strThisCode">this code</param>
        /// <param name="reaThisArea">this areasize by geometry</param>
        /// <param name="intThisIslandType">this islandtype</param>
        /// <param name="oCurve">the argument to test</param>
        /// <returns>-1 if geometry is boundary, 
        /// -2 internal error, 
        ///  0 identical object, 
        ///  1 islandtype is frame, 
        ///  2 profiles and codes are equal (only if islandtype is not exclusion) 
        ///  3 it is an exclusion (only if islandtype is exclusion or standard and equal codes on different profiles) 
        /// 4 if equal but different codes</returns>
        public static int IsIslandOf(string strThisProf, string strThisCode, double reaThisArea, int intThisIslandType, Curve oCurve)
      {
         // A null curve gives -2. Only a strictly smaller curve can be an island. Areas are
         // compared rounded to 4 decimals, so 12.34561 and 12.34559 both count as 12.3456 and give
         // 0, as does any larger curve.
         if(oCurve == null) return -2;
         
         //---- we need a smaller area 
         if(Math.Round(reaThisArea, 4) > Math.Round(oCurve.Area, 4))
         {
            // -1 stays when the curve has no profile or code, when its definition has FLAECHE
            // other than "1", or when its island type has no case below.
            int returnValue = -1;
            //---- we have a prof with islands
            string strProf = ScObj.GetScProf(oCurve);
            string strCode = ScObj.GetScCode(oCurve);
            if (strProf == null) strProf = ObjectProfiles.ActiveProfileID;
            
            if(strProf != null && strProf != "" && strCode != null && strCode != "")
            {
               DataRecord oRecord = ObjectManager.FieldsGet(strProf, strCode, "INSEL_KENN", "FLAECHE");
               // FieldsGet must return exactly the two requested fields, and FLAECHE must read
               // "1".
               if (oRecord != null && oRecord.Count == 2 && oRecord.ContainsKey("FLAECHE") && oRecord["FLAECHE"] != null && oRecord["FLAECHE"].ToString() == "1")
               {
                  // With this polygon of type 1: other type 0 gives 2, 1 gives 1, 2 gives 3, and 3
                  // gives 3 only for equal profile and code, else 1. With any other type and equal
                  // profile and code, the result is 1 only for this type 0 against type 1, else 4.
                  int thisIslandType = ScObj.GetOvlType(oCurve);
                        //---- we have islands
                     if (intThisIslandType == 1)
                        switch (thisIslandType)
                        {
                           case 0:
                              returnValue = 2;
                              break;
                           case 1:
                              returnValue = 1;
                              break;
                           case 2:
                              returnValue = 3;
                              break;
                           case 3:
                              returnValue = (strThisProf == strProf && strThisCode == strCode) ? 3 : 1;
                              break;
                        }
                     else
                        if (strThisProf == strProf && strThisCode == strCode)
                        {
                           // identical code's on identical profiles
                           returnValue = (intThisIslandType == 0 && thisIslandType == 1)
                                           ? 1 // allowed island type
                                           : 4 // default
                                           ;
                        }
                        else
                        {
                           // Different profile or code: type 2 gives 3, every other type gives 1.
                           switch (thisIslandType)
                           {
                              case 1:
                                 returnValue = 1;
                                 break;
                              case 2:
                                 returnValue = 3;
                                 break;
                              default:
                                 // default
                                 returnValue = 1;
                                 break;
                           }
                        }
               }
            }
            return returnValue;
         }
         return 0;
      }

        /// <summary>
        /// Removes the nested islands from matrix
        /// </summary>
        /// <param name="lstIslands">List of Handles of islands</param>
        /// <returns></returns>
        public static ObjectIdCollection RemoveNested(ObjectIdCollection lstIslands)
      {
         //---- remove nested handles from list
         if (lstIslands.Count > 1)
         {
            // Keeps only outermost islands. Sorted by descending area, the largest is kept, and
            // every remaining curve whose points Points.Contains finds inside it is dropped. Then
            // the next largest survivor is kept, until the list is empty. A list of one or none
            // comes back as the same instance.
            ObjectIdCollection hdsReturnValue = new ObjectIdCollection();
            List<Curve> oList= new List<Curve>();
            // GetObject needs a running top transaction. The opened curves are disposed below once
            // they are dropped or replaced.
            foreach (ObjectId oId in lstIslands) oList.Add(oId.GetObject(OpenMode.ForRead) as Curve);
            oList.Sort((o1, o2) => -o1.Area.CompareTo(o2.Area));

            Curve oIsland = oList[0];

            hdsReturnValue.Add(oIsland.ObjectId);
            oList.Remove(oIsland);
            
            while(oList.Count > 0)
            {
               // Points come from the current keeper only. A dropped curve never becomes a keeper,
               // so curves inside it are judged against the outer one.
               Point3dCollection thisPts = Pline.GetPoints(oIsland, 1);
               foreach(Curve oSubIsland in oList.ToArray())
               {
                  if(Points.Contains(thisPts, Pline.GetPoints(oSubIsland, 1)))
                  {
                     oList.Remove(oSubIsland);
                     oSubIsland.Dispose();
                  }
               }

               // The old keeper is disposed only when another follows; the last one is disposed
               // after the loop.
               if (oList.Count > 0)
               {
                  oIsland.Dispose();
                  oIsland = null;                  

                  oIsland = oList[0];
                  oList.Remove(oIsland);
                     
                  hdsReturnValue.Add(oIsland.ObjectId);
               }
            }
            if (oIsland != null)
            {
               oIsland.Dispose();
               oIsland = null;
            }
            
            return hdsReturnValue;
         }
         else return lstIslands;
      }
      #endregion
      #region Attributes

      private static int _ReadIslands = ReadIslandsGet();
      #endregion
   }

   /// <summary>
   /// Area of a polygon minus its islands: Area = AreaGeometry - AreaIslands, e.g. 500 - (40 + 10)
   /// = 450.
   /// </summary>
   public class IslandData
   {
      #region Attributes
      private double _AreaGeometry;         // area of basic object
      private double _AreaIslands;          // area of object's islands
      private string _Code;                 // sc code of the object
      private string _Profile;              // sc profile of the object
      private int _IslandType;              // range: 0 standard, 1 exclude, 2 boundary

      private ObjectIdCollection _Islands;     // islands of the basic object
      private ObjectIdCollection _Identic;        // identical objects on the objects layer
      private ObjectIdCollection _Exclude;        // exclude island objects
      private bool _ValidData;              // define the validity of polygons object data and has been analysed
      private bool _ValidTopology;          // define the validity of polygons topology
      #endregion

      #region Properties
      public double AreaIslands { get { return _AreaIslands; } }
      public double AreaGeometry { get { return _AreaGeometry; } }
      public double Area { get { return AreaGeometry - AreaIslands; } }
      public int IslandType { get { return _IslandType; } }
      public ObjectIdCollection Islands { get { return _Islands; } }
      public ObjectIdCollection Identic { get { return _Identic; } }
      public ObjectIdCollection Exclude { get { return _Exclude; } }
      public bool ValidData { get { return _ValidData; } }
      public bool ValidTopology { get { return _ValidTopology; } }
      #endregion

      #region Constructors
      /// <summary>
      /// analyse the islands of a polygon
      /// </summary>
      /// <param name="oCurve">polygon object</param>
      public IslandData(Curve oCurve)
      {
         _AreaGeometry = 0;
         _AreaIslands = 0;
         _Code = null;
         _Profile = null;
         _IslandType = 0;
         _Islands = null;
         _Identic = null;
         _Exclude = null;
         _ValidTopology = false;
         _ValidData = false;

         if (oCurve != null)
         {
            // Open curves and curves with zero area leave all data invalid and Area at 0.
            if (oCurve.Closed)
            {
               _AreaGeometry = oCurve.Area;
               if (_AreaGeometry > 0)
               {
                  _ValidTopology = true;
                  _Profile = ScObj.GetScProf(oCurve);
                  _Code = ScObj.GetScCode(oCurve);
                  if (_Profile == null || _Profile == "") _Profile = ObjectProfiles.ActiveProfileID;
                  if (_Profile != null && _Profile != "" && _Code != null && _Code != "")
                  {
                     DataRecord oRecord = ObjectManager.FieldsGet(_Profile, _Code, "INSEL_KENN", "FLAECHE");
                     // Islands are searched only for definitions whose FLAECHE field is "1".
                     // Otherwise ValidData stays false and the three lists stay null, so readers
                     // must check for null.
                     if (oRecord != null && oRecord.Count == 2 && oRecord.ContainsKey("FLAECHE") && oRecord["FLAECHE"] != null && oRecord["FLAECHE"].ToString() == "1")
                     {

                           //---- we're having islands
                           _Islands = new ObjectIdCollection();
                           _Exclude = new ObjectIdCollection();
                           _Identic = new ObjectIdCollection();

                           // Read before the search because the classification by IsIslandOf
                           // depends on it.
                           _IslandType = Common.Convert.ToInt(oRecord["INSEL_KENN"]);
                           _ValidData = true;
                           //---- check for islands as new entities
                           DBObject oTemp = null;
                           Point3dCollection lstIP = null;
                           try
                           {
                              // The boundary is offset by 0.05 drawing units, with the sign
                              // flipped for clockwise curves so the shift relative to the enclosed
                              // area does not depend on winding. Only the first offset part is
                              // used and the rest are disposed. A failing offset marks the data
                              // invalid and skips the search.
                              DBObjectCollection oCloneParts = oCurve.GetOffsetCurves(Pline.IsClockwise(oCurve) ? -0.05 : 0.05 );
                              if (oCloneParts.Count > 0) oTemp = oCloneParts[0];
                              for (int i = 1; i < oCloneParts.Count; i++) oCloneParts[i].Dispose();
                              oCloneParts.Dispose();
                              oCloneParts = null;
                           }
                           catch (Exception) { _ValidData = false; }

                           if (oTemp != null && oTemp.IsReadEnabled)
                           {
                              lstIP = Pline.GetPoints(oTemp as Curve, 3);
                              // A window polygon selection only finds objects that are on screen,
                              // so the outline is brought into view first.
                              View.EnsureVisible(oTemp as Entity);
                              oTemp.Dispose();
                              oTemp = null;
                           }

                           PromptSelectionResult oResult = null;
                           if (lstIP != null)
                           {
                              try { oResult = Docs.CurrentEd.SelectWindowPolygon(lstIP, new SelectionFilter(Filter.AllScPolygonsOfModelspace)); }
                              catch { }
                           }

                           if (oResult != null && oResult.Status == PromptStatus.OK && oResult.Value.Count > 0)
                           {
                              //---- create analyse list
                              PolygonAreaCollections oAreas = new PolygonAreaCollections();
                              _AreaIslands = 0;

                              foreach (ObjectId oId in oResult.Value.GetObjectIds())
                              {
                                 // The polygon lies inside its own window and is skipped.
                                 if(oId != oCurve.ObjectId)
                                 {
                                    using(Curve oSub = oId.GetObject(OpenMode.ForRead) as Curve)
                                    {
                                       if(oSub != null)
                                       {
                                          int intIsleNo = Analyse.Islands.IsIslandOf(_Profile, _Code, _AreaGeometry, _IslandType, oSub);
                                          switch (intIsleNo)
                                          {
                                             // Mapping: 0 goes to Identic, 3 and 4 go to Islands
                                             // and Exclude, and 2 goes to Islands only. 1, -1 and
                                             // -2 are ignored.
                                             case 0: // identic
                                                _Identic.Add(oId);
                                                break;
                                             case 3:
                                             case 4:
                                                _Islands.Add(oId);
                                                _Exclude.Add(oId);
                                                oAreas.Add(oId, oSub.Area);
                                                break;
                                             default:
                                                // With 3 and 4 handled above, only 2 passes this
                                                // test.
                                                if(intIsleNo > 1)
                                                {
                                                   _Islands.Add(oId);
                                                   oAreas.Add(oId, oSub.Area);
                                                }
                                                break;
                                          }
                                       }
                                    }
                                 }
                              }

                              // Drops islands that lie inside other islands, so nested areas are
                              // not subtracted twice.
                              if (_Islands.Count > 1) _Islands = Analyse.Islands.RemoveNested(_Islands);

                              //---- check for islands as selections

                              if (_Islands.Count > 0)
                              {
                                 if (_Islands.Count == 1)
                                    Docs.CurrentEd.WriteMessage("\nEine Insel gefunden\n");
                                 else if (_Islands.Count > 1)
                                    Docs.CurrentEd.WriteMessage("\n" + _Islands.Count.ToString() + " Inseln gefunden\n");

                                 
                                 // Every id kept by RemoveNested was added to oAreas, so the
                                 // lookup cannot miss.
                                 foreach (ObjectId oId in _Islands)
                                       _AreaIslands += oAreas[oId];
                              }
                           }
                           if(oResult != null) oResult = null;
                     }
                  }
               }
            }
            else _ValidTopology = false;
         }
      }

      /// <summary>
      /// saves the islands of the row into the database
      /// </summary>
      /// <param name="AreaOuter">area outer outline</param>
      /// <param name="AreaInner">area inner outline</param>
      public IslandData(double AreaOuter, double AreaInner)
      {
         // Holds the given areas only, so (100, 30) gives Area 70. Both validity flags stay false
         // and the lists stay null.
         _AreaGeometry = AreaOuter;
         _AreaIslands = AreaInner;

         _Code = null;
         _Profile = null;
         _IslandType = 0;
         _Islands = null;
         _Identic = null;
         _Exclude = null;
         _ValidTopology = false;
         _ValidData = false;
      }

      /// <summary>
      /// saves the islands of the row into the database
      /// </summary>
      /// <param name="nAreaGeometry">area outer outline</param>
      /// <param name="nAreaIslands">area inner outline</param>
      /// <param name="nIslandType">islandtype</param>
      /// <param name="oIslands">list of islands</param>
      public IslandData(double nAreaGeometry, double nAreaIslands, string sCode, string sProfile, int nIslandType,
                        ObjectIdCollection oIslands, ObjectIdCollection oIdentic, ObjectIdCollection oExclude,
                         bool lValidData, bool lValidTopology)
      {
         // Takes every value as given; the collections are stored as references to the caller's
         // objects.
         _AreaGeometry = nAreaGeometry;
         _AreaIslands = nAreaIslands;
         _Code = sCode;
         _Profile = sProfile;
         _IslandType = nIslandType;
         _Islands = oIslands;
         _Identic = oIdentic;
         _Exclude = oExclude;
         _ValidTopology = lValidTopology;
         _ValidData = lValidData;
      }
      #endregion
   }
}
