/*
 * Decides when the game should make a cloud save. The constructor builds one trigger per Types
 * member from optional JSON ("checkInterval", and "level"/"value" under "triggers"."name"), with
 * hard-coded defaults. Game code calls Increment on events, polls GetTriggered, and calls Reset
 * after saving, which clears counters and restarts the polling clock. Every trigger also requires
 * that DataCore exists and that the player level is at least the trigger's level.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ALNOMEX;

public class CloudSaveTriggers {
    public enum Types {
        None,
        rubies,
        buildOrUpgrade,
        mainQuest,
        autoQuest,
        allMoney,
        allHappiness,
        repaired,
        interval,
    }

    /// <summary>
    /// Minimum time between a Reset and the first non-None answer from GetTriggered; 10 seconds by
    /// default.
    /// </summary>
    readonly TimeSpan checkInterval;

    DateTime checkStamp;
    /// <summary>
    /// Holds the enum declaration order, which also sets trigger priority in GetTriggered; every
    /// member needs an entry in triggers, or the lookup throws.
    /// </summary>
    readonly Types[] allTypes;
    readonly Dictionary<Types, AbstractTrigger> triggers = new Dictionary<Types, AbstractTrigger>();

    public CloudSaveTriggers(JsonObject json = null)
    {
        checkInterval = TimeSpan.FromSeconds(json==null ? 10 : json.GetInt("checkInterval", 10));
        var j = json==null ? null : json.GetObject("triggers");

        triggers[Types.None] = new NoneTrigger();

        AddThresholdTrigger(Types.rubies, j, 5);
        AddThresholdTrigger(Types.buildOrUpgrade, j, 7);
        AddThresholdTrigger(Types.mainQuest, j, 4);
        AddThresholdTrigger(Types.autoQuest, j, 4);
        triggers[Types.allMoney] = new AllMoneyTrigger(8);
        // Defaults are level 10 and 10 increments; allMoney above takes only a fixed level 8 and
        // cannot be configured from JSON.
        triggers[Types.allHappiness] = new AllHappinessTrigger(
            GetJsonLevel(j, "allHappiness", 10),
            GetJsonValue(j, "allHappiness", 10));
        AddThresholdTrigger(Types.repaired, j, 8);
        triggers[Types.interval] = new IntervalTrigger(
            GetJsonLevel(j, "interval", 1),
            GetJsonValue(j, "interval", 180));

        allTypes = Enum.GetValues(typeof(Types)).Cast<Types>().ToArray();
        checkStamp = DateTime.UtcNow;
    }

    public Types GetTriggered() {
        // checkStamp moves only on Reset, so once the interval has passed, every poll evaluates
        // the triggers until a save resets them.
        if(DateTime.UtcNow - checkStamp < checkInterval)
            return Types.None;

        try {
            // Returns the first triggered type in declaration order; None comes first but never
            // fires. An exception from any trigger is logged and treated as nothing triggered.
            foreach(var t in allTypes)
                if(triggers[t].triggered)
                    return t;
        }
        catch(Exception e) {
            LogMonitor.ReportError(e, true);
        }

        return Types.None;
    }

    public void Increment(Types type) {
        // Only threshold-based triggers count events; for None and interval the cast gives null
        // and the call does nothing.
        var t = triggers[type] as ThresholdTrigger;
        if(t != null)
            t.Increment();
    }

    public void Reset() {
        // Called after a save. Every trigger resets, including allMoney, which then disables
        // itself for good if it had fired.
        foreach(var t in allTypes)
            triggers[t].Reset();
        checkStamp = DateTime.UtcNow;
    }

#region implementation

    abstract class AbstractTrigger {
        protected AbstractTrigger(Types type, int level) {
            this.type = type;
            this.level = level;
        }

        public Types type { get; private set; }
        public int level { get; private set; }

        public virtual bool triggered {
            get { return DataCore.isDataCoreCreated() && DataCore.Instance.level >= level; }
        }

        public abstract void Reset();
    }

    sealed class NoneTrigger : AbstractTrigger {
        public NoneTrigger() : base(Types.None, 0) {}

        public override bool triggered { get { return false; } }
        public override void Reset() {}
    }

    /// <summary>
    /// Counts Increment calls and fires when the count reaches threshold. For example, rubies has a
    /// default threshold of 1, so it fires on the first increment once the player is level 5 or
    /// higher.
    /// </summary>
    class ThresholdTrigger : AbstractTrigger {
        public int value { get; private set; }
        public int threshold { get; private set; }

        public ThresholdTrigger(Types type, int level, int threshold = 1) : base(type, level) {
            this.threshold = threshold;
        }

        public override bool triggered {
            get { return base.triggered && value >= threshold; }
        }

        public virtual void Increment(int delta = 1) {
            value += delta;
        }

        public override void Reset() {
            value = 0;
        }
    }

    /// <summary>
    /// One-shot trigger. The first Increment marks it fired, and the next Reset clears mValid, even
    /// if another trigger caused the save, so it never fires again for this object. Threshold 0
    /// makes the inherited count check always pass.
    /// </summary>
    sealed class AllMoneyTrigger : ThresholdTrigger {
        bool mTriggered;
        bool mValid;

        public AllMoneyTrigger(int level) : base(Types.allMoney, level, 0) {
            mValid = true;
        }

        public override bool triggered {
            get { return base.triggered && mValid && mTriggered; }
        }

        public override void Increment(int delta = 1) {
            if(mValid)
                mTriggered = true;
        }

        public override void Reset() {
            if(mTriggered)
                mValid = false;
        }
    }

    /// <summary>
    /// Fires only after at least threshold increments, and only if at some increment a building
    /// tile had finished happiness production; once found, the flag latches until Reset.
    /// </summary>
    sealed class AllHappinessTrigger : ThresholdTrigger {
        bool mTriggerted;

        public AllHappinessTrigger(int level, int threshold) : base(Types.allHappiness, level, threshold) {}

        public override bool triggered {
            get { return base.triggered && mTriggerted; }
        }

        public override void Increment(int delta = 1) {
            base.Increment(delta);

            // The tile scan runs only while the flag is unset and the level and count conditions
            // already hold, so most increments skip it.
            if(Render.IsInitialized && !mTriggerted && base.triggered)
                mTriggerted = Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(
                    tile => tile.BuildState == BuildingState.HAPPINESS_PRODUCTION_COMPLETE) != null;
        }

        public override void Reset() {
            base.Reset();
            mTriggerted = false;
        }
    }

    sealed class IntervalTrigger : AbstractTrigger {
        readonly int interval;
        DateTime stamp;

        public IntervalTrigger(int level, int interval) : base(Types.interval, level) {
            this.interval = interval;
            Reset();
        }

        public override bool triggered {
            // True once interval seconds have passed since construction or the last Reset.
            get { return base.triggered && (DateTime.UtcNow - stamp).TotalSeconds >= interval; }
        }

        public override void Reset() {
            stamp = DateTime.UtcNow;
        }
    }

    static int GetJsonLevel(JsonObject json, string name, int defValue) {
        return GetJsonInt(json, name, "level", defValue);
    }

    static int GetJsonValue(JsonObject json, string name, int defValue = 1) {
        return GetJsonInt(json, name, "value", defValue);
    }

    /// <summary>
    /// A missing JSON root or a missing named sub-object yields defValue; otherwise the sub-value
    /// is read with defValue as its fallback.
    /// </summary>
    static int GetJsonInt(JsonObject json, string name, string subName, int defValue) {
        if(json != null) {
            json = json.GetObject(name);
            if(json != null)
                return json.GetInt(subName, defValue);
        }
        return defValue;
    }

    /// <summary>
    /// The JSON key is the enum name, for example triggers.rubies.level and triggers.rubies.value.
    /// </summary>
    void AddThresholdTrigger(Types type, JsonObject json, int defLevel, int defThreshold = 1) {
        triggers[type] = new ThresholdTrigger(type,
            GetJsonLevel(json, type.ToString(), defLevel),
            GetJsonValue(json, type.ToString(), defThreshold));
    }

#endregion
}
