using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace braraVia.AutoCAD
{
  /// <summary>Blöcke und Blockreferenzen</summary>
  public static class Blocks
  {
    /// <summary>Der Name des Blocks, für den die Referenz steht: bei dynamischen Blöcken der des dynamischen Blocks, nicht der anonyme (*U..)</summary>
    public static string GetEffectiveBlockName(this BlockReference oBlkRef)
    {
      if (oBlkRef == null) return null;
      // A reference to a dynamic block points to an anonymous record (*U..).
      // DynamicBlockTableRecord gives the block it was made from.
      ObjectId nBlock = oBlkRef.IsDynamicBlock ? oBlkRef.DynamicBlockTableRecord : oBlkRef.BlockTableRecord;
      if (nBlock.IsNull) return oBlkRef.Name;
      // An open/close transaction works whether or not a top transaction is running.
      using (Transaction oTrans = nBlock.Database.TransactionManager.StartOpenCloseTransaction())
      {
        BlockTableRecord oBtr = (BlockTableRecord)oTrans.GetObject(nBlock, OpenMode.ForRead);
        string strName = oBtr.Name;
        oTrans.Commit();
        return strName;
      }
    }

    /// <summary>Der Name des Blocks, für den die Blockreferenz steht (siehe oben), null, wenn das Objekt keine Blockreferenz ist</summary>
    public static string GetEffectiveBlockName(this ObjectId nBlkRef)
    {
      // Null and erased ids give null, so the object is not opened.
      if (nBlkRef.IsNull || nBlkRef.IsErased) return null;
      using (Transaction oTrans = nBlkRef.Database.TransactionManager.StartOpenCloseTransaction())
      {
        BlockReference oBlkRef = oTrans.GetObject(nBlkRef, OpenMode.ForRead) as BlockReference;
        string strName = oBlkRef == null ? null : GetEffectiveBlockName(oBlkRef);
        oTrans.Commit();
        return strName;
      }
    }

    /// <summary>
    /// Die Blockreferenzen eines Blocks in der aktuellen Zeichnung (auch die dynamischer Blöcke, über ihren effektiven Namen).
    /// </summary>
    /// <param name="strAttrib">Nur Referenzen mit einem Attribut dieses Namens (Tag); null für alle</param>
    /// <param name="strBlock">Name des Blocks, Platzhalter wie bei wcmatch erlaubt (*, ?, #, @, [..], ~, Komma)</param>
    /// <param name="bAll">In allen Bereichen (Modell und Layouts), sonst nur im aktuellen</param>
    /// <param name="arrFilter">
    /// Weitere Bedingungen, wie sie aus einer AutoLISP-Liste kommen: Punktpaare (Gruppencode . Wert) wie bei ssget, z. B. (8 . "Bestand"),
    /// oder DXF-Werte (Gruppencode &lt; 5000) eines Auswahlfilters; einzelne Texte sind die erlaubten Werte des Attributs strAttrib
    /// (Platzhalter erlaubt). null für keine.
    /// </param>
    /// <returns>Die ObjectIds der Blockreferenzen, leer, wenn keine passt</returns>
    public static ObjectIdCollection GetReferences(string strAttrib, string strBlock, bool bAll, TypedValue[] arrFilter)
    {
      ObjectIdCollection oIds = new ObjectIdCollection();
      Database oDb = Docs.CurrentDb;
      // With no drawing or an empty block pattern, the result is an empty collection.
      if (oDb == null || string.IsNullOrEmpty(strBlock)) return oIds;

      List<TypedValue> lstDxf;
      List<string> lstValues;
      SplitFilter(arrFilter, out lstDxf, out lstValues);

      // was der Auswahlfilter durchlässt
      HashSet<ObjectId> setFiltered = null;
      if (lstDxf.Count > 0)
      {
        setFiltered = new HashSet<ObjectId>();
        // "INSERT" is put first so the selection only returns block references.
        lstDxf.Insert(0, new TypedValue((int)DxfCode.Start, "INSERT"));
        PromptSelectionResult oRes = Docs.CurrentEd.SelectAll(new SelectionFilter(lstDxf.ToArray()));
        // If the filter selects nothing, the result is empty; the filter is not ignored.
        if (oRes.Status != PromptStatus.OK) return oIds;
        foreach (ObjectId nId in oRes.Value.GetObjectIds()) setFiltered.Add(nId);
      }

      using (Transaction oTrans = oDb.TransactionManager.StartOpenCloseTransaction())
      {
        BlockTable oBt = (BlockTable)oTrans.GetObject(oDb.BlockTableId, OpenMode.ForRead);
        List<ObjectId> lstSpaces = new List<ObjectId>();
        if (bAll)
        {
          foreach (ObjectId nBtr in oBt)
            if (((BlockTableRecord)oTrans.GetObject(nBtr, OpenMode.ForRead)).IsLayout) lstSpaces.Add(nBtr);
        }
        else
          lstSpaces.Add(oDb.CurrentSpaceId);

        foreach (ObjectId nSpace in lstSpaces)
        {
          BlockTableRecord oSpace = (BlockTableRecord)oTrans.GetObject(nSpace, OpenMode.ForRead);
          foreach (ObjectId nId in oSpace)
          {
            BlockReference oRef = oTrans.GetObject(nId, OpenMode.ForRead) as BlockReference;
            if (oRef == null || oRef.IsErased) continue;
            if (setFiltered != null && !setFiltered.Contains(nId)) continue;
            // Either the effective name or the reference's own name may match, so both dynamic and
            // anonymous names can be searched.
            if (!WcMatch(oRef.GetEffectiveBlockName(), strBlock) && !WcMatch(oRef.Name, strBlock)) continue;
            // With strAttrib null, no attribute check is made and the text values are not used.
            if (strAttrib != null && !HasAttribute(oTrans, oRef, strAttrib, lstValues)) continue;
            oIds.Add(nId);
          }
        }
        oTrans.Commit();
      }
      return oIds;
    }

    // hat die Referenz das Attribut (mit einem der Werte, wenn welche verlangt sind)?
    private static bool HasAttribute(Transaction oTrans, BlockReference oRef, string strAttrib, List<string> lstValues)
    {
      foreach (ObjectId nAtt in oRef.AttributeCollection)
      {
        AttributeReference oAtt = oTrans.GetObject(nAtt, OpenMode.ForRead) as AttributeReference;
        if (oAtt == null || oAtt.IsErased || !WcMatch(oAtt.Tag, strAttrib)) continue;
        // With no values given, any attribute with a matching tag is enough.
        if (lstValues.Count == 0 || lstValues.Any(v => WcMatch(oAtt.TextString, v))) return true;
      }
      return false;
    }

    // teilt die Werte einer AutoLISP-Liste in DXF-Bedingungen (Punktpaare) und Attributwerte (Texte)
    private static void SplitFilter(TypedValue[] arrFilter, out List<TypedValue> lstDxf, out List<string> lstValues)
    {
      lstDxf = new List<TypedValue>();
      lstValues = new List<string>();
      if (arrFilter == null) return;
      for (int i = 0; i < arrFilter.Length; i++)
      {
        TypedValue tv = arrFilter[i];
        if (tv.TypeCode == (short)LispDataType.ListBegin)
        {
          // (Gruppencode . Wert) oder (Gruppencode Wert)
          List<TypedValue> lstItems = new List<TypedValue>();
          int j = i + 1;
          for (; j < arrFilter.Length; j++)
          {
            short nType = arrFilter[j].TypeCode;
            // A dotted pair ends at its DottedPair marker, a plain list at ListEnd. Setting i = j
            // moves past that marker.
            if (nType == (short)LispDataType.DottedPair || nType == (short)LispDataType.ListEnd) break;
            lstItems.Add(arrFilter[j]);
          }
          i = j;
          // Only two-element items whose first element is an integer group code are used. Anything
          // else is dropped without notice.
          if (lstItems.Count == 2 && (lstItems[0].TypeCode == (short)LispDataType.Int16 || lstItems[0].TypeCode == (short)LispDataType.Int32))
            lstDxf.Add(new TypedValue(System.Convert.ToInt32(lstItems[0].Value), LispValue(lstItems[1])));
        }
        else if (tv.TypeCode == (short)LispDataType.Text)
          lstValues.Add(tv.Value as string ?? string.Empty);
        else if (tv.TypeCode < 5000 && tv.TypeCode > -5000)
          lstDxf.Add(tv);
      }
    }

    private static object LispValue(TypedValue tv)
    {
      switch ((LispDataType)tv.TypeCode)
      {
        // A 2D point is given Z 0.
        case LispDataType.Point2d:
          Autodesk.AutoCAD.Geometry.Point2d pt = (Autodesk.AutoCAD.Geometry.Point2d)tv.Value;
          return new Autodesk.AutoCAD.Geometry.Point3d(pt.X, pt.Y, 0);
        default:
          return tv.Value;
      }
    }

    /// <summary>Passt der Text auf das Muster (wie wcmatch, ohne Beachtung der Groß- und Kleinschreibung)?</summary>
    private static bool WcMatch(string strText, string strPattern)
    {
      if (strText == null || strPattern == null) return false;
      foreach (string strOne in SplitPattern(strPattern))
      {
        // A lone "~" is a literal tilde, not a negation. A part starting with "~" matches text
        // that does not fit the rest.
        bool bNot = strOne.StartsWith("~") && strOne.Length > 1;
        string strRegex = "^" + ToRegex(bNot ? strOne.Substring(1) : strOne) + "$";
        // The parts are alternatives: "A*,~B*" matches anything that starts with A or does not
        // start with B.
        if (Regex.IsMatch(strText, strRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) != bNot) return true;
      }
      return false;
    }

    // Muster an Kommas teilen, außer hinter einem Gravis
    private static IEnumerable<string> SplitPattern(string strPattern)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < strPattern.Length; i++)
      {
        // The backquote is kept together with the next character so that ToRegex can read it as
        // literal. An escaped comma does not split the pattern.
        if (strPattern[i] == '`' && i + 1 < strPattern.Length) { sb.Append(strPattern[i]).Append(strPattern[++i]); continue; }
        if (strPattern[i] == ',') { yield return sb.ToString(); sb.Clear(); continue; }
        sb.Append(strPattern[i]);
      }
      // The last part is always returned, even when empty: "A," gives "A" and "".
      yield return sb.ToString();
    }

    private static string ToRegex(string strPattern)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < strPattern.Length; i++)
      {
        char c = strPattern[i];
        switch (c)
        {
          // A backquote with nothing after it adds nothing.
          case '`': if (i + 1 < strPattern.Length) sb.Append(Regex.Escape(strPattern[++i].ToString())); break;
          case '*': sb.Append(".*"); break;
          case '?': sb.Append('.'); break;
          case '#': sb.Append("[0-9]"); break;
          // Letters include the German umlauts and ß.
          case '@': sb.Append("[A-Za-zÄÖÜäöüß]"); break;
          // "." matches one character that is neither a letter nor a digit.
          case '.': sb.Append("[^A-Za-z0-9]"); break;
          case '[':
            int nEnd = strPattern.IndexOf(']', i + 1);
            // An unclosed "[" is taken as a literal bracket.
            if (nEnd < 0) { sb.Append("\\["); break; }
            string strSet = strPattern.Substring(i + 1, nEnd - i - 1);
            // "[~0-9]" becomes "[^0-9]".
            bool bNeg = strSet.StartsWith("~");
            if (bNeg) strSet = strSet.Substring(1);
            // Backslash, "[" and "^" are escaped inside the set; "-" keeps its meaning as a range.
            sb.Append('[').Append(bNeg ? "^" : "").Append(strSet.Replace("\\", "\\\\").Replace("[", "\\[").Replace("^", "\\^")).Append(']');
            i = nEnd;
            break;
          default: sb.Append(Regex.Escape(c.ToString())); break;
        }
      }
      return sb.ToString();
    }
  }
}
