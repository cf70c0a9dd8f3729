/// <summary>
/// Help states for a game friend. Count comes after the last state, so its value is 4.
/// </summary>
public enum GameFriendHelpStatuses
{
    None,
    Help,
    Remind,
    HelpedReminded,

    Count
}
