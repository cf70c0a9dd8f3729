/// <summary>
/// Holds four Google Play Games achievement ids as compile-time string constants.
/// </summary>
public static class GooglePlayGamesInfo
{
    public const string achievement_ = "YOUR_ACHIEVEMENT_ID_1";
    public const string achievement__ = "YOUR_ACHIEVEMENT_ID_2";
    public const string achievement___ = "YOUR_ACHIEVEMENT_ID_3";
    public const string achievement____ = "YOUR_ACHIEVEMENT_ID_4";
}
