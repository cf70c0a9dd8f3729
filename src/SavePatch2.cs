/*
 * A save patch from the UNDEFINED format to READVERSION_DATA_VAULT. Its processing runs
 * SavePatchSanityCheck on every TileBuilding found in the buildings render layer and skips other
 * tile types.
 */
using UnityEngine;

public class SavePatch2 : AbstractSavePatch
{
  public SavePatch2(ITileBuilding[] allBuildings)
    : base(true)
  {
    VersionFrom = BinarySaveFormat.UNDEFINED;
    VersionTo = BinarySaveFormat.READVERSION_DATA_VAULT;
  }

  public override void Process()
  {
    foreach (var item in Render.Getlayer_Buildings().AllTiles)
    {
      TileBuilding tb = item as TileBuilding;
      if (tb != null)
      {
        tb.SavePatchSanityCheck();
      }
    }
  }
}
