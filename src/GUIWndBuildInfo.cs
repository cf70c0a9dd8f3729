/*
 * Shows a building's info window: its name, level, collection item icons, and a layout picked from
 * the building's state (upgrading, constructing, production, happiness production or rent
 * collection). SetDataEx fills everything once from the tile and stores it. Update then calls
 * UpdateTime every frame while a tile is stored, which refreshes the progress bars, the time left,
 * the rent profit and the ruby cost to finish now. It closes the window once the floored wait time
 * reaches zero. finishNowRubiesCost is shared by the labels and FinishNow, so the price charged is
 * the last one computed. Upgrade spends coins; FinishNow spends rubies, or nothing when the cost
 * is zero.
 */
using UnityEngine;
using System;
using System.Linq;

public class GUIWndBuildInfo : GUIWindow
{
    public tk2dBaseSprite smileIcon;
    public tk2dBaseSprite collectionItemIcon;
    public tk2dSlicedSprite headBG;
    public tk2dTextMesh caption;
    public tk2dTextMesh lblTimeLeftUpgrading;
    public tk2dTextMesh lblTimeLeftWorking;
    public tk2dTextMesh lblActionDescription;
    public tk2dTextMesh lblLevel;
    public tk2dTextMesh lblRentProfitValue;
    public tk2dTextMesh lblNextLevelProfit;
    public tk2dTextMesh lblNextLevelTime;
    public tk2dTextMesh lblUpgradeCostCoins;
    public tk2dTextMesh lblUpgradeTime;
    public tk2dTextMesh lblFinishBuildNow;
    public tk2dTextMesh lblUpgradeCanBeAtLevel;
    public GUIProgressBar progressBarScriptUpgrading;
    public GUIProgressBar progressBarScriptWorking;
    public GameObject levelPanel;
    public GameObject btnUpgradeNow = null;
    public GameObject btnFinishNow = null;
    public GameObject upgradeCostContainer;
    public GameObject sectionToUpgrade;
    public GameObject sectionUpgrading;
    public GameObject sectionState;

    private int finishNowRubiesCost;
    private int prevFinishNowRubiesCost;
    public tk2dBaseSprite[] itemIcons;
    
    /// <summary>
    /// Set by SetDataEx; Update does nothing until it is non-null.
    /// </summary>
    ITileBuilding tile = null;
    
    void SetData(GUIWndBuildParam prms)
    {
    	// Unpacks the parameter object that the window is opened with.
    	SetDataEx(prms.tile, prms.highlightFinishButton);
    }
    
