// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Windows): AutoCAD's main window and its status bar.
// The main window keeps its caption; once its handle is asked for, it is a real window (a WinForms form on a thread of its
// own, with the caption and the status bar's panes) where a display is at hand, else the handle is zero.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WinForms = System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    public enum WindowState { Normal = 0, Minimized = 1, Maximized = 2 }

    public class Window
    {
        string _text = "AutoCAD 2022";
        bool _visible = true, _failed;
        WinForms.Form _form;
        WinForms.StatusStrip _strip;
        readonly object _lock = new object();

        internal Window() { StatusBar = new StatusBar(this); }
        internal StatusBar StatusBar { get; }

        /// <summary>The caption of the main window.</summary>
        public string Text
        {
            get { return _text; }
            set { _text = value ?? ""; OnForm(f => f.Text = _text); }
        }

        /// <summary>The window's handle (HWND); zero where no window can be opened (no display).</summary>
        public IntPtr Handle
        {
            get
            {
                EnsureForm();
                IntPtr h = IntPtr.Zero;
                OnForm(f => h = f.Handle);
                return h;
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; OnForm(f => f.Visible = value); }
        }

        public WindowState WindowState
        {
            get
            {
                WindowState s = WindowState.Normal;
                OnForm(f => s = f.WindowState == WinForms.FormWindowState.Minimized ? WindowState.Minimized : f.WindowState == WinForms.FormWindowState.Maximized ? WindowState.Maximized : WindowState.Normal);
                return s;
            }
            set { OnForm(f => f.WindowState = value == WindowState.Minimized ? WinForms.FormWindowState.Minimized : value == WindowState.Maximized ? WinForms.FormWindowState.Maximized : WinForms.FormWindowState.Normal); }
        }

        /// <summary>Gives the main window the keyboard focus (it comes to the front).</summary>
        public void Focus() { OnForm(f => { f.Activate(); f.Focus(); }); }

        // runs the action on the window's thread, if the window is open
        void OnForm(Action<WinForms.Form> action)
        {
            WinForms.Form f = _form;
            if (f == null || f.IsDisposed) return;
            try
            {
                if (f.InvokeRequired) f.Invoke((Action)(() => action(f)));
                else action(f);
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        void EnsureForm()
        {
            lock (_lock)
            {
                if (_form != null || _failed) return;
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread ui = new Thread(() =>
                {
                    WinForms.Form f = null;
                    try
                    {
                        f = new WinForms.Form { Text = _text, Width = 800, Height = 500, ShowInTaskbar = true };
                        _strip = new WinForms.StatusStrip();
                        f.Controls.Add(_strip);
                        // closing AutoCAD's main window would end AutoCAD: the host ends it
                        f.FormClosing += (s, e) => { if (e.CloseReason == WinForms.CloseReason.UserClosing) e.Cancel = true; };
                        IntPtr h = f.Handle;
                        _form = f;
                        ShowPanes();
                        if (_visible) f.Show();
                    }
                    catch (Exception)
                    {
                        _failed = true; _form = null;
                    }
                    ready.Set();
                    if (_form != null) WinForms.Application.Run();
                })
                { IsBackground = true, Name = "AutoCAD main window" };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                ready.WaitOne();
            }
        }

        // the status bar's panes as labels of the window's status strip
        internal void ShowPanes()
        {
            OnForm(f =>
            {
                _strip.Items.Clear();
                foreach (Pane p in StatusBar.Panes.Cast<Pane>().Where(p => p.Visible))
                    _strip.Items.Add(new WinForms.ToolStripStatusLabel(p.Text) { ToolTipText = p.ToolTipText, Enabled = p.Enabled });
            });
        }
    }

    [Flags]
    public enum PaneStyles { Normal = 1, NoBorders = 2, PopOut = 4, Command = 8, Stretch = 16 }

    /// <summary>A field of the status bar.</summary>
    public class Pane
    {
        public Pane() { }
        public string Text { get; set; } = "";
        public string ToolTipText { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public PaneStyles Style { get; set; } = PaneStyles.Normal;
        public int MinimumWidth { get; set; }
        public int MaximumWidth { get; set; }
    }

    public class PaneCollection : IEnumerable
    {
        readonly List<Pane> _panes = new List<Pane>();
        internal PaneCollection() { }
        public int Count => _panes.Count;
        public Pane this[int index] => _panes[index];
        public int Add(Pane value) { _panes.Add(value); return _panes.Count - 1; }
        public void Insert(int index, Pane value) { _panes.Insert(index, value); }
        public void Remove(Pane value) { _panes.Remove(value); }
        public void RemoveAt(int index) { _panes.RemoveAt(index); }
        public void Clear() { _panes.Clear(); }
        public bool Contains(Pane value) { return _panes.Contains(value); }
        public int IndexOf(Pane value) { return _panes.IndexOf(value); }
        public IEnumerator GetEnumerator() { return _panes.ToList().GetEnumerator(); }
    }

    /// <summary>The application's status bar: its panes show once Update is called.</summary>
    public class StatusBar
    {
        readonly Window _window;
        internal StatusBar(Window window) { _window = window; }
        public PaneCollection Panes { get; } = new PaneCollection();
        public void Update() { _window.ShowPanes(); }
    }
}
