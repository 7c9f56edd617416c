/*
 * Holds a drawing's statistic entries as a list. It sorts them by a table column, looks them up by
 * profile, code or object id, and runs two batch passes over the polygons. UpdatePolygons clears
 * old errors and markers, then re-reads each polygon curve and refreshes its polygon data.
 * UpdateIslands collects the closed curves with positive area and caches their outline data in a
 * static collection that the containment helpers share. It sorts them largest first, then for each
 * polygon finds the contained candidates and splits them into same-size ones and outermost
 * islands, whose areas are summed. Both passes open and commit their own transaction when none is
 * passed in.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.Forms;
using Convert = braraVia.Common.Convert;

namespace braraVia.Analyse
{
    //============================================================================
    public class ScStatisticObjs : List<ScStatisticObj>
    {
        /// <summary>
        /// Outline data keyed by ObjectId. It is built at the start of a transacted UpdateIslands
        /// run and set to null at its end. ContainsCompetitor, ContainsOverlay and RemoveNested
        /// read it, so they are only meaningful during that run. Because it is static, every
        /// ScStatisticObjs instance shares it.
        /// </summary>
        static PlineGeometryDataCollection _Geometries;

        //--------------------------------------------------------------------------
        public ScStatisticObj Add(ScStatGeometry oGeom, ScStatisticObjDef oInfo)
        {
            // Builds the entry from geometry and definition, then appends it through List's own
            // Add. It returns the entry so the caller can keep working with it.
            ScStatisticObj oObj = new ScStatisticObj(oGeom, oInfo);
            base.Add(oObj);
            return oObj;
        }

        //--------------------------------------------------------------------------
        public void Sort(int nField, bool isAscending = true)
        {
            // A negative field number selects the same column as its positive value, so -3 and 3
            // behave alike. Only isAscending sets the direction.
            if (nField < 0)
                nField *= -1;
            // Each branch fits one StCols column. Text-like values go through Convert.CompareTo
            // with false as the third argument, and the length, area and count columns use the
            // values' own CompareTo. A number that matches no branch leaves the order as it was,
            // but a descending request still reverses it.
            if (nField == (int)StCols.Profil_ID)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.ScInfo.Comb, oObj2.ScInfo.Comb, false));
            else if (nField == (int)StCols.Schlüssel)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.ScInfo.Code, oObj2.ScInfo.Code, false));
            else if (nField == (int)StCols.Handle)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.Geometry.Handle, oObj2.Geometry.Handle, false));
            else if (nField == (int)StCols.TypIst)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.TextGeomTypeIs, oObj2.TextGeomTypeIs, false));
            else if (nField == (int)StCols.TypSoll)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.TextGeomTypeHasToBe, oObj2.TextGeomTypeHasToBe, false));
            else if (nField == (int)StCols.Typus)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.ScInfo.Typus, oObj2.ScInfo.Typus, false));
            else if (nField == (int)StCols.TypusSpez)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.Geometry.SpecialTypus, oObj2.Geometry.SpecialTypus, false));
            else if (nField == (int)StCols.Laenge)
                this.Sort((oObj1, oObj2) => oObj1.Length.CompareTo(oObj2.Length));
            else if (nField == (int)StCols.Flaeche)
                this.Sort((oObj1, oObj2) => oObj1.Area.CompareTo(oObj2.Area));
            else if (nField == (int)StCols.Layer)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.Geometry.Layout, oObj2.Geometry.Layout, false));
            else if (nField == (int)StCols.AnzPkte)
                this.Sort((oObj1, oObj2) => oObj1.NumberVertices.CompareTo(oObj2.NumberVertices));
            else if (nField == (int)StCols.GültigPoly)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.TextValidPolygon, oObj2.TextValidPolygon, false));
            else if (nField == (int)StCols.Ebene)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.Geometry.Layer, oObj2.Geometry.Layer, false));
            else if (nField == (int)StCols.Block)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.TextBlockName, oObj2.TextBlockName, false));
            else if (nField == (int)StCols.Objektname)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.Geometry.ObjName, oObj2.Geometry.ObjName, false));
            else if (nField == (int)StCols.SchlüsselSichtbar)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.Geometry.TextVisible, oObj2.Geometry.TextVisible, false));
            else if (nField == (int)StCols.Profil)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.ScInfo.Profile, oObj2.ScInfo.Profile, false));
            else if (nField == (int)StCols.Attribut)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.TextOvlType, oObj2.TextOvlType, false));
            else if (nField == (int)StCols.AreaReal)
                this.Sort((oObj1, oObj2) => oObj1.AreaReal.CompareTo(oObj2.AreaReal));
            else if (nField == (int)StCols.AnzInseln)
                this.Sort((oObj1, oObj2) => oObj1.NumberIslands.CompareTo(oObj2.NumberIslands));
            else if (nField == (int)StCols.AnzIdentische)
                this.Sort((oObj1, oObj2) => oObj1.NumberIdentical.CompareTo(oObj2.NumberIdentical));
            else if (nField == (int)StCols.StrIslands)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.TextIslands, oObj2.TextIslands, false));
            else if (nField == (int)StCols.StrIdentical)
                this.Sort((oObj1, oObj2) => Convert.CompareTo(oObj1.TextIdentical, oObj2.TextIdentical, false));

            // Descending order comes from reversing the ascending result. List.Sort is not stable,
            // so entries with equal keys may swap places between calls.
            if (Count > 1 && !isAscending)
                Reverse();
        }

        //--------------------------------------------------------------------------
        static bool ContainsCompetitor(ScStatisticObj oStThis, ScStatisticObj oStOther)
        {
            // True when the other entry is a different object, is not larger, and lies inside this
            // outline. The cheap area test runs first, so larger candidates never reach Contains.
            // Both ids must be keys in _Geometries; UpdateIslands only passes entries it has added
            // there.
            ObjectId idThis = oStThis.Geometry.ObjectId;
            ObjectId idOther = oStOther.Geometry.ObjectId;
            PlineGeometryData oThis = _Geometries[idThis];
            PlineGeometryData oOther = _Geometries[idOther];

            return idThis != idOther
                && oThis.Area >= oOther.Area
                && oThis.Contains(oOther);
        }

        //--------------------------------------------------------------------------
        static bool ContainsOverlay(ScStatisticObj oStThis, ScStatisticObj oStOther)
        {
            ObjectId idThis = oStThis.Geometry.ObjectId;
            ObjectId idOther = oStOther.Geometry.ObjectId;
            PlineGeometryData oThis = _Geometries[idThis];
            PlineGeometryData oOther = _Geometries[idOther];

            // Same test as ContainsCompetitor, plus a condition: the other polygon must share this
            // one's Comb value or be flagged IsExclude. object.Equals also counts two null Comb
            // values as equal.
            return idThis != idOther
                && oThis.Area >= oOther.Area
                && oThis.Contains(oOther)
                && (object.Equals(oStThis.ScInfo.Comb, oStOther.ScInfo.Comb)
                || oStOther.IsExclude);
        }

        //--------------------------------------------------------------------------
        static ObjectIdCollection RemoveNested(ScStatisticObj oStObj, List<ScStatisticObj> lstIslands, ref ObjectIdCollection lstExclude)
        {
            // Reduces the contained candidates to the outermost ones. It keeps the first remaining
            // entry, drops every remaining entry that the kept one's outline contains, and repeats
            // until none remain. Example with A containing B and C lying apart: A is kept, B is
            // dropped, C is kept, and the result holds A and C. UpdateIslands passes the list
            // largest first.
            ObjectIdCollection oIds = new ObjectIdCollection();

            if (lstIslands.Count > 0)
            {
                List<ScStatisticObj> lstObjIslands = new List<ScStatisticObj>();
                // Works on a copy, so the caller's list keeps all its entries.
                lstObjIslands.AddRange(lstIslands);

                ScStatisticObj oObj = lstObjIslands[0];
                ObjectId idObj = oObj.Geometry.ObjectId;
                oIds.Add(idObj);
                lstObjIslands.Remove(oObj);
                // Kept entries flagged IsExclude are also reported through lstExclude; entries
                // dropped as nested are not.
                if (oObj.IsExclude)
                    lstExclude.Add(idObj);

                while (lstObjIslands.Count > 0)
                {
                    PlineGeometryData oThis = _Geometries[idObj];
                    // The ToArray snapshot allows removal while looping. The kept entry was
                    // already removed, so it is never tested against itself.
                    foreach (ScStatisticObj oObjTest in lstObjIslands.ToArray())
                        if (oThis.Contains(_Geometries[oObjTest.Geometry.ObjectId]))
                            lstObjIslands.Remove(oObjTest);

                    if (lstObjIslands.Count > 0)
                    {
                        oObj = lstObjIslands[0];
                        idObj = oObj.Geometry.ObjectId;
                        lstObjIslands.Remove(oObj);
                        oIds.Add(idObj);
                        if (oObj.IsExclude)
                            lstExclude.Add(idObj);
                    }
                }
            }

            return oIds;
        }


        //--------------------------------------------------------------------------
        public void UpdateIslands(Transaction oTrans = null)
        {
            // With a transaction the whole pass runs inside it. Without one, the else branch opens
            // a new transaction, calls this method again with it and commits.
            if (oTrans != null)
            {

                // Den Progress-Meter erstellen und starten ...
                ProgressMeter oProgress = new ProgressMeter();
                oProgress.SetLimit(Count);
                oProgress.Start("Ich stelle die auswertbaren Polygone zusammen... ");

                // Nur die gültigen Polygone sammeln ...
                List<ScStatisticObj> lstPolygons = new List<ScStatisticObj>();
                foreach (ScStatisticObj oObj in this)
                {
                    oProgress.MeterProgress();
                    // Only entries flagged ReadyForIslands take part; this pass does not update
                    // the others.
                    if (oObj.ReadyForIslands)
                        lstPolygons.Add(oObj);
                }

                // Die Inseldaten erstellen un die Inseln berechnen ...
                oProgress.SetLimit(lstPolygons.Count());
                oProgress.Start("Ich bereite die Inselberechnung vor... ");


                List<ScStatisticObj> lstIslandAreas = new List<ScStatisticObj>();
                _Geometries = new PlineGeometryDataCollection();
                foreach (ScStatisticObj oObj in lstPolygons)
                {
                    oProgress.MeterProgress();
                    ObjectId id = oObj.Geometry.ObjectId;
                    // Null or erased ids are not measured; they are handed to
                    // StatisticPalette.CurrentStatistic.Remove instead.
                    if (id != ObjectId.Null && id.Erased() == false)
                    {
                        Curve oThis = oTrans.GetObject(id, OpenMode.ForRead) as Curve;
                        // Only closed curves with positive area become candidates. Each one gets
                        // its cache entry at the same moment, so every member of lstIslandAreas
                        // can be looked up in _Geometries.
                        if (oThis.Closed && oThis.Area > 0)
                        {
                            lstIslandAreas.Add(oObj);
                            _Geometries.Add(new PlineGeometryData(oThis));
                        }
                        // The curve is disposed once PlineGeometryData has been built from it.
                        // Later steps work only on the cached data.
                        oThis.Dispose();
                        oThis = null;
                    }
                    else
                        StatisticPalette.CurrentStatistic.Remove(id, oTrans);
                }

                // Nach der absterigenden Größe sortieren, damit die größte Fläche geprüft wird, bevor die kleinere kommt ...
                lstIslandAreas.Sort((o1, o2) =>
                {
                    // Negating the comparison gives descending area; areas 50, 200 and 120 become
                    // 200, 120, 50. The pools filtered below keep this order, which lets
                    // RemoveNested meet outer polygons before the ones inside them.
                    PlineGeometryData oThis = _Geometries[o1.Geometry.ObjectId];
                    double dThis = oThis.Area;
                    return -(dThis.CompareTo(_Geometries[o2.Geometry.ObjectId].Area));
                });

                // Hole alle Polygone, die von anderen abgezogen werden sollen.
                // Mache das just for fun wegen der Performance der Auswertung ...
                List<ScStatisticObj> lstSubtractIslands = (from ScStatisticObj oObj in lstIslandAreas
                                                            where oObj.IsSubtractFromIsland
                                                            select oObj).ToList();

                // Two candidate pools: IsSubtractFromIsland entries serve polygons that search for
                // islands, and IsSubtractFromOverlay entries serve all others. An entry may sit in
                // both pools.
                List<ScStatisticObj> lstSubtractOverlay = (from ScStatisticObj oObj in lstIslandAreas

                                                           where oObj.IsSubtractFromOverlay
                                                           select oObj).ToList();

                // Die Masterlisten mit den IDs abarbeiten ...
                oProgress.Stop();
                oProgress.SetLimit(lstIslandAreas.Count);
                oProgress.Start("Ich berechne die Inseln für die gültigen Polygone... ");

                // Each candidate polygon gets fresh id lists and an island area starting at zero,
                // so nothing carries over from the previous polygon.
                foreach (ScStatisticObj oStObj in lstIslandAreas)
                {
                    oProgress.MeterProgress();

                    double dAreaIslands = 0;
                    ObjectIdCollection oIdsIsland = new ObjectIdCollection();
                    ObjectIdCollection oIdsIdentical = new ObjectIdCollection();
                    ObjectIdCollection oIdsExclude = new ObjectIdCollection();
                    ObjectId id = oStObj.Geometry.ObjectId;
                    // The result of this cast receives the computed IslandData at the end of the
                    // loop body.
                    ScStatPolygon oThis = oStObj.Geometry as ScStatPolygon;

                    List<ScStatisticObj> lstObjNested = new List<ScStatisticObj>();

                    //Liste der zu prüfenden Polygone holen ...
                    List<ScStatisticObj> lstTest;
                    // SearchForIslands chooses both the pool and the test: ContainsCompetitor for
                    // island search, otherwise ContainsOverlay, which also demands the same Comb
                    // or an excluded polygon.
                    if (oStObj.ScInfo.SearchForIslands)
                        lstTest = lstSubtractIslands.Where(oObj => ContainsCompetitor(oStObj, oObj)).ToList();
                    else
                        lstTest = lstSubtractOverlay.Where(oObj => ContainsOverlay(oStObj, oObj)).ToList();

                    // Gültige Polygonliste abfragen ...
                    if (lstTest.Count() > 0)
                    {
                        foreach (ScStatisticObj oObj in lstTest)
                        {
                            // Contained polygons for which SameSizeAs holds are recorded as
                            // identical and are not subtracted; the rest become island candidates.
                            if (_Geometries[id].SameSizeAs(_Geometries[oObj.Geometry.ObjectId]))    // Die Polygone sind deckungsgleich ...
                                oIdsIdentical.Add(oObj.Geometry.ObjectId);
                            else
                                lstObjNested.Add(oObj);
                        }

                        // Only outermost candidates become islands, so nothing is subtracted
                        // twice. Example: an outer area of 1000 contains A (200), which contains B
                        // (50). RemoveNested returns only A, so dAreaIslands is 200, not 250.
                        if (lstObjNested.Count() > 0)
                            oIdsIsland = RemoveNested(oStObj, lstObjNested, ref oIdsExclude);
                    }

                    // Polygone für "von der Fläche abziehen"...
                    if (oIdsIsland.Count > 0)
                    {
                        foreach (ObjectId oIsId in oIdsIsland)
                        {
                            // Sums the cached areas of the kept islands. IslandData receives this
                            // total next to the gross area rather than a difference.
                            dAreaIslands += _Geometries[oIsId].Area;
                        }
                    }

                    // Die Werte schreiben ...
                    oThis.Update(new IslandData(_Geometries[oStObj.Geometry.ObjectId].Area,
                                                        dAreaIslands,
                                                        oStObj.ScInfo.Code,
                                                        oStObj.ScInfo.Profile,
                                                        oStObj.ScInfo.SearchForIslands ? 1 : 0,
                                                        oIdsIsland,
                                                        oIdsIdentical,
                                                        oIdsExclude,
                                                        true,
                                                        true));
                }
                // The cache is cleared and nulled, so no outline data outlives this run.
                _Geometries.Clear();
                _Geometries = null;

                // Den Fortschritt beenden.
                oProgress.Stop();
                oProgress.Dispose();
                oProgress = null;
            }
            else
            {
                using (Transaction oNewTrans = Docs.NewTransaction)
                {
                    UpdateIslands(oNewTrans);
                    oNewTrans.Commit();
                }
            }
        }

        //--------------------------------------------------------------------------
        public void UpdatePolygons(Transaction oTrans = null)
        {
            // Same transaction pattern as UpdateIslands: without a transaction, a new one is
            // opened, used recursively and committed.
            if (oTrans != null)
            {
                // Die Geometrien holen, welche auch wirklich welche sind ...
                IEnumerable<ScStatisticObj> aObjs = from ScStatisticObj oStObj in this
                                                    where oStObj.Geometry is ScStatPolygon
                                                    select oStObj;

                if (aObjs != null)
                {
                    // Count() enumerates the unmaterialized query, and SetLimit and the foreach
                    // enumerate it again. When no polygon entry exists, a hint asks the user to
                    // refresh the statistic first.
                    if (aObjs.Count() > 0)
                    {
                        // Den Progress-Meter erstellen und starten ...
                        ProgressMeter oProgress = new ProgressMeter();
                        oProgress.SetLimit(aObjs.Count());
                        oProgress.Start("Ich prüfe die geometrische Gültigkeit der Polygone... ");

                        // Alle alten Fehler entfernen ...
                        Statistic.PurgeOldErrors();

                        // Die Fehlermarkierung zurücksetzen ...
                        Statistic.InitMarkers();

                        // Die Statistik update'n ...
                        foreach (ScStatisticObj oObj in aObjs)
                        {
                            oProgress.MeterProgress();
                            ObjectId id = oObj.Geometry.ObjectId;
                            // Erased objects are skipped and stay in the list.
                            if (id.Erased() == false)
                            {
                                // as Curve yields null for entities that are not curves, and the
                                // null check below skips those.
                                Curve oCurve = oTrans.GetObject(id, OpenMode.ForRead) as Curve;
                                // An AutoCAD exception from Update is caught and its message read
                                // into a local. The loop then continues with the next polygon. The
                                // curve is disposed only after a successful update.
                                try
                                {
                                    if (oCurve != null)
                                    {
                                        ((ScStatPolygon)oObj.Geometry).Update(oCurve, false);
                                        oCurve.Dispose();
                                    }
                                }
                                catch (Autodesk.AutoCAD.Runtime.Exception e)
                                {
                                    String str = e.Message;
                                }
                            }
                        }

                        oProgress.Stop();
                        oProgress.Dispose();
                        oProgress = null;
                    }
                    else
                        MsgBox.ShowHint("Ich habe keine Polygone gefunden, die ich prüfen könnte, " + braraVia.StadtCAD.ScProduct.ScUserName + "!\n" +
                                        "Haben Sie zwischenzeitlich neue Polygone gezeichnet, aktualisieren Sie zunächst die Statistik!", "");
                }
            }
            else
            {
                using (Transaction oNewTrans = Docs.NewTransaction)
                {
                    UpdatePolygons(oNewTrans);
                    oNewTrans.Commit();
                }
            }
        }

        //--------------------------------------------------------------------------
        public ScStatisticObjs this[string strProf]
        {
            // A null strProf selects entries flagged IsOld; any other value selects entries whose
            // Profile equals it by ordinal comparison. The result is a new list that is empty when
            // nothing matches.
            get
            {
                ScStatisticObjs oObjs;

                List<ScStatisticObj> lstObjs;

                oObjs = new ScStatisticObjs();

                // Finde nur die, welche nicht dubliziert sind und nicht Profil-güengig sind.
                if (strProf == null)
                    lstObjs = FindAll(oObj => oObj.ScInfo.IsOld);
                else
                    lstObjs = FindAll(oObj => oObj.ScInfo.Profile == strProf);

                if (lstObjs != null)
                {
                    // The one-argument Add is List's own, so the new list shares the same entry
                    // objects with this one.
                    foreach (ScStatisticObj oObj in lstObjs)
                        oObjs.Add(oObj);
                }

                return oObjs;
            }
        }

        //--------------------------------------------------------------------------
        public ScStatisticObjs this[string strProf, string strCode]
        {
            // Like the profile indexer, with an extra exact match on Code. With strProf null, it
            // returns the old entries that carry the given code.
            get
            {
                ScStatisticObjs oObjs;

                List<ScStatisticObj> lstObjs;

                oObjs = new ScStatisticObjs();

                // Finde nur die, welche nicht dubliziert sind und nicht Profil-güengig sind.
                if (strProf == null)
                    lstObjs = FindAll(oObj => oObj.ScInfo.IsOld && oObj.ScInfo.Code == strCode);
                else
                    lstObjs = FindAll(oObj => oObj.ScInfo.Profile == strProf && oObj.ScInfo.Code == strCode);

                if (lstObjs != null)
                {
                    foreach (ScStatisticObj oObj in lstObjs)
                        oObjs.Add(oObj);
                }

                return oObjs;
            }
        }

        //--------------------------------------------------------------------------
        public ScStatisticObj this[ObjectId oObj]
        {
            get
            {
                // Linear search: returns the first entry whose geometry has this ObjectId, or null
                // when none does.
                return this.Where(oThis => oThis.Geometry.ObjectId == oObj).FirstOrDefault();
            }
        }
    }
}
