/*
 * Keeps achievement definitions read from an XML text asset and tracks their progress as integer
 * counters. Definitions that name the same key share one AchievementKey, which is created once per
 * key string and then reused. A key caches its counter and writes it to DataVault under the "ach."
 * prefix. Each change copies the new value into every entry registered on that key, raises
 * Version, and sends an analytics event for entries whose 'to' threshold the change crosses. Init
 * must run before entries can be listed, while the setters work on keys whether or not any entry
 * uses them.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using Mono.Xml;
using UnityEngine;

public static class Achievements
{
    private const string NAME_PREFIX = "ach.";
    private const string FileName = "Achievements";

    private static readonly Dictionary<string, AchievementEntry> sAchievements = new Dictionary<string, AchievementEntry>();
    private static readonly Dictionary<string, AchievementKey> sKeys = new Dictionary<string, AchievementKey>();

    /// <summary>
    /// Becomes true once at least one entry has loaded; an asset with no 'achievement' children
    /// leaves it false, so Init reads the asset again on its next call.
    /// </summary>
    private static bool isLoaded => sAchievements.Count != 0;

    private static void Load(SecurityElement root)
    {
        // The root tag is checked before isLoaded, so a wrong root throws even when entries are
        // already loaded.
        if(root.Tag != "achievements")
            throw new ArgumentException("Bad root element. 'achievements' expected.", "document");
        if (isLoaded)
            return;
        sAchievements.Clear();
        // Children that are not 'achievement' are skipped; each entry's constructor links it to
        // its key, and Dictionary.Add throws on a duplicate name.
        foreach (SecurityElement node in root.Children)
        {
            if(node.Tag != "achievement")
                continue;
            AchievementEntry entry = new AchievementEntry(node);
            sAchievements.Add(entry.name, entry);
        }
    }

    /// <summary>
    /// Loads the asset named "Achievements" through the asset bundle loader and parses its text
    /// with the Mono security parser; calls after a successful load return at once.
    /// </summary>
    public static void Init()
    {
        if (isLoaded)
            return;
        TextAsset textAsset = ALNOMEX.AssetBundleLoader.LoadTextAsset(FileName);
        SecurityElement root = Mono.Xml.SecurityParser.LoadAndGetXml(textAsset.text);
        Load(root);
    }

    /// <summary>
    /// Get-or-create: a null or empty string yields null, and each other key string maps to one
    /// AchievementKey for the session, so every entry and setter naming it shares one counter.
    /// </summary>
    private static AchievementKey GetAchievementKey(string key)
    {
        if(string.IsNullOrEmpty(key))
            return null;
        AchievementKey achievementKey;
        if(sKeys.TryGetValue(key, out achievementKey))
            return achievementKey;
        achievementKey = new AchievementKey(key);
        sKeys.Add(key, achievementKey);
        return achievementKey;
    }

    /// <summary>
    /// Overwrites the counter, even downwards; the key is created on demand, so a name with no
    /// loaded entry is still saved.
    /// </summary>
    public static void SetValue(string name, int value = 1)
    {
        AchievementKey key = GetAchievementKey(name);
        key.SetNewValue(value);
    }

    /// <summary>
    /// Stores only a strictly larger value: with 5 stored, 3 or 5 change nothing and 7 is written.
    /// </summary>
    public static void SetValueIfMax(string name, int value = 1)
    {
        AchievementKey key = GetAchievementKey(name);
        key.SetNewValueIfMax(value);
    }

    /// <summary>
    /// Starts from the cached or saved counter: with 4 stored the default add of 1 saves 5, and a
    /// negative add lowers it.
    /// </summary>
    public static void AddToValue(string name, int add = 1)
    {
        AchievementKey key = GetAchievementKey(name);
        key.SetNewValue(key.savedValue + add);
    }

    /// <summary>
    /// Grows by one for each entry refreshed, so a change to a key shared by three entries adds 3;
    /// callers compare it with an earlier reading to see that progress moved.
    /// </summary>
    public static int Version => mVersion;

    private static void OnSetNewValue(AchievementEntry entry)
    {
        entry.savedValue = entry.key.savedValue;
        mVersion++;
    }

    public static void ForEachAchievement(Action<IAchievementEntry> action)
    {
        if (action == null)
            return;
        foreach (AchievementEntry entry in sAchievements.Values)
            action(entry);
    }

    /// <summary>
    /// Deferred iterator: entries are read only as the caller enumerates, typed as the read-only
    /// interface.
    /// </summary>
    public static IEnumerable<IAchievementEntry> GetAchievements()
    {
        foreach (AchievementEntry entry in sAchievements.Values)
            yield return entry;
    }

    private static int mVersion = 0;

    /// <summary>
    /// The predicate gets the vault key without its prefix, so "ach.coins" is tested as "coins";
    /// that is the key string, which can differ from an achievement's name.
    /// </summary>
    public static void RemoveAchievementValues(Predicate<string> match)
    {
        List<string> achievements = null;

        var keys = ((IInfoStorage)DataVault.Vault).GetKeys();
        foreach (string key in keys)
            if (key.IndexOf(NAME_PREFIX) == 0)
            {
                string name = key.Substring(NAME_PREFIX.Length);
                if(match(name))
                {
                    if (achievements == null)
                        achievements = new List<string>();
                    achievements.Add(key);
                }
            }
        // Matches are collected first and removed in a second pass, outside the enumeration of
        // GetKeys; keys already created then drop their cache and refresh their entries from the
        // vault.
        if(achievements != null)
            foreach (string key in achievements)
            {
                DataVault.Remove(key);
                if (sKeys.TryGetValue(key.Substring(NAME_PREFIX.Length), out AchievementKey achievementKey))
                    achievementKey.ResetCachedValue();
            }
    }

    #region Debug

    [DebugMenu("Mechanics/Achievements")]
    private static string[] GetDebugAchievements(string item)
    {
        List<string> list = new List<string>();
        foreach(KeyValuePair<string, AchievementEntry> pair in sAchievements)
            list.Add($"{pair.Key}: {pair.Value.GetDebugText()}");
        return list.ToArray();
    }

    #endregion

    #region Data types

    #region AchievementEntry

    private class AchievementKey
    {
        private List<AchievementEntry> mAffectedEntries = new List<AchievementEntry>();
        private string mKey;
        /// <summary>
        /// Null means the vault has not been read since creation or since the last
        /// ResetCachedValue.
        /// </summary>
        private int? mCachedValue;

        public AchievementKey(string key)
        {
            if(string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));
            mKey = key;
        }

        /// <summary>
        /// The getter reads the vault only when nothing is cached; the setter updates cache and
        /// vault together, so reads after a write skip the vault.
        /// </summary>
        public int savedValue
        {
            get
            {
                int? value = mCachedValue;
                if(value != null)
                    return mCachedValue.Value;
                int savedValue = GetSavedValue();
                mCachedValue = savedValue;
                return savedValue;
            }
            private set
            {
                mCachedValue = value;
                DataVault.SetValue(NAME_PREFIX + mKey, value);
            }
        }

        /// <summary>
        /// A key absent from the vault counts as 0.
        /// </summary>
        private int GetSavedValue()
        {
            if(DataVault.TryGetValue(NAME_PREFIX + mKey, out string value))
                return StringConverter.TryToInt32(value);
            return 0;
        }

        internal void RegisterAffectedEntry(AchievementEntry entry)
        {
            mAffectedEntries.Add(entry);
        }

        /// <summary>
        /// Forces the next read to go to the vault, then refreshes each registered entry, which
        /// performs that read straight away.
        /// </summary>
        internal void ResetCachedValue()
        {
            mCachedValue = null;
            mAffectedEntries.ForEach(OnSetNewValue);
        }

        /// <summary>
        /// Order matters: the old value is captured before the write, entries are refreshed, and
        /// only then is each entry tested for crossing 'to'; the user level sent to analytics is 0
        /// when no DataCore exists.
        /// </summary>
        internal void SetNewValue(int value)
        {
            ALNOMEX.Log.Write("Achievement", "Update value {0} {1} --> {2}", mKey, savedValue, value);
            int old = savedValue;
            savedValue = value;
            mAffectedEntries.ForEach(OnSetNewValue);
            int userLevel = DataCore.isDataCoreCreated() ? DataCore.Instance.level : 0;
            mAffectedEntries.ForEach((AchievementEntry entry) => {
                // With to=10, a change from 8 to 12 reports the achievement, but 10 to 12 does not
                // because it was already reached.
                if(entry.IsCompleteTriggeredByChange(old, value))
                    Analytics.Achievement(entry.name, userLevel);
            });
        }

        internal void SetNewValueIfMax(int value)
        {
            if(savedValue < value)
                SetNewValue(value);
        }
    }

    /// <summary>
    /// An entry is either value-style, with 'value' above 0 and no 'from' or 'to', or ranged, with
    /// 'from' below 'to'; the constructor rejects any other mix.
    /// </summary>
    private class AchievementEntry : IAchievementEntry
    {
        public AchievementEntry(SecurityElement node)
        {
            // A missing or empty 'key' attribute gives null here; entries with the same attribute
            // share one counter.
            key = GetAchievementKey(node.Attribute("key"));
            if(key == null)
                throw new InvalidOperationException("Key not set:" + node.Text);
            name = node.Attribute("name");
            value = StringConverter.TryToInt32(node.Attribute("value"));
            from = StringConverter.TryToInt32(node.Attribute("from"));
            to = StringConverter.TryToInt32(node.Attribute("to"));
            GPGSId = node.Attribute("gpgs");
            if(string.IsNullOrEmpty(name))
                throw new InvalidOperationException("Name not set:" + node.Text);
            // A value-style entry (value above 0) omits from and to; a ranged entry needs from
            // below to.
            if(this.value <= 0 && from >= to)
                throw new InvalidOperationException("From greater or equal To in: " + name);
            // Value-style entries must leave 'from' and 'to' at 0, since a 'to' of 0 is how the
            // properties below tell the two forms apart.
            if(this.value > 0 && (from != 0 || to != 0))
                throw new InvalidOperationException("If you use 'value' then omit 'from' and 'to' on achievement: " + name);
            // Takes the current counter as the starting snapshot and registers so later changes to
            // the key refresh it.
            savedValue = key.savedValue;
            key.RegisterAffectedEntry(this);
        }

        public string name { get; private set; }
        public int value { get; private set; }
        public int from { get; private set; }
        public int to { get; private set; }
        public string GPGSId { get; private set; }

        public AchievementKey key { get; private set; }

        internal int savedValue { get; set; }

        /// <summary>
        /// A 'to' of 0 marks a value-style entry, compared against 'value': with value=5 a counter
        /// of 5 completes it.
        /// </summary>
        public bool isCompleted => to == 0 ? savedValue >= this.value : savedValue >= to;

        public bool isBeginProgress => to != 0 && savedValue >= from;

        /// <summary>
        /// With from=2 and to=10 there are 8 steps; value-style entries have none.
        /// </summary>
        public int totalSteps => to == 0 ? 0 : to - from;

        public int currentSteps
        {
            get
            {
                if(to == 0)
                    return 0;
                // Capped by completion: from=2, to=10 gives 3 at a counter of 5, 8 at 12, and 0 at
                // 1.
                if(savedValue >= from)
                    return isCompleted ? this.totalSteps : savedValue - from;
                else
                    return 0;
            }
        }

        /// <summary>
        /// A percentage from 0 to 100: from=2, to=10 at a counter of 6 gives 100*4/8 = 50;
        /// value-style entries give 0 because isBeginProgress is false for them.
        /// </summary>
        public double progress => !isBeginProgress ? 0 : isCompleted ? 100 : totalSteps == 0 ? 0 : 100.0 * currentSteps / totalSteps;

        public string GetDebugText()
        {
            StringBuilder sb = new StringBuilder();
            // A 'value' of 0 selects the ranged form, such as "[2 <= 6 <= 10] progress 50%".
            if(value == 0)
                sb.AppendFormat("[{0} <= {1} <= {2}] ", from, savedValue, to);
            else
                sb.AppendFormat("[{0} <= {1}] ", savedValue, value);
            if(!isBeginProgress)
                sb.Append("wait");
            else if(isCompleted)
                sb.Append("unlocked");
            else
                sb.AppendFormat("progress {0:G}%", progress);
            return sb.ToString();
        }

        /// <summary>
        /// True only when the counter moves from below 'to' to 'to' or above, so later writes past
        /// the threshold do not report again.
        /// </summary>
        public bool IsCompleteTriggeredByChange(int oldValue, int newValue)
        {
            return oldValue < this.to && newValue >= this.to;
        }
    }

    #endregion

    /// <summary>
    /// Read-only view handed out by ForEachAchievement and GetAchievements.
    /// </summary>
    public interface IAchievementEntry
    {
        string name { get; }
        int value { get; }
        int from { get; }
        int to { get; }
        bool isCompleted {get;}
        bool isBeginProgress {get;}
        string GPGSId { get; }
        int totalSteps { get; }
        int currentSteps { get; }
        double progress {get;}
    }

    #endregion

}
