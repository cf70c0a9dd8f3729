/*
 * Shape of a friends.get reply for JsonReader: container, then count and items, then each friend's
 * fields.
 */
using System;

[Serializable]
public class FriendData
{
    public string id;
    public string first_name;
    public string last_name;
    public string photo_200;
    public int online;
}

[Serializable]
public class FriendsGetResponse
{
    public int count;
    public FriendData[] items;
}

[Serializable]
public class FriendResponseContainer  {
    public FriendsGetResponse response;
}
