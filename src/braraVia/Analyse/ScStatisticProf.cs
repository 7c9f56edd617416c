/*
 * Collects per-object figures for a statistic. ScStatisticProf turns a profile id into a display
 * name and looks up the installed profile. ScStatPolyline and ScStatPolygon read closure, length,
 * vertex count, area, island and error data from an AutoCAD curve when they are constructed.
 * ScStatPolygon runs the polyline constructor first and then overrides the geometry type, so both
 * classes share one constructor path. Update(IslandData) can later replace the island data and
 * Update(Curve) the error count, and the text properties turn the stored values into display
 * strings.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using braraVia.StadtCAD;

namespace braraVia.Analyse
{
  public class ScStatisticProf
  {
    private string _Id = null;
    private string _Name = "*** Ohne Profilkennung ***";
    private ObjectProfile _Profile = null;
    private bool _IsValid = false;

    public string Id { get { return _Id; } }
    public string Name { get { return _Name; } }
    public ObjectProfile Profile { get { return _Profile; } }
    public bool IsValid { get { return _IsValid; } }

    #region ScStatisticProf
    /// <summary>
    /// Only a non-empty id found in ObjectProfiles.Installed gives IsValid true and a Profile. A
    /// null id, an empty string and an unknown id each leave Profile null and set their own
    /// placeholder name; the unknown case keeps the id in the name.
    /// </summary>
    public ScStatisticProf(string ProfId)
    {
      _Id = ProfId;
      if (_Id == null)
      {
        _Name = "*** Objekt aus alter " + Properties.Version.Name + "-Version ***";
        return;
      }

      if (_Id == "")
      {
        _Name = "*** Leerstring als Profilkennung ***";
        return;
      }

      ObjectProfile oProf = ObjectProfiles.Installed[_Id];
      if (oProf == null)
      {
        _Name = "Unbekanntes Objektprofil " + _Id;
        return;
      }

      _Name = oProf.Name;
      _Profile = oProf;
      _IsValid = true;
    }
    #endregion
  }
  /// <summary>2D/3D-Polyline zahlenmäßig auswerten</summary>
  public class ScStatPolyline : ScStatGeometry
  {
    #region ScStatPolyline
    public ScStatPolyline(Entity oEnt)
      : base(oEnt)
    {
      // The entity is assumed to be a Curve. The length is the distance at the end parameter,
      // which is the full curve length.
      Curve oCurve = oEnt as Curve;
      _Closed = oCurve.Closed;
      _Length = oCurve.GetDistanceAtParameter(oCurve.EndParam);
      _NumberOfVertices = AutoCAD.Pline.NumberOfVertices(oEnt as Curve);
      _Type = GeometryType.Polyline;
    }
    #endregion

    #region Properties
    private bool _Closed = false;
    public bool Closed { get { return _Closed; } }
    private double _Length = 0;
    public double Length { get { return _Length; } }
    private int _NumberOfVertices = 0;
    public int NumberOfVertices { get { return _NumberOfVertices; } }
    #endregion
  }

  public class ScStatPolygon : ScStatPolyline
  {
    #region ScStatPolygon
    public ScStatPolygon(Entity oEnt)
      : base(oEnt)
    {
      _Type = GeometryType.Polygon;
      _OvlType = braraVia.StadtCAD.ScObj.GetOvlType(oEnt);
      // Until Update(IslandData) replaces it, the island data holds only the curve's own area and
      // 0. Errors are counted at construction only when the global ReadErrors flag is on.
      _Islands = new IslandData((oEnt as Curve).Area, 0);

      if (Statistic.ReadErrors)
        Update(oEnt as Curve);
    }
    #endregion

    #region Data
    private int _NumberOfErrors = 0;
    private int _OvlType = 0;
    #endregion

    #region Properties
    private IslandData _Islands;

    public double Area { get { return _Islands.AreaGeometry; } }
    public double AreaReal { get { return _Islands.Area; } }
    public int NumberOfIslands { get { return (_Islands.Islands != null ? _Islands.Islands.Count : 0); } }
    public int NumberOfIdentical { get { return (_Islands.Identic != null ? _Islands.Identic.Count : 0); } }
    public int NumberOfErrors { get { return _NumberOfErrors; } }
    /// <summary>
    /// Writes each island handle in hexadecimal followed by a space, and writes 0 for a null
    /// handle. Handles 0x1A and 0x2F give "1A 2F ", and no islands give an empty string.
    /// </summary>
    public string ListOfIslands
    {
      get
      {
        string str = "";
        if (_Islands.Islands != null && _Islands.Islands.Count > 0)
        {
          foreach (ObjectId id in _Islands.Islands)
            str = str + (!id.Handle.IsNull ? id.Handle.Value.ToString("X") : "0") + " ";
        }
        return str;
      }
    }
    public string ListOfIdentical
    {
      get
      {
        string str = "";
        if (_Islands.Identic != null && _Islands.Identic.Count > 0)
        {
          foreach (ObjectId id in _Islands.Identic)
            str = str + (!id.Handle.IsNull ? id.Handle.Value.ToString("X") : "0") + " ";
        }
        return str;
      }
    }

    public int OvlType { get { return _OvlType; } }
    public string TextIslandType
    {
      get
      {
        if (_Type != GeometryType.Polygon)
          return "";
        return ScObj.GetOvlText(_OvlType);
      }
    }
    /// <summary>
    /// An error count above zero takes precedence. Otherwise the ReadErrors flag, as it is at the
    /// moment of the call, decides between not checked and valid.
    /// </summary>
    public string TextValidPolygon
    {
      get
      {
        if (_NumberOfErrors > 0)
          return _NumberOfErrors.ToString() + " Fehler";
        if (!Statistic.ReadErrors)
          return "nicht geprüft";
        return "gültig";
      }
    }
    #endregion

    #region Functions
    public void Update(IslandData oData)
    {
      _Islands = oData;
    }

    /// <summary>
    /// With doHighlight, error markers are placed using the statistic's cross and double block
    /// definitions; without it, the errors are counted without markers. Either way, the previous
    /// count is overwritten.
    /// </summary>
    public void Update(Curve oCurve, bool doHighlight = false)
    {
      if (doHighlight)
        _NumberOfErrors = AutoCAD.PlineErrorMarkerCollection.Add(oCurve, Statistic.BlockDefCrosses, Statistic.BlockDefDoubles).NumberOfErrors;
      else
        _NumberOfErrors = new AutoCAD.PlineErrorData(oCurve).NumberOfErrors;
    }
    #endregion
  }
}
