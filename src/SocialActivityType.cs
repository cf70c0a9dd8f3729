/// <summary>
/// Activities that can be shared socially: level-ups, completions, research, gathered profit,
/// repair requests and shares, wheel of fortune, and building upgrades.
/// </summary>
public enum SocialActivityType
{
	LevelUp,
	MainQuestComplete,
	NewBuildingComplete,
	ProductionBuildingComplete,
	TechResearchComplete,
	ProfitGathered,
	TechResearchProgress,
	AskFriendsRepairBuild,
	ShareRepairedBuild,

	WheelOfFortune,
	BuildingUpgrade
}
