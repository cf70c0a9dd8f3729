/*
 * Resets the player's state to start a fresh game. Both public methods go through
 * StartNewGameCommon, which clears user info, profiles, server counters, tutorial state and the
 * local save, then logs out social providers. The step specific to each path (reloading the
 * current level, or loading the comix scene) runs as that logout's completion callback.
 */
using System;
using UnityEngine.SceneManagement;
using ALNOMEX;

public class NewGameService : INewGameService
{
    #region INewGameService implementation

    public void StartNewGame(String providerId, Action onComplete)
    {
        StartNewGameCommon(
            providerId,
            () => {
            LoadLevelTracker.instance.ReloadCurrentLevel();
            GameFriendsManager.InvalidateAll();
            onComplete.Fire();
            }
        );
    }

    public void StartNewFromComix(Action onComplete = null)
    {
        StartNewGameCommon(
            null,
            () => {
                GameFriendsManager.InvalidateAll();
                SceneManager.LoadScene("comix");
                onComplete.Fire();
            }
        );
    }

    private void StartNewGameCommon(String providerId, Action onComplete)
    {
        GameInfo.ClearUser();
        UserProfile.DiscardAll();
        ServerCounters.Clear();
        Tutorial.Clear();
        LocalSaveFile.Info.DeleteFromStorage();
        // Logout comes last so all the clearing above has run before the continuation starts; the
        // continuation is passed straight on as the logout callback. StartNewFromComix passes null
        // here as providerId.
        Core.SocialManager.LogoutAllExceptProvider(providerId, onComplete);
    }

    #endregion
}
