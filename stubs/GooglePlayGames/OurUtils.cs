// Stand-in for Google Play Games for Unity: the helper that moves an answer onto the game's thread,
// where it runs on the next frame.
using System;
using SdkSupport;

namespace GooglePlayGames.OurUtils
{
    public static class PlayGamesHelperObject
    {
        public static void RunOnGameThread(Action action)
        {
            if (action != null) SdkCallbacks.Later(action);
        }
    }
}
