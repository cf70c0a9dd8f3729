/*
 * Stands in as a social graph with no friends for a given provider, exposing only the signed-in
 * user read from that provider. Friend queries complete at once with empty arrays. Invitable
 * friends come back as an empty list with zero counts, and invites always fail through onFailed.
 */
using System;
using System.Collections.Generic;
class NoFriendsSocialGraph : ISocialGraph
{
	readonly SocialProvider provider;
	readonly SocialUser mUser;
	public NoFriendsSocialGraph(SocialProvider provider)
	{
		this.provider = provider;
		// The user is created once but holds the provider, not copies of its values.
		mUser = new SocialUser(provider);
	}
	#region ISocialGraph implementation
	public ISocialUser user{get{return mUser;}}
	public string providerId{get{return provider.providerId;}}
	public bool isInviteToApplicationModal {get {return false;}}
	public bool multipleInvitationAvailable {get {return false;}}
	public void GetFriendsId(FriendType type, Action<IList<string>> onComplete, Action<string> onFailed)
	{
		onComplete.Fire(new string[0]);
	}
	
	public void GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed)
	{
		onComplete.Fire(new ISocialFriend[0]);
	}
	
	public void InviteToApplication(string message, Action<IList<string>> onComplete, Action<string> onFailed, string title = null, string[] ids = null)
	{
		onFailed.Fire("Invite is not supported");
	}
	#endregion
	
	class SocialUser : ISocialUser
	{
		private SocialProvider provider;
		public SocialUser(SocialProvider provider)
		{
			this.provider = provider;
		}

		#region ISocialUser implementation
		/// <summary>
		/// Reads the provider on every access, so id and name follow the provider's current state
		/// rather than a snapshot taken at construction.
		/// </summary>
		public string id {get{return provider.UserId;}}
		public string firstName {get{return provider.UserName;}}
		public string lastName {get{ return string.Empty;}}
		public string avatarUrl {get{return string.Empty;}}
		public UserGender gender {get{ return UserGender.Undefined;}}
		public bool hasApp {get{return true;}}
		#endregion
		
	}

	#region ISocialGraph implementation
	/// <summary>
	/// Calls onComplete directly rather than through Fire, passing zero for both counts and a zero
	/// time span.
	/// </summary>
	public void GetInvitableFriends(Action<IList<ISocialFriend>,int, int, TimeSpan> onComplete, Action<string> onFailed)
	{
		onComplete(new List<ISocialFriend>(), 0,0, TimeSpan.Zero);
	}
	#endregion
	
}
