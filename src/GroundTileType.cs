/// <summary>
/// Categories a ground tile can hold: empty, flower, garbage, building kinds, quest, and tiles that
/// cannot be moved.
/// </summary>
public enum GroundTileType
{
	NONE,
	FLOWER,
	GARBAGE,
	RESIDENCE,
	PRODUCTION,
	BUSINESS,
	DECOR,
	QUEST,
	UNABLE_TO_MOVE
}
