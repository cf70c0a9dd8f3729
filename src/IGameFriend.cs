/*
 * Describes a friend within the game. It has read-only progress figures (xp, coins, building id),
 * settable help status and gift counters, and identity fields such as the social provider id,
 * names, avatar and badges. socialFriend exposes the underlying social record.
 */
using System.Collections.Generic;

public interface IGameFriend
{
	string id { get; }

	int xp { get; }
	int coins { get; }
	string buildingId { get; }
	GameFriendHelpStatuses helpStatus { get; set; }

	UserGender gender { get; }

	int helpedYou { get; set; }
	bool wantHolidayGift { get; set; }
	int gaveYou { get; set; }


	string socialProviderId { get; }
	string socialId { get; }
	string firstName { get; }
	string lastName { get; }
    string avatarUrl { get; }

    List<string> badges { get; }

    ISocialFriend socialFriend { get; }
}
