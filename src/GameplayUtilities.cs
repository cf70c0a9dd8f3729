/*
 * Returns the key of the first building in buildData whose Productions include the name, otherwise
 * null.
 */
using System;


public static class GameplayUtilities
{
    public static string BuildingAbleToProduce(string productName)
    {
        foreach (var bd in DataCore.Instance.buildData)
        {
            if (bd.Value.Productions.Contains(productName))
            {
                return bd.Key;
            }
        }
        return null;
    }
}
