/*
 * A list of report geometries that can turn each of its items into a data record or a map data
 * record, and that can swap its whole contents at once.
 */
using braraVia.Common;
using braraVia.StadtCAD;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.Analyse
{
  public class QuantityReportGeometries : List<QuantityReportGeometry>
  {
    public QuantityReportGeometries() : base() { }
    public QuantityReportGeometries(IEnumerable<QuantityReportGeometry> lstObj) : this() { AddRange(lstObj); }

    public DataRecords AsRecords()
    {
      var lstRecords = new DataRecords();
      ForEach(delegate (QuantityReportGeometry oItem) { lstRecords.Add(oItem.AsRecord()); });
      return lstRecords;
    }

    public DataRecords AsMapData()
    {
      var lstRecords = new DataRecords();
      lstRecords.AddRange(this.Select(oItem => oItem.AsMapData()));
      return lstRecords;
    }

    /// <summary>
    /// Clears first, so passing this list itself ends with an empty list.
    /// </summary>
    public void Replace(IEnumerable<QuantityReportGeometry> lstObj)
    {
      Clear();
      AddRange(lstObj);
    }
  }
}
