/*
 * Two balloon type enums whose names mostly match but whose numbers differ below 10.
 */
using UnityEngine;

/// <summary>
/// None takes 0, which pushes Empty through ProductionBreakdownGreen one higher than in
/// BaloonTypeEnum.
/// </summary>
public enum AqBaloonTypeEnum
{
	None = 0,
	Empty = 1,
	CollectProduct = 2,
	CollectRent = 3,
	CollectHappiness = 4,
	Happiness = 5,
	OpenAfterFirstBuild = 6,
	OpenAfterUpgrade = 7,
	ProductionBreakdown = 8,
	ProductionBreakdownGreen = 9,
	Producing = 10,
	StorageFull = 11,
	WaitingForAction = 12,
	ArrowMarker = 13,
	ArrowMarkerTutorial = 14,
	QuestBuildArrowMarker = 15,
	NeedResearch = 16,
	Researching = 17,
	Researched = 18,
	OpenAfterResearch = 19,
	BuildingOrUpgrading = 20,
}

public enum BaloonTypeEnum
{
	Empty = 0,
	CollectProduct = 1,
	CollectRent = 2,
	CollectHappiness = 3,
	Happiness = 4,
	OpenAfterFirstBuild = 5,
	OpenAfterUpgrade = 6,
	ProductionBreakdown = 7,
	ProductionBreakdownGreen = 8,
	/// <summary>
	/// Exists only in this enum and takes 9, so the two enums agree again from Producing (10)
	/// onward.
	/// </summary>
	ProductionBreakdownRepair = 9,
	Producing = 10,
	StorageFull = 11,
	WaitingForAction = 12,
	ArrowMarker = 13,
	ArrowMarkerTutorial = 14,
	QuestBuildArrowMarker = 15,
	NeedResearch = 16,
	Researching = 17,
	Researched = 18,
	OpenAfterResearch = 19,
	BuildingOrUpgrading = 20,
	/// <summary>
	/// Exists only in this enum.
	/// </summary>
	CollectRubies = 21,
}
