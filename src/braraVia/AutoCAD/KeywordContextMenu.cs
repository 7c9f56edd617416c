using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Ein Kontextmenü mit den Schlüsselwörtern einer Eingabeaufforderung an der Stelle des Mauszeigers: Das gewählte
  /// Schlüsselwort geht an die Befehlszeile, als hätte der Benutzer es eingegeben. Es gibt eines zur Zeit, das aktuelle.
  /// </summary>
  /// <remarks>
  /// Das Menü läuft im Thread des AutoCAD-Hauptfensters (dessen Nachrichtenschleife es bedienbar hält, auch während die
  /// Befehlszeile auf eine Eingabe wartet); gehört das Hauptfenster nicht zu WinForms, im aufrufenden Thread. Ein
  /// geschlossenes Menü wird freigegeben; endet AutoCAD, schließt das offene.
  /// </remarks>
  public static class KeywordContextMenu
  {
    /// <summary>
    /// The current menu. Apart from the null check in CloseCurrent, it is only touched on the UI
    /// thread.
    /// </summary>
    private static KeywordMenu _oMenu;
    /// <summary>
    /// Volatile because IsCurrentVisible can be read from threads other than the UI thread.
    /// </summary>
    private static volatile bool _bVisible;
    private static bool _bQuitHandler;

    /// <summary>Ist das aktuelle Kontextmenü zu sehen?</summary>
    public static bool IsCurrentVisible
    {
      get { return _bVisible; }
    }

    /// <summary>Zeigt die Schlüsselwörter als Kontextmenü am Mauszeiger; ein offenes schließt vorher</summary>
    /// <param name="arrKeywords">Die Schlüsselwörter, in ihrer Reihenfolge</param>
    public static void ShowCurrent(string[] arrKeywords)
    {
      // Closing first keeps at most one menu alive.
      CloseCurrent();
      if (arrKeywords == null || arrKeywords.Length == 0) return;
      // The quit handler is registered once, so it does not pile up over repeated calls.
      if (!_bQuitHandler)
      {
        _bQuitHandler = true;
        Autodesk.AutoCAD.ApplicationServices.Application.QuitWillStart += (s, e) => CloseCurrent();
      }

      // Captured now, so a choice made later still goes to the document that showed the prompt.
      Document oDoc = Docs.CurrentDoc;
      // A copy, so changes the caller makes to the array afterwards do not alter the items.
      string[] arrItems = (string[])arrKeywords.Clone();
      OnUiThread(() =>
      {
        KeywordMenu oMenu = new KeywordMenu();
        foreach (string strKeyword in arrItems)
        {
          ToolStripItem oItem = oMenu.Items.Add(strKeyword);
          oItem.Click += (s, e) => SendKeyword(oDoc, strKeyword);
        }
        // Only the current menu updates the state; late events of a replaced menu are ignored.
        oMenu.Opened += (s, e) => { if (_oMenu == oMenu) _bVisible = true; };
        // geschlossen (gewählt, daneben geklickt, CloseCurrent): freigeben, sobald das Schließen durch ist
        oMenu.Closed += (s, e) =>
        {
          if (_oMenu == oMenu) { _oMenu = null; _bVisible = false; }
          // Disposal is deferred through BeginInvoke, so the menu is not disposed while its own
          // Closed event is still running.
          if (e.CloseReason != ToolStripDropDownCloseReason.CloseCalled)
            oMenu.BeginInvoke((MethodInvoker)(() => { if (!oMenu.IsDisposed) oMenu.Dispose(); }));
        };
        _oMenu = oMenu;
        oMenu.Show(Cursor.Position);
        // Read back from Visible, because Show may not actually display the menu.
        _bVisible = oMenu.Visible;
      });
    }

    /// <summary>Schließt das aktuelle Kontextmenü, wenn eines offen ist</summary>
    public static void CloseCurrent()
    {
      // Nothing open means no thread switch.
      if (_oMenu == null) return;
      OnUiThread(() =>
      {
        KeywordMenu oMenu = _oMenu;
        _oMenu = null;
        _bVisible = false;
        if (oMenu != null && !oMenu.IsDisposed)
        {
          // ein gezeigtes schließt wie mit Esc, das gibt auch die Tastatur frei (Closed gibt es dann frei)
          if (oMenu.Visible) oMenu.CloseAsByEscape();
          else oMenu.Dispose();
        }
      });
    }

    // das Menü, das sich auch wie mit Esc schließen lässt
    private sealed class KeywordMenu : ContextMenuStrip
    {
      public void CloseAsByEscape()
      {
        // Esc closes the menu as the keyboard would. Close is used only when Esc is not handled.
        if (!ProcessDialogKey(Keys.Escape)) Close(ToolStripDropDownCloseReason.CloseCalled);
      }
    }

    // führt die Aktion im Thread des AutoCAD-Hauptfensters aus und wartet auf sie
    private static void OnUiThread(MethodInvoker oAction)
    {
      Control oMain = null;
      try
      {
        // If the main window cannot be found, the action runs on the calling thread.
        IntPtr hMain = AcadApp.AcadIntPtr;
        if (hMain != IntPtr.Zero) oMain = Control.FromHandle(hMain);
      }
      catch (Exception) { oMain = null; }
      try
      {
        // Invoke blocks until the action has finished, so callers see the updated state on return.
        if (oMain != null && oMain.InvokeRequired) oMain.Invoke(oAction);
        else oAction();
      }
      catch (Exception)
      {
        // ohne Bildschirm kein Menü
        _bVisible = false;
      }
    }

    // das Schlüsselwort geht an die Befehlszeile, abgeschlossen wie mit der Eingabetaste
    private static void SendKeyword(Document oDoc, string strKeyword)
    {
      // An empty keyword would send only an Enter, so nothing is sent.
      if (string.IsNullOrEmpty(strKeyword)) return;
      Document oTarget = oDoc ?? Docs.CurrentDoc;
      // The trailing newline ends the input like Enter. The target document is activated and the
      // keyword echoed.
      if (oTarget != null)
        oTarget.SendStringToExecute(strKeyword + "\n", true, false, true);
    }
  }
}