    //###### LOGIC ###### 
    public void SetDataEx(ITileSprite tileSrc, bool highlightFinishButton = false)
    {
    	tile = (ITileBuilding)tileSrc;
		if(tile.BuildData.localizedName != null)
		{
			// The returned line count sizes the header background: 26 units per line on phones, 45
			// otherwise, so a two-line name on a non-phone gives a height of 90.
			int linesCount = Utilities.FitTextInSizeByXReturnLines(caption, tile.BuildData.localizedName.ToUpper(Localize.GetCulture()), 1f, 2);
			if(Utilities.isDevicePhone())
				headBG.dimensions = new Vector2(headBG.dimensions.x, 26 * linesCount);
			else
				headBG.dimensions = new Vector2(headBG.dimensions.x, 45 * linesCount);
		}
    	else
		{
        	Utilities.setText( caption, tile.Name);
		}
        // Level is zero-based, so Level 0 is shown as "1".
        Utilities.setText( lblLevel, (tile.Level + 1).ToString());
    	
    	//fill descriptions
        if(tile.BuildType == BuildingTypeEnum.RESIDENCE && (tile.BuildData.Upgrades.Count-1) > tile.Level)
        {
	        Utilities.setText(lblNextLevelProfit, tile.BuildData.EarnSilverProduction[tile.Level + 1].ToString());
	        Utilities.setText(lblNextLevelTime, Utilities.timeFromIntLetters(tile.BuildData.ProductionTime));
	        Utilities.setText(lblUpgradeTime, Utilities.timeFromIntLetters(tile.BuildData.UpgradeTime));
	        Utilities.setText(lblUpgradeCostCoins, tile.BuildData.upgradeGameMoney(tile.Level).ToString());
        }
        
        //icons
        if(tile.BuildType == BuildingTypeEnum.RESIDENCE)
        {
        	// Five icon slots, so itemIcons needs at least five entries. A slot is shown only if
        	// it has an item and its index is at most Level. A Level 1 building with 4 items shows
        	// slots 0 and 1.
        	for(int i=0;i<5;i++)
        	{
        		if(i < tile.BuildData.Items.Count)
				{
					itemIcons[i].gameObject.SetActive(true);
					if(i <= tile.Level)
					{
						itemIcons[i].gameObject.SetActive(true);
						Render.SwitchSprite(itemIcons[i], DataCore.Instance.collectionData[tile.BuildData.Items[i]].Image);
					}
					else
						itemIcons[i].gameObject.SetActive(false);

					Utilities.FixSpriteScaleByValue(itemIcons[i], 0.1f, 0.1f);
        		}
        		else
					itemIcons[i].gameObject.SetActive(false);
        	}
        }
        
    	//if building is upgrading
        if(tile.BuildState == BuildingState.UPGRADING)
        {
            // Level + 2 is the one-based number of the target level, e.g. Level 0 reads "Upgrading
            // to level 2".
            Utilities.setText(lblActionDescription, Localize.Text("Upgrading to level") + " " + (tile.Level + 2));
            sectionToUpgrade.SetActive(false);
            sectionState.SetActive(false);
            sectionUpgrading.SetActive(true);
            // The cost is computed only when the label is assigned; otherwise finishNowRubiesCost
            // keeps its earlier value.
            if(lblFinishBuildNow)
            {
            	finishNowRubiesCost = tile.BuildData.UpgradeAccelerationRealMoneyCost(tile.WaitTime);
            	Utilities.setText(lblFinishBuildNow, finishNowRubiesCost.ToString());
            }
        }
        
        //if building is compleat
        if(tile.BuildState == BuildingState.PRODUCTION)
        {
			levelPanel.SetActive(true);
            // The upgrade section appears only while a further upgrade exists, using the same test
            // as the description block above.
            sectionToUpgrade.SetActive((tile.BuildData.Upgrades.Count-1) > tile.Level);
            sectionState.SetActive(true);
            sectionUpgrading.SetActive(false);
            Utilities.setText(lblRentProfitValue, "" + tile.BuildData.EarnSilverProduction[tile.Level]);
        }
        
        if(tile.BuildState == BuildingState.CONSTRUCTING){
			levelPanel.SetActive(true);
            sectionToUpgrade.SetActive(false);
            sectionState.SetActive(false);
            sectionUpgrading.SetActive(true);
            Utilities.setText(lblActionDescription, Localize.Text("Building"));
            if(lblFinishBuildNow)
            {
            	finishNowRubiesCost = tile.BuildData.BuildAccelerationRealMoneyCost(tile.WaitTime);
            	Utilities.setText(lblFinishBuildNow, finishNowRubiesCost.ToString());
            }
            alignObjectGroups();
            
			if(highlightFinishButton)
			{
				// Points an arrow at the finish button when the caller asked for it through
				// highlightFinishButton.
				Render.MakeArrowForSprite(btnFinishNow.gameObject, 0, new Vector2(0, 0.2f));
			}
        }
        
        // Happiness buildings hide the level panel, the smile and all five item icons, and show
        // HappinessProfit in the profit label.
        if(tile.BuildState == BuildingState.HAPPINESS_PRODUCTION)
        {
			levelPanel.SetActive(false);
            sectionToUpgrade.SetActive(false);
            sectionState.SetActive(true);
			sectionUpgrading.SetActive(false);
			smileIcon.gameObject.SetActive(false);
			itemIcons[0].gameObject.SetActive(false);
			itemIcons[1].gameObject.SetActive(false);
			itemIcons[2].gameObject.SetActive(false);
			itemIcons[3].gameObject.SetActive(false);
			itemIcons[4].gameObject.SetActive(false);
            Utilities.setText(lblRentProfitValue, "" + tile.BuildData.HappinessProfit);
        }
        
        // The else branch below belongs only to this check, so in every state except rent
        // collection the smile and the next-item icon are hidden.
        if(tile.BuildState == BuildingState.RENT_COLLECTION)
        {
			levelPanel.SetActive(true);
            sectionToUpgrade.SetActive((tile.BuildData.Upgrades.Count-1) > tile.Level);
            sectionState.SetActive(true);
            sectionUpgrading.SetActive(false);
            Utilities.setText(lblRentProfitValue, tile.BuildRentCoinsProfit(tile.Level));

			// Shows the item for the next level, index Level + 1, and hides the icon once no
			// further item exists.
			if(tile.Level+1 < tile.BuildData.Items.Count)
			{
				collectionItemIcon.gameObject.SetActive(true);
				Render.SwitchSprite(collectionItemIcon, DataCore.Instance.collectionData[tile.BuildData.Items[tile.Level + 1]].Image);
				Utilities.FixSpriteScaleByValue(collectionItemIcon, 0.1f, 0.1f);
			}
			else
    			collectionItemIcon.gameObject.SetActive(false);

			// sectionToUpgrade.activeSelf was just set from the "further upgrade exists" test, so
			// UpgradesLvl[Level + 1] is read only when a next level exists. While the player's
			// level is below the required level, the buy button and cost are replaced by the
			// required-level text.
			if(tile.BuildType == BuildingTypeEnum.RESIDENCE && sectionToUpgrade.activeSelf && tile.BuildData.UpgradesLvl[tile.Level + 1] > dataCore.level)
			{
				btnUpgradeNow.SetActive(false);
				upgradeCostContainer.SetActive(false);
				lblUpgradeCanBeAtLevel.gameObject.SetActive(true);
				Utilities.setText(lblUpgradeCanBeAtLevel, Localize.Text("Upgrade can be at level") + " " + tile.BuildData.UpgradesLvl[tile.Level + 1]);
			}
			else
			{
				btnUpgradeNow.SetActive(true);
				upgradeCostContainer.SetActive(true);
				lblUpgradeCanBeAtLevel.gameObject.SetActive(false);
			}
			
            // The happiness smile appears only once the player has reached
            // minBusinessBuildingLevel.
            if(DataCore.Instance.level >= DataCore.Instance.minBusinessBuildingLevel)
            {
	            Render.SwitchSprite(smileIcon, Utilities.GetSmileSpriteName(tile.Happiness));
            }
            else
			{
				smileIcon.gameObject.SetActive(false);
			}
        }
        else
        {
			smileIcon.gameObject.SetActive(false);
			collectionItemIcon.gameObject.SetActive(false);
        }
        // Matching the previous cost to the current one stops UpdateTime from rewriting the label
        // on its first frame.
        prevFinishNowRubiesCost = finishNowRubiesCost;
        alignObjectGroups();
    }
    
