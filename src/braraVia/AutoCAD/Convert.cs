using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.Common;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Umwandlungen zwischen AutoCAD, AutoLISP und .NET. Die Methoden für ResultBuffer lassen sich
  /// auch als Erweiterung aufrufen (rb.Count() wie Convert.Count(rb)).
  /// </summary>
  public static class Convert
  {
    #region Lisp-Argumente lesen

    /// <summary>Anzahl der Werte im ResultBuffer (0 für keinen)</summary>
    public static int Count(this ResultBuffer rb)
    {
      // Counts every value, list markers included, so the list (1 2) gives 4.
      return rb == null ? 0 : rb.AsArray().Length;
    }

    /// <summary>Wert an der Stelle nPos, wenn er vom Typ nType ist, sonst null</summary>
    public static object Nth(this ResultBuffer rb, int nPos, LispDataType nType)
    {
      return rb == null ? null : Nth(rb.AsArray(), nPos, nType);
    }

    /// <summary>Wert an der Stelle nPos, wenn er vom Typ nType ist, sonst null</summary>
    public static object Nth(TypedValue[] arrValues, int nPos, LispDataType nType)
    {
      // Positions count over the flat array, markers included. Out of range or the wrong type
      // gives null.
      if (arrValues == null || nPos < 0 || nPos >= arrValues.Length || arrValues[nPos].TypeCode != (short)nType) return null;
      return arrValues[nPos].Value;
    }

    /// <summary>Enthält der ResultBuffer eine Liste?</summary>
    public static bool ContainsList(this ResultBuffer rb)
    {
      return rb != null && ContainsList(rb.AsArray());
    }

    /// <summary>Enthalten die Werte eine Liste?</summary>
    public static bool ContainsList(TypedValue[] arrValues)
    {
      return ContainsType(arrValues, LispDataType.ListBegin);
    }

    /// <summary>Enthalten die Werte einen vom Typ nType?</summary>
    public static bool ContainsType(TypedValue[] arrValues, LispDataType nType)
    {
      return arrValues != null && arrValues.Any(tv => tv.TypeCode == (short)nType);
    }

    /// <summary>Stelle des ersten Listenanfangs ab nStart, -1, wenn keiner folgt</summary>
    public static int StartOfList(TypedValue[] arrValues, int nStart)
    {
      // A negative start is treated as 0.
      for (int i = Math.Max(nStart, 0); arrValues != null && i < arrValues.Length; i++)
        if (arrValues[i].TypeCode == (short)LispDataType.ListBegin) return i;
      return -1;
    }

    /// <summary>Texte einer Liste an der Stelle nStart (oder aller Werte ab dort); null, wenn einer kein Text ist</summary>
    public static string[] GetArrayOfStrings(this ResultBuffer rb, int nStart)
    {
      return rb == null ? null : GetArrayOfStrings(rb.AsArray(), nStart);
    }

    /// <summary>Texte einer Liste an der Stelle nStart (oder aller Werte ab dort); null, wenn einer kein Text ist</summary>
    public static string[] GetArrayOfStrings(TypedValue[] arrValues, int nStart)
    {
      TypedValue[] arrItems = ItemsFrom(arrValues, nStart);
      // An empty list gives an empty array, not null.
      if (arrItems == null || arrItems.Any(tv => tv.TypeCode != (short)LispDataType.Text)) return null;
      return arrItems.Select(tv => (string)tv.Value).ToArray();
    }

    /// <summary>Objekte eines Auswahlsatzes, einer Liste an der Stelle nStart (oder aller Werte ab dort); null, wenn eines keines ist</summary>
    public static ObjectId[] GetArrayOfObjectIds(TypedValue[] arrValues, int nStart)
    {
      // A selection set at nStart is taken as a whole.
      if (arrValues != null && nStart >= 0 && nStart < arrValues.Length && arrValues[nStart].Value is SelectionSet)
        return ((SelectionSet)arrValues[nStart].Value).GetObjectIds();
      TypedValue[] arrItems = ItemsFrom(arrValues, nStart);
      if (arrItems == null || arrItems.Any(tv => tv.TypeCode != (short)LispDataType.ObjectId)) return null;
      return arrItems.Select(tv => (ObjectId)tv.Value).ToArray();
    }

    /// <summary>Punkte einer Liste an der Stelle nStart (oder aller Werte ab dort); null, wenn einer keiner ist</summary>
    public static Point3d[] GetArrayOfPoints(TypedValue[] arrValues, int nStart)
    {
      TypedValue[] arrItems = ItemsFrom(arrValues, nStart);
      if (arrItems == null || arrItems.Any(tv => !(tv.Value is Point3d || tv.Value is Point2d))) return null;
      // 2D points are given Z 0.
      return arrItems.Select(tv => tv.Value is Point2d ? new Point3d(((Point2d)tv.Value).X, ((Point2d)tv.Value).Y, 0) : (Point3d)tv.Value).ToArray();
    }

    /// <summary>Felder eines Datensatzes aus gepunkteten Paaren (FELD . Wert) ab der Stelle nStart, auch in einer Liste</summary>
    public static DataRecord GetRecord(TypedValue[] arrValues, int nStart)
    {
      List<object> lstItems = Parse(arrValues, nStart);
      // A single list around everything is unwrapped, so ((A . 1)) and (A . 1) read alike.
      if (lstItems.Count == 1 && lstItems[0] is List<object>) lstItems = (List<object>)lstItems[0];
      return ToRecord(lstItems);
    }

    /// <summary>Datensätze (Listen gepunkteter Paare) ab der Stelle nStart, auch in einer Liste; null, wenn keiner da ist</summary>
    public static DataRecords GetRecords(TypedValue[] arrValues, int nStart)
    {
      List<object> lstItems = Parse(arrValues, nStart);
      // Unwrapped only when every element is itself a list, so a single record is not taken apart.
      if (lstItems.Count == 1 && lstItems[0] is List<object> && ((List<object>)lstItems[0]).All(o => o is List<object>))
        lstItems = (List<object>)lstItems[0];
      DataRecords lstRet = new DataRecords();
      foreach (object oItem in lstItems)
      {
        DataRecord oRec = oItem is List<object> ? ToRecord((List<object>)oItem) : null;
        // One item that is not a list, or that yields an empty record, makes the whole result
        // null.
        if (oRec == null || oRec.Count == 0) return null;
        lstRet.Add(oRec);
      }
      // No records at all gives null, not an empty list.
      return lstRet.Count > 0 ? lstRet : null;
    }

    #endregion

    #region Lisp-Ergebnisse schreiben

    /// <summary>Beginnt eine Lisp-Liste</summary>
    public static void ListBegin(this ResultBuffer rb)
    {
      rb.Add(new TypedValue((int)LispDataType.ListBegin));
    }

    /// <summary>Schließt eine Lisp-Liste</summary>
    public static void ListEnd(this ResultBuffer rb)
    {
      rb.Add(new TypedValue((int)LispDataType.ListEnd));
    }

    /// <summary>Fügt das Paar (Schlüssel . Wert) an; eine Folge von Werten ergibt (Schlüssel Wert ...)</summary>
    public static void AddDottedPair(this ResultBuffer rb, object oKey, object oValue)
    {
      ListBegin(rb);
      rb.Add(GetTypedValue(oKey));
      // Strings are IEnumerable too and are excluded here. A sequence gives (key v1 v2 ...) with
      // no dot; a null value gives (key).
      if (oValue is IEnumerable && !(oValue is string))
      {
        foreach (object oItem in (IEnumerable)oValue) rb.Add(GetTypedValue(oItem));
        ListEnd(rb);
      }
      else if (oValue == null)
        ListEnd(rb);
      else
      {
        rb.Add(GetTypedValue(oValue));
        // A dotted pair is written as ListBegin, key, value, DottedPair, with no ListEnd after it.
        rb.Add(new TypedValue((int)LispDataType.DottedPair));
      }
    }

    /// <summary>Lisp-Wert eines .NET-Werts</summary>
    public static TypedValue GetTypedValue(this object oValue)
    {
      if (oValue == null || oValue is DBNull) return new TypedValue((int)LispDataType.Nil);
      if (oValue is TypedValue) return (TypedValue)oValue;
      // false becomes nil, true becomes T.
      if (oValue is bool) return new TypedValue((int)((bool)oValue ? LispDataType.T_atom : LispDataType.Nil));
      if (oValue is string) return new TypedValue((int)LispDataType.Text, oValue);
      if (oValue is short) return new TypedValue((int)LispDataType.Int16, oValue);
      // && binds tighter than ||: every int and every long inside the int range becomes Int32.
      if (oValue is int || oValue is long && (long)oValue >= int.MinValue && (long)oValue <= int.MaxValue)
        return new TypedValue((int)LispDataType.Int32, System.Convert.ToInt32(oValue));
      // A long outside the int range becomes a double, for example 3000000000 becomes 3E9. Above
      // 2^53 it loses precision.
      if (oValue is double || oValue is float || oValue is decimal || oValue is long)
        return new TypedValue((int)LispDataType.Double, System.Convert.ToDouble(oValue, CultureInfo.InvariantCulture));
      if (oValue is ObjectId) return new TypedValue((int)LispDataType.ObjectId, oValue);
      if (oValue is Point3d) return new TypedValue((int)LispDataType.Point3d, oValue);
      if (oValue is Point2d) return new TypedValue((int)LispDataType.Point2d, oValue);
      if (oValue is SelectionSet) return new TypedValue((int)LispDataType.SelectionSet, oValue);
      // Dates are passed as text in the fixed form yyyy-MM-dd HH:mm:ss.
      if (oValue is DateTime) return new TypedValue((int)LispDataType.Text, ((DateTime)oValue).ToString("yyyy-MM-dd HH:mm:ss"));
      return new TypedValue((int)LispDataType.Text, oValue.ToString());
    }

    /// <summary>Lisp-Liste der Werte</summary>
    public static ResultBuffer GetList(object[] arrValues)
    {
      // Null gives null, not an empty list.
      if (arrValues == null) return null;
      ResultBuffer rb = new ResultBuffer();
      ListBegin(rb);
      foreach (object oValue in arrValues) rb.Add(GetTypedValue(oValue));
      ListEnd(rb);
      return rb;
    }

    /// <summary>Ein Datensatz als Lisp-Liste gepunkteter Paare</summary>
    public static ResultBuffer GetRecord(DataRecord oRecord)
    {
      ResultBuffer rb = new ResultBuffer();
      AddRecord(rb, oRecord);
      return rb;
    }

    /// <summary>Fügt einen Datensatz als Liste gepunkteter Paare an</summary>
    public static void AddRecord(ResultBuffer rb, DataRecord oRecord)
    {
      ListBegin(rb);
      foreach (KeyValuePair<string, object> oKvp in oRecord) AddDottedPair(rb, oKvp.Key, oKvp.Value);
      ListEnd(rb);
    }

    /// <summary>Datensätze als Lisp-Liste von Listen gepunkteter Paare</summary>
    public static ResultBuffer GetRecords(DataRecords lstRecords)
    {
      ResultBuffer rb = new ResultBuffer();
      ListBegin(rb);
      foreach (DataRecord oRecord in lstRecords) AddRecord(rb, oRecord);
      ListEnd(rb);
      return rb;
    }

    /// <summary>Datensätze als Lisp-Liste von Listen gepunkteter Paare (wie GetRecords)</summary>
    public static ResultBuffer AddRecords(DataRecords lstRecords)
    {
      return GetRecords(lstRecords);
    }

    #endregion

    /// <summary>Objekt zum Handle (hexadezimal) in der aktuellen Zeichnung, ObjectId.Null, wenn es keines gibt</summary>
    public static ObjectId HandleToObjectId(string strHandle)
    {
      long nHandle;
      // The handle is read as hexadecimal after trimming, so "1A3" gives 419. Text that is not hex
      // gives ObjectId.Null.
      if (strHandle == null || !long.TryParse(strHandle.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out nHandle))
        return ObjectId.Null;
      // GetObjectId throws for an unknown handle; that is returned as ObjectId.Null.
      try { return Docs.CurrentDb.GetObjectId(false, new Handle(nHandle), 0); }
      catch (Autodesk.AutoCAD.Runtime.Exception) { return ObjectId.Null; }
    }

    #region Hilfen

    // die Werte der Liste, die an der Stelle nStart beginnt, oder alle Werte ab dort
    private static TypedValue[] ItemsFrom(TypedValue[] arrValues, int nStart)
    {
      if (arrValues == null || nStart < 0 || nStart >= arrValues.Length) return null;
      if (arrValues[nStart].TypeCode != (short)LispDataType.ListBegin)
        return arrValues.Skip(nStart).ToArray();
      List<TypedValue> lstRet = new List<TypedValue>();
      // Stops at the first ListEnd, whatever its depth.
      for (int i = nStart + 1; i < arrValues.Length && arrValues[i].TypeCode != (short)LispDataType.ListEnd; i++)
        lstRet.Add(arrValues[i]);
      return lstRet.ToArray();
    }

    // liest die Werte ab nStart als Atome, Listen (List<object>) und Paare (KeyValuePair<object, object>)
    private static List<object> Parse(TypedValue[] arrValues, int nStart)
    {
      // A stack of open lists; the bottom entry is the result.
      Stack<List<object>> stkLists = new Stack<List<object>>();
      stkLists.Push(new List<object>());
      for (int i = Math.Max(nStart, 0); arrValues != null && i < arrValues.Length; i++)
      {
        switch ((LispDataType)arrValues[i].TypeCode)
        {
          case LispDataType.ListBegin:
            stkLists.Push(new List<object>());
            break;
          case LispDataType.ListEnd:
          case LispDataType.DottedPair:
            // A closing marker with no open list is ignored.
            if (stkLists.Count < 2) break;
            List<object> lstDone = stkLists.Pop();
            // Only a group of exactly two values becomes a pair; otherwise it is kept as a list.
            if (arrValues[i].TypeCode == (short)LispDataType.DottedPair && lstDone.Count == 2)
              stkLists.Peek().Add(new KeyValuePair<object, object>(lstDone[0], lstDone[1]));
            else
              stkLists.Peek().Add(lstDone);
            break;
          case LispDataType.Nil:
            stkLists.Peek().Add(null);
            break;
          case LispDataType.T_atom:
            stkLists.Peek().Add(true);
            break;
          default:
            stkLists.Peek().Add(arrValues[i].Value);
            break;
        }
      }
      // Lists still open at the end are closed, so unbalanced input still gives a result.
      while (stkLists.Count > 1) { List<object> lstOpen = stkLists.Pop(); stkLists.Peek().Add(lstOpen); }
      return stkLists.Pop();
    }

    // Paare einer Liste als Datensatz; (FELD Wert ...) zählt als Paar mit der Liste der Werte
    private static DataRecord ToRecord(List<object> lstItems)
    {
      DataRecord oRec = new DataRecord();
      foreach (object oItem in lstItems)
      {
        if (oItem is KeyValuePair<object, object>)
        {
          KeyValuePair<object, object> oPair = (KeyValuePair<object, object>)oItem;
          // A later key overwrites an earlier one; pairs with a null key are skipped.
          if (oPair.Key != null) oRec[oPair.Key.ToString()] = oPair.Value;
        }
        else if (oItem is List<object> && ((List<object>)oItem).Count > 0 && ((List<object>)oItem)[0] is string)
        {
          List<object> lstPair = (List<object>)oItem;
          // (FELD Wert) stores the value, (FELD a b) stores the array [a, b], and (FELD) stores an
          // empty array.
          oRec[(string)lstPair[0]] = lstPair.Count == 2 ? lstPair[1] : lstPair.Skip(1).ToArray();
        }
      }
      return oRec;
    }

    #endregion
  }
}
