// Stand-in for AutoCAD's ribbon: Autodesk.Windows (AdWindows.dll: ComponentManager.Ribbon, RibbonControl, tabs, panels) and
// Autodesk.AutoCAD.Ribbon (AcWindows.dll: RibbonServices.RibbonPaletteSet), members called only. Not a WPF ribbon: a plain
// model that draws nothing. The ribbon is open and is one RibbonControl, reached both ways. Its tabs are those that the
// current workspace (WSCURRENT) of the main customization file shows, in its order, where their menu group is loaded
// (Customization.MenuGroups.cs): the tab "GROUP.ElementID" with the title of its Text and its panels; a tab with Show="false"
// is there but not visible. The first visible tab is active. When menu groups are loaded or unloaded or WSCURRENT changes,
// the ribbon is built anew on its next use (what the plug-in added to it is gone then, as in AutoCAD); the active tab stays
// if it is still there. The RibbonPaletteSet is a plain object here, not a palette set.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.Interop;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>The ribbon of AutoCAD's main window.</summary>
        public static RibbonControl Ribbon => Autodesk.AutoCAD.Ribbon.RibbonServices.Control();
    }

    public class RibbonControl
    {
        internal RibbonControl() { }
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();
        public RibbonTab ActiveTab { get; set; }
        /// <summary>The tab of that id ("ACAD.ID_TabOutput"), null where there is none.</summary>
        public RibbonTab FindTab(string id) { return Tabs.FirstOrDefault(t => t.Id == id); }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get; set; } = true;
        public RibbonPanelCollection Panels { get; } = new RibbonPanelCollection();
        /// <summary>The panel whose source has that id ("MFG_LAYOUT"), null where there is none.</summary>
        public RibbonPanel FindPanel(string id) { return Panels.FirstOrDefault(p => p.Source != null && p.Source.Id == id); }
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }

    public class RibbonTabCollection : Collection<RibbonTab> { }
    public class RibbonPanelCollection : Collection<RibbonPanel> { }
}

namespace Autodesk.AutoCAD.Ribbon
{
    using Autodesk.Windows;

    public class RibbonPaletteSet
    {
        internal RibbonPaletteSet() { }
        public RibbonControl RibbonControl => RibbonServices.Control();
    }

    public static class RibbonServices
    {
        static readonly RibbonControl _control = new RibbonControl();
        static readonly RibbonPaletteSet _paletteSet = new RibbonPaletteSet();
        static int _generation = -1;
        static string _workspace;

        /// <summary>The ribbon's palette set (the ribbon is open).</summary>
        public static RibbonPaletteSet RibbonPaletteSet => _paletteSet;

        /// <summary>The ribbon, built anew from the loaded menu groups if they or the workspace have changed.</summary>
        internal static RibbonControl Control()
        {
            AcadMenuGroups groups = AcadMenuGroups.Current;
            string ws = Application.GetSystemVariable("WSCURRENT").ToString();
            AcadMenuGroup main = groups.Main;
            if (_generation == groups.Generation && _workspace == ws) return _control;
            _generation = groups.Generation;
            _workspace = ws;

            string active = _control.ActiveTab?.Id;
            _control.Tabs.Clear();
            _control.ActiveTab = null;
            if (main == null) return _control;
            WorkspaceCollection spaces = main.Section.Workspaces;
            int index = spaces.IndexOfWorkspaceName(ws);
            if (index < 0 && spaces.Count > 0) index = 0;
            if (index < 0) return _control;
            foreach (WSRibbonTabSourceReference r in spaces[index].WorkspaceRibbonRoot.WorkspaceTabs)
            {
                AcadMenuGroup group = groups.FirstOrDefault(g => string.Equals(g.Name, r.MenuGroup, StringComparison.OrdinalIgnoreCase));
                RibbonTabSource source = group?.Section.MenuGroup.RibbonRoot.RibbonTabSources.FirstOrDefault(t => t.ElementID == r.TabId);
                if (source == null) continue;
                RibbonTab tab = new RibbonTab { Id = group.Name + "." + source.ElementID, Name = source.Name, Title = source.Text, IsVisible = r.Show };
                foreach (Customization.RibbonPanelSource p in source.Panels)
                    tab.Panels.Add(new RibbonPanel { Source = new Autodesk.Windows.RibbonPanelSource { Id = p.ElementID, Title = p.Text } });
                _control.Tabs.Add(tab);
            }
            _control.ActiveTab = _control.Tabs.FirstOrDefault(t => t.Id == active && t.IsVisible) ?? _control.Tabs.FirstOrDefault(t => t.IsVisible);
            return _control;
        }
    }
}
