/// <summary>
/// Kinds of game action, such as playing a comic, showing a rate prompt, posting progress, or steps
/// of a cave quest building.
/// </summary>
public enum GFActionType
{
	PlayComix,
	ShowRateUs,

	PostLevelUp,
	PostMainQuestComplete,
	PostResearchComplete,
	PostNewBuildingComplete,
	PostProductionBuildingComplete,
	QuestBuildingCaveLevelUp,
	QuestBuildingCaveHideEyes,
	PostBuildingUpgrade,
}
