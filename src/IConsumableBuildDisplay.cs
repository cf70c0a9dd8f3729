/// <summary>
/// Consumable display that is tied to one building type.
/// </summary>
interface IConsumableBuildDisplay : IConsumableDisplay
{
	BuildingTypeEnum buildingType { get; }
}
