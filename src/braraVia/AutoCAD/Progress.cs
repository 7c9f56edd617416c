using System;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.AutoCAD
{
  /// <summary>Die Fortschrittsanzeige von AutoCAD in der Statusleiste, eine zur Zeit (z. B. für eine Schleife in AutoLISP)</summary>
  public static class Progress
  {
    private static ProgressMeter _oMeter;
    private static int _nPos;
    private static int _nMax;

    /// <summary>Läuft gerade eine Fortschrittsanzeige?</summary>
    public static bool Active
    {
      get { return _oMeter != null; }
    }

    /// <summary>Zeigt die Fortschrittsanzeige mit Text und Anzahl der Schritte; eine laufende endet vorher</summary>
    public static void Start(string strLabel, int nMax)
    {
      // Any running meter is stopped and disposed first, so only one meter exists at a time.
      Stop();
      _oMeter = new ProgressMeter();
      // A negative count becomes 0, so Continue then returns false on the first call.
      _oMeter.SetLimit(Math.Max(nMax, 0));
      _oMeter.Start(strLabel ?? string.Empty);
      _nMax = Math.Max(nMax, 0);
      _nPos = 0;
    }

    /// <summary>Einen Schritt weiter</summary>
    /// <returns>true, wenn die Anzeige läuft und der Schritt noch innerhalb der Anzahl liegt, sonst false</returns>
    public static bool Continue()
    {
      // Past the limit the meter is not advanced, and false lets the caller's loop end.
      if (_oMeter == null || _nPos >= _nMax) return false;
      _nPos++;
      _oMeter.MeterProgress();
      return true;
    }

    /// <summary>Beendet die Fortschrittsanzeige</summary>
    public static void Stop()
    {
      if (_oMeter == null) return;
      _oMeter.Stop();
      _oMeter.Dispose();
      _oMeter = null;
      // Resetting both values makes a later Continue without Start return false.
      _nPos = _nMax = 0;
    }
  }
}
