using System;
using Autodesk.AutoCAD.Windows;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace braraVia.AutoCAD.StatusBar
{
  /// <summary>Die Statusleiste des AutoCAD-Hauptfensters</summary>
  public static class AppStatusBar
  {
    /// <summary>Ein Textfeld von StadtCAD in der Statusleiste</summary>
    public static class StatusText
    {
      /// <summary>
      /// One pane is kept across calls, so this class shows at most one field in the bar.
      /// </summary>
      private static Pane _oPane;

      /// <summary>Zeigt den Text in der Statusleiste; ein leerer Text entfernt das Feld</summary>
      public static void Show(string strText)
      {
        PaneCollection oPanes = AcApp.StatusBar.Panes;
        if (string.IsNullOrEmpty(strText))
        {
          // The pane is removed only if it is still in the collection.
          if (_oPane != null && oPanes.Contains(_oPane)) oPanes.Remove(_oPane);
          _oPane = null;
        }
        else
        {
          if (_oPane == null)
            _oPane = new Pane { Style = PaneStyles.Normal | PaneStyles.Stretch };
          _oPane.Text = strText;
          _oPane.ToolTipText = strText;
          _oPane.Visible = true;
          // The pane is added only once; later calls just change its text.
          if (!oPanes.Contains(_oPane)) oPanes.Add(_oPane);
        }
        AcApp.StatusBar.Update();
      }
    }
  }
}
