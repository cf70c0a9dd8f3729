/// <summary>
/// Game events that can be raised, covering quest and achievement progress, ruby changes,
/// level-ups, research, production, building completion and upgrades, and comic playback.
/// </summary>
public enum GFEventType
{
	OnQuestCompleted,
	OnAchievementRecieved,
	OnRubiesUsed,
	OnRubiesAdd,
	OnLevelUp,
	OnResearchComplete,
	OnProductionBuildingComplete,
	OnProductionComplete,
	OnBuildingComplete,
	OnAchievementProgress,
	OnBuildingUpgrade,
	OnComixPlayed,
}
