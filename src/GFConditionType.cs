/// <summary>
/// Conditions on the player's rubies: having bought them or having spent them.
/// </summary>
public enum GFConditionType
{
	PlayerBoughtRubies,
	PlayerUsedRubies,
}
