/*
 * Finds or creates a drawing's layer-theme storage and keeps the ObjectIds of its parts. The
 * storage is a "ScDbLayerthemes" dictionary in the layer table's extension dictionary, holding a
 * "Themes" sub-dictionary and a "Properties" Xrecord. Get, GetTheme and HasTheme settle on a
 * transaction first: a supplied one is used as is, otherwise the document's top transaction or a
 * new one that is committed and disposed. Every instance runs Init, which opens the storage for
 * write, so even a read query like HasTheme can add the dictionaries to the database.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;

namespace braraVia.ScLTM {
	public class LayerThemesManager {

		public static string StandardLayerGroupName {
			get { return "nicht zugeordnete Layer"; }
		}
		public static string StandardLayerThemeName {
			get { return "LTM-Standard"; }
		}

		#region Properties

		/// <summary>
		/// These ids are set once by Init and stay usable after the transaction that built the
		/// instance ends, unlike the opened objects Init disposes.
		/// </summary>
		ObjectId _Manager = ObjectId.Null;
		public ObjectId Manager {
			get { return _Manager; }
		}

		ObjectId _Themes = ObjectId.Null;
		public ObjectId Themes {
			get { return _Themes; }
		}

		ObjectId _Properties = ObjectId.Null;
		public ObjectId Properties {
			get { return _Properties; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The layer table and dictionaries are opened for write because the GetOrCreate helpers
		/// may have to add the extension dictionary, the manager dictionary, its "Themes" entry or
		/// the "Properties" Xrecord.
		/// </summary>
		void Init( Transaction _tr, ObjectId nLayerCollection ) {

			LayerTable ltblDb = _tr.GetObject( nLayerCollection, OpenMode.ForWrite ) as LayerTable;

			ObjectId dbTable    = ExtDic.GetOrCreateExtensionDictionary( ltblDb );
			DBDictionary dbBase = _tr.GetObject( dbTable, OpenMode.ForWrite ) as DBDictionary;

			DBDictionary dbMngr = ExtDic.GetOrCreateDictionary( _tr, dbBase, "ScDbLayerthemes" );
			DBDictionary dbThms = ExtDic.GetOrCreateDictionary( _tr, dbMngr, "Themes" );
			Xrecord      xProp = ExtDic.GetOrCreateXrecord( _tr, dbMngr, "Properties" );

			_Manager    = dbMngr.ObjectId;
			_Themes     = dbThms.ObjectId;
			_Properties = xProp.ObjectId;

			// Only the managed wrappers are released here; the ids saved above stay valid for
			// later transactions.
			xProp.Dispose();
			dbThms.Dispose();
			dbMngr.Dispose();
			dbBase.Dispose();
			ltblDb.Dispose();

		}

		/// <summary>
		/// A null database falls back to the current document's database; the caller's transaction
		/// is used as given and never committed here.
		/// </summary>
		private LayerThemesManager( Database _db, Transaction _tr ) {
			if( _db == null ) _db = Docs.CurrentDb;
			Init( _tr, _db.LayerTableId );
		}

		/// <summary>
		/// With no transaction, a supplied database always gets its own new transaction, even if
		/// one is already started. Only with neither argument is the top transaction reused.
		/// </summary>
		public static LayerThemesManager Get( Database _db = null, Transaction _tr = null ) {

			if( _tr != null ) {
				if( _db == null ) _db = Docs.CurrentDb;
				return new LayerThemesManager( _db, _tr );
			} else if( _db != null ) {
				LayerThemesManager oRet;
				// Commit is needed so that any dictionaries Init created are kept; disposing an
				// uncommitted transaction would roll them back.
				using( Transaction _tr_new = Docs.NewTransactionIn( _db ) ) {
					oRet = new LayerThemesManager( _db, _tr_new );
					_tr_new.Commit();
				}
				return oRet;
			} else {
				if( Docs.TransactionStarted ) {
					return new LayerThemesManager( Docs.CurrentDb, Docs.TopTransaction );
				} else {
					_db = Docs.CurrentDb;
					LayerThemesManager oRet;
					using( Transaction _tr_new = Docs.NewTransaction ) {
						oRet = new LayerThemesManager( _db, _tr_new );
						_tr_new.Commit();
					}
					return oRet;
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns ObjectId.Null when no theme of that name exists. For example, GetTheme("A") with
		/// no arguments and no started transaction opens a new transaction on the current document,
		/// then recurses into the first branch with it.
		/// </summary>
		public static ObjectId GetTheme( string strName, Database _db = null, Transaction _tr = null ) {

			if( _tr != null ) {

				ObjectId nRet = ObjectId.Null;

				if( _db == null ) _db = Docs.CurrentDb;
				LayerThemesManager lManager = new LayerThemesManager( _db, _tr );
				DBDictionary dbTheme = _tr.GetObject( lManager.Themes, OpenMode.ForRead ) as DBDictionary;
				if( dbTheme.Contains( strName ) ) nRet = dbTheme[strName];

				return nRet;

			} else {
				// Here a started top transaction takes precedence over a supplied database, unlike
				// in Get.
				if( Docs.TransactionStarted ) {
					return GetTheme( strName, _db, Docs.TopTransaction );
				} else if( _db != null ) {
					ObjectId nRet = ObjectId.Null;
					Transaction _tr_new = Docs.NewTransactionIn( _db );
					try {
						nRet = GetTheme( strName, _db, _tr_new );
						_tr_new.Commit();
					} finally {
						if( _tr_new != null ) _tr_new.Dispose();
					}
					return nRet;
				} else {
					ObjectId nRet = ObjectId.Null;
					Transaction _tr_new = Docs.NewTransaction;
					try {
						nRet = GetTheme( strName, _db, _tr_new );
						_tr_new.Commit();
					} finally {
						if( _tr_new != null ) _tr_new.Dispose();
					}
					return nRet;
				}
			}
		}

		/// <summary>
		/// Same transaction selection as GetTheme, but it reports only whether the "Themes"
		/// dictionary has the key.
		/// </summary>
		public static bool HasTheme( string strName, Database _db = null, Transaction _tr = null ) {

			if( _tr != null ) {

				bool bRet = false;

				if( _db == null ) _db = Docs.CurrentDb;
				LayerThemesManager lManager = new LayerThemesManager( _db, _tr );
				DBDictionary dbTheme = _tr.GetObject( lManager.Themes, OpenMode.ForRead ) as DBDictionary;
				bRet = dbTheme.Contains( strName );
				dbTheme.Dispose();

				return bRet;

			} else {
				if( Docs.TransactionStarted ) {
					return HasTheme( strName, _db, Docs.TopTransaction );
				} else if( _db != null ) {
					bool bRet = false;
					Transaction _tr_new = Docs.NewTransactionIn( _db );
					try {
						bRet = HasTheme( strName, _db, _tr_new );
						_tr_new.Commit();
					} finally {
						if( _tr_new != null ) _tr_new.Dispose();
					}
					return bRet;
				} else {
					bool bRet = false;
					Transaction _tr_new = Docs.NewTransaction;
					try {
						bRet = HasTheme( strName, _db, _tr_new );
						_tr_new.Commit();
					} finally {
						if( _tr_new != null ) _tr_new.Dispose();
					}
					return bRet;
				}
			}
		}

	}
}
