/*
 * Shows a happiness-producing building together with its gem panel. It displays the building's
 * name, a collection time and happiness value adjusted by gem effects, the number of residences
 * within its happy radius, and the ruby price to finish now. Awake hooks gem add and remove events
 * so that SetData runs again whenever gems change. Update calls UpdateTime each frame to advance
 * the timer and price. The window closes when the wait ends or when FinishNow succeeds.
 */
using System;
using System.Linq;
using UnityEngine;

public class GUIWndBusinessBuildInfo : GUIWindow
{
	public tk2dTextMesh lbl_buildName;
	public GUIProgressBar pBar;
	public tk2dTextMesh lbl_time;
	public tk2dTextMesh lbl_happy;
	public tk2dTextMesh lbl_elapsed;
	public tk2dTextMesh lbl_finishCost;
	public tk2dTextMesh lbl_buildingsInRadius;
	public GemsPanel gemsPanel;
	
	int finishCost = 0;
	int prevFinishCost = 0;
	ITileBuilding tile = null;
	/// <summary>
	/// Guards CloseWindow so the active window is closed only once.
	/// </summary>
	bool isWindowClosed = false;
	
	protected override void Awake()
	{
		base.Awake();
		if(GetComponent<GUIAnchorLayout>() != null)
			GetComponent<GUIAnchorLayout>().InitLayout();

		// The handlers read the tile field when they fire, so they re-apply whatever tile SetData
		// stored last.
		gemsPanel.GemStoneAdded += (a) => SetData(tile);
		gemsPanel.GemStoneRemoved += (a, b) => SetData(tile);
	}

	//###### LOGIC ###### 
	public void SetData(ITileBuilding t)
	{
		tile = t;
        // house is used without a null check below, so t must be a TileBuilding.
        TileBuilding house = t as TileBuilding;
		// Both values are set so that UpdateTime rewrites the label only after the price changes.
		prevFinishCost = finishCost = tile.BuildData.BusinessAccelerationRealMoneyCost(tile.WaitTime);

		Utilities.setText(lbl_buildName, tile.BuildData.localizedName);
		// The collection time is divided by the gem effect value, e.g. 3600 with an effect of 2
		// shows 1800 seconds as letters.
		Utilities.setText(lbl_time, Utilities.timeFromIntLetters(Mathf.RoundToInt(tile.BuildData.HappinessTimeProfit / house.GetGemEffectValue(GemsData.PropertyType.DecreaseHappinessCollectionTime))));
		int hapValue;
		// Any positive max-happiness effect forces 100. Otherwise HappinessProfit is scaled by 1 +
		// bonus, e.g. 40 with a 0.25 bonus rounds to 50.
		if(house.GetGemEffectValue(GemsData.PropertyType.GiveMaxHappiness) > 0)
			hapValue = 100;
		else
			hapValue = Mathf.RoundToInt(house.BuildData.HappinessProfit *(1f + house.GetGemEffectValue(GemsData.PropertyType.IncreaseHappinessBonus)));
		
		Utilities.setText(lbl_happy, hapValue + " / ");
		Utilities.setText(lbl_finishCost, "" + finishCost);
		Utilities.setText(lbl_buildingsInRadius, house.GetBuildingsInHappyRadius(BuildingTypeEnum.RESIDENCE).Count);
		alignObjectGroups ();
		gemsPanel.SetData(house);

		if(GetComponent<GUIAnchorLayout>() != null)
			GetComponent<GUIAnchorLayout>().UpdateLayout();
	}
	
	private void UpdateTime()
	{
        int sec = (int)Mathf.FloorToInt(tile.WaitTime);
		// Here the price is computed from floored seconds, while SetData passes the raw wait time.
		finishCost = tile.BuildData.BusinessAccelerationRealMoneyCost(sec);
		if(prevFinishCost != finishCost)
		{
			Utilities.setText(lbl_finishCost, "" + finishCost);
			prevFinishCost = finishCost;
		}
			
        pBar.setValue(1 - (tile.WaitTime / tile.TotalTime));
        Utilities.setText(lbl_elapsed, Utilities.timeFromInt(sec, Utilities.TimeFormat.HH_MM_SS));

        if (sec <= 0) {
			CloseSelf();
        }
    }
	
	//###### EVENTS ###### 
	void Update()
	{
		if(tile != null)
		{
        	UpdateTime();
        }
	}
	
	
	void FinishNow()
	{
		// If the rubies cannot be spent, the window stays open.
		if(DataCore.UseRubies(finishCost, true))
		{
			tile.WaitTime = -1;
			Analytics.HappySpeedup(tile.Name);
			CloseWindow();
		}
	}
	
	void CloseWindow()
	{
		if(!isWindowClosed)
		{
			isWindowClosed = true;
			WindowsController.Instance.CloseActiveWindow();
		}
	}
}
