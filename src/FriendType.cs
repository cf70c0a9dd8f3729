/// <summary>
/// Friend filter kinds for social queries. UseApp has the same value as AppUser, so the two cannot
/// be told apart.
/// </summary>
public enum FriendType
{
	AppUser,
	NotUseApp,
	Both,
	UseApp = AppUser
}
