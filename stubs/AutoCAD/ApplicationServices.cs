// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.ApplicationServices): the application with its documents.
// The host example (host/) opens the drawing, loads the plug-in and feeds the editor's prompts from its input.
// Strings sent with Document.SendStringToExecute go to that input ahead of what is still to be read, one line each.
// The main window, its status bar and the support file search path stand in Windows.MainWindow.cs and below.
// The loaded menu groups (Application.MenuGroups, MENUNAME) stand in Customization.MenuGroups.cs, the ribbon in Windows.Ribbon.cs.
// The document events (opened, activated, closing, closed) are raised as AutoCAD raises them; the command events
// (CommandWillStart, CommandEnded, ...) the host raises around each command it runs, and QUIT when its input ends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using WinForms = System.Windows.Forms;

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
            // the current workspace of the main customization file (Customization.MenuGroups.cs)
            { "WSCURRENT", "Zeichnen und Beschriftung" },
        };
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Where the editor takes its answers to prompts from, one line each (the host's input), after the lines
        /// that SendStringToExecute has sent. Set it to another reader to take the input from there.</summary>
        public static TextReader Input
        {
            get { return _input; }
            set { _input = value as InputQueue ?? new InputQueue(value); }
        }
        static InputQueue _input = new InputQueue(Console.In);

        /// <summary>AutoCAD's main window (its caption, handle and status bar).</summary>
        public static Windows.Window MainWindow { get; } = new Windows.Window();
        /// <summary>The status bar of the main window.</summary>
        public static Windows.StatusBar StatusBar => MainWindow.StatusBar;
        /// <summary>The options of the OPTIONS dialog that StadtCAD reads: the support file search path.</summary>
        public static Preferences Preferences { get; } = new Preferences();
        /// <summary>The loaded menu groups (customization files), as CUILOAD and CUIUNLOAD load and unload them.</summary>
        public static Interop.AcadMenuGroups MenuGroups => Interop.AcadMenuGroups.Current;

        public static event EventHandler Idle;
        public static event EventHandler QuitWillStart;
        /// <summary>Raised by the host after each line, as AutoCAD does when it waits for input.</summary>
        public static void RaiseIdle() { Idle?.Invoke(null, EventArgs.Empty); }
        /// <summary>Raised once: by the host when it ends, else when the process ends (see Windows.Window).</summary>
        public static void RaiseQuit()
        {
            if (_quitRaised) return;
            _quitRaised = true;
            QuitWillStart?.Invoke(null, EventArgs.Empty);
        }
        static bool _quitRaised;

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
                // the main customization file, without extension (Customization.MenuGroups.cs)
                case "MENUNAME": return Interop.AcadMenuGroups.MenuName;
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

        /// <summary>Is this the active document (the one the user works in)?</summary>
        public bool IsActive => Application.DocumentManager.MdiActiveDocument == this;
        /// <summary>Raised when the document is about to close (Veto keeps it open).</summary>
        public event DocumentBeginCloseEventHandler BeginDocumentClose;
        /// <summary>Raised before each command and after it: ended, failed (an error) or cancelled.</summary>
        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandFailed;
        public event CommandEventHandler CommandCancelled;
        /// <summary>As AutoCAD does before a command runs in this document: the host calls it for each command (and QUIT at its end).</summary>
        public void RaiseCommandWillStart(string globalCommandName) { CommandWillStart?.Invoke(this, new CommandEventArgs(globalCommandName)); }
        /// <summary>As AutoCAD does after a command has ended.</summary>
        public void RaiseCommandEnded(string globalCommandName) { CommandEnded?.Invoke(this, new CommandEventArgs(globalCommandName)); }
        /// <summary>As AutoCAD does after a command has failed (an error).</summary>
        public void RaiseCommandFailed(string globalCommandName) { CommandFailed?.Invoke(this, new CommandEventArgs(globalCommandName)); }
        /// <summary>As AutoCAD does after a command was cancelled.</summary>
        public void RaiseCommandCancelled(string globalCommandName) { CommandCancelled?.Invoke(this, new CommandEventArgs(globalCommandName)); }
        // BeginDocumentClose: false if a handler vetoed
        internal bool RaiseBeginDocumentClose()
        {
            DocumentBeginCloseEventArgs e = new DocumentBeginCloseEventArgs();
            BeginDocumentClose?.Invoke(this, e);
            return !e.IsVetoed;
        }

        /// <summary>Hands the text to the command line, as if typed: the host runs it as its next input line(s). A line ends at
        /// a line break or at a closing blank (AutoCAD's Enter); what follows the last one is a line as well.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (activate) Application.DocumentManager.MdiActiveDocument = this;
            ((InputQueue)Application.Input).Send(command);
        }
    }

    /// <summary>The host's input as the command line reads it: first the lines sent by SendStringToExecute, then those of the
    /// reader. The reader is read ahead on a thread of its own, so that a line sent while the command line waits (a keyword
    /// clicked in a context menu) is taken at once; while it waits, the window messages of its thread are processed.</summary>
    internal sealed class InputQueue : TextReader
    {
        readonly TextReader _source;
        readonly Queue<string> _sent = new Queue<string>(), _read = new Queue<string>();
        readonly object _lock = new object();
        Thread _reader;
        bool _end, _windows;

        internal InputQueue(TextReader source) { _source = source ?? TextReader.Null; }

        internal void Send(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            lock (_lock)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    // the text after the last line break is a line too, unless it is empty
                    if (i == lines.Length - 1 && lines[i].Length == 0) break;
                    string line = lines[i].EndsWith(" ") ? lines[i].Substring(0, lines[i].Length - 1) : lines[i];
                    _sent.Enqueue(line);
                }
                Monitor.PulseAll(_lock);
            }
        }

        public override string ReadLine()
        {
            while (true)
            {
                lock (_lock)
                {
                    if (_sent.Count > 0) return _sent.Dequeue();
                    if (_read.Count > 0) return _read.Dequeue();
                    if (_end) return null;
                    if (_reader == null)
                    {
                        _reader = new Thread(ReadAhead) { IsBackground = true, Name = "AutoCAD command line" };
                        _reader.Start();
                    }
                    if (Monitor.Wait(_lock, 10)) continue;
                }
                // as AutoCAD's main thread, it processes the window messages while it waits: its modeless windows (palettes) work,
                // and a window closed is taken from the screen; from the first window on (without one there may be no display)
                if (_windows || (_windows = WinForms.Application.OpenForms.Count > 0)) WinForms.Application.DoEvents();
            }
        }

        void ReadAhead()
        {
            string line;
            try
            {
                while ((line = _source.ReadLine()) != null)
                    lock (_lock) { _read.Enqueue(line); Monitor.PulseAll(_lock); }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (_lock) { _end = true; Monitor.PulseAll(_lock); }
        }

        public override int Peek() { return -1; }
        public override int Read() { return -1; }
    }

    /// <summary>AutoCAD's options (AcadPreferences), as far as StadtCAD reads them.</summary>
    public class Preferences
    {
        internal Preferences() { }
        public PreferencesFiles Files { get; } = new PreferencesFiles();
    }

    /// <summary>The Files tab of the options.</summary>
    public class PreferencesFiles
    {
        string _support;
        internal PreferencesFiles() { }
        /// <summary>The support file search path, folders separated by ';'. At the start AutoCAD puts the folders of the
        /// environment variable ACAD first; then come its own support folders: here data/Support beside the stand-in.</summary>
        public string SupportPath
        {
            get
            {
                if (_support == null)
                {
                    List<string> dirs = new List<string>();
                    string env = Environment.GetEnvironmentVariable("ACAD");
                    if (!string.IsNullOrEmpty(env)) dirs.AddRange(env.Split(new[] { ';', Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).Where(d => d.Length > 0));
                    string own = Path.Combine(Path.GetDirectoryName(typeof(Application).Assembly.Location), "data", "Support");
                    if (Directory.Exists(own)) dirs.Add(own);
                    _support = string.Join(";", dirs.Distinct());
                }
                return _support;
            }
            set { _support = value ?? ""; }
        }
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
            // AutoCAD gives a drawing that lacks them the standard visual styles when it opens it
            DBVisualStyle.AddStandardStyles(db);
            return Activate(new Document(db, full, true));
        }
        /// <summary>A new unnamed drawing, with what the template acad.dwt has: the standard visual styles.</summary>
        public Document Add(string template)
        {
            Database db = new Database(true, false);
            DBVisualStyle.AddStandardStyles(db);
            return Activate(new Document(db, "Drawing" + (++_unnamed) + ".dwg", false));
        }
        Document Activate(Document doc)
        {
            _docs.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            MdiActiveDocument = doc;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            return doc;
        }
        public void Close(Document doc)
        {
            // as AutoCAD closes a drawing: the document may veto, then it is destroyed and the next one becomes active
            if (!_docs.Contains(doc) || !doc.RaiseBeginDocumentClose()) return;
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            _docs.Remove(doc);
            MdiActiveDocument = _docs.LastOrDefault();
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(doc.Name));
            if (MdiActiveDocument != null) DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(MdiActiveDocument));
        }

        /// <summary>Raised when a drawing has been opened or created.</summary>
        public event DocumentCollectionEventHandler DocumentCreated;
        /// <summary>Raised when a drawing has become the active one (opened, created, or the next after one was closed).</summary>
        public event DocumentCollectionEventHandler DocumentActivated;
        /// <summary>Raised when a drawing closes, after its BeginDocumentClose, while it is still open.</summary>
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        /// <summary>Raised when a drawing has been closed.</summary>
        public event DocumentDestroyedEventHandler DocumentDestroyed;
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);
    public class DocumentDestroyedEventArgs : EventArgs
    {
        public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);
    public class DocumentBeginCloseEventArgs : EventArgs
    {
        internal bool IsVetoed;
        /// <summary>Keeps the document open.</summary>
        public void Veto() { IsVetoed = true; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        /// <summary>The command's global name, in capitals (e.g. "QUIT").</summary>
        public string GlobalCommandName { get; }
    }
}
