// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Customization, AcCui.dll): customization files as StadtCAD reads
// and edits them, members called only. Not AutoCAD's file form: a real .cuix is a zip of XML parts; the stand-in keeps a
// customization file (.cuix, .cui) as one plain XML file of this form:
//
//   <CustSection MenuGroup="ACAD">
//     <PartialCuiFiles>                                       (main file only: partial files loaded with it)
//       <PartialCuiFile>/opt/StadtCAD/MNU/StadtCAD.cuix</PartialCuiFile>
//     </PartialCuiFiles>
//     <RibbonTabSources>                                      (the menu group's ribbon tabs and their panels)
//       <RibbonTabSource ElementID="ID_TabOutput" Text="Ausgabe" DefaultDisplay="Show">
//         <RibbonPanelSource ElementID="ID_PanelPlot" Text="Plotten" />
//       </RibbonTabSource>
//     </RibbonTabSources>
//     <Workspaces>                                            (main file: the ribbon tabs each workspace shows)
//       <Workspace Name="Zeichnen und Beschriftung">
//         <WSRibbonTabSourceReference MenuGroup="ACAD" TabId="ID_TabOutput" Show="true" />
//       </Workspace>
//     </Workspaces>
//   </CustSection>
//
// DefaultDisplay is "Show" (AutoCAD adds the tab to workspaces) or "Hide" (the default); Show="false" keeps a tab of the
// workspace hidden. The ribbon (Windows.Ribbon.cs) is built from the files loaded (Customization.MenuGroups.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
    /// <summary>Whether AutoCAD adds a ribbon tab of a menu group to the workspaces.</summary>
    public enum DefaultDisplay { Hide, Show }

    /// <summary>One customization file: its menu group, partial files, ribbon tabs and workspaces.</summary>
    public class CustomizationSection
    {
        /// <summary>Opens the customization file; it must exist.</summary>
        public CustomizationSection(string fileName)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException("Anpassungsdatei nicht gefunden", fileName);
            CUIFileName = Path.GetFullPath(fileName);
            PartialCuiFiles.Section = this;
            Read(XDocument.Load(CUIFileName).Root);
        }

        /// <summary>Opens the customization file, or, where it is missing, makes a new one of the menu group (written by Save).</summary>
        public CustomizationSection(string fileName, string menuGroupName)
        {
            CUIFileName = Path.GetFullPath(fileName);
            PartialCuiFiles.Section = this;
            if (File.Exists(CUIFileName)) Read(XDocument.Load(CUIFileName).Root);
            else { MenuGroup = new MenuGroup(menuGroupName); Workspaces = new WorkspaceCollection(); IsModified = true; }
        }

        public string CUIFileName { get; private set; }
        public MenuGroup MenuGroup { get; private set; }
        public string MenuGroupName => MenuGroup.Name;
        public WorkspaceCollection Workspaces { get; private set; }
        /// <summary>The partial files of a main file, as written (full paths, or relative to this file's folder).</summary>
        public PartialCuiFileCollection PartialCuiFiles { get; } = new PartialCuiFileCollection();
        /// <summary>True once something of the file has changed since it was read or saved.</summary>
        public bool IsModified { get; internal set; }

        public bool Save()
        {
            XElement tabs = new XElement("RibbonTabSources", MenuGroup.RibbonRoot.RibbonTabSources.Select(t =>
                new XElement("RibbonTabSource", new XAttribute("ElementID", t.ElementID), Attr("Name", t.Name), Attr("Text", t.Text),
                    new XAttribute("DefaultDisplay", t.DefaultDisplay),
                    t.Panels.Select(p => new XElement("RibbonPanelSource", new XAttribute("ElementID", p.ElementID), Attr("Text", p.Text))))));
            XElement spaces = new XElement("Workspaces", Workspaces.Select(w => new XElement("Workspace", new XAttribute("Name", w.Name),
                w.WorkspaceRibbonRoot.WorkspaceTabs.Select(r => new XElement("WSRibbonTabSourceReference",
                    new XAttribute("MenuGroup", r.MenuGroup), new XAttribute("TabId", r.TabId), new XAttribute("Show", r.Show ? "true" : "false"))))));
            XElement root = new XElement("CustSection", new XAttribute("MenuGroup", MenuGroup.Name));
            if (PartialCuiFiles.Count > 0) root.Add(new XElement("PartialCuiFiles", PartialCuiFiles.Select(f => new XElement("PartialCuiFile", f))));
            root.Add(tabs, spaces);
            using (System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(CUIFileName, new System.Xml.XmlWriterSettings { Indent = true, Encoding = new System.Text.UTF8Encoding(false) }))
                new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(w);
            IsModified = false;
            return true;
        }

        static XAttribute Attr(string name, string value) { return value == null ? null : new XAttribute(name, value); }

        void Read(XElement root)
        {
            MenuGroup = new MenuGroup((string)root.Attribute("MenuGroup") ?? Path.GetFileNameWithoutExtension(CUIFileName).ToUpperInvariant());
            foreach (XElement f in root.Elements("PartialCuiFiles").Elements("PartialCuiFile")) PartialCuiFiles.Items.Add(f.Value.Trim());
            foreach (XElement t in root.Elements("RibbonTabSources").Elements("RibbonTabSource"))
            {
                RibbonTabSource tab = new RibbonTabSource(MenuGroup.Name, (string)t.Attribute("ElementID"))
                {
                    Name = (string)t.Attribute("Name"), Text = (string)t.Attribute("Text"),
                    DefaultDisplay = string.Equals((string)t.Attribute("DefaultDisplay"), "Show", StringComparison.OrdinalIgnoreCase) ? DefaultDisplay.Show : DefaultDisplay.Hide,
                };
                foreach (XElement p in t.Elements("RibbonPanelSource"))
                    tab.Panels.Add(new RibbonPanelSource((string)p.Attribute("ElementID"), (string)p.Attribute("Text")));
                MenuGroup.RibbonRoot.RibbonTabSources.Items.Add(tab);
            }
            Workspaces = new WorkspaceCollection();
            foreach (XElement w in root.Elements("Workspaces").Elements("Workspace"))
            {
                Workspace ws = new Workspace(this, (string)w.Attribute("Name"));
                foreach (XElement r in w.Elements("WSRibbonTabSourceReference"))
                    ws.WorkspaceRibbonRoot.WorkspaceTabs.Items.Add(new WSRibbonTabSourceReference((string)r.Attribute("MenuGroup"), (string)r.Attribute("TabId"))
                    {
                        Show = !string.Equals((string)r.Attribute("Show"), "false", StringComparison.OrdinalIgnoreCase),
                    });
                Workspaces.Items.Add(ws);
            }
        }
    }

    /// <summary>The stand-in's list behind the collections of a customization file.</summary>
    public abstract class CustomizationCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();
        public int Count => Items.Count;
        public T this[int index] => Items[index];
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The partial files named by a main customization file.</summary>
    public class PartialCuiFileCollection : CustomizationCollection<string>
    {
        internal CustomizationSection Section;
        public bool Contains(string fileName) { return Items.Any(f => string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase)); }
        public void Add(string fileName) { if (!Contains(fileName)) { Items.Add(fileName); Modified(); } }
        public void Remove(string fileName) { if (Items.RemoveAll(f => string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase)) > 0) Modified(); }
        void Modified() { if (Section != null) Section.IsModified = true; }
    }

    public class MenuGroup
    {
        internal MenuGroup(string name) { Name = name; }
        public string Name { get; }
        public RibbonRoot RibbonRoot { get; } = new RibbonRoot();
    }

    public class RibbonRoot
    {
        internal RibbonRoot() { }
        public RibbonTabSourceCollection RibbonTabSources { get; } = new RibbonTabSourceCollection();
    }

    public class RibbonTabSourceCollection : CustomizationCollection<RibbonTabSource> { }

    /// <summary>A ribbon tab of a menu group; on the ribbon its id is "MENUGROUP.ElementID".</summary>
    public class RibbonTabSource
    {
        internal RibbonTabSource(string menuGroup, string elementId) { MenuGroupName = menuGroup; ElementID = elementId; }
        internal string MenuGroupName { get; }
        internal List<RibbonPanelSource> Panels { get; } = new List<RibbonPanelSource>();
        public string ElementID { get; }
        public string Name { get; set; }
        public string Text { get; set; }
        public DefaultDisplay DefaultDisplay { get; set; }
    }

    /// <summary>A panel of a ribbon tab (kept inside its tab in the stand-in's file form).</summary>
    public class RibbonPanelSource
    {
        internal RibbonPanelSource(string elementId, string text) { ElementID = elementId; Text = text; }
        public string ElementID { get; }
        public string Text { get; set; }
    }

    public class WorkspaceCollection : CustomizationCollection<Workspace>
    {
        /// <summary>The index of the workspace of that name (case ignored), -1 where there is none.</summary>
        public int IndexOfWorkspaceName(string name)
        {
            return Items.FindIndex(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Workspace
    {
        internal Workspace(CustomizationSection section, string name) { Name = name; WorkspaceRibbonRoot = new WSRibbonRoot(section); }
        public string Name { get; }
        public WSRibbonRoot WorkspaceRibbonRoot { get; }
    }

    public class WSRibbonRoot
    {
        internal WSRibbonRoot(CustomizationSection section) { WorkspaceTabs = new WorkspaceRibbonTabCollection(section); }
        public WorkspaceRibbonTabCollection WorkspaceTabs { get; }
    }

    /// <summary>The ribbon tabs a workspace shows, in order. Adding or removing one modifies the file.</summary>
    public class WorkspaceRibbonTabCollection : CustomizationCollection<WSRibbonTabSourceReference>
    {
        readonly CustomizationSection _section;
        internal WorkspaceRibbonTabCollection(CustomizationSection section) { _section = section; }
        public void Add(WSRibbonTabSourceReference item) { Items.Add(item); _section.IsModified = true; }
        public bool Remove(WSRibbonTabSourceReference item)
        {
            bool bRemoved = Items.Remove(item);
            if (bRemoved) _section.IsModified = true;
            return bRemoved;
        }
    }

    /// <summary>A workspace's reference to the ribbon tab TabId of a menu group.</summary>
    public class WSRibbonTabSourceReference
    {
        internal WSRibbonTabSourceReference(string menuGroup, string tabId) { MenuGroup = menuGroup; TabId = tabId; }
        public string MenuGroup { get; }
        public string TabId { get; }
        /// <summary>False: the tab belongs to the workspace but is hidden.</summary>
        public bool Show { get; set; } = true;
        public WSRibbonRoot Parent { get; private set; }

        /// <summary>A new reference to the tab, shown.</summary>
        public static WSRibbonTabSourceReference Create(RibbonTabSource tab)
        {
            return new WSRibbonTabSourceReference(tab.MenuGroupName, tab.ElementID);
        }
        public void SetParent(WSRibbonRoot parent) { Parent = parent; }
    }
}
