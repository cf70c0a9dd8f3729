/*
 * Access to one social network's user and friends. It can fetch friend ids or full friend records
 * filtered by FriendType, list invitable friends, and send invitations with an optional title and
 * target ids. Every request is asynchronous, with a success callback and a failure callback that
 * takes a string. Two flags say whether inviting is modal and whether several friends can be
 * invited at once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public interface ISocialGraph
{
    ISocialUser user { get; }
    string providerId { get; }

	bool isInviteToApplicationModal { get; }
	bool multipleInvitationAvailable { get; }

	/// <summary>
	/// FriendType.UseApp equals AppUser, so passing either asks for the same set of friends.
	/// </summary>
	void GetFriendsId(FriendType type, Action<IList<string>> onComplete, Action<string> onFailed);
	void GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed);
	void GetInvitableFriends(Action<IList<ISocialFriend>, int, int, TimeSpan> onComplete, Action<string> onFailed);
	void InviteToApplication(string message, Action<IList<string>> onComplete, Action<string> onFailed, string title = null, string[] ids = null);
}
