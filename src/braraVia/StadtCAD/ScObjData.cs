/*
 * Turns object codes, each a profile and code pair, into attribute data read through
 * ObjectManager, and turns that data back into DataRecord rows. ScObjData checks the pair, stores
 * it as an ScCode and reads its fields. An optional static cache, keyed by the code's Comb string,
 * lets later instances copy earlier results instead of reading again. ScDbObj is a separate holder
 * for code, parent, name, geometry type and icon. ScObjDatas collects ScObjData items and turns
 * them into records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using braraVia.Common;


namespace braraVia.StadtCAD
{
  public class ScObjDatas: List<ScObjData>
  {
    public ScObjDatas() { }
    public ScObjDatas(IEnumerable<ScObjData> lstData)
    {
      if (lstData.Count() > 0)
        AddRange(lstData);
    }
    /// <summary>
    /// An empty list gives an empty DataRecords. Otherwise each item adds one record, in list
    /// order.
    /// </summary>
    public DataRecords AsRecords()
    {
      DataRecords lstRecords = new DataRecords();
      if (Count > 0)
        lstRecords.AddRange(from oItem in this select oItem.AsRecord());
      return lstRecords;
    }
  }
  public class ScDbObj
  {
    private string _Code = "";
    private string _Parent = "";
    private string _Name = "";
    private GeometryType _Type = GeometryType.None;
    private int    _Icon = -1;

    /// <summary>
    /// False when Parent is null; otherwise ObjectManager.IsRoot decides.
    /// </summary>
    public bool AtRoot => _Parent != null && ObjectManager.IsRoot(_Parent);
    public string Code { get => _Code; set=> _Code=value; }
    public string Parent { get => _Parent; set => _Parent = value; }
    public string Name { get => _Name; set => _Name = value; }
    public GeometryType Type { get => _Type; set => _Type = value; }
    public int    Icon { get => _Icon; set => _Icon=value; }
    public ScDbObj() { }
    /// <summary>
    /// An object that names itself as its parent is moved under the first root entry. The icon
    /// comes from the geometry type: 2 for Polygon, 3 for Polyline, 4 for Block and 0 for all other
    /// types. The parameterless constructor keeps -1.
    /// </summary>
    public ScDbObj(string strCode, string strName, string strParent, object oType)
    {
      _Code = strCode;
      _Name = strName;
      _Parent = strParent;
      _Type = GeometryTypeReader.Get(oType.ToInt());
      if (_Parent == _Code)
        _Parent = ObjectManager.RootList[0];
      switch (_Type)
      {
        case GeometryType.Polygon:  _Icon = 2; break;
        case GeometryType.Polyline: _Icon = 3; break;
        case GeometryType.Block:    _Icon = 4; break;
        default:                    _Icon = 0; break;
      }
    }
    public override string ToString()
    {
      // Uses the runtime type's name. For example, code "100" with name "Road" gives "ScDbObj 100
      // Road", and an empty name gives "ScDbObj 100".
      return GetType().Name + " " + Code + (Name != "" ? " " + Name : "");
    }
  }
  public class ScObjData
  {
    /// <summary>
    /// These are the attribute fields requested from ObjectManager.FieldsGet for each code.
    /// </summary>
    private static string[] arrFields= new string[] { "FLAECHE", "TYPUS", "MITSYMB", "UEBERL", "INSEL_KENN", "RECHT", "RECHT2", "WERT1", "WERT2", "WERT3" };
    private static Dictionary<string,ScObjData> _ReadedData= new Dictionary<string, ScObjData>();
    private static bool _UseList = false;
    public static Dictionary<string,ScObjData> ReadedData => _ReadedData;
    /// <summary>
    /// Setting this flag, even to its current value, empties the cache, so no entry survives a mode
    /// switch.
    /// </summary>
    public static bool UseList { get => _UseList; set { _UseList = value; _ReadedData.Clear(); }}
    protected bool   _HasSymbol = false;
    protected bool   _IsFolder = false;
    protected bool   _IslandDetection = false;
    protected bool   _IsOverlayObject = false;
    protected bool   _IsValid = false;
    protected string _Legend1 = "";
    protected string _Legend2 = "";
    protected string _Name = "";
    protected GeometryType _Topology = GeometryType.None;
    protected ScCode _ScData = null;
    protected ScDataState _ValidationState = ScDataState.NoScCode;
    /// <summary>
    /// The three values stay 1 when no database row is found.
    /// </summary>
    protected double _Value1 = 1;
    protected double _Value2 = 1;
    protected double _Value3 = 1;
    public bool HasSymbol => _HasSymbol;
    public bool IsFolder => _IsFolder;
    public bool IslandDetection => _IslandDetection;
    public bool IsOverlayObject => _IsOverlayObject;
    public bool IsValid => _IsValid;
    public string Legend1 => _Legend1;
    public string Legend2 => _Legend2;
    public string Name => _Name;
    public ScCode ScData => _ScData;
    public GeometryType Topology => _Topology;
    public ScDataState ValidationState => _ValidationState;
    public double Value1 => _Value1;
    public double Value2 => _Value2;
    public double Value3 => _Value3;
    protected ScObjData() { }
    public ScObjData(ScCode oCode): this (oCode.Prof, oCode.Code) { }
    /// <summary>
    /// CheckData must run first, because ReadFromDatabase reads the ScCode that it creates.
    /// </summary>
    public ScObjData(string strProf, string strCode)
    {
      CheckData(strProf, strCode);
      ReadFromDatabase();
    }
    public DataRecord AsRecord()
    {
      // Writes the ScCode keys, FLAECHE, TYPUS, the legends and the values. MITSYMB, UEBERL and
      // INSEL_KENN are read but not written back.
      DataRecord oRecord = new DataRecord() { { "PROF_ID", ScData.Prof }, { "CODE", ScData.Code}, { "COMB", ScData.Comb}, { "COUNT", ScData.Count}, { "FLAECHE", GeometryTypeReader.ToInt(Topology)}, { "TYPUS", Name }, { "RECHT", Legend1 }, { "RECHT2", Legend2 }, { "WERT1", Value1 }, { "WERT2", Value2 }, { "WERT3", Value3 } };
      return oRecord;
    }
    protected void CheckData(string strProf, string strCode)
    {
      // The code checks overwrite the state, while the profile checks add flags to it. For
      // example, an empty code with an unknown profile gives EmptyCodeString combined with
      // ProfileNotFound.
      _ValidationState = ScDataState.CorrectData;
      if (strCode == null)
      {
        _ValidationState = ScDataState.NoScCode;
        strCode = "";
      }
      else if (strCode == "")
        _ValidationState = ScDataState.EmptyCodeString;
      if (strProf == null)
      {
        _ValidationState |= ScDataState.NoScProf; 
       // A null or empty profile falls back to the active profile ID. That ID is used in the
       // ScCode, but the flag still records the fallback.
       strProf = ObjectProfiles.ActiveProfileID;
      }
      else if (strProf == "")
      {
        _ValidationState |= ScDataState.EmptyProfString;
        strProf = ObjectProfiles.ActiveProfileID;
      }
      else if (!ObjectProfiles.Exists(strProf))
        _ValidationState |= ScDataState.ProfileNotFound;
      _ScData = new ScCode(strProf, strCode);
    }
    protected void CopyFrom(ScObjData oSource)
    {
      _IsFolder = oSource._IsFolder;
      _IslandDetection = oSource._IslandDetection;
      _IsOverlayObject = oSource._IsOverlayObject;
      _IsValid = oSource._IsValid;
      _Name = oSource._Name;
      _Topology = oSource._Topology;
      _HasSymbol = oSource._HasSymbol;
      _Legend1 = oSource._Legend1;
      _Legend2 = oSource._Legend2;
      _Value1 = oSource._Value1;
      _Value2 = oSource._Value2;
      _Value3 = oSource._Value3;
      // Only the source's ObjectNotFound flag is merged in, so this instance keeps the flags it
      // set in CheckData. ScData is not copied.
      _ValidationState |= oSource._ValidationState & ScDataState.ObjectNotFound;
    }
    
    protected void ReadFromDatabase()
    {      
      string strScComb = ScData.Comb;
      if (_UseList && _ReadedData.ContainsKey(strScComb))
      {
        ScObjData oSource = _ReadedData[strScComb];
        CopyFrom(oSource);
        // Calls Increase on the cached entry's ScCode, not on this instance's own one.
        oSource.ScData.Increase();
      }
      else
      {
        DataRecord   oData = ObjectManager.FieldsGet(_ScData.Prof, _ScData.Code, arrFields);
        if (oData != null)
        {
          _ValidationState = ValidationState;
          _IsValid = true;
          _Topology = GeometryTypeReader.Get(oData["FLAECHE"].ToInt());
          _HasSymbol = oData["MITSYMB"].ToString(false) == "1";
          _Legend1 = oData["RECHT"].ToString(false);
          _Legend2 = oData["RECHT2"].ToString(false);
          _Value1 = oData["WERT1"].ToDouble();
          _Value2 = oData["WERT2"].ToDouble();
          _Value3 = oData["WERT3"].ToDouble();
          // An object with no geometry type is treated as a folder.
          _IsFolder = _Topology == GeometryType.None;
          _Name = oData["TYPUS"].ToString();
          _IslandDetection = oData["INSEL_KENN"].ToString() == "1";
          _IsOverlayObject = oData["UEBERL"].ToString() == "1";
        }
        else
        {
          _ValidationState |= ScDataState.ObjectNotFound;
          _IsValid = false;
        }
        // Found and not-found results are both cached. A later copy of a missing code therefore
        // inherits ObjectNotFound and IsValid false.
        if (_UseList)
          _ReadedData.Add(ScData.Comb, this);
      }
    }
  }
}
