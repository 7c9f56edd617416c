using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Marker: Symbole (Blockdefinitionen, siehe Symbols) als Hilfsgrafik (TransientManager) an Stellen der Zeichnung, nicht in ihr gespeichert.
  /// Jeder Marker hat eine Nummer (long, größer 0), eine Größe in Bildschirmpunkten, eine Farbe (ACI), wahlweise einen Rahmen,
  /// einen Text (Tooltip, wenn der Cursor darauf steht) und einen Schlüssel, unter dem mehrere Marker zusammen entfernt werden.
  /// Die Marker gehören zu ihrem Dokument. Mit automatischer Skalierung behalten sie beim Zoomen ihre Größe auf dem Bildschirm,
  /// sonst ihre Größe in der Zeichnung.
  /// </summary>
  public static class TransientMarkers
  {
    // ein Marker mit seiner Hilfsgrafik
    private class Marker
    {
      public long Id;
      public ObjectId Symbol;
      public Point3d Position;
      public Point3d? StartPoint;       // Pfeil: Anfang des Schafts, die Spitze liegt in Position
      public double Scale;              // Größe in Bildschirmpunkten
      public double Size;               // Größe in Zeichnungseinheiten
      public double Rotation;
      public int ColorIndex;
      public bool Border;
      public string Text = "";
      public string Key = "";
      public Extents3d Extents;
      public List<Entity> Drawables = new List<Entity>();
    }

    // die Marker eines Dokuments
    private class DocMarkers
    {
      public List<Marker> Markers = new List<Marker>();
      public bool AutoScale;
      public double PixelSize;
      public PointMonitorEventHandler Monitor;
    }

    /// <summary>
    /// One entry per document; it also keeps the PointMonitor handler so Remove(Document) can
    /// detach it.
    /// </summary>
    private static readonly Dictionary<Document, DocMarkers> _Docs = new Dictionary<Document, DocMarkers>();
    /// <summary>
    /// Numbers are shared by all documents and never reused; the first is 1, so -1 can signal
    /// failure.
    /// </summary>
    private static long _LastId = 0;
    /// <summary>
    /// The Idle handler is attached once for all documents and stays attached.
    /// </summary>
    private static bool _IdleHooked = false;

    #region Anlegen

    /// <summary>Pfeil von ptStart nach ptEnd: Schaft als Linie, das Symbol (Pfeilspitze) in ptEnd in Richtung des Schafts</summary>
    /// <param name="nScale">Größe der Spitze in Bildschirmpunkten</param>
    /// <param name="nColor">Farbe (ACI)</param>
    /// <param name="bBorder">Rahmen um die Spitze</param>
    /// <param name="strKey">Schlüssel für Remove(Document, string)</param>
    /// <returns>Nummer des Markers, -1, wenn er nicht angelegt werden konnte</returns>
    public static long Add(Point3d ptStart, Point3d ptEnd, ObjectId nSymbol, double nScale, int nColor, bool bBorder, string strKey)
    {
      // Equal points give rotation 0; otherwise the shaft angle, e.g. (0,0) to (0,1) gives π/2,
      // turning the +X arrowhead upward.
      double nRotation = ptStart.IsEqualTo(ptEnd) ? 0 : Math.Atan2(ptEnd.Y - ptStart.Y, ptEnd.X - ptStart.X);
      return AddMarker(new Marker { StartPoint = ptStart, Position = ptEnd, Symbol = nSymbol, Scale = nScale, Rotation = nRotation,
                                    ColorIndex = nColor, Border = bBorder, Key = strKey ?? "" });
    }

    /// <summary>Symbol an der Stelle ptPos</summary>
    /// <param name="nScale">Größe in Bildschirmpunkten</param>
    /// <param name="nRotation">Drehung im Bogenmaß</param>
    /// <param name="nColor">Farbe (ACI)</param>
    /// <param name="bBorder">Rahmen um das Symbol</param>
    /// <param name="strKey">Schlüssel für Remove(Document, string)</param>
    /// <returns>Nummer des Markers, -1, wenn er nicht angelegt werden konnte</returns>
    public static long Add(Point3d ptPos, ObjectId nSymbol, double nScale, double nRotation, int nColor, bool bBorder, string strKey = "")
    {
      return AddMarker(new Marker { Position = ptPos, Symbol = nSymbol, Scale = nScale, Rotation = nRotation,
                                    ColorIndex = nColor, Border = bBorder, Key = strKey ?? "" });
    }

    /// <summary>Symbol an der Stelle ptPos mit einem Text, der als Tooltip erscheint, wenn der Cursor auf dem Marker steht</summary>
    /// <returns>Nummer des Markers, -1, wenn er nicht angelegt werden konnte</returns>
    public static long Add(Point3d ptPos, ObjectId nSymbol, string strText, double nScale, int nColor, bool bBorder, string strKey)
    {
      return AddMarker(new Marker { Position = ptPos, Symbol = nSymbol, Text = strText ?? "", Scale = nScale,
                                    ColorIndex = nColor, Border = bBorder, Key = strKey ?? "" });
    }

    private static long AddMarker(Marker oMarker)
    {
      // The marker belongs to the document Docs.Get returns for the symbol, or else to the current
      // one.
      Document oDoc = Docs.Get(oMarker.Symbol) ?? Docs.CurrentDoc;
      // !(Scale > 0) also rejects NaN.
      if (oDoc == null || oMarker.Symbol.Erased() || !(oMarker.Scale > 0)) return -1;
      DocMarkers oDocMarkers = GetDoc(oDoc, true);
      // The pixel size is taken on the first marker and later refreshed only by Update.
      if (oDocMarkers.PixelSize <= 0) oDocMarkers.PixelSize = PixelSize();
      oMarker.Id = ++_LastId;
      // Example: scale 10 pixels at 0.5 units per pixel gives a size of 5 drawing units.
      oMarker.Size = oMarker.Scale * oDocMarkers.PixelSize;
      // Drawn before it is listed, so a marker whose drawing fails is not kept.
      Show(oMarker);
      oDocMarkers.Markers.Add(oMarker);
      return oMarker.Id;
    }

    #endregion

    #region Abfragen

    /// <summary>Hat das Dokument Marker?</summary>
    public static bool HasMarkers(Document oDoc)
    {
      DocMarkers oDocMarkers = GetDoc(oDoc, false);
      return oDocMarkers != null && oDocMarkers.Markers.Count > 0;
    }

    /// <summary>Gibt es Marker mit diesem Symbol?</summary>
    public static bool HasMarkers(ObjectId nSymbol)
    {
      return _Docs.Values.Any(oDocMarkers => oDocMarkers.Markers.Any(oMarker => oMarker.Symbol == nSymbol));
    }

    #endregion

    #region Entfernen

    /// <summary>Entfernt alle Marker mit diesem Symbol</summary>
    /// <returns>Anzahl der entfernten Marker</returns>
    public static int Remove(ObjectId nSymbol)
    {
      int nCount = 0;
      // All documents are searched, not only the current one.
      foreach (Document oDoc in _Docs.Keys.ToList())
        nCount += RemoveWhere(oDoc, oMarker => oMarker.Symbol == nSymbol, true);
      return nCount;
    }

    /// <summary>Entfernt die Marker mit diesem Symbol, die an der Stelle ptPos liegen (auf der Fläche des Markers)</summary>
    /// <returns>Anzahl der entfernten Marker</returns>
    public static int Remove(ObjectId nSymbol, Point3d ptPos)
    {
      int nCount = 0;
      foreach (Document oDoc in _Docs.Keys.ToList())
        nCount += RemoveWhere(oDoc, oMarker => oMarker.Symbol == nSymbol && Hits(oMarker, ptPos), true);
      return nCount;
    }

    /// <summary>Entfernt die Marker mit diesem Schlüssel (Groß- und Kleinschreibung gleich)</summary>
    /// <returns>Anzahl der entfernten Marker</returns>
    public static int Remove(Document oDoc, string strKey)
    {
      // A null key matches markers without key, because null keys are stored as "".
      return RemoveWhere(oDoc, oMarker => string.Equals(oMarker.Key, strKey ?? "", StringComparison.OrdinalIgnoreCase), true);
    }

    /// <summary>Entfernt den Marker mit dieser Nummer</summary>
    /// <returns>Anzahl der entfernten Marker (0 oder 1)</returns>
    public static int Remove(Document oDoc, long nId)
    {
      return RemoveWhere(oDoc, oMarker => oMarker.Id == nId, true);
    }

    /// <summary>Entfernt die Marker mit diesen Nummern</summary>
    /// <param name="bUpdate">Bildschirm danach aktualisieren</param>
    /// <returns>Anzahl der entfernten Marker</returns>
    public static int Remove(Document oDoc, List<long> lstIds, bool bUpdate)
    {
      if (lstIds == null) return 0;
      // Duplicate numbers count once.
      HashSet<long> setIds = new HashSet<long>(lstIds);
      return RemoveWhere(oDoc, oMarker => setIds.Contains(oMarker.Id), bUpdate);
    }

    /// <summary>Entfernt alle Marker des Dokuments</summary>
    /// <returns>Anzahl der entfernten Marker</returns>
    public static int Remove(Document oDoc)
    {
      DocMarkers oDocMarkers = GetDoc(oDoc, false);
      if (oDocMarkers == null) return 0;
      // Unlike the other overloads, this also detaches the PointMonitor and drops the entry, so
      // the next marker starts with a fresh pixel size and automatic scaling off.
      int nCount = RemoveWhere(oDoc, oMarker => true, true);
      if (oDocMarkers.Monitor != null) oDoc.Editor.PointMonitor -= oDocMarkers.Monitor;
      _Docs.Remove(oDoc);
      return nCount;
    }

    private static int RemoveWhere(Document oDoc, Func<Marker, bool> fnMatch, bool bUpdate)
    {
      DocMarkers oDocMarkers = GetDoc(oDoc, false);
      if (oDocMarkers == null) return 0;
      // Collected first because the list cannot change while Where enumerates it.
      List<Marker> lstRemove = oDocMarkers.Markers.Where(fnMatch).ToList();
      foreach (Marker oMarker in lstRemove)
      {
        Hide(oMarker);
        oDocMarkers.Markers.Remove(oMarker);
      }
      // The screen is refreshed only when something was removed.
      if (bUpdate && lstRemove.Count > 0) UpdateScreen(oDoc);
      return lstRemove.Count;
    }

    #endregion

    #region Ändern

    /// <summary>Schaltet die automatische Skalierung der Marker des Dokuments ein oder aus; eingeschaltet passt sie die Marker gleich an</summary>
    public static void SetAutoScale(Document oDoc, bool bOn)
    {
      // The entry is created even without markers, so the setting applies to markers added later.
      DocMarkers oDocMarkers = GetDoc(oDoc, true);
      if (oDocMarkers == null) return;
      oDocMarkers.AutoScale = bOn;
      if (bOn) Update(oDoc);
    }

    /// <summary>Gibt dem Marker eine andere Farbe (ACI)</summary>
    /// <returns>Gibt es den Marker?</returns>
    public static bool SetColor(Document oDoc, long nId, int nColor)
    {
      return SetColor(oDoc, new List<long> { nId }, nColor);
    }

    /// <summary>Gibt den Markern eine andere Farbe (ACI)</summary>
    /// <returns>Gab es wenigstens einen davon?</returns>
    public static bool SetColor(Document oDoc, List<long> lstIds, int nColor)
    {
      DocMarkers oDocMarkers = GetDoc(oDoc, false);
      if (oDocMarkers == null || lstIds == null) return false;
      List<Marker> lstFound = oDocMarkers.Markers.Where(oMarker => lstIds.Contains(oMarker.Id)).ToList();
      foreach (Marker oMarker in lstFound)
      {
        oMarker.ColorIndex = nColor;
        foreach (Entity oEnt in oMarker.Drawables)
        {
          // Shaft, symbol and frame are recoloured in place instead of being rebuilt.
          oEnt.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)nColor);
          TransientManager.CurrentTransientManager.UpdateTransient(oEnt, View.GetViewportNumbers());
        }
      }
      if (lstFound.Count > 0) UpdateScreen(oDoc);
      return lstFound.Count > 0;
    }

    /// <summary>Zeichnet die Marker des Dokuments neu; mit automatischer Skalierung in der Größe, die zur aktuellen Ansicht passt</summary>
    public static void Update(Document oDoc)
    {
      DocMarkers oDocMarkers = GetDoc(oDoc, false);
      if (oDocMarkers == null) return;
      // The pixel size is always refreshed, but sizes change only with automatic scaling;
      // otherwise markers keep their drawing size.
      oDocMarkers.PixelSize = PixelSize();
      foreach (Marker oMarker in oDocMarkers.Markers)
      {
        // Hide disposes the old drawables; Show builds new ones.
        Hide(oMarker);
        if (oDocMarkers.AutoScale) oMarker.Size = oMarker.Scale * oDocMarkers.PixelSize;
        Show(oMarker);
      }
      UpdateScreen(oDoc);
    }

    #endregion

    #region Hilfen

    // die Marker des Dokuments; mit bCreate werden sie angelegt
    private static DocMarkers GetDoc(Document oDoc, bool bCreate)
    {
      if (oDoc == null) return null;
      DocMarkers oDocMarkers;
      // Without bCreate an unknown document gives null.
      if (_Docs.TryGetValue(oDoc, out oDocMarkers) || !bCreate) return oDocMarkers;
      oDocMarkers = new DocMarkers();
      // The handler holds this entry, so the tooltip reads only this document's markers.
      oDocMarkers.Monitor = (sender, e) => ShowToolTip(oDocMarkers, e);
      oDoc.Editor.PointMonitor += oDocMarkers.Monitor;
      _Docs[oDoc] = oDocMarkers;
      if (!_IdleHooked)
      {
        Application.Idle += OnIdle;
        _IdleHooked = true;
      }
      return oDocMarkers;
    }

    // Größe eines Bildschirmpunkts in Zeichnungseinheiten in der aktuellen Ansicht
    private static double PixelSize()
    {
      try
      {
        // Drawing units per pixel: e.g. a view height of 100 units on 800 pixels gives 0.125.
        double nViewSize = System.Convert.ToDouble(Application.GetSystemVariable("VIEWSIZE"));
        Point2d ptScreen = (Point2d)Application.GetSystemVariable("SCREENSIZE");
        if (nViewSize > 0 && ptScreen.Y > 0) return nViewSize / ptScreen.Y;
      }
      catch (System.Exception) { }
      // When the values cannot be read or are not positive, one unit per pixel is used.
      return 1;
    }

    // legt die Hilfsgrafik des Markers an und zeigt sie
    private static void Show(Marker oMarker)
    {
      short nColor = (short)oMarker.ColorIndex;
      if (oMarker.StartPoint != null)
      {
        Line oShaft = new Line(oMarker.StartPoint.Value, oMarker.Position);
        oShaft.Color = Color.FromColorIndex(ColorMethod.ByAci, nColor);
        oMarker.Drawables.Add(oShaft);
      }
      BlockReference oRef = new BlockReference(oMarker.Position, oMarker.Symbol);
      // The symbol is about one unit in size, so a uniform scale of Size makes it Size units in
      // the drawing.
      oRef.ScaleFactors = new Scale3d(oMarker.Size);
      oRef.Rotation = oMarker.Rotation;
      oRef.Color = Color.FromColorIndex(ColorMethod.ByAci, nColor);
      oMarker.Drawables.Add(oRef);
      Extents3d oExt;
      // If the extents cannot be computed, a square of side Size around Position is used instead.
      try
      {
        oExt = oRef.GeometricExtents;
      }
      catch (System.Exception)
      {
        Vector3d vHalf = new Vector3d(oMarker.Size / 2, oMarker.Size / 2, 0);
        oExt = new Extents3d(oMarker.Position - vHalf, oMarker.Position + vHalf);
      }
      // der Rahmen lässt ein Zehntel der Größe Platz
      Vector3d vMargin = new Vector3d(oMarker.Size / 10, oMarker.Size / 10, 0);
      // Example: size 5 adds 0.5 on each side. These extents, margin included but shaft excluded,
      // are what Hits and the tooltip test.
      oExt = new Extents3d(oExt.MinPoint - vMargin, oExt.MaxPoint + vMargin);
      oMarker.Extents = oExt;
      if (oMarker.Border)
      {
        Polyline oFrame = new Polyline();
        oFrame.AddVertexAt(0, new Point2d(oExt.MinPoint.X, oExt.MinPoint.Y), 0, 0, 0);
        oFrame.AddVertexAt(1, new Point2d(oExt.MaxPoint.X, oExt.MinPoint.Y), 0, 0, 0);
        oFrame.AddVertexAt(2, new Point2d(oExt.MaxPoint.X, oExt.MaxPoint.Y), 0, 0, 0);
        oFrame.AddVertexAt(3, new Point2d(oExt.MinPoint.X, oExt.MaxPoint.Y), 0, 0, 0);
        oFrame.Closed = true;
        // The frame vertices are 2D, so the elevation puts it at the marker's Z.
        oFrame.Elevation = oMarker.Position.Z;
        oFrame.Color = Color.FromColorIndex(ColorMethod.ByAci, nColor);
        oMarker.Drawables.Add(oFrame);
      }
      // Drawn only in the current viewport; Hide later erases in whatever viewport is current
      // then.
      IntegerCollection arrViews = View.GetViewportNumbers();
      foreach (Entity oEnt in oMarker.Drawables)
        TransientManager.CurrentTransientManager.AddTransient(oEnt, TransientDrawingMode.Main, 128, arrViews);
    }

    // nimmt die Hilfsgrafik des Markers vom Bildschirm
    private static void Hide(Marker oMarker)
    {
      IntegerCollection arrViews = View.GetViewportNumbers();
      foreach (Entity oEnt in oMarker.Drawables)
      {
        TransientManager.CurrentTransientManager.EraseTransient(oEnt, arrViews);
        oEnt.Dispose();
      }
      oMarker.Drawables.Clear();
    }

    // liegt der Punkt auf der Fläche des Markers?
    private static bool Hits(Marker oMarker, Point3d pt)
    {
      // Only X and Y are compared; Z is ignored.
      return pt.X >= oMarker.Extents.MinPoint.X && pt.X <= oMarker.Extents.MaxPoint.X &&
             pt.Y >= oMarker.Extents.MinPoint.Y && pt.Y <= oMarker.Extents.MaxPoint.Y;
    }

    // zeigt die Texte der Marker unter dem Cursor als Tooltip
    private static void ShowToolTip(DocMarkers oDocMarkers, PointMonitorEventArgs e)
    {
      // Overlapping markers each add their own text.
      foreach (Marker oMarker in oDocMarkers.Markers)
        if (oMarker.Text != "" && Hits(oMarker, e.Context.ComputedPoint))
          e.AppendToolTipText(oMarker.Text);
    }

    // passt automatisch skalierte Marker an, wenn sich die Ansicht geändert hat
    private static void OnIdle(object sender, EventArgs e)
    {
      // Only the active document is checked on Idle.
      Document oDoc = Application.DocumentManager.MdiActiveDocument;
      DocMarkers oDocMarkers = GetDoc(oDoc, false);
      if (oDocMarkers == null || !oDocMarkers.AutoScale || oDocMarkers.Markers.Count == 0) return;
      double nPixelSize = PixelSize();
      // The relative tolerance of 1e-9 ignores rounding noise; the Max keeps the bound positive
      // when the pixel size is 0.
      if (Math.Abs(nPixelSize - oDocMarkers.PixelSize) > 1e-9 * Math.Max(nPixelSize, 1e-12)) Update(oDoc);
    }

    private static void UpdateScreen(Document oDoc)
    {
      // Only the active document's editor refreshes its screen.
      if (oDoc != null && oDoc == Application.DocumentManager.MdiActiveDocument) oDoc.Editor.UpdateScreen();
    }

    #endregion
  }
}
