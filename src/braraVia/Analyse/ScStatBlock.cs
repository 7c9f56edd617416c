/*
 * Wraps one block reference for the statistics and records its name and whether it is dynamic. For
 * a dynamic block it also records the effective block name, which it gets from the Blocks helper.
 * DisplayName joins these into one label.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using braraVia.StadtCAD;
using braraVia.AutoCAD;

namespace braraVia.Analyse
{
  // Klasse ScStatBlock
  public class ScStatBlock : ScStatGeometry
  {
    #region "Private Area"
    private string _EffectiveName;
    private bool _IsDynamic;
    private string _Name;
    #endregion

    #region "EigenSchaften der Klasse ScStatBlock"
    /// <summary>
    /// A dynamic block shows as effective name plus reference name, for example EffectiveName
    /// "Baum" and Name "*U5" give "Baum(*U5)"; any other block shows Name alone.
    /// </summary>
    public string DisplayName { get { return this.IsDynamic ? this.EffectiveName + "(" + this.Name + ")" : this.Name; } }
    public string EffectiveName { get => this._EffectiveName; set => this._EffectiveName = value; }
    public bool IsDynamic { get => this._IsDynamic; set => this._IsDynamic = value; }
    public string Name { get => this._Name; set => this._Name = value; }
    #endregion

    public ScStatBlock(Entity oEnt) : base(oEnt)
    {
      _Type = GeometryType.Block;
      // The cast throws for any other entity type, so callers must pass only block references.
      BlockReference oBlkRef = (BlockReference)oEnt;
      this.Name = oBlkRef.Name;
      this.IsDynamic = oBlkRef.IsDynamicBlock;
      this.EffectiveName = !this.IsDynamic ? this.Name : braraVia.AutoCAD.Blocks.GetEffectiveBlockName(oBlkRef);
    }

  }

}
