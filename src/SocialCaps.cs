/*
 * Bit flags for what a social network supports. The values combine, so Friends | Posting is 33,
 * and None (0) means no capability.
 */
using System;

[Flags]
public enum SocialCaps
{
	None = 0,
	Friends = 1,
	FriendsNotApp = 2,

	InviteSilent = 4,
	InviteModal = 8,

	UploadImage = 16,
	Posting = 32,
}
