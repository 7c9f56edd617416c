/*
 * Keeps one process-wide list of quantity reports, each matched to a drawing through the
 * document's hash code. Has and Get look reports up by that hash. GetOrCreate uses the current
 * document when none is given, and registers a new report when no match exists.
 */
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.StadtCAD;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;

namespace braraVia.Analyse
{
  public static class QuantityReports
  {
    private static List<QuantityReport> _Reports = new List<QuantityReport>();
    public static List<QuantityReport> Reports
    {
      get { return _Reports; }
    }

    public static void Add(QuantityReport oNewReport)
    {
      // An existing report with the same Id is dropped first, so adding through here keeps at most
      // one report per Id.
      _Reports.RemoveAll(oReport => oReport.Id == oNewReport.Id);
      _Reports.Add(oNewReport);
    }

    public static QuantityReport GetOrCreate(Document oDoc = null)
    {
      if (oDoc == null) oDoc = Docs.CurrentDoc;
      if (Has(oDoc))
        return Get(oDoc);
      else
      {
        var oReport = new QuantityReport(oDoc);
        Add(oReport);
        return oReport;
      }
    }

    public static QuantityReport Get(Document oDoc)
    {
      return Get(oDoc.GetHashCode());
    }

    public static QuantityReport Get(int nHashCode)
    {
      return _Reports.FirstOrDefault(oReport => oReport.Id == nHashCode);
    }

    public static bool Has(Document oDoc)
    {
      return Has(oDoc.GetHashCode());
    }

    public static bool Has(int nHashCode)
    {
      return _Reports.Any(oReport => oReport.Id == nHashCode);
    }
  }
}
