/*
 * Switches the game to a new user session. It resets the network session identifier, sets the new
 * user and token, and then drops cached profiles, friends and server counters.
 */
using System;
using ALNOMEX;

public class UserChangeService : IUserChangeSevice
{
    #region IUserChangeSevice implementation

    public void StartSession(String uid, String token)
    {
        NetworkService.ResetSessionIdentifier();

        GameInfo.ChangeUser(uid, token);
        UserProfile.DiscardAll();

        GameFriendsManager.InvalidateAll();
        ServerCounters.Clear();
    }

    #endregion

}
