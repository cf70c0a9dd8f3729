/// <summary>
/// Social actions that can earn a reward: login, level-up and quest posts, and friend invites.
/// </summary>
public enum SocialRewardType
{
	Login,
	LevelupPost,
	QuestPost,
	FriendInvite,
}
