/*
 * Tracks timed gameplay bonuses through one lazily created shared instance. activeBuffs maps each
 * running buff to its remaining seconds, and storageBuffs maps each bought but unused buff to a
 * count. BuyBuff spends rubies and adds to storage, UseBuff moves one unit into the active timers,
 * and UpdateBuffs counts the timers down every frame and drops expired ones. The multiplier
 * properties walk the activeBuffKeys snapshot and look up each key's type in DataCore.buffData.
 * Load charges the time the game was off against every saved timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class Buffs
{
    /// <summary>
    /// Remaining seconds per running buff. A value can go negative after Load or Resume and stays
    /// until the next UpdateBuffs removes it.
    /// </summary>
    public Dictionary<string, float> activeBuffs = null;
    /// <summary>
    /// Key snapshot used for iteration, so UpdateBuffs can remove entries from activeBuffs inside
    /// its loop.
    /// </summary>
    private List<string> activeBuffKeys = null;
    /// <summary>
    /// An entry is removed rather than kept at zero.
    /// </summary>
    public Dictionary<string, int> storageBuffs = null;

    private static Buffs instance = null;
    private DataCore dataCore = null;

    protected Buffs()
    {
        dataCore = DataCore.Instance;
        activeBuffs = new Dictionary<string, float>();
        activeBuffKeys = new List<string>(activeBuffs.Keys);
        storageBuffs = new Dictionary<string, int>();
    }

    static public Buffs Instance
    {
        get
        {
            if (instance == null)
            {
                // DataCore.Instance is captured here, on first access.
                instance = new Buffs();
            }
            return instance;
        }
    }

    public void UpdateBuffs()
    {
        // Each key in the snapshot is visited once even after its dictionary entry is removed.
        // Example: a buff with 0.01 s left and a 0.02 s frame reaches -0.01 and is removed, and
        // the buffs scroll reloads once for each buff removed.
        for (int i = activeBuffKeys.Count - 1; i >= 0; i--)
        {
            string key = activeBuffKeys[i];
            activeBuffs[key] -= Time.deltaTime;
            if (activeBuffs[key] < 0f)
            {
                activeBuffs.Remove(key);
                SceneControl.Instance.mainUIController.guiBuffsScroll.Reload();
            }
        }

        // The snapshot is rebuilt only when the counts differ; UseBuff appends new keys to it
        // directly, so a key added while another expired still makes the counts differ.
        if (activeBuffKeys.Count != activeBuffs.Count)
        {
            activeBuffKeys = new List<string>(activeBuffs.Keys);
        }
    }

    public bool Save(System.IO.BinaryWriter Writer)
    {
        // Layout: an int count, then a string key and float seconds for each active buff, then an
        // int count, then a string key and int count for each stored buff. Load reads in exactly
        // this order.
        Writer.Write(activeBuffs.Count);
        foreach (var key in activeBuffs)
        {
            Writer.Write(key.Key);
            Writer.Write(key.Value);
        }

        Writer.Write(storageBuffs.Count);
        foreach (var key in storageBuffs)
        {
            Writer.Write(key.Key);
            Writer.Write(key.Value);
        }

        return true;
    }

    public bool Load(System.IO.BinaryReader Reader)
    {
        // The offline time is taken as an absolute value. Example: 120 s saved with 300 s off
        // gives -180, which the first UpdateBuffs removes.
        float holdTimeout = Mathf.Abs((float)SceneControl.Instance.coreTime.LastGameOffOnTimeoutSeconds);
        activeBuffs.Clear();
        int count = Reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            string key = Reader.ReadString();
            float value = Reader.ReadSingle();
            value -= holdTimeout;
            activeBuffs.Add(key, value);
        }
        // The dictionary was cleared and refilled, so the old snapshot would still hold the
        // previous keys.
        activeBuffKeys = new List<string>(activeBuffs.Keys);

        storageBuffs.Clear();
        count = Reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            string key = Reader.ReadString();
            int value = Reader.ReadInt32();
            storageBuffs.Add(key, value);
        }
        return true;
    }

    public void Resume(float PauseTimeoutSeconds)
    {
        // Only values change here, so the snapshot stays valid. Timers pushed below zero are left
        // for UpdateBuffs to remove.
        foreach (string key in activeBuffKeys)
        {
            activeBuffs[key] -= PauseTimeoutSeconds;
        }
    }

    #region Multipliers
    public float xpMultiply
    {
        get
        {
            // Bonuses add rather than multiply: XP buffs of 50% and 25% give 1 + 0.5 + 0.25 =
            // 1.75. Timers at zero or below are ignored even before removal.
            float result = 1f;
            foreach (string key in activeBuffKeys)
            {
                if (dataCore.buffData[key].type == BuffData.eType.XP_INCREASE && activeBuffs[key] > 0f)
                {
                    result += dataCore.buffData[key].percentIncrease/100f;
                }
            }
            return result;
        }
    }

    public float coinsMultiply
    {
        get
        {
            float result = 1f;
            foreach (string key in activeBuffKeys)
            {
                if ((dataCore.buffData[key].type == BuffData.eType.COINS_INCREASE) && activeBuffs[key] > 0f)
                {
                    result += dataCore.buffData[key].percentIncrease / 100f;
                }
            }
            return result;
        }
    }

    public float coinsMultiplyDuration
    {
        get
        {
            // Returns the first coin buff's remaining time without the > 0 check the multiplier
            // uses, and 0 when there is none.
            foreach (string key in activeBuffKeys)
            {
                if (dataCore.buffData[key].type == BuffData.eType.COINS_INCREASE)
                {
                    return activeBuffs[key];
                }
            }
            return 0;
        }
    }

    public float collectionDropMultiply
    {
        get
        {
            float result = 1f;
            foreach (string key in activeBuffKeys)
            {
                if ((dataCore.buffData[key].type == BuffData.eType.COLLECTION_DROP_INCREASE) && activeBuffs[key] > 0f)
                {
                    result += dataCore.buffData[key].percentIncrease / 100f;
                }
            }
            return result;
        }
    }

    public bool autoFeeColect
    {
        get
        {
            for (int i = activeBuffKeys.Count - 1; i >= 0; i--)
            {
                string key = activeBuffKeys[i];
                if ((dataCore.buffData[key].type == BuffData.eType.AUTO_FEE_COLLECT) && activeBuffs[key] > 0f)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public float autoFeeDuration
    {
        get
        {
            foreach (string key in activeBuffKeys)
            {
                if (dataCore.buffData[key].type == BuffData.eType.AUTO_FEE_COLLECT)
                {
                    return activeBuffs[key];
                }
            }
            return 0;
        }
    }

    public bool enabledProductionBreak
    {
        get
        {
            foreach (string key in activeBuffKeys)
            {
                if ((dataCore.buffData[key].type == BuffData.eType.PRODUCTION_BREAK_TIMEOUT) && activeBuffs[key] > 0f)
                {
                    // We see some buff with PRODUCTION_BREAK_TIMEOUT type,
                    // so we check if buff active or not.
                    // If buff active, we always return false.
                    // Because we don't want show and count production
                    // breaks if PRODUCTION_BREAK_TIMEOUT buff active.
                    return false;
                }
            }
            return true;
        }
    }
    #endregion

    static public bool BuyBuff(string buffKey)
    {
        BuffData buff = DataCore.Instance.buffData[buffKey];

        if (DataCore.UseRubies(buff.cost, true))
        {
            // Storage is keyed by the buff's name field, not by the buffKey used for the lookup.
            // Nothing changes unless UseRubies accepts the cost.
            if (Instance.storageBuffs.ContainsKey(buff.name))
            {
                Instance.storageBuffs[buff.name]++;
            }
            else
            {
                Instance.storageBuffs.Add(buff.name, 1);
            }

            return true;
        }

        return false;
    }

    static public bool UseBuff(string buffKey)
    {
        BuffData buff = DataCore.Instance.buffData[buffKey];

        if (Instance.storageBuffs.ContainsKey(buff.name))
        {
            if (Instance.storageBuffs[buff.name] > 1)
            {
                Instance.storageBuffs[buff.name]--;
            }
            else
            {
                Instance.storageBuffs.Remove(buff.name);
            }

            // Using a buff that is already running extends it: 30 s left plus a 60 s duration
            // gives 90 s.
            if (Instance.activeBuffs.ContainsKey(buff.name))
            {
                Instance.activeBuffs[buff.name] += buff.duration;
            }
            else
            {
                Instance.activeBuffs.Add(buff.name, buff.duration);
                // Appended at once so the multipliers see the new buff before the next
                // UpdateBuffs.
                Instance.activeBuffKeys.Add(buff.name);
            }

            SceneControl.Instance.mainUIController.guiBuffsScroll.Reload();

            return true;
        }
        else
        {
            ALNOMEX.Log.Trace("ERROR:Trying to use buff that not exist in storage. name =" + buff.name);
        }

        return false;
    }
}
