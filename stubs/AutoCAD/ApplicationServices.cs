// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.ApplicationServices): the application with its documents.
// The host example (host/) opens the drawing, loads the plug-in and feeds the editor's prompts from its input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        static readonly Dictionary<string, object> _sysvars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "ACADVER", "24.1s (LMS Tech)" }, { "CMDECHO", (short)1 }, { "FILEDIA", (short)1 }, { "PRODUCT", "AutoCAD" },
            { "PROGRAM", "acad" }, { "LOCALE", "DEU" }, { "SYSCODEPAGE", "ANSI_1252" }, { "CMDACTIVE", (short)0 }, { "LISPSYS", (short)1 },
            { "OSMODE", (short)4133 }, { "CVPORT", (short)2 }, { "TILEMODE", (short)1 }, { "CTAB", "Model" }, { "ORTHOMODE", (short)0 },
            { "PICKBOX", (short)3 }, { "PLINEWID", 0.0 }, { "ELEVATION", 0.0 }, { "PLINETYPE", (short)2 },
        };
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Where the editor takes its answers to prompts from, one line each (the host's input).</summary>
        public static TextReader Input { get; set; } = Console.In;

        public static event EventHandler Idle;
        public static event EventHandler QuitWillStart;
        /// <summary>Raised by the host after each line, as AutoCAD does when it waits for input.</summary>
        public static void RaiseIdle() { Idle?.Invoke(null, EventArgs.Empty); }
        public static void RaiseQuit() { QuitWillStart?.Invoke(null, EventArgs.Empty); }

        public static object GetSystemVariable(string name)
        {
            Document doc = DocumentManager.MdiActiveDocument;
            switch (name.ToUpperInvariant())
            {
                case "DWGNAME": return doc == null ? "" : Path.GetFileName(doc.Name);
                case "DWGPREFIX":
                    string dir = doc == null ? "" : Path.GetDirectoryName(doc.Name);
                    if (string.IsNullOrEmpty(dir)) dir = Environment.CurrentDirectory;
                    return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
                case "DWGTITLED": return (short)(doc != null && doc.IsNamedDrawing ? 1 : 0);
                case "CLAYER": return doc?.Database.Clayer.Object is LayerTableRecord l ? l.Name : "0";
                // the view of the active document (Editor.GetCurrentView)
                case "VIEWSIZE": return doc == null ? 9.0 : doc.Editor.ViewSize;
                case "VIEWCTR": return doc == null ? new Point3d(6.2, 4.5, 0) : new Point3d(doc.Editor.ViewCenter.X, doc.Editor.ViewCenter.Y, 0);
                case "SCREENSIZE": return Editor.ScreenSize;
                case "LASTPOINT": return doc == null ? Point3d.Origin : doc.Editor.LastPoint;
                case "EXTMIN": return doc == null ? Point3d.Origin : doc.Database.Extmin;
                case "EXTMAX": return doc == null ? Point3d.Origin : doc.Database.Extmax;
            }
            object v;
            if (_sysvars.TryGetValue(name, out v)) return v;
            throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Systemvariable " + name + " unbekannt");
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (string.Equals(name, "CLAYER", StringComparison.OrdinalIgnoreCase))
            {
                Database db = DocumentManager.MdiActiveDocument.Database;
                db.Clayer = ((LayerTable)db.LayerTableId.Object)[value.ToString()];
                return;
            }
            _sysvars[name] = value;
        }
    }

    public class DocumentLock : IDisposable
    {
        readonly Document _doc;
        internal DocumentLock(Document doc) { _doc = doc; doc._locks++; }
        public void Dispose() { _doc._locks--; }
    }

    public enum DocumentLockMode { NotLocked = 0, Read = 1, ProtectedAutoWrite = 4, AutoWrite = 8, ExclusiveWrite = 20, Write = 4 }

    public class Document : IDisposable
    {
        internal int _locks;
        internal Document(Database db, string name, bool named)
        {
            Database = db; Name = name; IsNamedDrawing = named;
            Editor = new Editor(this);
        }
        public string Name { get; internal set; }
        public bool IsNamedDrawing { get; internal set; }
        public Database Database { get; }
        public Editor Editor { get; }
        public DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;
        public Hashtable UserData { get; } = new Hashtable();
        public DocumentLockMode LockMode() { return _locks > 0 ? DocumentLockMode.ExclusiveWrite : DocumentLockMode.NotLocked; }
        public DocumentLock LockDocument() { return new DocumentLock(this); }
        public DocumentLock LockDocument(DocumentLockMode mode, string globalCommandName, string localCommandName, bool promptIfFails) { return new DocumentLock(this); }
        public void Dispose() { }
    }

    public class DocumentCollection : IEnumerable
    {
        readonly List<Document> _docs = new List<Document>();
        Document _active;
        int _unnamed;

        public Document MdiActiveDocument
        {
            get { return _active; }
            set { _active = value; HostApplicationServices.WorkingDatabase = value?.Database; }
        }
        public int Count => _docs.Count;
        public Document GetDocument(Database db) { return _docs.FirstOrDefault(d => d.Database == db); }
        public IEnumerator GetEnumerator() { return _docs.ToList().GetEnumerator(); }

        /// <summary>Opens an ASCII DXF drawing and makes it the active document.</summary>
        public Document Open(string fileName) { return Open(fileName, false); }
        public Document Open(string fileName, bool forReadOnly)
        {
            string full = Path.GetFullPath(fileName);
            Database db = new Database(false, true);
            db.ReadDxfFile(full);
            return Activate(new Document(db, full, true));
        }
        /// <summary>A new unnamed drawing.</summary>
        public Document Add(string template)
        {
            Database db = new Database(true, false);
            return Activate(new Document(db, "Drawing" + (++_unnamed) + ".dwg", false));
        }
        Document Activate(Document doc)
        {
            _docs.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }
        public void Close(Document doc)
        {
            _docs.Remove(doc);
            MdiActiveDocument = _docs.LastOrDefault();
        }
    }
}
