/*
 * Serializable pair linking a GameLevel to its MaxHumansCount.
 */
using System;

[Serializable]
public class HumansLimitEntry
{
    public int GameLevel;
    public int MaxHumansCount;
}
