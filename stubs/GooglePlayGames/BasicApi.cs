// Stand-in for Google Play Games for Unity: the client configuration, the client with its local
// achievement store, and the achievement data it hands out (a copy each time, as the service does).
using System;
using System.Collections.Generic;
using SdkSupport;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        PlayGamesClientConfiguration() { }

        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }

    public class Achievement
    {
        public string Name { get; internal set; }
        public bool IsIncremental { get; internal set; }
        public bool IsUnlocked { get; internal set; }
        public bool IsRevealed { get; set; }
        public int CurrentSteps { get; set; }
        public int TotalSteps { get; internal set; }

        internal Achievement Copy() => (Achievement)MemberwiseClone();
    }

    public class PlayGamesClient
    {
        readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

        // Null for an achievement the store has not heard of.
        public Achievement GetAchievement(string achievementId)
        {
            return achievementId != null && achievements.TryGetValue(achievementId, out var a) ? a.Copy() : null;
        }

        public void RevealAchievement(string achievementId, Action<bool> callback)
        {
            bool known = PlayGamesPlatform.Instance.localUser.authenticated && achievementId != null && achievements.TryGetValue(achievementId, out var a);
            if (known) achievements[achievementId].IsRevealed = true;
            SdkCallbacks.Later(() => callback?.Invoke(known));
        }

        // Percentage progress: reveals the achievement, and 100 unlocks it; an unknown id is added as a
        // plain (not incremental) achievement, since the store has no definitions of its own.
        internal bool Report(string achievementId, double progress)
        {
            if (string.IsNullOrEmpty(achievementId)) return false;
            if (!achievements.TryGetValue(achievementId, out var a))
                achievements[achievementId] = a = new Achievement { Name = achievementId };
            a.IsRevealed = true;
            if (progress >= 100.0) a.IsUnlocked = true;
            return true;
        }

        // The store's achievements as its screen would list them: each id with its state.
        internal string Describe()
        {
            var lines = new List<string>();
            foreach (var a in achievements.Values)
                lines.Add(a.Name + (a.IsUnlocked ? " unlocked" : a.IsRevealed ? " revealed" : " hidden"));
            return lines.Count == 0 ? "none" : string.Join(", ", lines);
        }

        // Steps count only for an incremental achievement that the store knows.
        internal bool Increment(string achievementId, int steps)
        {
            if (achievementId == null || !achievements.TryGetValue(achievementId, out var a) || !a.IsIncremental || steps < 0) return false;
            a.IsRevealed = true;
            a.CurrentSteps = Math.Min(a.TotalSteps, a.CurrentSteps + steps);
            if (a.CurrentSteps >= a.TotalSteps) a.IsUnlocked = true;
            return true;
        }
    }
}
