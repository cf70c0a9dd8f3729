/*
 * Pairs a money type with an amount and checks and moves that currency in DataCore. It can report
 * how far the player falls short, test affordability, spend the amount, or credit it once.
 */
using System;

public class Price {
    public Price(MoneyType moneyType, int amount) {
        this.moneyType = moneyType;
        this.amount = amount;
    }

    /// <summary>
    /// Set only after a successful credit, so GiveMoneyToPlayer can run once per instance.
    /// </summary>
    private bool alreadyGiveMoneyToPlayer;

    public MoneyType moneyType { get; private set; }

    public int amount { get; private set; }

    public bool IsCoins() {
        return moneyType == MoneyType.COINS;
    }

    public bool IsRubies() {
        return moneyType == MoneyType.RUBIES;
    }

    public bool IsHoliday() {
        return moneyType == MoneyType.HOLIDAY;
    }

    public int GetAmount() {
        return amount;
    }

    /// <summary>
    /// Returns how much the player lacks, never below zero. For 100 coins with 30 held, the result
    /// is 70; with 150 held, it is 0. Types other than the three listed give 0.
    /// </summary>
    public int GetDeficit() {
        var v = 0;
        switch (moneyType) {
            case MoneyType.COINS:
                v = Math.Max(amount - DataCore.Instance.coins, 0);
                break;
            case MoneyType.RUBIES:
                v = Math.Max(amount - DataCore.Instance.rubies, 0);
                break;
            case MoneyType.HOLIDAY:
                v = Math.Max(amount - DataCore.Instance.holidayMoney, 0);
                break;
        }
        return v;
    }

    /// <summary>
    /// Types not listed return false.
    /// </summary>
    public bool CanBeApplied() {
        var result = false;
        switch (moneyType) {
            case MoneyType.COINS:
                result = DataCore.Instance.coins >= amount;
                break;
            case MoneyType.RUBIES:
                result = DataCore.Instance.rubies >= amount;
                break;
            case MoneyType.HOLIDAY:
                result = DataCore.Instance.holidayMoney >= amount;
                break;
        }
        return result;
    }

    /// <summary>
    /// Returns the DataCore spend result, or false for types not listed.
    /// </summary>
    public bool Apply() {
        switch (moneyType) {
            case MoneyType.COINS:
                return DataCore.UseCoins(amount);
            case MoneyType.RUBIES:
                return DataCore.UseRubies(amount, true);
            case MoneyType.HOLIDAY:
                return DataCore.UseHolidayMoney(amount);
            default:
                return false;
        }
    }

    public void GiveMoneyToPlayer() {
        if (alreadyGiveMoneyToPlayer) {
            // A second call throws instead of crediting again.
            throw new InvalidOperationException("GiveMoneyToPlayer called twice.");
        }
        switch (moneyType) {
            case MoneyType.COINS:
                DataCore.AddCoins(amount, null, true);
                AudioManager.PlaySound(AudioManager.SoundID.COIN_DROP, 1.0f);
                break;
            case MoneyType.RUBIES:
                DataCore.AddRubies(amount, true, null);
                AudioManager.PlaySound(AudioManager.SoundID.RUBIES_SPENT, 1.0f);
                break;
            // Holiday money is credited with no sound, unlike coins and rubies.
            case MoneyType.HOLIDAY:
                DataCore.AddHolidayMoney(amount, null, true);
                break;
        }
        alreadyGiveMoneyToPlayer = true;
    }

    public override string ToString() {
        return string.Format("{0} {1}", amount, moneyType);
    }
}
