using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
  /// <summary>Die Ansicht im aktuellen Ansichtsfenster</summary>
  public static class View
  {
    /// <summary>Zoomt, wenn nötig, so, dass das Objekt ganz zu sehen ist (z. B. für eine Fensterwahl)</summary>
    public static void EnsureVisible(Entity oEnt)
    {
      // An entity without extents throws here; this overload does not catch it.
      Extents3d oExt = oEnt.GeometricExtents;
      Editor oEd = Docs.CurrentEd;
      using (ViewTableRecord oView = oEd.GetCurrentView())
      {
        double nLeft = oView.CenterPoint.X - oView.Width / 2, nRight = oView.CenterPoint.X + oView.Width / 2;
        double nBottom = oView.CenterPoint.Y - oView.Height / 2, nTop = oView.CenterPoint.Y + oView.Height / 2;
        if (oExt.MinPoint.X < nLeft || oExt.MaxPoint.X > nRight || oExt.MinPoint.Y < nBottom || oExt.MaxPoint.Y > nTop)
        {
          // Width over height is kept so the window's aspect ratio does not change.
          double nRatio = oView.Width / oView.Height;
          // Example: extents 20 wide and 5 high in a view with ratio 2 give max(5, 10) × 1.1 = 11
          // as height and 22 as width.
          double nHeight = Math.Max(oExt.MaxPoint.Y - oExt.MinPoint.Y, (oExt.MaxPoint.X - oExt.MinPoint.X) / nRatio) * 1.1;
          oView.CenterPoint = new Point2d((oExt.MinPoint.X + oExt.MaxPoint.X) / 2, (oExt.MinPoint.Y + oExt.MaxPoint.Y) / 2);
          oView.Height = nHeight;
          // Unlike Show, this always sets the fitted size, so it can also zoom in.
          oView.Width = nHeight * nRatio;
          oEd.SetCurrentView(oView);
        }
      }
    }

    /// <summary>Schiebt die Ansicht, wenn nötig, so, dass der Punkt zu sehen ist (er kommt in die Mitte)</summary>
    public static void EnsureVisible(Point2d ptPoint)
    {
      // A single point is a zero-size region, so Show only pans and never zooms.
      Show(new Extents2d(ptPoint, ptPoint));
    }

    /// <summary>Schiebt die Ansicht, wenn nötig, so, dass der Punkt zu sehen ist (er kommt in die Mitte)</summary>
    public static void EnsureVisible(Point3d ptPoint)
    {
      EnsureVisible(new Point2d(ptPoint.X, ptPoint.Y));
    }

    /// <summary>Schiebt oder zoomt die Ansicht, wenn nötig, so, dass alle Punkte zu sehen sind</summary>
    public static void EnsureVisible(Point3d[] arrPoints)
    {
      if (arrPoints == null || arrPoints.Length == 0) return;
      // Seeded with the first point so the box starts on real data.
      Extents2d oExt = new Extents2d(new Point2d(arrPoints[0].X, arrPoints[0].Y), new Point2d(arrPoints[0].X, arrPoints[0].Y));
      foreach (Point3d pt in arrPoints)
        oExt.AddPoint(new Point2d(pt.X, pt.Y));
      Show(oExt);
    }

    /// <summary>Schiebt oder zoomt die Ansicht, wenn nötig, so, dass alle Objekte ganz zu sehen sind</summary>
    /// <param name="arrIds">Die Objekte; gelöschte und solche ohne Ausdehnung zählen nicht</param>
    /// <param name="oTrans">Transaktion, in der die Objekte gelesen werden; null für eine eigene</param>
    public static void EnsureVisible(ObjectId[] arrIds, Transaction oTrans)
    {
      if (arrIds == null) return;
      Extents2d? oExt = null;
      foreach (ObjectId nId in arrIds)
      {
        if (nId.IsNull || nId.IsErased) continue;
        // Without a given transaction each object gets its own open-close transaction.
        Transaction oOwn = oTrans == null ? nId.Database.TransactionManager.StartOpenCloseTransaction() : null;
        try
        {
          Entity oEnt = (oTrans ?? oOwn).GetObject(nId, OpenMode.ForRead) as Entity;
          if (oEnt == null) continue;
          Extents3d oEntExt;
          try { oEntExt = oEnt.GeometricExtents; }
          catch (Autodesk.AutoCAD.Runtime.Exception) { continue; }
          Extents2d oNew = new Extents2d(oEntExt.MinPoint.X, oEntExt.MinPoint.Y, oEntExt.MaxPoint.X, oEntExt.MaxPoint.Y);
          if (oExt == null) oExt = oNew;
          else { Extents2d oSum = oExt.Value; oSum.AddExtents(oNew); oExt = oSum; }
        }
        finally
        {
          // Also runs on continue, so the own transaction is always closed.
          if (oOwn != null) { oOwn.Commit(); oOwn.Dispose(); }
        }
      }
      // If no object has extents, the view is left unchanged.
      if (oExt != null) Show(oExt.Value);
    }

    /// <summary>Der Ausschnitt der aktuellen Ansicht (linke untere und rechte obere Ecke)</summary>
    public static Extents2d GetCurrentViewExtents()
    {
      using (ViewTableRecord oView = Docs.CurrentEd.GetCurrentView())
        return new Extents2d(oView.CenterPoint.X - oView.Width / 2, oView.CenterPoint.Y - oView.Height / 2,
                             oView.CenterPoint.X + oView.Width / 2, oView.CenterPoint.Y + oView.Height / 2);
    }

    /// <summary>Liegt der Punkt in der aktuellen Ansicht (auch auf ihrem Rand)?</summary>
    public static bool IsVisible(Point2d ptPoint)
    {
      Extents2d oView = GetCurrentViewExtents();
      return ptPoint.X >= oView.MinPoint.X && ptPoint.X <= oView.MaxPoint.X && ptPoint.Y >= oView.MinPoint.Y && ptPoint.Y <= oView.MaxPoint.Y;
    }

    /// <summary>Liegt der Punkt (in der Draufsicht) in der aktuellen Ansicht?</summary>
    public static bool IsVisible(Point3d ptPoint)
    {
      return IsVisible(new Point2d(ptPoint.X, ptPoint.Y));
    }

    // Liegt der Bereich nicht ganz in der Ansicht, kommt er in ihre Mitte; ist er größer als sie, wird so weit
    // herausgezoomt, dass er mit etwas Rand hineinpasst
    private static void Show(Extents2d oExt)
    {
      Editor oEd = Docs.CurrentEd;
      using (ViewTableRecord oView = oEd.GetCurrentView())
      {
        double nLeft = oView.CenterPoint.X - oView.Width / 2, nRight = oView.CenterPoint.X + oView.Width / 2;
        double nBottom = oView.CenterPoint.Y - oView.Height / 2, nTop = oView.CenterPoint.Y + oView.Height / 2;
        // A region already fully in view leaves the view unchanged.
        if (oExt.MinPoint.X >= nLeft && oExt.MaxPoint.X <= nRight && oExt.MinPoint.Y >= nBottom && oExt.MaxPoint.Y <= nTop)
          return;
        double nRatio = oView.Width / oView.Height;
        double nHeight = Math.Max(oExt.MaxPoint.Y - oExt.MinPoint.Y, (oExt.MaxPoint.X - oExt.MinPoint.X) / nRatio) * 1.1;
        oView.CenterPoint = new Point2d((oExt.MinPoint.X + oExt.MaxPoint.X) / 2, (oExt.MinPoint.Y + oExt.MaxPoint.Y) / 2);
        // Only zooms out; a region smaller than the view is just centred.
        if (nHeight > oView.Height)
        {
          oView.Height = nHeight;
          oView.Width = nHeight * nRatio;
        }
        oEd.SetCurrentView(oView);
      }
    }

    /// <summary>Nummern der Ansichtsfenster, in denen Hilfsgrafik gezeigt wird: das aktuelle</summary>
    public static IntegerCollection GetViewportNumbers()
    {
      // CVPORT is the number of the current viewport.
      return new IntegerCollection(new int[] { System.Convert.ToInt32(Application.GetSystemVariable("CVPORT")) });
    }

    /// <summary>Höhe der aktuellen Ansicht in Zeichnungseinheiten (VIEWSIZE)</summary>
    public static double CurrentSize()
    {
      return System.Convert.ToDouble(Application.GetSystemVariable("VIEWSIZE"));
    }
  }
}
