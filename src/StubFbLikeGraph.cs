/*
 * Serves a fixed in-memory friend list under provider id "fb" through the single shared instance
 * Data. The private constructor builds nine friends once, five marked as using the app and four
 * not, plus a separate current user. Friend queries filter that list by FriendType through check
 * and hand back a new list on each call, although the friend objects inside are shared. Invites
 * always fail, and invitable friends come back empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal sealed class StubFbLikeGraph : ISocialGraph
{
	#region private class StubFriend : ISocialFriend, ISocialUser
	/// <summary>
	/// Serves as both a friend and the current user. Every property except invited is set once in
	/// the constructor, and gender is always Undefined.
	/// </summary>
	private class StubFriend : ISocialFriend, ISocialUser
	{
		public StubFriend(string id, bool hasApp, string firstName, string lastName, string avatarUrl, ISocialGraph provider) 
		{
			this.id = id;
			this.firstName = firstName;
			this.lastName = lastName;
			this.avatarUrl = avatarUrl;
			this.provider = provider;
			this.hasApp = hasApp;
		}

		#region ISocialFriend, ISocialUser 
		public string id {get;private set;}
		public string firstName {get;private set;}
		public string lastName {get;private set;}
		public string avatarUrl {get;private set;}
		public bool hasApp {get;private set;}
		public UserGender gender {get{ return UserGender.Undefined;} }
		#endregion

		#region ISocialFriend
		public ISocialGraph provider {get;private set;}
		/// <summary>
		/// The only settable member. Because every query returns the same StubFriend objects, a
		/// change made here is seen by later callers.
		/// </summary>
		public bool invited {get;set;}
		#endregion

	}
	#endregion

	/// <summary>
	/// Together with the private constructor, this makes Data the only instance.
	/// </summary>
	public static readonly StubFbLikeGraph Data = new StubFbLikeGraph();

	private readonly List<ISocialFriend> mFriends;
	private readonly ISocialUser mMe;
	private StubFbLikeGraph()
	{
		const bool withApp = true;
		const bool withoutApp = false;
		mFriends = new List<ISocialFriend>( new[]
		                                   {
			new StubFriend(
				"1", 
				withApp,
			           	"Brian", 
			           	"Carter", 
			           	"https://avatars.example/1.jpg", this),
			new StubFriend(
				"2", 
				withApp,
			           	"Dana", 
			           	"Fisher", 
			           	"https://avatars.example/2.jpg", this),
			new StubFriend(
				"3", 
				withApp,
			           	"Victor", 
			           	"Hale", 
			           	"https://avatars.example/3.jpg", this),
			new StubFriend(
				"4", 
				withApp,
			           	"Henry", 
			           	"Lowell", 
			           	"https://avatars.example/4.jpg", this),
			new StubFriend(
				"5", 
				withApp,
			           	"Nora", 
			           	"Quinn", 
			           	"https://avatars.example/5.jpg", this),
			new StubFriend(
				"6", 
				withoutApp,
			           	"Renneza", 
			           	"Reed", 
			           	"https://avatars.example/6.jpg", this),
			new StubFriend(
				"7", 
				withoutApp,
			           	"Simon", 
			           	"Tate", 
			           	"https://avatars.example/7.jpg", this),
			new StubFriend(
				"8", 
				withoutApp,
			           	"Gary", 
			           	"Wells", 
			           	"https://avatars.example/8.jpg", this),
			new StubFriend(
				"9", 
				withoutApp,
			           	"Kevin", 
			           	"Young", 
			           	"https://avatars.example/9.jpg", this),
	                                   }
	                               );
		// The current user is kept out of mFriends, so it never appears in friend queries.
		mMe = new StubFriend(
			"10", 
			withApp,
			"Morgan", 
			"Simon", 
			"https://avatars.example/10.jpg", this);

	}		

	#region ISocialGraph
	public bool isInviteToApplicationModal {get {return false;}}
	public bool multipleInvitationAvailable {get {return false;}}
	public ISocialUser user {get{return mMe;}}
	
	/// <summary>
	/// Both accepts every friend, while UseApp and NotUseApp split on hasApp. Example: UseApp
	/// yields ids "1" to "5" and NotUseApp yields "6" to "9". Any other FriendType value matches no
	/// one, which gives an empty list.
	/// </summary>
	private static bool check(FriendType type, ISocialFriend user)
	{
		if(type == FriendType.Both)
			return true;
		if(type == FriendType.UseApp && user.hasApp)
			return true;
		if(type == FriendType.NotUseApp && !user.hasApp)
			return true;
		return false;
	}
	public void GetFriendsId(FriendType type, Action<System.Collections.Generic.IList<string>> onComplete, Action<string> onFailed)
	{
		var resultIds = mFriends.Where(user => check(type, user)).Select(user => user.id);
		var resultIdsList = new List<string>(resultIds);
		onComplete.Fire(resultIdsList);
	}
	
	public void GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onSuccess, Action<string> onFailed)
	{
		var friends = mFriends.Where(user => check(type, user));
		var friendsList = new List<ISocialFriend>(friends);
		onSuccess.Fire(friendsList);
	}
	
	public void InviteToApplication(string message, Action<IList<string>> onSuccess, Action<string> onFailed, string title = null, string[] ids = null)
	{
		onFailed.Fire("Not supported.");
	}	
	#endregion
 
	public string providerId {get{return "fb";} }

	/// <summary>
	/// Passes an empty list, zero counts and a zero time span through a direct call.
	/// </summary>
	public void GetInvitableFriends(Action<System.Collections.Generic.IList<ISocialFriend>, int, int, TimeSpan> onComplete, Action<string> onFailed)
	{
		onComplete(new List<ISocialFriend>(), 0, 0, TimeSpan.Zero);
	}
}
