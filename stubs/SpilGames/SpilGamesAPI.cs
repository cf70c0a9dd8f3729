// Stand-in for the Spil Games portal API for Unity: the portal's user is the one local user
// (SdkSupport.LocalUser), its friend list is empty, and the payment screen answers unpaid: it opens,
// no payment is made, and so the game's server never reports a purchase. Answers arrive on a later frame.
using System;
using System.Collections.Generic;
using SdkSupport;
using UnityEngine;

public class SpilGamesAPI : MonoBehaviour
{
    public enum Genders { Unknown, Male, Female }

    public class BaseUser
    {
        public string guid;
        public string displayName;
        public string pic_square;
        public Genders gender;
    }

    public class User : BaseUser { }

    public void GetUser(Action<User> callback)
    {
        var me = new User { guid = LocalUser.UserId, displayName = LocalUser.UserName, pic_square = string.Empty, gender = Genders.Unknown };
        SdkCallbacks.Later(() => callback?.Invoke(me));
    }

    public void GetFriends(Action<List<BaseUser>> callback)
    {
        SdkCallbacks.Later(() => callback?.Invoke(new List<BaseUser>()));
    }

    public void ShowPaymentSelectionScreen(string product)
    {
        Debug.Log("Spil Games stand-in: payment screen for '" + product + "' closed, no payment was made");
    }
}
