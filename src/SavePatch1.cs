
/// <summary>
/// Versioned patch that sets quest_house1 to level 2 when quest "l10q2-S" is complete; it does
/// nothing if that building isn't a TileBuilding.
/// </summary>
public class SavePatch1 : AbstractSavePatch
{
	public SavePatch1() :
		base(true)
	{
		VersionFrom = BinarySaveFormat.UNDEFINED;
		VersionTo   = BinarySaveFormat.READVERSION_DATA_VAULT;
	}

	public override void Process()
	{
		ITileBuilding tb = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(e => e.Name == "quest_house1");
		TileBuilding tbb = tb as TileBuilding;
		if (null != tbb)
		{
			if (DataCore.questCore.completeQuests.Contains("l10q2-S"))
				tbb.Level = 2;
		}
	}
}
