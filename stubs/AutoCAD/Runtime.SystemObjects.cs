// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime): the dynamic linker and the ObjectARX modules it has loaded.
// The stand-in itself loads none; a module loaded with LoadModule (an existing file) is listed until it is unloaded.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.Runtime
{
    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    public class DynamicLinker : RXObject
    {
        readonly List<string> _modules = new List<string>();
        internal DynamicLinker() { }

        /// <summary>The full paths of the loaded ObjectARX modules.</summary>
        public StringCollection GetLoadedModules()
        {
            StringCollection res = new StringCollection();
            lock (_modules) res.AddRange(_modules.ToArray());
            return res;
        }
        /// <summary>Loads the module (an existing file); true when it is loaded.</summary>
        public bool LoadModule(string fileName, bool printIt, bool asCmd)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) throw new Exception(ErrorStatus.InvalidInput, "Modul " + fileName + " nicht gefunden");
            string full = Path.GetFullPath(fileName);
            lock (_modules) if (!_modules.Contains(full, StringComparer.OrdinalIgnoreCase)) _modules.Add(full);
            return true;
        }
        public bool UnloadModule(string fileName, bool asCmd)
        {
            lock (_modules) return _modules.RemoveAll(m => string.Equals(m, fileName, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(m), fileName, StringComparison.OrdinalIgnoreCase)) > 0;
        }
        public string ProductKey => DatabaseServices.HostApplicationServices.Current.UserRegistryProductRootKey;
        public int ProductLcid => 1031;
    }
}
