/*
 * Turns an Xrecord's typed values into a list of entries, each holding a group code, a type tag
 * and a text value, and turns such lists back into result buffers. Each value's runtime type picks
 * the tag, and ObjectIds are resolved by object class into the name of a layer, linetype, theme
 * dictionary, layer state, xref group or group Xrecord. With isTemplate, layer, theme, layer-state
 * and xref-group references are left out of the list altogether. FromData chooses the transaction,
 * and ToResultBuffer hands name lookup back to ScLTMExportProperty.AddToResultBuffer with a
 * LayerGroupCollection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;

namespace braraVia.ScLTM.XML {
	public class ScLTMExportProperties : List<ScLTMExportProperty> {

		public ScLTMExportProperties( Autodesk.AutoCAD.DatabaseServices.Xrecord oRec, bool isTemplate, Transaction _tr )
			: this() {

			ResultBuffer rbData = oRec.Data;

			TypedValue[] tvData;
			// A null or empty buffer leaves the list empty.
			if( rbData != null && ( tvData = rbData.AsArray( ) ).Length > 0 ) {

				foreach( TypedValue tvEntry in tvData ) {
					short nGC = tvEntry.TypeCode;
					object oData = tvEntry.Value;

					// Values of any other type, and ObjectIds of unmatched classes, are still
					// added below with their group code but with empty type and value.
					string strType = "";
					string strValue = "";

					// All three integer widths share one tag, so a short 5 under group code 70
					// becomes (70, "integer", "5").
					if( oData is int || oData is short || oData is long ) {
						strType = "integer";
						strValue = oData.ToString( );
					} else if( oData is double ) {
						strType = "double";
						strValue = oData.ToString( );
					} else if( oData is string ) {
						strType = "char";
						strValue = oData.ToString( );
					} else if( oData is ObjectId ) {
						ObjectId nObj = (ObjectId)oData;
						string strClass = nObj.ObjectClass.Name;
						if( strClass == "AcDbLayerTableRecord" ) {
							if( isTemplate ) continue;
							strType = "layer";
							LayerTableRecord oLay = _tr.GetObject( nObj, OpenMode.ForRead ) as LayerTableRecord;
							strValue = oLay.Name;
							oLay.Dispose( );
							oLay = null;
						} else if( strClass == "AcDbLinetype" ) {
							strType = "ltype";
							LinetypeTableRecord oLType = _tr.GetObject( nObj, OpenMode.ForRead ) as LinetypeTableRecord;
							strValue = oLType.Name;
							oLType.Dispose( );
							oLType = null;
						} else if( strClass == "AcDbDictionary" ) { //Themes are not exported. They are selectable by the designer
							if( isTemplate ) continue;
							strType = "theme";
							DBDictionary dbTheme = _tr.GetObject( nObj, OpenMode.ForRead ) as DBDictionary;
							strValue = ExtDic.GetName( dbTheme );
							dbTheme.Dispose( );
							dbTheme = null;
						} else if( nObj.IsErased || nObj.IsEffectivelyErased ) {

						} else if( strClass == "AcDbXrecord" ) {
							// Only Xrecords that are not erased reach this point. An erased id of
							// any class not matched above keeps empty type and value.
							Xrecord oRec2 = _tr.GetObject( nObj, OpenMode.ForRead ) as Xrecord;

							// The name of the owning dictionary decides the tag. An Xrecord under
							// "ACAD_LAYERSTATES" is a state, one under "ScDbLayerthemes" is an
							// xref entry named after its xref block (null if the owner chain is
							// not an xref), and any other is a group.
							ObjectId nParent = oRec2.OwnerId;
							DBDictionary dbParent = _tr.GetObject( nParent, OpenMode.ForRead ) as DBDictionary;
							string strDictName = ExtDic.GetName( dbParent );

							if( strDictName == "ACAD_LAYERSTATES" ) { //LayerStates are not exported. They are selectable by the designer
								if( isTemplate ) continue;
								strType = "state";
								strValue = ExtDic.GetName( oRec2 );
							} else if( strDictName == "ScDbLayerthemes" ) {
								if( isTemplate ) continue;
								strType = "xref";
								strValue = XrefLayerGroup.GetName( oRec2, _tr );
							} else {
								strType = "group";
								strValue = ExtDic.GetName( oRec2 );
							}

							dbParent.Dispose( );
							oRec2.Dispose( );
						}
					}

					// The short group code widens to int for the entry.
					Add( nGC, strType, strValue );
				}

			}
		}

		/// <summary>
		/// The new-transaction branch opens it in the Xrecord's own database, not necessarily the
		/// current document's.
		/// </summary>
		public static ScLTMExportProperties FromData( Xrecord oRec, bool isTemplate = false, Transaction _tr = null ) {

			if( _tr != null ) {
				return new ScLTMExportProperties( oRec, isTemplate, _tr );
			} else if( Docs.TransactionStarted ) {
				return new ScLTMExportProperties( oRec, isTemplate, Docs.TopTransaction );
			} else {
				// This empty list is replaced inside the using block.
				ScLTMExportProperties oRet = new ScLTMExportProperties( );
				using( Transaction _tr_new = Docs.NewTransactionIn( oRec.Database ) ) {
					oRet = new ScLTMExportProperties( oRec, isTemplate, _tr_new );
					_tr_new.Commit( );
				}
				return oRet;
			}
		}

		/// <summary>
		/// Entries with empty type are dropped, and any entry with group code 341 is written as the
		/// given nState whatever it held. For example, (341, "state", "Plan") becomes
		/// TypedValue(341, nState).
		/// </summary>
		public ResultBuffer ToResultBuffer( ObjectId nState, LayerGroupCollection lstGroups ) {
			ResultBuffer rbRet = new ResultBuffer( );
			foreach( ScLTMExportProperty oProp in this ) {
				if( oProp.Type == "" ) {
					continue;
				} else if( oProp.GroupCode == 341 ) {
					rbRet.Add( new TypedValue( 341, nState ) );
				} else {
					oProp.AddToResultBuffer( rbRet, lstGroups );
				}
			}
			return rbRet;
		}

		/// <summary>
		/// Unlike the overload above, this one neither filters empty-type entries nor substitutes
		/// group code 341.
		/// </summary>
		public ResultBuffer ToResultBuffer( LayerGroupCollection lstGroups ) {
			ResultBuffer rbRet = new ResultBuffer( );
			this.ForEach( oProp => oProp.AddToResultBuffer( rbRet, lstGroups ) );
			return rbRet;
		}

		#region Helpers

		public ScLTMExportProperties( ) : base() { }

		public void Add( int nGC, string strType, string strValue ) {
			this.Add( new ScLTMExportProperty( nGC, strType, strValue ) );
		}

		public List<ScLTMExportProperty> GetAllOfGC( int nGC ) {
			return this.Where( ( oProp ) => oProp.GroupCode == nGC ).ToList( );
		}

		/// <summary>
		/// Returns null when no entry has that code.
		/// </summary>
		public ScLTMExportProperty GetFirstOfGC( int nGC ) {
			return this.Where( ( oProp ) => oProp.GroupCode == nGC ).FirstOrDefault( );
		}

		public List<ScLTMExportProperty> GetAllOfType( string strType ) {
			return this.Where( ( oProp ) => oProp.Type == strType ).ToList( );
		}

		public ScLTMExportProperty GetFirstOfType( string strType ) {
			return this.Where( ( oProp ) => oProp.Type == strType ).FirstOrDefault( );
		}

		#endregion
	}
}
