using System;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Ein Kontextmenü mit den Schlüsselwörtern einer Eingabeaufforderung an der Stelle des Mauszeigers: Das gewählte
  /// Schlüsselwort geht an die Befehlszeile, als hätte der Benutzer es eingegeben. Es gibt eines zur Zeit, das aktuelle.
  /// </summary>
  /// <remarks>
  /// Das Menü lebt in einem eigenen Thread mit Nachrichtenschleife, damit es bedienbar ist, während die Befehlszeile
  /// auf eine Eingabe wartet. Es bleibt für alle Aufrufe dasselbe Menü (neue Einträge, ein Fenster), so wird kein
  /// Fenster zerstört, während andere Threads noch Nachrichten dafür bekommen.
  /// </remarks>
  public static class KeywordContextMenu
  {
    private static ContextMenuStrip _oMenu;
    private static volatile bool _bVisible;
    private static readonly object _oLock = new object();

    /// <summary>Ist das aktuelle Kontextmenü zu sehen?</summary>
    public static bool IsCurrentVisible
    {
      get { return _bVisible; }
    }

    /// <summary>Zeigt die Schlüsselwörter als Kontextmenü am Mauszeiger; ein offenes schließt vorher</summary>
    /// <param name="arrKeywords">Die Schlüsselwörter, in ihrer Reihenfolge</param>
    public static void ShowCurrent(string[] arrKeywords)
    {
      CloseCurrent();
      if (arrKeywords == null || arrKeywords.Length == 0) return;

      Document oDoc = Docs.CurrentDoc;
      string[] arrItems = (string[])arrKeywords.Clone();
      OnMenu(oMenu =>
      {
        oMenu.Items.Clear();
        foreach (string strKeyword in arrItems)
        {
          ToolStripItem oItem = oMenu.Items.Add(strKeyword);
          oItem.Click += (s, e) => SendKeyword(oDoc, strKeyword);
        }
        oMenu.Show(Cursor.Position);
        _bVisible = oMenu.Visible;
      });
    }

    /// <summary>Schließt das aktuelle Kontextmenü, wenn eines offen ist</summary>
    public static void CloseCurrent()
    {
      if (_oMenu == null) return;
      OnMenu(oMenu =>
      {
        if (oMenu.Visible) oMenu.Close(ToolStripDropDownCloseReason.CloseCalled);
        _bVisible = false;
      });
    }

    // führt die Aktion im Thread des Menüs aus und wartet darauf; das Menü entsteht beim ersten Mal
    private static void OnMenu(Action<ContextMenuStrip> oAction)
    {
      ContextMenuStrip oMenu = GetMenu();
      if (oMenu == null) return;
      try
      {
        oMenu.Invoke((MethodInvoker)(() => oAction(oMenu)));
      }
      catch (InvalidOperationException) { }
    }

    private static ContextMenuStrip GetMenu()
    {
      lock (_oLock)
      {
        if (_oMenu != null) return _oMenu;
        ManualResetEvent oReady = new ManualResetEvent(false);
        Thread oThread = new Thread(() =>
        {
          ContextMenuStrip oMenu = null;
          try
          {
            oMenu = new ContextMenuStrip();
            oMenu.Opened += (s, e) => _bVisible = true;
            oMenu.Closed += (s, e) => _bVisible = false;
            IntPtr hWnd = oMenu.Handle;
            _oMenu = oMenu;
          }
          catch (Exception)
          {
            _oMenu = null;
          }
          oReady.Set();
          if (_oMenu != null)
            System.Windows.Forms.Application.Run();
        })
        { IsBackground = true, Name = "StadtCAD Kontextmenü" };
        oThread.SetApartmentState(ApartmentState.STA);
        oThread.Start();
        oReady.WaitOne();
        return _oMenu;
      }
    }

    // das Schlüsselwort geht an die Befehlszeile, abgeschlossen wie mit der Eingabetaste
    private static void SendKeyword(Document oDoc, string strKeyword)
    {
      if (string.IsNullOrEmpty(strKeyword)) return;
      Document oTarget = oDoc ?? Docs.CurrentDoc;
      if (oTarget != null)
        oTarget.SendStringToExecute(strKeyword + "\n", true, false, true);
    }
  }
}
