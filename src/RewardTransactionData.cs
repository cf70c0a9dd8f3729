/*
 * Holds changes to coins, rubies and holiday money plus an optional callback. GiveReward applies
 * the three deltas through DataCore, plays sounds for gains and then runs the callback.
 * DeferredRewardData adds a local trigger time set from a delay in seconds.
 */
using System;
using UnityEngine;

public class RewardTransactionData
{
    public event Action OnRevard;

    public RewardTransactionData()
    {
    }

    public RewardTransactionData(int deltaCoins, int deltaRubies, int deltaHolidayMoney, Action onRevard = null)
    {
        this.deltaCoins = deltaCoins;
        this.deltaRubies = deltaRubies;
        this.deltaHolidayMoney = deltaHolidayMoney;
        this.OnRevard = onRevard;
    }

    public static RewardTransactionData operator +(RewardTransactionData c1, RewardTransactionData c2)
    {
        // Sums each delta and combines both callbacks, so one combined reward runs both; a null
        // operand throws when its fields are read.
        return new RewardTransactionData(c1.deltaCoins + c2.deltaCoins, c1.deltaRubies + c2.deltaRubies, c1.deltaHolidayMoney + c2.deltaHolidayMoney, c1.OnRevard + c2.OnRevard);
    }
    
    public bool IsZero()
    {
        return deltaCoins == 0 && deltaRubies == 0 && deltaHolidayMoney == 0;
    }

    public int deltaCoins { get; private set; }
    public int deltaRubies { get; private set; }
    public int deltaHolidayMoney{ get; private set; }

    internal void GiveReward(DataCore dataCore)
    {
        DataCore.AddCoins(deltaCoins);
        DataCore.AddRubies(deltaRubies);
        DataCore.AddHolidayMoney(deltaHolidayMoney);

        // Sounds play only for gains; negative deltas are applied silently.
        if(deltaCoins > 0)
        {
            AudioManager.PlaySound(AudioManager.SoundID.COIN_DROP);
        }

        // One sound covers rubies and holiday money, so gaining both plays it once.
        if(deltaRubies > 0 || deltaHolidayMoney > 0)
        {
            AudioManager.PlaySound(AudioManager.SoundID.RUBIES_SPENT);
        }

        if(OnRevard != null)
        {
            OnRevard();
        }
    }
}

public class DeferredRewardData : RewardTransactionData
{
    protected DateTime triggerDateTime;

    private DeferredRewardData(){}
    public DeferredRewardData(double deltaSeconds, int deltaCoins = 0, int deltaRubies = 0, int deltaHolidayMoney = 0) : base(deltaCoins, deltaRubies, deltaHolidayMoney, null)
    {
        SetTriggerDateTime(deltaSeconds);
    }

    private void SetTriggerDateTime(double deltaSeconds)
    {
        // Local clock time; for example, a delay of 60 triggers one minute after construction, and
        // a zero or negative delay is triggered at once.
        triggerDateTime = System.DateTime.Now.AddSeconds(deltaSeconds);
    }

    public bool IsTriggered
    {
        get { return System.DateTime.Now >= triggerDateTime; }
    }

    public DateTime TriggerDateTime
    {
        get { return triggerDateTime; }
    }
}
