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
      Extents3d oExt = oEnt.GeometricExtents;
      Editor oEd = Docs.CurrentEd;
      using (ViewTableRecord oView = oEd.GetCurrentView())
      {
        double nLeft = oView.CenterPoint.X - oView.Width / 2, nRight = oView.CenterPoint.X + oView.Width / 2;
        double nBottom = oView.CenterPoint.Y - oView.Height / 2, nTop = oView.CenterPoint.Y + oView.Height / 2;
        if (oExt.MinPoint.X < nLeft || oExt.MaxPoint.X > nRight || oExt.MinPoint.Y < nBottom || oExt.MaxPoint.Y > nTop)
        {
          double nRatio = oView.Width / oView.Height;
          double nHeight = Math.Max(oExt.MaxPoint.Y - oExt.MinPoint.Y, (oExt.MaxPoint.X - oExt.MinPoint.X) / nRatio) * 1.1;
          oView.CenterPoint = new Point2d((oExt.MinPoint.X + oExt.MaxPoint.X) / 2, (oExt.MinPoint.Y + oExt.MaxPoint.Y) / 2);
          oView.Height = nHeight;
          oView.Width = nHeight * nRatio;
          oEd.SetCurrentView(oView);
        }
      }
    }

    /// <summary>Nummern der Ansichtsfenster, in denen Hilfsgrafik gezeigt wird: das aktuelle</summary>
    public static IntegerCollection GetViewportNumbers()
    {
      return new IntegerCollection(new int[] { System.Convert.ToInt32(Application.GetSystemVariable("CVPORT")) });
    }

    /// <summary>Höhe der aktuellen Ansicht in Zeichnungseinheiten (VIEWSIZE)</summary>
    public static double CurrentSize()
    {
      return System.Convert.ToDouble(Application.GetSystemVariable("VIEWSIZE"));
    }
  }
}
