// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.EditorInput): the editor writes to the host's output
// and takes its answers to prompts from the host's input.
using System;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        readonly Document _doc;
        internal Editor(Document doc) { _doc = doc; }
        public Document Document => _doc;
        public void WriteMessage(string message) { Console.Out.Write(message); Console.Out.Flush(); }
        public void WriteMessage(string message, params object[] args) { WriteMessage(string.Format(message, args)); }
        public void Regen() { }
        public void UpdateScreen() { }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.DatabaseServices;

    public class SelectionSet : IEnumerable
    {
        readonly List<ObjectId> _ids;
        public SelectionSet(IEnumerable<ObjectId> ids) { _ids = ids.ToList(); }
        public int Count => _ids.Count;
        public ObjectId[] GetObjectIds() { return _ids.ToArray(); }
        public IEnumerator GetEnumerator() { return _ids.GetEnumerator(); }
    }
}
