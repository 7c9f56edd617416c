using System;
using System.IO;

namespace braraVia.StadtCAD
{
  /// <summary>
  /// Protokolle für Datenbankzugriffe und Lisp-Aufrufe. Die Schalter stehen in der Registry und
  /// gelten ab dem nächsten Start von AutoCAD.
  /// </summary>
  public static class ScError
  {
    private static readonly bool _DbActive = IsOn("DbProtocol");
    private static readonly bool _LispActive = IsOn("LispProtocol");

    /// <summary>Protokoll des Datenbankzugriffs eingeschaltet?</summary>
    public static bool DbActive { get { return _DbActive; } }

    /// <summary>Protokoll der Lisp-Funktionen eingeschaltet?</summary>
    public static bool LispActive { get { return _LispActive; } }

    /// <summary>Protokoll des Datenbankzugriffs beim nächsten Start ein- oder ausschalten</summary>
    public static void ActivateDb(bool bOn) { ScProduct.ScSubKeyValueSet("Extras", "DbProtocol", bOn ? 1 : 0); }

    /// <summary>Protokoll der Lisp-Funktionen beim nächsten Start ein- oder ausschalten</summary>
    public static void ActivateLisp(bool bOn) { ScProduct.ScSubKeyValueSet("Extras", "LispProtocol", bOn ? 1 : 0); }

    /// <summary>Protokolldatei der Lisp-Funktionen</summary>
    public static string LispFile
    {
      get { return Path.Combine(Path.GetTempPath(), Properties.Version.Name + "_Lisp.log"); }
    }

    /// <summary>Schreibt einen Lisp-Aufruf mit seinen Argumenten ins Protokoll, wenn es eingeschaltet ist.</summary>
    public static void AddLisp(string strLisp, string strArgs)
    {
      if (_LispActive)
        File.AppendAllText(LispFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " (" + strLisp + ") " + strArgs + Environment.NewLine);
    }

    private static bool IsOn(string strName)
    {
      object oVal = ScProduct.ScSubKeyValueGet("Extras", strName);
      return oVal != null && oVal.ToString() == "1";
    }
  }
}
