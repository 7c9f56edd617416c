// Stand-in for AutoCAD's loaded menu groups (Application.MenuGroups; in AutoCAD the COM object AcadMenuGroups): the
// customization files AutoCAD has loaded, which the commands CUILOAD and CUIUNLOAD (in the host) load and unload.
// At the start AutoCAD loads its main customization file, MENUNAME + ".cuix", with the partial files that it names.
// MENUNAME is where AutoCAD finds acad.cuix as it finds support files: in the current folder, else along the support
// file search path (the environment variable ACAD, then data/Support beside the stand-in). Loading a file that is not the
// main one makes it a partial file of the main one, and unloading it takes it out again: both are saved in the main file,
// as AutoCAD does. Unloading the main menu group unloads its partial files too; loading the main file again reloads them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.Interop
{
    public class AcadMenuGroups : IEnumerable<AcadMenuGroup>
    {
        internal static readonly AcadMenuGroups Current = new AcadMenuGroups();
        readonly List<AcadMenuGroup> _groups = new List<AcadMenuGroup>();
        bool _started;
        /// <summary>Counts the loads and unloads: the ribbon is built anew when it has changed.</summary>
        internal int Generation { get; private set; }

        AcadMenuGroups() { }

        static string _menuName;
        /// <summary>The system variable MENUNAME: the main customization file with its path, without extension.</summary>
        internal static string MenuName
        {
            get
            {
                if (_menuName == null)
                {
                    string own = Path.Combine(Path.GetDirectoryName(typeof(AcadMenuGroups).Assembly.Location), "data", "Support");
                    IEnumerable<string> dirs = new[] { Environment.CurrentDirectory }
                        .Concat(Application.Preferences.Files.SupportPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    string dir = dirs.FirstOrDefault(d => File.Exists(Path.Combine(d, "acad.cuix"))) ?? own;
                    _menuName = Path.Combine(Path.GetFullPath(dir), "acad");
                }
                return _menuName;
            }
        }

        void Start()
        {
            if (_started) return;
            _started = true;
            if (File.Exists(MenuName + ".cuix")) Load(MenuName + ".cuix", true);
        }

        /// <summary>The menu group loaded from the main customization file, null when it is unloaded.</summary>
        internal AcadMenuGroup Main { get { Start(); return _groups.FirstOrDefault(g => g.IsMain); } }

        public int Count { get { Start(); return _groups.Count; } }

        /// <summary>A menu group by its index or name.</summary>
        public AcadMenuGroup Item(object index)
        {
            Start();
            AcadMenuGroup group = index is string name ? _groups.FirstOrDefault(g => Same(g.Name, name)) : _groups[Convert.ToInt32(index)];
            if (group == null) throw new ArgumentException("Anpassungsgruppe " + index + " ist nicht geladen.");
            return group;
        }

        /// <summary>Loads a customization file (CUILOAD): as the main one if BaseMenu is true or it is MENUNAME's file, else as a
        /// partial file of the main one.</summary>
        public AcadMenuGroup Load(string MenuFileName, object BaseMenu = null)
        {
            Start();
            string full = Path.GetFullPath(MenuFileName);
            if (!File.Exists(full)) throw new FileNotFoundException("Anpassungsdatei " + MenuFileName + " nicht gefunden.", full);
            bool isMain = BaseMenu is bool b && b || Same(full, Path.GetFullPath(MenuName + ".cuix"));
            AcadMenuGroup group = Add(full, isMain);
            if (isMain)
            {
                foreach (string partial in group.Section.PartialCuiFiles.Select(p => Resolve(group, p)).ToList())
                    if (File.Exists(partial))
                        try { Add(partial, false); }
                        catch (InvalidOperationException) { }
            }
            else if (Main != null && !Main.Section.PartialCuiFiles.Any(p => Same(Resolve(Main, p), full)))
                Record(Main, s => s.PartialCuiFiles.Add(full));
            Generation++;
            return group;
        }

        AcadMenuGroup Add(string full, bool isMain)
        {
            CustomizationSection section = new CustomizationSection(full);
            if (_groups.Any(g => Same(g.Name, section.MenuGroupName)))
                throw new InvalidOperationException("Anpassungsgruppe " + section.MenuGroupName + " ist bereits geladen.");
            AcadMenuGroup group = new AcadMenuGroup(this, section, isMain);
            if (isMain) _groups.Insert(0, group); else _groups.Add(group);
            return group;
        }

        internal void Unload(AcadMenuGroup group)
        {
            if (!_groups.Remove(group)) return;
            if (group.IsMain)
                _groups.RemoveAll(g => group.Section.PartialCuiFiles.Any(p => Same(Resolve(group, p), g.MenuFileName)));
            else if (Main != null)
                Record(Main, s => { foreach (string p in s.PartialCuiFiles.Where(p => Same(Resolve(Main, p), group.MenuFileName)).ToList()) s.PartialCuiFiles.Remove(p); });
            Generation++;
        }

        // a change of the main file's partial files: in the loaded one, and saved in the file as it is now
        static void Record(AcadMenuGroup main, Action<CustomizationSection> change)
        {
            change(main.Section);
            if (!File.Exists(main.MenuFileName)) return;
            CustomizationSection onDisk = new CustomizationSection(main.MenuFileName);
            change(onDisk);
            if (onDisk.IsModified) onDisk.Save();
        }

        static string Resolve(AcadMenuGroup main, string partial)
        {
            return Path.GetFullPath(Path.IsPathRooted(partial) ? partial : Path.Combine(Path.GetDirectoryName(main.MenuFileName), partial));
        }

        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        public IEnumerator<AcadMenuGroup> GetEnumerator() { Start(); return _groups.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A loaded menu group: the customization file it was loaded from.</summary>
    public class AcadMenuGroup
    {
        readonly AcadMenuGroups _owner;
        internal AcadMenuGroup(AcadMenuGroups owner, CustomizationSection section, bool isMain) { _owner = owner; Section = section; IsMain = isMain; }
        internal CustomizationSection Section { get; }
        internal bool IsMain { get; }
        public string Name => Section.MenuGroupName;
        public string MenuFileName => Section.CUIFileName;
        /// <summary>Unloads the menu group (CUIUNLOAD).</summary>
        public void Unload() { _owner.Unload(this); }
    }
}