    private void UpdateTime()
    {
        // Floors the wait time, e.g. 12.7 gives 12 seconds.
        int sec = (int)Mathf.FloorToInt(tile.WaitTime);
		// Timers and labels are refreshed only in these four states.
		if(tile.BuildState == BuildingState.UPGRADING || tile.BuildState == BuildingState.CONSTRUCTING || tile.BuildState == BuildingState.RENT_COLLECTION || tile.BuildState == BuildingState.HAPPINESS_PRODUCTION)
		{
			// The speed-up price is recomputed each frame, but the label is rewritten only when
			// the price changes.
			if(tile.BuildState == BuildingState.CONSTRUCTING)
			{
   				finishNowRubiesCost = tile.BuildData.BuildAccelerationRealMoneyCost(tile.WaitTime);
			}
			else if(tile.BuildState == BuildingState.UPGRADING)
			{
   				finishNowRubiesCost = tile.BuildData.UpgradeAccelerationRealMoneyCost(tile.WaitTime);
			}
			if(finishNowRubiesCost != prevFinishNowRubiesCost)
			{
				Utilities.setText(lblFinishBuildNow, finishNowRubiesCost.ToString());
				prevFinishNowRubiesCost = finishNowRubiesCost;
			}
			
	        // Progress is the elapsed fraction: a WaitTime of 30 with a TotalTime of 120 gives
	        // 0.75.
	        progressBarScriptUpgrading.setValue(1 - (tile.WaitTime / tile.TotalTime));
	        progressBarScriptWorking.setValue(1 - (tile.WaitTime / tile.TotalTime));
	        Utilities.setText(lblTimeLeftUpgrading, Utilities.timeFromInt(sec, Utilities.TimeFormat.HH_MM_SS));
	        Utilities.setText(lblTimeLeftWorking, Utilities.timeFromInt(sec, Utilities.TimeFormat.HH_MM_SS));
			if(lblRentProfitValue != null){
	        	Utilities.setText(lblRentProfitValue, tile.BuildRentCoinsProfit(tile.Level));
			}
		}
		
        // Runs in every state, so the window closes as soon as the floored wait time is zero or
        // below.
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
	
    void OnDestroy()
    {
        // When landmarks are shown, the tile is hidden as the window goes away.
        if(Render.Getlayer_Ground().IsLandMarksVisible)
            tile.Visible = false;
    }

	void Upgrade()
	{
	    // If UseCoins fails, nothing starts and the window stays open.
	    if (DataCore.UseCoins(tile.BuildData.upgradeGameMoney(tile.Level))) {
		    tile.StartUpgrade();
	        CloseSelf();
	    }
	}

	void FinishNow()
	{
		switch(tile.BuildState)
		{
			
			case BuildingState.UPGRADING:
			case BuildingState.CONSTRUCTING:
			   bool isBoughtEnough = false;
			   // A zero price finishes without spending rubies.
			   if (this.finishNowRubiesCost == 0) {
			       isBoughtEnough = true;
			   } else if (DataCore.UseRubies(this.finishNowRubiesCost, true)) {
			       isBoughtEnough = true;
			   }
			   if (isBoughtEnough) {
    				// Setting WaitTime to -1 marks the wait as over.
    				tile.WaitTime = -1;
    				AudioManager.PlaySound(AudioManager.SoundID.ACTION_FINISH_NOW);
    				Analytics.BuildingConstructionSpeedup(tile.Name, this.tile.BuildState == BuildingState.UPGRADING);
			   }
    			// The window closes whether or not the purchase went through.
    			CloseSelf();
			break;
		default:
			// Finishing in any other state only logs a trace.
			ALNOMEX.Log.Trace("ERROR:GuiWndBuilInfo - pressed finish now in forbidded tile state:"+tile.BuildState);
			break;
		}
	}
}
