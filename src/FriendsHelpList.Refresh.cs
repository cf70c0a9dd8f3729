// The half of the friends-help list that loads its content: the friends who helped or gave a gift, and the
// friends whose invitation earned a bonus (from the server profile).
using System.Collections.Generic;
using ALNOMEX;

public partial class FriendsHelpList
{
	public void Refresh()
	{
		Clear();
		var friendsCb = cbunch.Add<IList<IGameFriend>>(gfriends => Fill(new List<IGameFriend>(gfriends)), GUIErrorPopup.ShowLoadingError);
		var profileCb = cbunch.Add<UserProfile>(profile =>
		{
			inviteBonuses = profile.inviteBonuses;
			GameFriendsManager.GetGameFriends(friendsCb.Succeed, friendsCb.Fail);
		}, friendsCb.Fail);
		UserProfile.Request(profileCb.Succeed, profileCb.Fail);
	}
}
