/*
 * Exposes AutoLISP functions and AutoCAD commands that drive the status bar, bring the AutoCAD
 * window to the front, manage transient on-screen markers, and run StadtCAD database, survey,
 * registration and folder utilities. Each Lisp entry point logs its call with WriteLog and then
 * checks the shape of the ResultBuffer by TypeCode before it acts. A wrong argument shape makes
 * the function return false or null (nil in Lisp) rather than throw. Marker adds pass a symbol id
 * and parameters to TransientMarkers and hand back its numeric id. Removal, colour, scaling and
 * update calls find markers again by that id, by a text key, by position or by symbol.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using braraVia.Common;
using braraVia.StadtCAD;
using braraVia.AutoCAD;
using braraVia.AutoCAD.StatusBar;
using System.IO;

using ScStadtCAD=braraVia.StadtCAD;
using Convert=System.Convert;
using braraVia.Forms;
using System.Windows.Forms;

namespace braraVia
{
    public partial class ScFunctions : IExtensionApplication
    {
		
        /// <summary>
        /// With no arguments the status text is cleared. With exactly one argument it is shown if
        /// that argument is text and cleared otherwise. Any other count leaves the status bar
        /// unchanged and returns false.
        /// </summary>
        [LispFunction("autocad_statustext")]
        public static bool LispScAppStatusText(ResultBuffer rb)
        {
			WriteLog("autocad_statustext", rb);
            //actualize StatusBarText
            if (rb == null)
            {
                //Remove StatusBarText
                AppStatusBar.StatusText.Show("");
                return true;
            } else if (rb != null && braraVia.AutoCAD.Convert.Count(rb)==1)
            {
                //Set StatusBarText
                TypedValue tv = rb.AsArray()[0];
                if (tv.TypeCode == (Int16)LispDataType.Text) AppStatusBar.StatusText.Show(tv.Value.ToString());
                else AppStatusBar.StatusText.Show("");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Acts only when called without arguments. It raises the AutoCAD main window and then
        /// gives it keyboard focus, in that order. Any argument makes it return false and do
        /// nothing.
        /// </summary>
        [LispFunction("autocad_windowtotop")]
		public static bool LispScAppWindowToTop(ResultBuffer rb) {
			WriteLog("autocad_windowtotop", rb);
			if (rb == null) {
				braraVia.Common.Windows.WindowToTop(braraVia.AutoCAD.AcadApp.AcadIntPtr);
				AcadApp.SetFocusToAutoCAD();
				return true;
			}
			return false;
		}
		
		 
		#region MARKER
		
		/// <summary>
		/// Wraps a marker id for Lisp as a single value with the Double type code. Ids of zero or
		/// below become null, which Lisp reads as nil. For example, the -1 that the flag function
		/// keeps when its first argument is not a point comes back as nil.
		/// </summary>
		private static ResultBuffer LongToResultbuffer(long nRet)
		{
			if (nRet > 0) {
				ResultBuffer ret = new ResultBuffer();
				ret.Add(new TypedValue((int)LispDataType.Double, nRet));
				return ret;
			}
			return null;
		}
		
		/// <summary>
		/// Treats Int16, Int32 and Double as numeric ids. Callers convert Double values with
		/// Convert.ToInt64, which rounds to the nearest integer and sends halves to the even
		/// neighbour, so 12.5 becomes 12 and 13.5 becomes 14.
		/// </summary>
		private static bool IsLong(Int16 nType) {
			return (nType == (Int16)LispDataType.Int16 || nType == (Int16)LispDataType.Int32 || nType == (Int16)LispDataType.Double);
		}
		
		/// <summary>
		/// Marker in der aktuellen Zeichnung löschen
		/// </summary>
		/// <param name="rb">Liste von TransientIds oder eine TransientId [long], die gelöscht werden sollen</param>
		/// <param name="nType">Allgemeiner Markertyp. Bei SymbolType.EndPoint wird der entsprechende Pfeil gelöscht</param>
		/// <returns>Marker-Elemente löschen</returns>
		private static bool RemoveMarker(ResultBuffer rb, Symbols.SymbolType nType)
		{
			// Nothing is removed, and false is returned, unless the current document has markers
			// and a symbol of the requested type exists that has markers of its own.
			Autodesk.AutoCAD.ApplicationServices.Document doc = Docs.CurrentDoc;
			bool bRet = false;
			if (TransientMarkers.HasMarkers(doc))
			{
				ObjectId oidSymbol= Symbols.GetOrCreateSymbol(nType, null);
				if (oidSymbol != ObjectId.Null && TransientMarkers.HasMarkers(oidSymbol))
				{
					// nil removes every marker of this one symbol type.
					if (rb == null)
					{
						TransientMarkers.Remove(oidSymbol);
						bRet = true;
					} else {
						TypedValue[] tv = rb.AsArray();
						if (tv.Length == 1)
						{
							Int16 nLType = tv[0].TypeCode;
							Object oValue = tv[0].Value;
                            
							//Die Position eines Symbols [Point3d]
							if (nLType == (Int16)LispDataType.Point3d) {
								TransientMarkers.Remove(oidSymbol, (Point3d)oValue);
								bRet = true;
							}
							//Schlüssel [String]
							else if (nLType == (Int16)LispDataType.Text) {
								// The text-key and numeric-id forms remove through the document
								// rather than the symbol, so they are not limited to nType. The
								// symbol check above still decides whether they run at all.
								TransientMarkers.Remove(doc, oValue.ToString());
								bRet = true;
							}
							//Die TransientId des Symbols für ein Symbol [Long]
							else if (IsLong(nLType)) {
								TransientMarkers.Remove(doc, Convert.ToInt64(oValue));
								bRet = true;
							}
						}
						//Liste: Die TransientId des Symbols für mehrere Symbole [Liste von Long]
						else if (tv[0].TypeCode == (Int16)LispDataType.ListBegin && tv[tv.Length-1].TypeCode == (Int16)LispDataType.ListEnd)
						{
							List<long> lstTag = new List<long>();
							for (int i=1; i < tv.Length-1; i++)
							{
								if (IsLong(tv[i].TypeCode)) lstTag.Add(Convert.ToInt64(tv[i].Value));
								else
								{
									lstTag.Clear();
									break;
								}
							}
							if (lstTag.Count > 0) {
								TransientMarkers.Remove(doc, lstTag, true);
								return true;
							}
							return false;
						}
					}
				}
			}
			// Still false for a single argument of any other type, and for several arguments that
			// do not form a list.
			return bRet;
		}
		
		//Marker anhand einer Liste von Tags
		private static bool RemoveMarker(List<long> lstMarkers)
		{
			bool bRet = false;
			if (lstMarkers.Count > 0)
			{
				TransientMarkers.Remove(Docs.CurrentDoc, lstMarkers, true);
				bRet = true;
			}
			return bRet;
		}
		
		/// <summary>
		/// Expects (pt1 pt2 colour scale [T|nil]). The colour must be an Int16 and the scale an
		/// Int16 or a Double. Only a fifth argument of T turns on the border. Any other shape
		/// returns nil.
		/// </summary>
		[LispFunction("marker_arrow_add")]
		public static ResultBuffer LispScMarkerArrowAdd(ResultBuffer rb)
		{
			WriteLog("marker_arrow_add", rb);

			//Parameter überprüfen
			if (rb != null)
			{
				TypedValue[] tv = rb.AsArray();
				int cTv = tv.Length;
				if ((cTv == 4 || cTv == 5) &&
				    tv[0].TypeCode == (Int16)LispDataType.Point3d &&
	    			tv[1].TypeCode == (Int16)LispDataType.Point3d &&
				    tv[2].TypeCode == (Int16)LispDataType.Int16 &&
				    (tv[3].TypeCode == (Int16)LispDataType.Int16 || tv[3].TypeCode == (Int16)LispDataType.Double) &&
				    (cTv == 4 || tv[4].TypeCode == (Int16)LispDataType.Nil || tv[4].TypeCode == (Int16)LispDataType.T_atom) )
				{
					Point3d pt1 = (Point3d) tv[0].Value;
					Point3d pt2 = (Point3d) tv[1].Value;
					int colorIndex = Convert.ToInt32(tv[2].Value);
					double multiplier = Convert.ToDouble(tv[3].Value);
					bool bBorder = (cTv == 5 && tv[4].TypeCode == (Int16)LispDataType.T_atom);

					// The open arrow symbol is looked up without a database argument. Removal goes
					// through SymbolType.EndPoint.
					ObjectId oidSymbol= Symbols.GetOrCreateArrowOpen();
			
					return LongToResultbuffer(TransientMarkers.Add(pt1, pt2, oidSymbol, multiplier, colorIndex, bBorder, ""));
				}
			}
			return null;
		}
		
		[LispFunction("marker_arrow_remove")]
		public static bool LispScMarkerArrowRemove(ResultBuffer rb)
		{
			WriteLog("marker_arrow_remove", rb);
			return RemoveMarker(rb, Symbols.SymbolType.EndPoint);
		}
		
		/// <summary>
		/// After the mandatory point, the optional arguments are matched by type and not by
		/// position, so (pt "A" 3 50.0 T) and (pt T 50.0 3 "A") are the same call. A repeated type
		/// overwrites the earlier value, and nil or other types are ignored. Defaults are colour 7,
		/// scale 100 and no border.
		/// </summary>
		[LispFunction("marker_cross_add")]
		public static ResultBuffer LispScMarkerCrossAdd(ResultBuffer rb)
		{
			WriteLog("marker_cross_add", rb);
			if (rb != null)
			{
				TypedValue[] tv = rb.AsArray();
				Point3d pt = Point3d.Origin;
				string sText = null;
				int colorIndex = 7;
				double multiplier = 100;
				bool bBorder = false;
				int cTv = tv.Length;
				if (tv[0].TypeCode == (Int16)LispDataType.Point3d) pt = (Point3d) tv[0].Value;
				else return null;
				
				//optionale Parameter: Text, Farbe, Skalierung, Rahmen
				for (int i=1; i < cTv; i++)
				{
					object oValue = tv[i].Value;
					switch (tv[i].TypeCode)
					{
						case (Int16)LispDataType.Text:
							sText = oValue.ToString();
							break;
						case (Int16)LispDataType.Int16:
						case (Int16)LispDataType.Int32:
							colorIndex = Convert.ToInt32(oValue);
							break;
						case (Int16)LispDataType.Double:
							multiplier = Convert.ToDouble(oValue);
							break;
						case (Int16)LispDataType.T_atom:
							bBorder = true;
							break;
					}
				}
				Database db = Docs.CurrentDb;
				ObjectId oidSymbol = Symbols.GetOrCreateCross(db);
				
				// Without a text argument the overload that takes no text is used. It gets 0 in
				// the slot after the scale, matching the triangle call.
				if (sText == null) return LongToResultbuffer(TransientMarkers.Add(pt, oidSymbol, multiplier, 0, colorIndex, bBorder, ""));
				else return LongToResultbuffer(TransientMarkers.Add(pt, oidSymbol, sText, multiplier, colorIndex, bBorder, ""));
			}
			return null;
		}
		
		[LispFunction("marker_cross_remove")]
		public static bool LispScMarkerCrossRemove(ResultBuffer rb)
		{
			WriteLog("marker_cross_remove", rb);
			return RemoveMarker(rb, Symbols.SymbolType.Cross);
		}
		
		/// <summary>
		/// Expects (pt [T]). The white background is set only when there are exactly two arguments
		/// and the second is T. Scale 15 and colour 1 are passed in the same positions the triangle
		/// call uses for scale and colour.
		/// </summary>
		[LispFunction("marker_flag_add")]
		public static ResultBuffer LispScMarkerFlagAdd(ResultBuffer rb)
		{
			WriteLog("marker_flag_add", rb);
			if (rb != null)
			{
				// Starts at -1, so a first argument that is not a point yields nil through
				// LongToResultbuffer.
				long nRet = -1;
				TypedValue[] tv = rb.AsArray();
				if (tv[0].TypeCode == (Int16)LispDataType.Point3d)
				{
					Point3d pt = (Point3d) tv[0].Value;
					bool bWhiteBg = tv.Length == 2 && tv[1].TypeCode == (Int16)LispDataType.T_atom;
					ObjectId oidSymbol = Symbols.GetOrCreateFlag();

					nRet = TransientMarkers.Add(pt, oidSymbol, 15, 0, 1, bWhiteBg);
				}
				return LongToResultbuffer(nRet);
			}
			return null;
		}
		
		[LispFunction("marker_flag_remove")]
		public static bool LispScMarkerFlagRemove(ResultBuffer rb)
		{
			WriteLog("marker_flag_remove", rb);
			return RemoveMarker(rb, Symbols.SymbolType.Flag);
		}
		
		/// <summary>
		/// Expects (pt colour scale [T|nil]). The colour must be an Int16 and the scale an Int16 or
		/// a Double. Only a fourth argument of T turns on the border.
		/// </summary>
		[LispFunction("marker_triangle_add")]
		public static ResultBuffer LispScMarkerTriangleAdd(ResultBuffer rb)
		{
			WriteLog("marker_triangle_add", rb);

			//Parameter überprüfen
			if (rb != null)
			{
				TypedValue[] tv = rb.AsArray();
				int cTv = tv.Length;
				if ((cTv == 3 || cTv == 4) &&
				    tv[0].TypeCode == (Int16)LispDataType.Point3d &&
	    			tv[1].TypeCode == (Int16)LispDataType.Int16 &&
				    (tv[2].TypeCode == (Int16)LispDataType.Int16 || tv[2].TypeCode == (Int16)LispDataType.Double) &&
				    (cTv == 3 || (tv[3].TypeCode == (Int16)LispDataType.T_atom || tv[3].TypeCode == (Int16)LispDataType.Nil)) )
				{
					bool bBorder = (cTv == 4 && tv[3].TypeCode == (Int16)LispDataType.T_atom);
					Point3d pt = (Point3d) tv[0].Value;
					int colorIndex = Convert.ToInt32(tv[1].Value);
					double multiplier = Convert.ToDouble(tv[2].Value);
					Database db = Docs.CurrentDb;

					ObjectId oidSymbol= Symbols.GetOrCreateTriangle(db);
			
					return LongToResultbuffer(TransientMarkers.Add(pt, oidSymbol, multiplier, 0, colorIndex, bBorder));
				}
			}
			return null;
		}
		
		[LispFunction("marker_triangle_remove")]
		public static bool LispScMarkerTriangleRemove(ResultBuffer rb)
		{
			WriteLog("marker_triangle_remove", rb);
			return RemoveMarker(rb, Symbols.SymbolType.UpTriangle);
		}
		
		/// <summary>
		/// nil removes all markers through CmdScRemoveMarker. A single 2D or 3D point is read as
		/// two or three tags taken from its rounded coordinates, so a point (5.0 7.0) removes tags
		/// 5 and 7. A list needs at least one entry, all of them numeric. Otherwise the tag list
		/// stays empty and RemoveMarker returns false.
		/// </summary>
		[LispFunction("marker_remove")]
		public static bool LispScMarkerRemove(ResultBuffer rb)
		{
			WriteLog("marker_remove", rb);
			if (rb == null) {
				//alle Marker löschen
				CmdScRemoveMarker();
				return true;
			} else {
				List<long> lstTag = new List<long>();
				TypedValue[] tv = rb.AsArray();
				int cTv = tv.Length;
				if (cTv == 1 && tv[0].TypeCode == (Int16)LispDataType.Point2d)
				{
					Point2d pt2 = (Point2d)tv[0].Value;
					lstTag.Add(Convert.ToInt64(pt2.X));
					lstTag.Add(Convert.ToInt64(pt2.Y));
					return RemoveMarker(lstTag);
				}
				else if (cTv == 1 && tv[0].TypeCode == (Int16)LispDataType.Point3d)
				{
					Point3d pt2 = (Point3d)tv[0].Value;
					lstTag.Add(Convert.ToInt64(pt2.X));
					lstTag.Add(Convert.ToInt64(pt2.Y));
					lstTag.Add(Convert.ToInt64(pt2.Z));
					return RemoveMarker(lstTag);
				}
				//mehrere Marker
				else if (cTv > 2 && tv[0].TypeCode == (Int16)LispDataType.ListBegin && tv[cTv-1].TypeCode == (Int16)LispDataType.ListEnd)
				{
					//Tags holen
					List<TypedValue> lstTv = new List<TypedValue>();
					lstTv.AddRange(tv);
					lstTv.RemoveAt(cTv-1);
					lstTv.RemoveAt(0);
					foreach (TypedValue item in lstTv) {
						if (IsLong(item.TypeCode)) lstTag.Add(Convert.ToInt64(item.Value));
						else
						{
							lstTag.Clear();
							break;
						}
					}
					return RemoveMarker(lstTag);
				}
			}
			return false;
		}
		
		/// <summary>
		/// Only the first argument is read, and it must be T, nil, 0 or 1. Autoscale is on for T or
		/// 1 and off for nil or 0. Valid input returns true even when the document has no markers
		/// and nothing is changed. A value such as 2 returns false.
		/// </summary>
		[LispFunction("marker_setautoscale")]
		public static bool LispScMarkerAutoScale(ResultBuffer rb)
		{
			WriteLog("marker_setautoscale", rb);
			if (rb != null)
			{
				bool bRet = false;
				TypedValue tv1 = rb.AsArray()[0];
				if (tv1.TypeCode == (Int16)LispDataType.T_atom || tv1.TypeCode == (Int16)LispDataType.Nil || (tv1.TypeCode == (Int16)LispDataType.Int16 && (Convert.ToInt16(tv1.Value) == 0 || Convert.ToInt16(tv1.Value) == 1)) )
				{
					bool bOn = (tv1.TypeCode == (Int16)LispDataType.T_atom || (tv1.TypeCode == (Int16)LispDataType.Int16 && Convert.ToInt16(tv1.Value) == 1));
					if (TransientMarkers.HasMarkers(Docs.CurrentDoc)) TransientMarkers.SetAutoScale(Docs.CurrentDoc, bOn);
					bRet = true;
				}
				return bRet;
			}
			return false;
		}
		
		/// <summary>
		/// Accepts three shapes, each ending in an Int16 or Int32 colour: (id colour), (point
		/// colour) with the point coordinates read as tags, and (list-of-ids) colour. The result
		/// comes from TransientMarkers.SetColor. The list shape needs at least one numeric id, and
		/// any non-numeric id returns false.
		/// </summary>
		[LispFunction("marker_setcolor")]
		public static bool LispScMarkerSetColor(ResultBuffer rb)
		{
			WriteLog("marker_setcolor", rb);
			if (rb != null)
			{
				TypedValue[] tv = rb.AsArray();
				int cTv = tv.Length;
				// marker_setcolor symbol
				if (cTv == 2 && IsLong(tv[0].TypeCode) && (tv[1].TypeCode == (Int16)LispDataType.Int16 || tv[1].TypeCode == (Int16)LispDataType.Int32))
				{
					return TransientMarkers.SetColor(Docs.CurrentDoc, Convert.ToInt64(tv[0].Value), Convert.ToInt32(tv[1].Value));
				// marker_setcolor pt colorindex
				} else if (cTv == 2 && (tv[0].TypeCode == (Int16)LispDataType.Point2d || tv[0].TypeCode == (Int16)LispDataType.Point3d) &&
				           (tv[cTv-1].TypeCode == (Int16)LispDataType.Int16 || tv[cTv-1].TypeCode == (Int16)LispDataType.Int32)
				          ) {
					List<long> lstTag = new List<long>();
					if (tv[0].TypeCode == (Int16)LispDataType.Point2d) {
						Point2d pt2 = (Point2d)tv[0].Value;
						lstTag.Add(Convert.ToInt64(pt2.X));
						lstTag.Add(Convert.ToInt64(pt2.Y));
					} else {
						Point3d pt3 = (Point3d)tv[0].Value;
						lstTag.Add(Convert.ToInt64(pt3.X));
						lstTag.Add(Convert.ToInt64(pt3.Y));
						lstTag.Add(Convert.ToInt64(pt3.Z));
					}
					return TransientMarkers.SetColor(Docs.CurrentDoc, lstTag, Convert.ToInt32(tv[cTv-1].Value));
				//Liste von Tags
				} else if (cTv > 3 && tv[0].TypeCode == (Int16)LispDataType.ListBegin && tv[cTv-2].TypeCode == (Int16)LispDataType.ListEnd && 
				           (tv[cTv-1].TypeCode == (Int16)LispDataType.Int16 || tv[cTv-1].TypeCode == (Int16)LispDataType.Int32))
				{
					//Tags holen
					List<long> lstTag = new List<long>();
					for (int i=1; i < cTv-2; i++) {
						if (IsLong(tv[i].TypeCode)) lstTag.Add(Convert.ToInt64(tv[i].Value));
						else
						{
							lstTag.Clear();
							break;
						}
					}
					return (lstTag.Count > 0) ? TransientMarkers.SetColor(Docs.CurrentDoc, lstTag, Convert.ToInt32(tv[cTv-1].Value)) : false;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Acts only without arguments and only when the current document has markers. Both
		/// conditions must hold for it to return true.
		/// </summary>
		[LispFunction("marker_update")]
		public static bool LispScMarkerUpdate(ResultBuffer rb) {
			WriteLog("marker_update", rb);
			if (rb == null) {
				bool bRet = false;
				if (TransientMarkers.HasMarkers(Docs.CurrentDoc)) {
					TransientMarkers.Update(Docs.CurrentDoc);
					bRet = true;
				}
				return bRet;
			}
			return false;
		}
		
		#endregion MARKER
		
		#region StadtCAD
		
		/// <summary>
		/// Auswählen eines Gebäudes per Maus. Wartet auf Mausklick des Benutzers und gibt ObjectId des angeklickten Gebäudes zurück.
		/// </summary>
		/// <returns>ObjectId des ausgewählten Gebäudes</returns>
		[LispFunction("stadtcad_building_select")]
		public static object LispScBuildingSelect(ResultBuffer rb)
		{
			WriteLog("stadtcad_building_select", rb);
			//Parameter evtl. abfragen
			string sPrompt = null;
			if (rb == null) sPrompt = "\nWählen Sie ein Gebäude: ";
			else {
				TypedValue[] args = rb.AsArray();
				if (args.Length == 1 && args[0].TypeCode == (Int16)LispDataType.Text) sPrompt = args[0].Value.ToString();
			}
			//Frage Benutzer
			if (sPrompt != null)
			{
				ObjectId oid = Buildings.SelectOnScreen(null, sPrompt);
				// An empty selection comes back as nil. Otherwise the ObjectId itself is returned
				// to Lisp.
				if (oid ==	ObjectId.Null) return null;
				else return oid;
			}
			return null;
		}
		
		[CommandMethod("ScObjCompare")]
		public static void CmdScObjCompare()
		{
			// The wait screen is shown before the compare window is built and is handed to that
			// window.
			ScWaitScreen waitScreen = ScWaitScreen.Display(Properties.Version.Name+"-Objektvergleich wird gestartet...");
			braraVia.Forms.ScObjCompare scWindow = new braraVia.Forms.ScObjCompare(waitScreen);
			scWindow.Show();
		}
		
		/// <summary>
		/// Re-indexes the project database, then the profile list, then each installed object
		/// profile, and writes each result to the command line. Rebuild runs before Count is read,
		/// so the progress limit matches the profiles that are looped over.
		/// </summary>
		[CommandMethod("ScDbReindex")]
		public static void CmdScDbReindex()
		{
			Editor ed = Docs.CurrentEd;
			ed.WriteMessage("\nIch erstelle neue Indizes:");
			ed.WriteMessage("\n Projectdatenbank ... ");
			ed.WriteMessage((Projects.ForceCreateIndex()) ? "erfolgreich":"nicht erfolgreich");
			ed.WriteMessage("\n Liste der Objektprofile ... ");
			ed.WriteMessage((ObjectProfiles.ForceCreateIndex()) ? "erfolgreich":"nicht erfolgreich");
			ed.WriteMessage("\n Die einzelnen Objektprofile ... ");
			ObjectProfiles.Installed.Rebuild();
			ProgressMeter progMeter = new ProgressMeter();
			progMeter.SetLimit(ObjectProfiles.Installed.Count);
			progMeter.Start("Indiziere Objektprofile: ");
			foreach(ObjectProfile op in ObjectProfiles.Installed)
			{
				progMeter.MeterProgress();
				ed.WriteMessage("\n  " + op.Name + " ... ");
				ed.WriteMessage((op.ForceCreateIndex()) ? "erfolgreich":"nicht erfolgreich");
			}
			progMeter.Stop();
			progMeter.Dispose();
			MsgBox.ShowInfo("Ich habe die Reorganisation der Datenbanken abgeschlossen, "+ScProduct.ScUserName+"!", "Datenreorganisation");
		}
		
		[CommandMethod("ScDbProtocol")]
		public static void CmdScDbProtocol()
		{
			// Flips the saved database-protocol setting. The message reports the new state and
			// says it takes effect only after AutoCAD restarts.
			bool bOld = ScError.DbActive;
			ScError.ActivateDb(!bOld);
			
			Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nIch habe das Protokoll für den Datenbankzugriff "+((bOld)?"ausgeschalten" :"eingeschalten")+". Die Änderung wird nach einem Neustart von AutoCAD aktiv.\n");
		}
		
		[CommandMethod("ScDbUseDotNet")]
		public static void CmdScDbUseDotNet()
		{
			// Flips the .NET query switch. Unlike the protocol toggles, the change applies at
			// once.
			bool bOld = ObjectManager.UseDotNetForQuery;
			ObjectManager.UseDotNetForQuery = !bOld;
			
			Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nIch habe die .NET-Funktionalität für den DB-Zugriff "+((bOld)?"ausgeschalten" :"eingeschalten")+". Die Änderung ist sofort wirksam.\n");
		}

		[CommandMethod("ScLispProtocol")]
		public static void CmdScLispProtocol()
		{
			// Flips the Lisp-protocol setting. As with the database protocol, it takes effect
			// after a restart.
			bool bOld = ScError.LispActive;
			ScError.ActivateLisp(!bOld);
			
			Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nIch habe das Protokoll der Lisp-Funktionen "+((bOld)?"ausgeschalten" :"eingeschalten")+". Die Änderung wird nach einem Neustart von AutoCAD aktiv.\n");
		}

		[LispFunction("stadtcad_dbserver_open")]
		public static bool LispScDbServerOpen(ResultBuffer rb)
		{
			WriteLog("stadtcad_dbserver_open", rb);
			if (rb == null) {
				// AvoidDestroy is set before the instance is created. The call returns true only
				// if creation succeeds and the server then reports itself available. Any argument
				// returns false.
				DBServer.AvoidDestroy = true;
				return (DBServer.CreateInstance() && DBServer.Available);
			}
			return false;
		}

		[LispFunction("stadtcad_dbserver_close")]
		public static bool LispScDbServerClose(ResultBuffer rb)
		{
			WriteLog("stadtcad_dbserver_close", rb);
			if (rb == null) {
				// The guard flag is cleared before DestroyInstance. Success means the server no
				// longer reports itself available.
				DBServer.AvoidDestroy = false;
				DBServer.DestroyInstance();
				return (! DBServer.Available);
			}
			return false;
		}

		/// <summary>
		/// Startet den Punktimport-Editor
		/// </summary>
		[LispFunction("stadtcad_survey_importpoints")]
		public static void LispScSurveyImportPoints(ResultBuffer rb)
		{
			WriteLog("stadtcad_survey_importpoints", rb);
			if (rb == null) {
				// The directory and file name are joined by plain concatenation, so the directory
				// returned for "DBK" must end with a path separator. Nothing happens if the
				// program file does not exist.
				string sProg = ScProduct.GetDir("DBK")+"EG_Imppoints.exe";
				if (File.Exists(sProg)) {
					Process.Start(sProg);
					Windows.WindowToTop("Punktimport");
				}
			}
		}		

		/// <summary>
		/// Exportiert Punkte in eine DBF-Datei
		/// </summary>
		/// <param name="rb">List: optional Pfad zur DBF-Datei, danach die Datensätze der Punkte</param>
		/// <returns>Fehlernachricht</returns>
		[LispFunction("stadtcad_survey_exportpointstodbf")]
		public static string LispScSurveyExportPointsToDbf(ResultBuffer rb)
		{
			WriteLog("stadtcad_survey_exportpointstodbf", rb);
			if (rb != null) {
				int i = 0;
				string sDbf = null;
				TypedValue[] tv = rb.AsArray();
				// A leading text argument is taken as the DBF path, and the records then start at
				// index 1. Without it the path stays null and the records start at index 0.
				if (tv[0].TypeCode == (int)LispDataType.Text) {
					sDbf = tv[0].Value.ToString();
					i = 1;
				}
				
				DataRecords recs = braraVia.AutoCAD.Convert.GetRecords(tv, i);
				// Returns the message from ExportToDbf. It returns nil when no records can be read
				// or rb is nil.
				if (recs!=null && recs.Count > 0) return braraVia.Analyse.Export.ExportToDbf(sDbf, "PUNEX", recs, "");
		   }
		   return null;
		}
		#endregion StadtCAD
		
		#region Registry
		/// <summary>
		/// Registers the executing assembly. NoHistory keeps the command out of the command
		/// history.
		/// </summary>
		[CommandMethod("ScDllRegister", Autodesk.AutoCAD.Runtime.CommandFlags.NoHistory)]
		public static void CmdScDllRegister()
		{
			ScAssembly.DllRegister(Assembly.GetExecutingAssembly());
		}
		
		[CommandMethod("ScDllUnRegister", Autodesk.AutoCAD.Runtime.CommandFlags.NoHistory)]
		public static void CmdScDllUnRegister()
		{
			ScAssembly.DllUnRegister(Assembly.GetExecutingAssembly());
		}
		
		/// <summary>
		/// The Lisp wrappers ignore their arguments and call the matching command methods directly.
		/// </summary>
		[LispFunction("stadtcad_dll_register")]
		public static void LispScDllRegister(ResultBuffer rb)
		{
			CmdScDllRegister();
		}
		
		[LispFunction("stadtcad_dll_unregister")]
		public static void LispScDllUnRegister(ResultBuffer rb)
		{
			CmdScDllUnRegister();
		}
		#endregion Registry
		
		#region Ordner öffnen
		//Öffnet den Windows-Explorer im Programmordner
		[CommandMethod("ScExplorerPrg")]
		public static void CmdScExplorerPrg()
		{
			// Opens the product program folder with the shell.
			Windows.OpenFile(ScStadtCAD.ScProduct.ScProductPath);
		}
		
		//Öffnet den Windows-Explorer im Daten-Ordner
		[CommandMethod("ScExplorerData")]
		public static void CmdScExplorerData()
		{
			Windows.OpenFile(ScStadtCAD.ScProduct.ScProductDataPath);
		}
		#endregion Ordner öffnen
		
		#region Utilities
		/// <summary>
		/// Records the start time that ProtocolPrint measures from. It must run before
		/// ProtocolPrint for the printed duration to mean anything.
		/// </summary>
		private static void ProtocolInit()
		{
			_Start = DateTime.Now;
		}
		
		private static void ProtocolPrint(ResultBuffer rb)
		{
			// Prints only while _PrintProtocol is set. A null buffer is shown as "<leer>", and the
			// duration is the time since the last ProtocolInit.
			if (_PrintProtocol) Docs.CurrentEd.WriteMessage("\n - Abfrage (" + ((rb == null) ? "<leer>" : "" + rb) + ")\n   Dauer der Abfrage: " + (DateTime.Now - _Start).ToString() + "\n");
		}
		
		#endregion Utilities

    }
}
