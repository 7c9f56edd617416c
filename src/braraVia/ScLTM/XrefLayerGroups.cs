/*
 * Handles theme data held per external reference. For each xref block table record, a theme gets
 * an Xrecord, keyed by the theme's handle, in a "ScDbLayerthemes" dictionary inside that record's
 * extension dictionary. GetName and IsXref walk the owner chain back from such an Xrecord:
 * Xrecord, then "ScDbLayerthemes" dictionary, then extension dictionary, then the owning object.
 * List creates any missing links in that chain.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;

namespace braraVia.ScLTM {
	public static class XrefLayerGroup {

		/// <summary>
		/// Returns the xref block's name only when the object three owners up is a block table
		/// record from an external reference, otherwise null. This overload does not check the
		/// dictionary's name.
		/// </summary>
		public static string GetName( Xrecord oRec, Transaction _tr ) {

			string strRet = null;

			// Parent-Parent muss eine Blocktableentry sein
			DBDictionary dbParent   = _tr.GetObject( oRec.OwnerId   , OpenMode.ForRead ) as DBDictionary;
			DBDictionary dbParentP  = _tr.GetObject( dbParent.OwnerId, OpenMode.ForRead ) as DBDictionary;
			DBObject     oPar       = _tr.GetObject( dbParentP.OwnerId, OpenMode.ForRead );

			BlockTableRecord btrBlock = null;
			if( oPar != null && oPar is BlockTableRecord && ( btrBlock = oPar as BlockTableRecord ) != null && btrBlock.IsFromExternalReference )
				strRet = btrBlock.Name;

			if( btrBlock != null ) btrBlock.Dispose();
			oPar.Dispose();
			dbParentP.Dispose();
			dbParent.Dispose();

			return strRet;
		}

		/// <summary>
		/// A null id or an id of another class returns null without opening anything.
		/// </summary>
		public static string GetName( ObjectId nObj, Transaction _tr ) {

			string strRet = null;

			if( nObj != ObjectId.Null && nObj.ObjectClass.Name == "AcDbXrecord" ) {

				Xrecord oRec = _tr.GetObject( nObj, OpenMode.ForRead ) as Xrecord;

				// Parent muss ein Dictionary mit dem Namen "ScDbLayerthemes" sein
				DBDictionary dbParent   = _tr.GetObject( oRec.OwnerId   , OpenMode.ForRead ) as DBDictionary;
				DBDictionary dbParentP  = _tr.GetObject( dbParent.OwnerId, OpenMode.ForRead ) as DBDictionary;
				// NameAt gives the key under which the Xrecord's dictionary is stored in the
				// extension dictionary, so only the "ScDbLayerthemes" chain qualifies.
				if( dbParentP.NameAt( dbParent.ObjectId ) == "ScDbLayerthemes" ) {

					// Parent-Parent muss eine Blocktableentry sein
					DBObject     oPar       = _tr.GetObject( dbParentP.OwnerId, OpenMode.ForRead );
					BlockTableRecord btrBlock = null;
					if( oPar != null && oPar is BlockTableRecord && ( btrBlock = oPar as BlockTableRecord ) != null && btrBlock.IsFromExternalReference )
						strRet = btrBlock.Name;

					if( btrBlock != null ) btrBlock.Dispose();
					oPar.Dispose();
				}

				dbParentP.Dispose();
				dbParent.Dispose();
				oRec.Dispose();
			}

			return strRet;
		}

		/// <summary>
		/// Unlike GetName, any block table record as owner counts here, whether or not it comes
		/// from an external reference.
		/// </summary>
		public static bool IsXref( ObjectId nObj, Transaction _tr ) {

			bool bRet = false;

			if( nObj != ObjectId.Null && nObj.ObjectClass.Name == "AcDbXrecord" ) {
				Xrecord oRec = _tr.GetObject( nObj, OpenMode.ForRead ) as Xrecord;

				DBDictionary dbParent   = _tr.GetObject( oRec.OwnerId   , OpenMode.ForRead ) as DBDictionary;
				DBDictionary dbParentP  = _tr.GetObject( dbParent.OwnerId, OpenMode.ForRead ) as DBDictionary;

				string strDict = dbParentP.NameAt( dbParent.ObjectId );
				DBObject oPar = _tr.GetObject( dbParentP.OwnerId, OpenMode.ForRead );

				bRet = ( oPar is BlockTableRecord );

				oPar.Dispose();
				dbParentP.Dispose();
				dbParent.Dispose();
				oRec.Dispose();

				bRet = bRet && strDict == "ScDbLayerthemes";
			}
			return bRet;
		}

		/// <summary>
		/// Returns one Xrecord id per xref block, creating the dictionary and Xrecord where
		/// missing.
		/// </summary>
		public static ObjectIdCollection List( ObjectId nTheme, Transaction _tr ) {

			// Hole den nicht expandierten Wert des Theme-Handles
			Database db = nTheme.Database;
			// The key is the handle in unpadded uppercase hex; a handle value of 677 gives "2A5".
			string   strHandle = nTheme.Handle.Value.ToString( "X" ); //Hex string got ACAD / AutoLISP

			// Iterate LayerCollections to find the LayerTableRecords
			ObjectIdCollection nColl = new ObjectIdCollection( );

			// If anything throws, the ids gathered up to that point are still returned.
			try {

				BlockTable oBlocks = _tr.GetObject( db.BlockTableId, OpenMode.ForRead ) as BlockTable;
				foreach( ObjectId bId in oBlocks ) {
					// Every block record is opened for write because an extension dictionary may
					// have to be attached to it.
					BlockTableRecord r = _tr.GetObject( bId, OpenMode.ForWrite ) as BlockTableRecord;
					if( r.IsFromExternalReference ) {

						// holen oder erstelle vorhandenen BlockTableEintrag-Dictionary
						DBDictionary dbObj = _tr.GetObject( ExtDic.GetOrCreateExtensionDictionary( r ), OpenMode.ForWrite ) as DBDictionary;
						DBDictionary btrDict = ExtDic.GetOrCreateDictionary( _tr, dbObj, "ScDbLayerthemes" );
						Xrecord oRec = ExtDic.GetOrCreateXrecord( _tr, btrDict, strHandle );

						// Add to collection
						nColl.Add( oRec.ObjectId );

						oRec.Dispose();
						btrDict.Dispose();
						dbObj.Dispose();
					}

					r.Dispose();
				}
				oBlocks.Dispose();

			} catch( System.Exception exc ) {
				string ex = exc.Message;
			}

			return nColl;
		}

	}
}
