/*
 * Snapshot of one save's change time, player level, coins, rubies and experience, shown side by
 * side by the save choice windows.
 */
using System;

public struct SaveInfo
{
    public DateTime lastChange;
    public int playerLevel;
    public int coins;
    public int rubies;
    public int expirience;

    public SaveInfo(DateTime _lastChange, int _playerLevel, int _coins, int _rubies, int _expirience)
    {
        lastChange = _lastChange;
        playerLevel = _playerLevel;
        coins = _coins;
        rubies = _rubies;
        expirience = _expirience;
    }

    /// <summary>
    /// Marks a missing save: DateTime.MinValue and -1 in every number field.
    /// </summary>
    public static SaveInfo Default
    {
        get
        {
            return new SaveInfo(DateTime.MinValue, -1, -1, -1, -1);
        }
    }
}
