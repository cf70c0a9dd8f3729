// Building kind of another version (AqBuilding): "Building" is the levelled building, a residence in BuildingTypeEnum.
public static class BuildingType
{
	public const BuildingTypeEnum Building = BuildingTypeEnum.RESIDENCE;
}
