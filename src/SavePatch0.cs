/*
 * Resets quest buildings to configured old levels: each placed building with a quest key whose
 * name matches a config entry gets that entry's ULevelOld.
 */
using System.Collections.Generic;
using System.Linq;


public class SavePatch0 : AbstractSavePatch
{
	private ConfigCustomModel.SavePatch0Model savePatchModel;
	
	public SavePatch0(ConfigCustomModel.SavePatch0Model savePatchModel) :
		base(true)
	{
		this.savePatchModel = savePatchModel;
		
		// The version range comes from config, so whether this patch runs depends on the loaded
		// config data.
		VersionFrom = savePatchModel.VerFrom;
		VersionTo   = savePatchModel.VerTo;
	}

	public override void Process()
	{
		IEnumerable<ITileSprite> BuildingsTry = Render.Getlayer_Buildings().AllTiles.Where(tile => !string.IsNullOrEmpty((tile as ITileBuilding).QuestBuildingDataKey));
		foreach(ITileSprite ts in BuildingsTry)
		{
			ITileBuilding tb = ts as ITileBuilding;
			TileBuilding tbb = ts as TileBuilding;
			
			if(null == tbb) continue;											// shouldn't happen unless tilebuilding interface on other classes
			// List.Find returns the first entry with a matching name, or null if there is none.
			ConfigCustomModel.SavePatch0EntryModel en = savePatchModel.entries.Find(e => e.Building == tb.Name);
			if(null == en) continue;											// no patch entry for this building
			
			tbb.PatchQuestBuildingLevel(en.ULevelOld);
		}
	}
}
