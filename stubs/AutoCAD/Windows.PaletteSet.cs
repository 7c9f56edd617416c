// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Windows): the palette set, a tool window holding palettes (controls of the
// plug-in). Here it is a plain Form whose tabs are the palettes, shown on the thread that makes it visible. Its settings
// (style, docking, roll-up, focus) are kept; it docks nowhere. Load is raised when it is first shown, Save when it is closed;
// F1 raises Help; a palette activated (Activate or a tab clicked) raises PaletteActivated. The close button hides it.
using System;
using System.Collections.Generic;
using System.Drawing;
using WinForms = System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, NameEditable = 16, Snappable = 32, ShowTabForSingle = 64,
        UsePaletteNameAsTitleForSingle = 128, SingleRowDock = 512, SingleColDock = 4096, NoTitleBar = 32768, PauseAutoRollupForChildModalDialog = 65536
    }

    public enum PaletteSetTitleBarLocation { Left = 0, Right = 1 }

    [Flags]
    public enum DockSides { None = 0, Left = 4096, Right = 8192, Top = 16384, Bottom = 32768 }

    /// <summary>One palette of a palette set: a tab holding the plug-in's control.</summary>
    public class Palette
    {
        readonly WinForms.TabPage _page;
        internal Palette(PaletteSet set, string name, WinForms.Control control)
        {
            PaletteSet = set;
            _page = new WinForms.TabPage(name);
            control.Dock = WinForms.DockStyle.Fill;
            _page.Controls.Add(control);
        }
        internal WinForms.TabPage Page => _page;
        public string Name { get { return _page.Text; } set { _page.Text = value ?? ""; } }
        public PaletteSet PaletteSet { get; }
    }

    public class PalettePersistEventArgs : EventArgs
    {
        /// <summary>Where AutoCAD keeps the palette set's settings (the stand-in keeps none).</summary>
        public object ConfigurationSection => null;
    }
    public delegate void PalettePersistEventHandler(object sender, PalettePersistEventArgs e);

    public class PaletteSetHelpEventArgs : EventArgs { }
    public delegate void PaletteSetHelpEventHandler(object sender, PaletteSetHelpEventArgs e);

    public class PaletteActivatedEventArgs : EventArgs
    {
        public PaletteActivatedEventArgs(Palette activated, Palette deactivated) { Activated = activated; Deactivated = deactivated; }
        public Palette Activated { get; }
        public Palette Deactivated { get; }
    }
    public delegate void PaletteActivatedEventHandler(object sender, PaletteActivatedEventArgs e);

    public class PaletteSet : IDisposable
    {
        readonly PaletteSetForm _form;
        readonly List<Palette> _palettes = new List<Palette>();
        Palette _active;
        bool _loaded, _quiet;
        string _name;

        public PaletteSet(string name) : this(name, null, Guid.Empty) { }
        public PaletteSet(string name, Guid toolId) : this(name, null, toolId) { }
        public PaletteSet(string name, string cmd, Guid toolId)
        {
            _name = name ?? "";
            Id = toolId;
            _form = new PaletteSetForm(this) { Text = _name };
        }

        public event PalettePersistEventHandler Load;
        public event PalettePersistEventHandler Save;
        public event PaletteSetHelpEventHandler Help;
        public event PaletteActivatedEventHandler PaletteActivated;

        public Guid Id { get; }
        public string Name { get { return _name; } set { _name = value ?? ""; _form.Text = _name; } }
        public Icon Icon { get { return _form.Icon; } set { if (value != null) _form.Icon = value; } }
        public PaletteSetStyles Style { get; set; }
        public PaletteSetTitleBarLocation TitleBarLocation { get; set; }
        public DockSides Dock { get; set; }
        public DockSides DockEnabled { get; set; }
        public bool AutoRollUp { get; set; }
        public bool KeepFocus { get; set; }
        public bool RolledUp { get; set; }
        public Size MinimumSize { get { return _form.MinimumSize; } set { _form.MinimumSize = value; } }
        public Point Location { get { return _form.Location; } set { _form.Location = value; } }
        public Size Size { get { return _form.Size; } set { _form.Size = value; } }

        /// <summary>Shown or hidden; the first time it is shown, Load is raised.</summary>
        public bool Visible
        {
            get { return !_form.IsDisposed && _form.Visible; }
            set
            {
                if (_form.IsDisposed) return;
                if (value && !_loaded)
                {
                    _loaded = true;
                    Load?.Invoke(this, new PalettePersistEventArgs());
                }
                if (value) _form.Show(); else _form.Hide();
            }
        }

        public int Count => _palettes.Count;
        public Palette this[int index] => _palettes[index];

        /// <summary>Adds the control as a palette (a tab) of the set.</summary>
        public Palette Add(string name, WinForms.Control control)
        {
            Palette p = new Palette(this, name, control);
            _palettes.Add(p);
            Quietly(() => _form.Tabs.TabPages.Add(p.Page));
            return p;
        }

        /// <summary>Takes the palette out of the set; its control stays the plug-in's.</summary>
        public void Remove(int index)
        {
            Palette p = _palettes[index];
            _palettes.RemoveAt(index);
            Quietly(() => _form.Tabs.TabPages.Remove(p.Page));
            p.Page.Controls.Clear();
            p.Page.Dispose();
            if (_active == p) _active = null;
        }

        /// <summary>Brings the palette to the front and raises PaletteActivated.</summary>
        public void Activate(int index)
        {
            if (index < 0 || index >= _palettes.Count) return;
            Quietly(() => _form.Tabs.SelectedIndex = index);
            Activated(_palettes[index]);
        }

        /// <summary>Closes the palette set: it is hidden and Save is raised.</summary>
        public void Close()
        {
            if (_form.IsDisposed) return;
            _form.Hide();
            Save?.Invoke(this, new PalettePersistEventArgs());
        }

        public void Dispose()
        {
            if (!_form.IsDisposed) _form.Dispose();
        }

        // a tab clicked
        internal void TabSelected(int index)
        {
            if (!_quiet && index >= 0 && index < _palettes.Count) Activated(_palettes[index]);
        }

        internal void HelpRequested() { Help?.Invoke(this, new PaletteSetHelpEventArgs()); }

        void Activated(Palette p)
        {
            Palette old = _active;
            _active = p;
            PaletteActivated?.Invoke(this, new PaletteActivatedEventArgs(p, old));
        }

        void Quietly(Action action)
        {
            bool old = _quiet;
            _quiet = true;
            try { action(); }
            finally { _quiet = old; }
        }
    }

    /// <summary>The window of a palette set: a tool window with a tab for each palette.</summary>
    public class PaletteSetForm : WinForms.Form
    {
        readonly PaletteSet _set;
        internal readonly WinForms.TabControl Tabs = new WinForms.TabControl { Dock = WinForms.DockStyle.Fill };

        internal PaletteSetForm(PaletteSet set)
        {
            _set = set;
            FormBorderStyle = WinForms.FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = WinForms.FormStartPosition.Manual;
            Location = new Point(20, 20);
            Size = new Size(440, 320);
            KeyPreview = true;
            Controls.Add(Tabs);
            Tabs.SelectedIndexChanged += (s, e) => _set.TabSelected(Tabs.SelectedIndex);
        }

        /// <summary>The palette set this window shows.</summary>
        public PaletteSet PaletteSet => _set;

        protected override void OnKeyDown(WinForms.KeyEventArgs e)
        {
            if (e.KeyCode == WinForms.Keys.F1) { _set.HelpRequested(); e.Handled = true; }
            base.OnKeyDown(e);
        }

        // the close button hides the palette set; AutoCAD keeps it
        protected override void OnFormClosing(WinForms.FormClosingEventArgs e)
        {
            if (e.CloseReason == WinForms.CloseReason.UserClosing) { e.Cancel = true; Hide(); }
            base.OnFormClosing(e);
        }
    }
}
