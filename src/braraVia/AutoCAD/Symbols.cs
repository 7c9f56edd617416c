using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
  /// <summary>
  /// Symbole für Marker: Blockdefinitionen, die bei Bedarf in der Zeichnung angelegt werden. Jedes Symbol ist etwa eine Einheit groß,
  /// sein Einfügepunkt ist die markierte Stelle; es liegt auf Layer 0 mit Farbe VonBlock, so dass die Referenz seine Farbe bestimmt.
  /// </summary>
  public static class Symbols
  {
    /// <summary>Die Symbole</summary>
    public enum SymbolType
    {
      /// <summary>Offene Pfeilspitze, Spitze im Einfügepunkt, in Richtung X</summary>
      EndPoint,
      /// <summary>Schräges Kreuz</summary>
      Cross,
      /// <summary>Fahne an einem Mast, Fuß im Einfügepunkt</summary>
      Flag,
      /// <summary>Gleichseitiges Dreieck mit der Spitze nach oben</summary>
      UpTriangle,
      /// <summary>Fehler: Kreuz im Kreis (Selbstüberschneidung)</summary>
      ErrorCross,
      /// <summary>Fehler: zwei Kreise ineinander (doppelter Punkt)</summary>
      ErrorDouble
    }

    /// <summary>Blockname des Symbols</summary>
    private static string BlockName(SymbolType nType)
    {
      switch (nType)
      {
        case SymbolType.EndPoint: return "SC_MARKER_ARROWOPEN";
        case SymbolType.Cross: return "SC_MARKER_CROSS";
        case SymbolType.Flag: return "SC_MARKER_FLAG";
        case SymbolType.UpTriangle: return "SC_MARKER_UPTRIANGLE";
        case SymbolType.ErrorCross: return "SC_ERROR_CROSS";
        // The default covers ErrorDouble and any value outside the enum.
        default: return "SC_ERROR_DOUBLE";
      }
    }

    /// <summary>Blockdefinition des Symbols; wird angelegt, wenn es sie noch nicht gibt</summary>
    /// <param name="oDb">Zeichnung; null für die aktuelle</param>
    /// <returns>ObjectId der Blockdefinition (BlockTableRecord), ObjectId.Null ohne Zeichnung</returns>
    public static ObjectId GetOrCreateSymbol(SymbolType nType, Database oDb = null)
    {
      if (oDb == null) oDb = Docs.CurrentDb;
      // With no drawing open there is nothing to create, so ObjectId.Null is returned.
      if (oDb == null) return ObjectId.Null;
      string strName = BlockName(nType);
      ObjectId nRet;
      using (Transaction oTrans = oDb.TransactionManager.StartTransaction())
      {
        BlockTable oBlocks = (BlockTable)oTrans.GetObject(oDb.BlockTableId, OpenMode.ForRead);
        // An existing block with this name is returned unchanged, whatever geometry it holds.
        if (oBlocks.Has(strName))
          nRet = oBlocks[strName];
        else
        {
          // The table is opened for write only when a block must be added.
          oBlocks.UpgradeOpen();
          BlockTableRecord oBlock = new BlockTableRecord();
          oBlock.Name = strName;
          oBlock.Origin = Point3d.Origin;
          // The block record goes into the table before its entities are appended, so they become
          // part of the database and can be added to the transaction.
          nRet = oBlocks.Add(oBlock);
          oTrans.AddNewlyCreatedDBObject(oBlock, true);
          foreach (Entity oEnt in NewParts(nType))
          {
            // Layer 0 and colour ByBlock let each reference decide the colour.
            oEnt.Layer = "0";
            oEnt.Color = Color.FromColorIndex(ColorMethod.ByBlock, 0);
            oBlock.AppendEntity(oEnt);
            oTrans.AddNewlyCreatedDBObject(oEnt, true);
          }
        }
        // Committed on both paths; an uncommitted transaction would drop a newly created block.
        oTrans.Commit();
      }
      return nRet;
    }

    /// <summary>Offene Pfeilspitze (SymbolType.EndPoint)</summary>
    public static ObjectId GetOrCreateArrowOpen(Database oDb = null)
    {
      return GetOrCreateSymbol(SymbolType.EndPoint, oDb);
    }

    /// <summary>Schräges Kreuz (SymbolType.Cross)</summary>
    public static ObjectId GetOrCreateCross(Database oDb = null)
    {
      return GetOrCreateSymbol(SymbolType.Cross, oDb);
    }

    /// <summary>Fahne (SymbolType.Flag)</summary>
    public static ObjectId GetOrCreateFlag(Database oDb = null)
    {
      return GetOrCreateSymbol(SymbolType.Flag, oDb);
    }

    /// <summary>Dreieck mit der Spitze nach oben (SymbolType.UpTriangle)</summary>
    public static ObjectId GetOrCreateTriangle(Database oDb = null)
    {
      return GetOrCreateSymbol(SymbolType.UpTriangle, oDb);
    }

    /// <summary>Fehlersymbol für Selbstüberschneidungen (SymbolType.ErrorCross)</summary>
    public static ObjectId GetOrCreateErrorCross(this Database oDb)
    {
      return GetOrCreateSymbol(SymbolType.ErrorCross, oDb);
    }

    /// <summary>Fehlersymbol für doppelte Punkte (SymbolType.ErrorDouble)</summary>
    public static ObjectId GetOrCreateErrorDouble(this Database oDb)
    {
      return GetOrCreateSymbol(SymbolType.ErrorDouble, oDb);
    }

    #region Geometrie

    // die Linien und Polylinien des Symbols
    private static List<Entity> NewParts(SymbolType nType)
    {
      List<Entity> lstRet = new List<Entity>();
      switch (nType)
      {
        case SymbolType.EndPoint:
          // Tip at (0,0), ends at (-1, ±0.25): one unit long, half a unit wide, pointing along +X.
          lstRet.Add(NewPline(false, -1, 0.25, 0, 0, -1, -0.25));
          break;
        case SymbolType.Cross:
          lstRet.Add(new Line(new Point3d(-0.5, -0.5, 0), new Point3d(0.5, 0.5, 0)));
          lstRet.Add(new Line(new Point3d(-0.5, 0.5, 0), new Point3d(0.5, -0.5, 0)));
          break;
        case SymbolType.Flag:
          lstRet.Add(new Line(Point3d.Origin, new Point3d(0, 1, 0)));
          // Closed triangle from the mast top (0,1) out to (0.6,0.82) and back to (0,0.64).
          lstRet.Add(NewPline(true, 0, 1, 0.6, 0.82, 0, 0.64));
          break;
        case SymbolType.UpTriangle:
          // Height of an equilateral triangle with side 1 is about 0.866; putting the base at -h/3
          // and the apex at 2h/3 places its centroid on the insertion point.
          double nH = Math.Sqrt(3) / 2;
          lstRet.Add(NewPline(true, -0.5, -nH / 3, 0.5, -nH / 3, 0, nH * 2 / 3));
          break;
        case SymbolType.ErrorCross:
          // 0.5/√2 ≈ 0.354 puts the ends of the diagonal cross on the circle of radius 0.5.
          double nD = 0.5 / Math.Sqrt(2);
          lstRet.Add(new Line(new Point3d(-nD, -nD, 0), new Point3d(nD, nD, 0)));
          lstRet.Add(new Line(new Point3d(-nD, nD, 0), new Point3d(nD, -nD, 0)));
          lstRet.Add(NewCircle(0.5));
          break;
        default:
          lstRet.Add(NewCircle(0.5));
          lstRet.Add(NewCircle(0.25));
          break;
      }
      return lstRet;
    }

    // Polylinie durch die Punkte x1, y1, x2, y2, ...
    private static Polyline NewPline(bool bClosed, params double[] arrXY)
    {
      Polyline oPline = new Polyline();
      // An odd last value has no partner and is ignored.
      for (int i = 0; i < arrXY.Length / 2; i++)
        oPline.AddVertexAt(i, new Point2d(arrXY[2 * i], arrXY[2 * i + 1]), 0, 0, 0);
      oPline.Closed = bClosed;
      return oPline;
    }

    // Kreis um den Einfügepunkt als geschlossene Polylinie aus zwei Halbkreisen
    private static Polyline NewCircle(double nRadius)
    {
      Polyline oPline = new Polyline();
      // Bulge 1 makes each segment a half circle, from (r,0) to (-r,0) and back once closed.
      oPline.AddVertexAt(0, new Point2d(nRadius, 0), 1, 0, 0);
      oPline.AddVertexAt(1, new Point2d(-nRadius, 0), 1, 0, 0);
      oPline.Closed = true;
      return oPline;
    }

    #endregion
  }
}
