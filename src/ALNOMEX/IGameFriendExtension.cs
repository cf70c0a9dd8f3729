/*
 * Extension predicates that classify a game friend by which of its id fields are empty, plus a
 * level derived from its experience points.
 */
namespace ALNOMEX
{
    public static class IGameFriendExtension
    {
        public static bool isMe( this IGameFriend friend )
        {
            return friend.id == GameInfo.UserId;
        }

        public static bool isNotInGame( this IGameFriend friend )
        {
            // A friend with no id counts as not in game only if it is not the current user and not
            // a bot.
            return string.IsNullOrEmpty( friend.id ) && !friend.isMe() && !friend.isBot();
        }

        public static bool isBot( this IGameFriend friend )
        {
            return string.IsNullOrEmpty( friend.socialProviderId ) && !string.IsNullOrEmpty( friend.firstName );
        }

        public static bool isInvite( this IGameFriend friend )
        {
            return string.IsNullOrEmpty( friend.socialId ) && !friend.isMe() && !friend.isBot();
        }
        
        public static int GetLevel( this IGameFriend friend )
        {
            return DataCore.Instance.LevelFromXp(friend.xp);
        }
    }
}
