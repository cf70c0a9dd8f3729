/*
 * Shown when a new building needs more territory. Buy picks a territory to point the player at,
 * closes all windows and shows an arrow at it. ContinuePlacing clears stopPlaceNewBuilding before
 * closing, so Close leaves placement running. Any other close switches the game back to
 * GameStatePlay. Every close then asks the promos to check territory actions.
 */
using UnityEngine;

public class GUIWndNeedTerritory : GUIWindow
{
	public tk2dTextMesh lblInfo;

    #region CloseLogic
    /// <summary>
    /// True by default, so every close except ContinuePlacing ends building placement.
    /// </summary>
    private bool stopPlaceNewBuilding = true;
    #endregion

    //##### Logic ###
    void Buy()
	{
		// Searches run in order: the cheapest coin territory available at the player's level, then
		// the cheapest ruby one that can be unlocked now, then the one with the lowest level. minimum
		// carries the running minimum, and a later search runs only when the earlier ones found
		// nothing.
		int minimum = int.MaxValue;
		TerritoryData buyTerritory = null;

        FindSmallerCoins(ref minimum, ref buyTerritory);

        if (buyTerritory == null)
        {
            FindSmallerRubies(ref minimum, ref buyTerritory);
        }
        if (buyTerritory == null)
        {
            FindSmallerLevel(ref minimum, ref buyTerritory);
        }

        if (buyTerritory != null)
        {
            // If no territory qualifies, Buy does nothing and the window stays open.
            ShowTerritory(buyTerritory.id);

            return;
        }
	}

    private void ShowTerritory(int id)
    {
        WindowsController.Instance.CloseAllWindows();

        TerritoryData.ShowArrowTerritory(id);
    }

    private void FindSmallerCoins(ref int minimum, ref TerritoryData outTerritory)
    {
        foreach (TerritoryData territory in DataCore.Instance.territories.Values)
        {
            // Ids of zero or below are skipped in all three searches.
            if (territory.id <= 0)
            {
                continue;
            }
            if (territory.purchased)
            {
                continue;
            }
            // The comparison is strict, so on equal prices the first territory met in the
            // dictionary's order is kept.
            if (territory.costCoins >= minimum)
            {
                continue;
            }
            // Territories above the player's level are left for the later searches.
            if (territory.level > DataCore.Instance.level)
            {
                continue;
            }

            minimum = territory.costCoins;
            outTerritory = territory;
        }
    }

    private void FindSmallerRubies(ref int minimum, ref TerritoryData outTerritory)
    {
        foreach (TerritoryData territory in DataCore.Instance.territories.Values)
        {
            if (territory.id <= 0)
            {
                continue;
            }
            if (territory.purchased)
            {
                continue;
            }
            // Territories with no ruby price cannot be picked here.
            if (territory.costRubies <= 0)
            {
                continue;
            }
            if (territory.costRubies >= minimum)
            {
                continue;
            }
            if (!territory.AllowUnlockNow())
            {
                continue;
            }

            minimum = territory.costRubies;
            outTerritory = territory;
        }
    }

    private void FindSmallerLevel(ref int minimum, ref TerritoryData outTerritory)
    {
        foreach (TerritoryData territory in DataCore.Instance.territories.Values)
        {
            if (territory.id <= 0)
            {
                continue;
            }
            if (territory.purchased)
            {
                continue;
            }
            // Ignores price and the player's level: of levels 8 and 5, the one at level 5 is
            // picked.
            if (territory.level >= minimum)
            {
                continue;
            }

            outTerritory = territory;
            minimum = territory.level;
        }
    }

	void ContinuePlacing()
	{
        stopPlaceNewBuilding = false;
		CloseSelf();
	}
	
	//##### EVENTS ###### 
	public override void Close()
	{
		// The base close runs first; the placement flag and the promo check follow it.
		base.Close();
		if(this.stopPlaceNewBuilding)
			GameState.switchTo(new GameStatePlay());
        dataCore.promos.CheckActions(PromoActions.CheckActionReason.Territory);
	}
}
