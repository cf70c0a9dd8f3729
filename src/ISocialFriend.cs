/*
 * Social user known as a friend, linked to the social graph that supplied it and carrying a
 * settable invited flag.
 */
using UnityEngine;

public interface ISocialFriend : ISocialUser
{
    ISocialGraph provider { get; }

    bool invited { get; set; }
}
