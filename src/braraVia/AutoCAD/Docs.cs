using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Static shortcuts to the active document and the document, database, editor and transaction
  /// manager the other helpers work on.
  /// </summary>
  public static class Docs
  {
    
    /// <summary>Ermittelt das Document zur zugehörigen Datenbank.</summary>
    /// <param name="oDb">Database, zu der du das Document kennen willst.</param>
    public static Document Get(Database oDb)
    {
      // Every other Get overload ends here, so the document lookup happens in one place.
      return Application.DocumentManager.GetDocument(oDb);
    }
    
    /// <summary>Ermittelt das Document im gewünschten Objekt</summary>
    /// <param name="nObj">Object, dessen Document du willst</param>
    public static Document Get(ObjectId nObj)
    {
      // A null id, or one without a database, returns null instead of reaching the
      // DocumentManager.
      if (nObj != ObjectId.Null && nObj.Database != null)
        return Get(nObj.Database);
      else
        return null;
    }

    /// <summary>Ermittelt das Document im gewünschten Objekt</summary>
    /// <param name="oObj">DBObject, dessen Document du willst</param>
    public static Document Get(DBObject oObj)
    {
      // A null object, or one without a database, returns null instead of reaching the
      // DocumentManager.
      if (oObj != null && oObj.Database != null)
        return Get(oObj.Database);
      else
        return null;
    }

    /// <summary>Ermittelt das Document zum Hash Code.</summary>
    /// <param name="nHashCode">Hash Code des Document, das du willst.</param>
    public static Document Get(int nHashCode)
    {
      // Stays null when no open document has this hash code.
      Document oResult = null;
      System.Collections.IEnumerator oEnum = Application.DocumentManager.GetEnumerator();
      // The loop never stops early, so if two documents share the hash code, the last one in
      // enumeration order wins.
      while(oEnum.MoveNext())
        if(((Document)oEnum.Current).GetHashCode() == nHashCode)
          oResult = (Document)oEnum.Current;
      return oResult;
    }
    
    /// <summary>Gibt den vollständigen (Datei-)Pfad eines geöffneten oder neuen Dokuments zurück.</summary>
    /// <returns>Vollständiger Pfad, auch für unbenannte Dokumente.</returns>
    public static string FullName(Document oDoc)
    {
      return FullName(oDoc.Name);
    }
    
    /// <summary>Gibt den vollständigen (Datei-)Pfad eines unbenannten Dokuments zurück.</summary>
    /// <returns>Vollständiger Pfad, auch für unbenannte Dokumente.</returns>
    public static string FullName(string strName)
    {
      // Only a bare name without a directory gets the prefix: "Drawing1.dwg" with DWGPREFIX
      // "C:\Temp" becomes "C:\Temp\Drawing1.dwg". A full path is returned unchanged.
      if (Path.GetDirectoryName(strName) == "")
      {
        string strDWGPREFIX = Application.GetSystemVariable("DWGPREFIX").ToString();
        // A separator is appended only when DWGPREFIX lacks one, so "C:\Temp\" never turns into
        // "C:\Temp\\".
        if (strDWGPREFIX.Substring(strDWGPREFIX.Length - 1) != Path.DirectorySeparatorChar.ToString())
          strDWGPREFIX += Path.DirectorySeparatorChar;
        strName = strDWGPREFIX + strName;
      }
      return strName;
    }

    #region --------------------------- Current Documemt -------------------
    
    /// <summary>Das aktuell aktive Document.</summary>
    public static Document CurrentDoc
    {
      get
      {
        return Application.DocumentManager.MdiActiveDocument;
      }
    }
    
    /// <summary>Vollständiger Pfad des aktuell aktiven (Document-)Objekts.</summary>
    public static string CurrentFile
    {
      get
      {
        return FullName(CurrentDoc.Name);
      }
    }
    
    /// <summary>Ordner des aktuell aktiven Dokuments.</summary>
    public static string CurrentDocDir
    {
      get
      {
        // https://forums.autodesk.com/t5/net/get-dwgprefix-vb-to-c-code/m-p/2840586#M14351
        // Application.CurrentDocument.Name (as specified above) will be empty at drawing creation
        string strCurDir = Path.GetDirectoryName(CurrentDoc.Name);
        // A drawing just created has a name without a directory, so the folder comes from
        // DWGPREFIX.
        if (strCurDir == "")
          strCurDir = Application.GetSystemVariable("DWGPREFIX").ToString();
        // The result always ends in a separator, so callers can append a file name directly.
        if (strCurDir.Substring(strCurDir.Length - 1) != Path.DirectorySeparatorChar.ToString())
          strCurDir += Path.DirectorySeparatorChar;
        return strCurDir;
      }
    }
    
    #endregion
    
    #region --- Transaktionen
    
    /// <summary>Eine neue Transaktion anlegen</summary>
    public static Transaction NewTransaction
    {
      // Each read starts another transaction, nested in any active one. The caller owns it and
      // must commit or dispose it.
      get {return Docs.CurrentTM.StartTransaction();}
    }
    
    /// <summary>Gibt die zuletzt begonnene Transaktion zurück.</summary>
    public static Transaction TopTransaction
    {
      // Returns null when no transaction is active, rather than asking the manager for a top
      // transaction that does not exist.
      get {return Docs.CurrentTM.NumberOfActiveTransactions > 0 ? Docs.CurrentTM.TopTransaction : null;}
    }
    
    /// <summary>Gibt an, ob gerade eine Transaktion aktiv ist</summary>
    public static bool TransactionStarted
    {
      get {return Docs.CurrentTM.NumberOfActiveTransactions > 0;}
    }
    /// <summary>Eine neue Transaktion anlegen</summary>
    public static Transaction NewTransactionIn(Document oDoc)
    {
      return oDoc.Database.TransactionManager.StartTransaction();
    }
    
    /// <summary>Eine neue Transaktion anlegen</summary>
    public static Transaction NewTransactionIn(Database oDb)
    {
      return oDb.TransactionManager.StartTransaction();
    }
    
    #endregion
    
    #region -- Document
    
    /// <summary>Ist dieses Document das letzte offene?</summary>
    public static bool IsLast { get { return Docs.Count == 1; } }
    
    /// <summary>Wie viele Dokumente sind gerade geöffnet</summary>
    public static int Count { get { return Application.DocumentManager.Count; } }
    #endregion
    #region DataBase

    /// <summary>Die Datenbank mit momentan aktiver Zeichnung</summary>
    public static Database CurrentDb { get { return HostApplicationServices.WorkingDatabase; } }
    #endregion
    #region Editor

    /// <summary>Objekt, dass die Interaktion mit dem aktuellen Zeichnungsfenster übernimmt. (readonly)</summary>
    public static Editor CurrentEd
    {
      get { return CurrentDoc.Editor;}
    }
    #endregion
    #region TransactionManager
    
    /// <summary>Der Transaction Manager für das aktuell aktive Document</summary>
    public static Autodesk.AutoCAD.DatabaseServices.TransactionManager CurrentTM
    {
      // This follows WorkingDatabase, not CurrentDoc.Database, so the transaction helpers act on
      // whichever database is currently set as the working one.
      get { return Docs.CurrentDb.TransactionManager; }
    }
    #endregion
  }
}
