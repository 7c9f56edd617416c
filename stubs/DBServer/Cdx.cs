// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: the index bags (.cdx). The stand-in keeps its orders in memory; a bag holds only its tags, one line each:
// name, key expression and (optional) FOR expression, separated by tabs. The keys are rebuilt from the table when it opens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StadtCAD.DBServer
{
    internal sealed class CdxTagInfo
    {
        public string Name;
        public string KeyExpression;
        public string ForExpression;
    }

    internal static class Cdx
    {
        public static void Write(string strFile, IList<Order> lstOrders, int nRecordCount)
        {
            File.WriteAllLines(strFile, lstOrders.OrderBy(o => o.Tag, StringComparer.Ordinal)
                .Select(o => o.Tag + "\t" + o.KeyExpression + "\t" + (o.ForExpression ?? "")));
        }

        /// <summary>The tags of a bag with their expressions.</summary>
        public static List<CdxTagInfo> ReadTags(string strFile)
        {
            return File.ReadAllLines(strFile).Select(l => l.Split('\t')).Where(a => a.Length >= 2)
                .Select(a => new CdxTagInfo { Name = a[0].Trim().ToUpperInvariant(), KeyExpression = a[1], ForExpression = a.Length > 2 && a[2].Trim() != "" ? a[2] : null })
                .ToList();
        }
    }
}
