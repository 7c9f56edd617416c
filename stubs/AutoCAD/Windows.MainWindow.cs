// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Windows): AutoCAD's main window and its status bar.
// The main window keeps its caption; once its handle is asked for, it is a real window where a display is at hand (an empty
// WinForms form with the caption, on a thread of its own with a message loop: AutoCAD's UI thread, on which WinForms
// controls of the plug-in can run through Control.FromHandle(handle).Invoke), else the handle is zero. The form draws no
// text: GDI+ (libgdiplus, pango) must not draw on two threads at once. It takes no input (it is disabled): Mono's modal
// dialogs disable and enable every enabled form, also those of other threads, from their own thread, which races with
// this window's loop. The status bar keeps its panes; it draws nothing.
// When the process ends, AutoCAD quits (Application.QuitWillStart, so that the plug-in closes its windows on this thread),
// then the thread leaves its loop and frees the window: Mono would otherwise abort it in the middle of a message.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using WinForms = System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    public enum WindowState { Normal = 0, Minimized = 1, Maximized = 2 }

    public class Window
    {
        /// <summary>
        /// The caption starts as a fixed text, whereas AutoCAD's own caption names the product and
        /// the active drawing.
        /// </summary>
        string _text = "AutoCAD 2022";
        bool _visible = true, _failed;
        volatile bool _quit;
        Thread _ui;
        WinForms.Form _form;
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
            // With no window (no display, or Handle not yet asked for), this reports Normal and
            // setting it does nothing; AutoCAD reports and changes its window's real state.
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

        // AutoCAD quits: the plug-in closes what it has open on the window's thread, then the thread ends
        void Quit()
        {
            try { ApplicationServices.Application.RaiseQuit(); } catch (Exception) { }
            _quit = true;
            if (_ui != null && _ui != Thread.CurrentThread) _ui.Join(3000);
            _form = null;
        }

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

        // whether the calling thread's message queue of Mono's X11 driver holds messages (always, where there is no such driver)
        static Func<bool> PendingMessages()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            Type x11 = typeof(WinForms.Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object driver = x11?.GetField("Instance", flags)?.GetValue(null);
            object queue = driver == null ? null : x11.GetMethod("ThreadQueue", flags)?.Invoke(driver, new object[] { Thread.CurrentThread });
            PropertyInfo count = queue?.GetType().GetProperty("Count", flags | BindingFlags.Public);
            if (count == null) return () => true;
            return () => (int)count.GetValue(queue) > 0;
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
                        f = new WinForms.Form { Text = _text, Width = 800, Height = 500, ShowInTaskbar = true, Enabled = false };
                        // closing AutoCAD's main window would end AutoCAD: the host ends it
                        f.FormClosing += (s, e) => { if (e.CloseReason == WinForms.CloseReason.UserClosing) e.Cancel = true; };
                        IntPtr h = f.Handle;
                        _form = f;
                        if (_visible) f.Show();
                    }
                    catch (Exception)
                    {
                        _failed = true; _form = null;
                    }
                    ready.Set();
                    if (_form == null) return;
                    // the message loop (Application.ExitThread does not end the right one under Mono where several threads have one);
                    // it reads the X connection only where this thread has messages (an Invoke, events of its window): else it
                    // takes the GraphicsExpose that a dialog of another thread waits for after scrolling (ScrollWindow), which hangs
                    Func<bool> pending = PendingMessages();
                    while (!_quit)
                    {
                        if (pending()) WinForms.Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    try { f.Dispose(); } catch (Exception) { }
                })
                { IsBackground = true, Name = "AutoCAD main window" };
                ui.SetApartmentState(ApartmentState.STA);
                _ui = ui;
                ui.Start();
                ready.WaitOne();
                if (_form != null) AppDomain.CurrentDomain.ProcessExit += (s, e) => Quit();
            }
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

    /// <summary>The application's status bar: its panes (shown in AutoCAD once Update is called; the stand-in keeps them).</summary>
    public class StatusBar
    {
        readonly Window _window;
        internal StatusBar(Window window) { _window = window; }
        public PaneCollection Panes { get; } = new PaneCollection();
        public void Update() { }
    }
}
