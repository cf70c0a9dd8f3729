/// <summary>
/// Byte-sized object type codes; each SharedData kind is its base value plus one.
/// </summary>
public enum AqGameObjectTypeEnum : byte
{
	AqBuilding = 10,
	AqBuildingSharedData = 11,
	AqHuman = 20,
	AqHumanSharedData = 21
}
