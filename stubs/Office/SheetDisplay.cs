// Stand-in helper shared by the Excel and Calc stand-ins (linked into both): the window of a visible workbook or document,
// which shows (prints) its sheets again once the caller's message loop runs, or when the process ends.
using System;
using System.Threading;
using WinForms = System.Windows.Forms;

internal sealed class SheetDisplay
{
    readonly Func<bool> _visible;
    readonly Action _print;
    bool _pending;
    WinForms.Control _window;
    Thread _windowThread;

    public SheetDisplay(Func<bool> visible, Action print) { _visible = visible; _print = print; }

    /// <summary>The document changed: it shows again on the next run of the loop</summary>
    public void Changed()
    {
        if (!_visible() || _pending) return;
        _pending = true;
        try
        {
            // the window belongs to the thread that changes the document (the caller's UI thread)
            if (_window == null || _windowThread != Thread.CurrentThread)
            {
                if (_window == null) AppDomain.CurrentDomain.ProcessExit += (s, e) => Paint();      // unless the loop runs before
                _window = new WinForms.Control();
                IntPtr h = _window.Handle;
                _windowThread = Thread.CurrentThread;
            }
            _window.BeginInvoke((Action)Paint);
        }
        catch (Exception)
        {
            // no window here (no display): it shows when the process ends
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Paint();
        }
    }

    void Paint()
    {
        if (!_pending) return;
        _pending = false;
        if (!_visible()) return;
        _print();
        Console.Out.Flush();
    }
}
