/// <summary>
/// Analytics tracker contract. It sets the user id and name and the Google and Facebook ids, and
/// records the first comic view, level-ups, in-app purchases with quantity, revenue and currency, a
/// marker being reached, and tutorial completion.
/// </summary>
public interface ITracker
{
    void SetUserId(string userId);
    void SetUserName(string userName);
    void SetGoogleUserId(string googleUserId);
    void SetFacebookUserId(string facebookUserId);
    void FirstComixViewed();
    void LevelUp(int level);
    void InAppPurchase(string name, int quantity, float revenue, string currency);
    void PlayerReachMarker();
    void TutorialComplete();
}
