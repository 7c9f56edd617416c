// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime): not AutoCAD, only what StadtCAD calls.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, NoMultiple = 16, NoTileMode = 32, NoPaperSpace = 64, NoOem = 256, Undefined = 512, InProgress = 1024, Defun = 2048, NoNewStack = 65536, NoInternalLock = 131072, DocReadLock = 524288, DocExclusiveLock = 1048576, Session = 2097152, Interruptible = 4194304, NoHistory = 8388608, NoUndoMarker = 16777216, NoBlockEditor = 33554432, NoActionRecording = 67108864, ActionMacro = 134217728 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(globalName) { Flags = flags; }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(globalName, flags) { GroupName = groupName; }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags) : this(groupName, globalName, flags) { LocalizedNameId = localizedNameId; }
        public string GlobalName { get; }
        public string GroupName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public LispFunctionAttribute(string globalName, string localizedNameId) : this(globalName) { LocalizedNameId = localizedNameId; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum LispDataType
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Angle = 5004, Text = 5005, ObjectId = 5006,
        SelectionSet = 5007, Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014, ListBegin = 5016,
        ListEnd = 5017, DottedPair = 5018, Nil = 5019, DxfCode = 5020, T_atom = 5021
    }

    public enum ErrorStatus
    {
        OK = 0, NotApplicable = 3, NotImplementedYet = 4, InvalidInput = 5, NullObjectId = 6, KeyNotFound = 25, DuplicateKey = 53,
        WrongObjectType = 56, NotOpenForWrite = 81, WasErased = 84, InvalidIndex = 87, InvalidDxfCode = 90, BadDxfSequence = 93,
        NotInDatabase = 102, NoDatabase = 103, RegappIdNotFound = 106, InvalidExtents = 110, DegenerateGeometry = 115,
        UnknownHandle
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }

    public class RXClass
    {
        internal RXClass(string name) { Name = name; }
        public string Name { get; }
        public string DxfName { get; internal set; }
        public RXClass MyParent { get; internal set; }
        public bool IsDerivedFrom(RXClass other)
        {
            for (RXClass c = this; c != null; c = c.MyParent) if (c == other) return true;
            return false;
        }
        public static RXClass GetClass(Type type) { return DatabaseServices.DBObject.ClassOf(type); }
        public override string ToString() { return Name; }
    }

    public abstract class DisposableWrapper : IDisposable
    {
        // Objects of the stand-in's in-memory drawing are shared: closing them frees nothing.
        public virtual void Dispose() { }
    }

    public abstract class RXObject : DisposableWrapper
    {
        public virtual object Clone() { return MemberwiseClone(); }
    }

    /// <summary>AutoCAD's progress bar; the stand-in writes its label to the command line.</summary>
    public class ProgressMeter : DisposableWrapper
    {
        int _limit, _pos;
        public ProgressMeter() { }
        public void SetLimit(int max) { _limit = max; _pos = 0; }
        public void Start() { _pos = 0; }
        public void Start(string displayString)
        {
            _pos = 0;
            // With no active document the label goes to standard output and is flushed at once;
            // AutoCAD shows it in its status bar instead.
            var doc = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc != null) doc.Editor.WriteMessage("\n" + displayString + "\n");
            else { Console.Out.WriteLine(displayString); Console.Out.Flush(); }
        }
        /// <summary>
        /// Only a counter moves here, stopping at the limit, and nothing is drawn; in AutoCAD each
        /// call advances the status-bar meter.
        /// </summary>
        public void MeterProgress() { if (_pos < _limit) _pos++; }
        public void Stop() { _pos = 0; }
    }
}
