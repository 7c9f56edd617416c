/*
 * Manages one AutoCAD palette set with an overview tab and a details tab, both showing the
 * statistic of a drawing. Statistics are kept per Document in a shared Hashtable. They are created
 * on demand by Show or by document activation, and dropped when a drawing begins to close or QUIT
 * runs. Show builds the palette on first use and wires the palette, document-manager and
 * per-document events. Close unwires the palette events and discards the palette, the tabs and the
 * table. Tab choice, sort order and the automatic flag are read from and written to the ScAnalysis
 * subkey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;

using braraVia.AutoCAD;
using braraVia.Analyse;
using braraVia.Common;
using braraVia.Properties;
using braraVia.StadtCAD;

using Version = braraVia.Properties.Version;
using Convert = System.Convert;


namespace braraVia.Forms
{
  public static class StatisticPalette
  {
    /// <summary>
    /// Index of the tab to activate: 0 for Übersicht and 1 for Details, matching the order in which
    /// Show adds them.
    /// </summary>
    private static int _CurrentId = 0;
    private static PaletteSet _Palette = null;
    private static Palette _Current = null;

    private static Document _ActiveDocument;

    /// <summary>
    /// Fixed identifier passed to the PaletteSet constructor, so the same palette set is recognised
    /// each time it is created.
    /// </summary>
    private static Guid oGuid = new Guid("B0847D5A-E9F5-4812-A99B-9008D05C30CF");
    private static StatisticOverview _OverView = null;
    private static StatisticDetails _Details = null;
    private static bool _Init = false;
    private static Hashtable _Statistics = null;
    private static braraVia.Analyse.Statistic _CurrentStatistic = null;
    /// <summary>
    /// A single cached delegate, so the -= and += calls in GetOrCreateStatistic refer to the same
    /// handler.
    /// </summary>
    private static CommandEventHandler _OnQuitCommand = new CommandEventHandler(OnQuitCommand);

    public static bool Automatic
    {
      set
      {
        AutomaticSet(value);
      }

      get
      {
        return (_Automatic == 1);
      }
    }

    /// <summary>
    /// Initialised once from the stored value. AutomaticSet keeps this cache and the stored value
    /// in step, and the Automatic getter reads only the cache.
    /// </summary>
    private static int _Automatic = AutomaticGet();

    public static int AutomaticGet()
    {
      int ret = 0;
      object oVal = braraVia.StadtCAD.ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticAnalyseAutomatic");
      // Only a stored int counts; a missing value or a value of another type gives 0, meaning
      // automatic is off.
      if (oVal != null && oVal.GetType() == typeof(int))
        ret = Convert.ToInt32(oVal);

      return ret;
    }

    public static int AutomaticSet(bool doRead)
    {
      int _Read = (doRead ? 1 : 0);
      braraVia.StadtCAD.ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticAnalyseAutomatic", _Read);
      _Automatic = _Read;
      return _Read;
    }

    ///<summary>Prüfen ob Statistik angezeigt wird (sie muss nicht sichtbar sein)</summary>
    ///<remarks>Ist Statistik nicht aktiv, dann keine Statistikanzeige (Palette)!</remarks>
    public static bool Active
    {
      get
      {
        return (_Statistics != null);
      }
    }

    public static Statistic CurrentStatistic
    {
      get { return _CurrentStatistic; }
    }

    public static int DetailsLastSort
    {
      get
      {
        object oValue;
        int sort = 0;
        bool ascending = true;
        oValue = braraVia.StadtCAD.ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastSort");
        if (oValue != null && oValue.GetType() == typeof(int)) sort = Convert.ToInt32(oValue);

        oValue = braraVia.StadtCAD.ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastOrder");
        if (oValue != null && oValue.GetType() == typeof(int)) ascending = Convert.ToInt32(oValue) != 0;

        // Packs the column and the direction into one signed number. A stored sort of 3 with order
        // 0 gives -3; with order 1 or no stored order it gives 3.
        return ascending ? sort : sort * -1;
      }
    }

    public static bool KeepFocus
    {
      set
      {
        if (_Palette != null && _Palette.KeepFocus != value)
        {
          _Palette.KeepFocus = value;
          // The palette is hidden and shown again after the change, the same step that SetPos,
          // Resize and Redraw take after altering the palette.
          _Palette.Visible = false;
          _Palette.Visible = true;
        }
      }

      get
      {
        return (_Palette != null) && _Palette.KeepFocus;
      }
    }

    public static bool Visible
    {
      get
      {
        return (_Palette != null) && _Palette.Visible;
      }
      set
      {
        if (_Palette != null)
          _Palette.Visible = value;
      }
    }

    public static void ChangeLayer(string strLayer)
    {
      if (_Details != null)
        _Details.ChangeLayer(strLayer);
    }

    ///<summary>Statistikanzeige (Palette) entfernen</summary>
    ///<remarks>ProdukeDaten auferäumen</remarks>
    public static void Close()
    {
      if (_Palette != null)
      {
        _Palette.Visible = false;

        // Removing a newly created delegate works because delegates to the same static method
        // compare equal.
        _Palette.Load -= new PalettePersistEventHandler(OnLoad);
        _Palette.Save -= new PalettePersistEventHandler(OnSave);
        _Palette.Help -= new PaletteSetHelpEventHandler(OnHelp);
        _Palette.PaletteActivated -= new PaletteActivatedEventHandler(OnTabActivated);
        Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.DocumentActivated -= new DocumentCollectionEventHandler(OnDocActivated);

        if (_Current != null) _Current = null;

        // Tabs are removed from the last index down, so the remaining indices stay valid during
        // the loop.
        for (int i = _Palette.Count - 1; i >= 0; i--)
          _Palette.Remove(i);

        _Palette.Close();
        _Palette.Dispose();
      }

      if (_OverView != null) _OverView.Dispose();
      if (_Details != null) _Details.Dispose();

      _OverView = null;
      _Details = null;

      _Palette = null;

      // With the table gone, Active reports false and the next Show starts a fresh table.
      _Statistics = null;
    }

    private static Statistic GetOrCreateStatistic(Document oDoc)
    {
      if (oDoc == null) oDoc = braraVia.AutoCAD.Docs.CurrentDoc;

      if (_Statistics == null)
        _Statistics = new Hashtable();

      Statistic oStat;
      if (Has(oDoc))
      {
        oStat = _Statistics[oDoc] as Statistic;
      }
      else
      {
        oStat = new Statistic(oDoc);
        _Statistics.Add(oDoc, oStat);
        oDoc.BeginDocumentClose -= new DocumentBeginCloseEventHandler(OnDocClose);    // von einer früheren Anzeige noch da
        oDoc.CommandWillStart -= _OnQuitCommand;
        // Unsubscribing first keeps each handler subscribed only once per document, however often
        // a statistic is created for it.
        oDoc.BeginDocumentClose += new DocumentBeginCloseEventHandler(OnDocClose);
        oDoc.CommandWillStart += _OnQuitCommand;
      }

      return oStat;
    }

    ///<summary>Prüfen ob für die angegebene Datei eine Statistik geführt wird</summary>
    ///<param name="oDoc">Zeichnung deren Statistik angezeigt werden soll</param>
    public static bool Has(Document oDoc)
    {
      if (oDoc == null) oDoc = braraVia.AutoCAD.Docs.CurrentDoc;
      return (_Statistics != null) && _Statistics.Count> 0 && _Statistics.ContainsKey(oDoc);
    }

    ///<summary>Position der Statistikanzeige (Palette) ermitteln</summary>
    public static System.Drawing.Point GetPos()
    {
      return _Palette != null ? _Palette.Location : System.Drawing.Point.Empty;
    }

    ///<summary>Statistikanzeige (Palette) positionieren</summary>
    public static void SetPos(int x, int y)
    {
      if (_Palette != null)
      {
        _Palette.Location = new Point(x, y);
        _Palette.Visible = false;
        _Palette.Visible = true;
      }
    }

    ///<summary>Statistikanzeige (Palette) vergrößern, verkleinern</summary>
    public static void Resize(int nWidth, int nHeight)
    {
      if (_Palette != null)
      {
        _Palette.Size = new Size(nWidth, nHeight);
        _Palette.Visible = false;
        _Palette.Visible = true;
      }
    }

    /// <summary>
    /// Assumes both tab controls exist whenever a current statistic is set. Show creates them
    /// before its first Rebuild call.
    /// </summary>
    public static void Rebuild(bool doRecalculate)
    {
      if (_CurrentStatistic != null)
      {
        if (doRecalculate)
          _CurrentStatistic.Recalculate();
        _OverView.Rebuild();
        _Details.Rebuild();
      }
    }

    public static void Redraw()
    {
      if (_Palette != null)
      {
        // Docking is switched off in both settings, and auto roll-up is turned off only once the
        // palette reports that it is undocked.
        _Palette.Dock = DockSides.None;
        _Palette.DockEnabled = DockSides.None;
        if (_Palette.Dock == DockSides.None)
          _Palette.AutoRollUp = false;

        _Palette.Visible = false;
        _Palette.Visible = true;
      }
    }

    ///<summary>Statistikanzeige (Palette) anzeigen</summary>
    ///<param name="oDoc">Zeichnung deren Statistik angezeigt werden soll</param>
    public static void Show(Document oDoc)
    {
      // The settings dialog is reached only when the drawing has no statistic yet, the palette is
      // not visible and ScStatistic is initialised. In that case its result decides whether
      // anything is shown.
      if (Has(oDoc) || (_Palette != null && _Palette.Visible) || !ScStatistic.IsInit || StatisticSettings.Show())
      {
        _CurrentStatistic = GetOrCreateStatistic(oDoc);
        if (_Palette == null)
        {
          // While _Init is false, OnTabActivated stores no tab change, so building the palette and
          // activating the stored tab cannot overwrite the saved tab index.
          _Init = false;

          object oValue = braraVia.StadtCAD.ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastTab");
          if (oValue != null && oValue.GetType() == typeof(int)) _CurrentId = Convert.ToInt32(oValue);

          _Palette = new PaletteSet(Version.Name + "-Statistik", "ScStatistic", oGuid);

          // Load / Save der Einstellungen:
          _Palette.Load += new PalettePersistEventHandler(OnLoad);
          _Palette.Save += new PalettePersistEventHandler(OnSave);
          _Palette.Help += new PaletteSetHelpEventHandler(OnHelp);
          _Palette.PaletteActivated += new PaletteActivatedEventHandler(OnTabActivated);

          Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(OnDocActivated);

          _Palette.Icon = Resources.icoProduct;

          _Palette.Name = Version.Name + "-Statistik";
          _Palette.Style = PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton | PaletteSetStyles.ShowPropertiesMenu;
          _Palette.MinimumSize = new Size(100, 100);
          _Palette.KeepFocus = false;
          _Palette.TitleBarLocation = PaletteSetTitleBarLocation.Left;
          _Palette.Dock = DockSides.None;
          _Palette.DockEnabled = DockSides.None;

          _Palette.Visible = true;

          _OverView = new StatisticOverview();
          _Palette.Add("Übersicht", _OverView);

          _Details = new StatisticDetails();
          _Palette.Add("Details", _Details);

          // The tabs are filled before the stored tab is activated, and _Init is set only after
          // that.
          Rebuild(false);
          _Palette.Activate(_CurrentId);
          Redraw();
          _Init = true;
        }
        else
        {
          _Palette.Icon = Resources.icoProduct;
          _Palette.Name = Version.Name + "-Statistik";

          _Palette.Visible = true;

          Redraw();
          // On later calls, the existing palette is shown again and refilled with the statistic
          // just chosen for oDoc.
          Rebuild(false);
        }

        if (!_CurrentStatistic.HasScObjects)
        {
          // The hint appears only when ScStatistic is initialised, but focus returns to AutoCAD in
          // either case.
          if (ScStatistic.IsInit) MsgBox.ShowHint("In dieser Zeichnung sind keine " + Version.Name + "-Objekte enthalten!", Version.Name + "-Statistik");
          AcadApp.SetFocusToAutoCAD();
        }
      }
    }

    public static void UpdateReadableData(bool doReadSonder, bool doReadIslands, bool doReadPolygon)
    {
      // When a details tab exists, the flags go through its properties. Without one, the static
      // settings of Islands and Statistic are set directly.
      if (_Details != null)
      {
        _Details.ReadSonder = doReadSonder;
        _Details.ReadIslands = doReadIslands;
        _Details.ReadErrors = doReadPolygon;
      }
      else
      {
        Islands.ReadIslandsSet(doReadIslands);
        Statistic.ReadSonderSet(doReadSonder);
        Statistic.ReadErrorsSet(doReadPolygon);
      }
    }

    ///<summary>Auf Statistik QUIT-Eintripp auswerten</summary>
    private static void OnQuitCommand(object sender, CommandEventArgs e)
    {
      // The table is emptied rather than set to null, so Active stays true while the palette
      // remains. Document activation is no longer followed afterwards.
      if (e.GlobalCommandName == "QUIT" && _Statistics != null && _Statistics.Count > 0)
      {
        _OverView.Clear();
        _Details.Clear();
        _Statistics.Clear();

        _ActiveDocument = null;
        _CurrentStatistic = null;
        Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.DocumentActivated -= new DocumentCollectionEventHandler(OnDocActivated);
      }
    }

    ///<summary>Auf Aktivierung eine andere AutoCAD-Zeichnung auswerten</summary>
    private static void OnDocActivated(object sender, DocumentCollectionEventArgs e)
    {
      Document oDoc = null;
      bool doSkip = true;
      // Only a visible palette reacts, and only to an active document other than the one last
      // handled. Such a document is processed if it already has a statistic or if Automatic is on.
      if (_Palette != null && _Palette.Visible && e != null)
      {
        oDoc = e.Document;
        if (oDoc != null && oDoc != _ActiveDocument && oDoc.IsActive)
          doSkip = !Has(oDoc) && !Automatic;
      }

      if (!doSkip)
      {
        _ActiveDocument = oDoc;
        _CurrentStatistic = GetOrCreateStatistic(oDoc);
        _OverView.Rebuild();
        _Details.Rebuild();
      }
      else
      {
        // With the palette visible, Automatic off and no statistic for the new drawing, the tabs
        // are emptied so they do not keep the previous drawing's figures. For example, switching
        // to an unanalysed drawing B clears both tabs.
        if (oDoc != null && !Has(oDoc) && !Automatic)
        {
          _OverView.Clear();
          _Details.Clear();
        }
      }
    }

    private static void OnDocClose(object sender, DocumentBeginCloseEventArgs e)
    {
      // Only a Document sender is handled. Its statistic is dropped, and the palette is closed
      // when AutoCAD.Docs.IsLast reports true.
      if (sender.GetType() == typeof(Document))
      {
        Document oDoc = sender as Document;
        if (Has(oDoc))
        {
          _Statistics[oDoc] = null;
          _Statistics.Remove(oDoc);
        }

        if (AutoCAD.Docs.IsLast)
          Close();
      }
    }

    /// <summary>
    /// Nothing is persisted through the palette's own load and save events; OnTabActivated writes
    /// the tab index to the ScAnalysis subkey instead.
    /// </summary>
    private static void OnLoad(object sender, PalettePersistEventArgs e) { }
    private static void OnSave(object sender, PalettePersistEventArgs e) { }

    ///<summary>Wechsel der Registerkarte auswerten</summary>
    private static void OnTabActivated(object sender, PaletteActivatedEventArgs e)
    {
      _Current = e.Activated;
      if (_Init)
      {
        // Any tab whose name is not Übersicht counts as Details. Selecting the overview also
        // refreshes it.
        _CurrentId = (_Current.Name == "Übersicht") ? 0 : 1;
        braraVia.StadtCAD.ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticLastTab", _CurrentId);
        if (_CurrentId == 0)
          _OverView.Rebuild();
      }
    }
    
    ///<summary>Online-Hilfeseite anzeigen</summary>
    private static void OnHelp(object sender, PaletteSetHelpEventArgs e)
    {
      // If the sender is not a Control, null is passed on together with the help topic key.
      Control oCtrl = sender as Control;
      ScHelp.Show(oCtrl, "c_SC_STATISTIK");
    }
  }
}
