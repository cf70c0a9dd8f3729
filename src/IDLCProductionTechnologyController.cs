/*
 * Defines building states, building categories and the places a building can be used.
 * BuildingState values are explicit: preparing is -1, idle is 0, and most activities come as an
 * in-progress value followed by its complete value, such as RESEARCH 15 and RESEARCH_COMPLETE 16.
 * The last value is READY at 24.
 */
using System;

public enum BuildingState
{
	PREPARING_BUILDING = -1,
	IDLE = 0,
	CONSTRUCTING = 1,
	CONSTRUCTING_COMPLETE = 2,
	/// <summary>
	/// Edit keeps its value 3 but carries the Obsolete attribute.
	/// </summary>
	[Obsolete] Edit = 3,
	HAPPY_TUTORIAL = 4,
	UPGRADING = 5,
	UPGRADING_COMPLETE = 6,
	PRODUCTION = 7,
	PRODUCTION_COMPLETE = 8,
	PRODUCTION_BREAKDOWN = 9,
	PRODUCTION_BREAKDOWN_COMPLETE = 10,
	RENT_COLLECTION = 11,
	RENT_COLLECTION_COMPLETE = 12,
	HAPPINESS_PRODUCTION = 13,
	HAPPINESS_PRODUCTION_COMPLETE = 14,
	RESEARCH = 15,
	RESEARCH_COMPLETE = 16,
	RUBY_FARM_NOT_AVAILABLE = 17,
	RUBY_FARM_IDLE = 18,
	RUBY_FARM_PRODUCTION = 19,
	RUBY_FARM_PRODUCTION_COMPLETE = 20,
	WOF_FREE = 21,
	PRODUCTION_NORMAL = 22,
	PRODUCTION_OFF = 23,
	READY = 24
}

public enum BuildingTypeEnum
{
	RESIDENCE,
	PRODUCTION,
	DECOR,
	VIP,
	SEASONAL,
	BUSINESS,
	SERVICE,
	CAR,
	HUMAN,
	/// <summary>
	/// NONE is declared last, so its value is 9, not 0; a default-initialized BuildingTypeEnum is
	/// RESIDENCE.
	/// </summary>
	NONE
}

public enum BuildingUsingTargetEnum
{
	GameMap,
	GuiBuildBuyPresent,
	GuiWndNewLevel,
	/// <summary>
	/// ThisEnumCount follows the three real targets, so its value is 3.
	/// </summary>
	ThisEnumCount
}
