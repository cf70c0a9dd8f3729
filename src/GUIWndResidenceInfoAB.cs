/*
 * Shows a building's info window in one of two layouts, depending on whether a next upgrade
 * exists. SetData must run before the first Update, because Update reads the stored tile every
 * frame to drive rent progress and closes the window once the wait time reaches zero. SetData
 * picks the layout, fills the matching info and gem panels, and describes the next level. It also
 * gates the upgrade button by player level and places a quest arrow on it. Upgrade pays coins and
 * starts the tile's upgrade, while GoToStoreBusiness sends the player to a business building in
 * the store.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIWndResidenceInfoAB : GUIWindow
{
	public GameObject upgradeOn, upgradeOff;
	public GUIResidenceInfoMain mainInfoUpgrade, mainInfoNoUpgrade;
	public GemsPanel gemsPanelUpgrade, gemsPanelWhtUpgrade;
	public tk2dTextMesh lblNextLevelProfit;
	public tk2dTextMesh lblNextLevelDescr;
	public tk2dTextMesh lblUpgradeCostCoins;

	//collection item
	public GameObject collectionItem;
	public tk2dSprite collectionItemIcon;

	//NEW HOUSE UPGRADE PARAMS
	public GameObject btnUpgradeNow;
	public GameObject upgradeCanBeAtGo;
	public tk2dTextMesh lblUpgradeCanBeAtLevel;
	public GameObject nextLevelIconBG;

	private ITileBuilding tile;
	private AqBuilding nextLevelPreview;
	
	GUIAnchorLayout anchorLayout;

	protected override void Awake()
	{
		base.Awake();
		if (GetComponent<GUIAnchorLayout>() != null)
		{
			anchorLayout = GetComponent<GUIAnchorLayout>();
			anchorLayout.InitLayout();
		}
	}
	
	public void SetData(ITileBuilding tileSrc)
	{
		tile = tileSrc;
		// An upgrade exists while the current level is below the last upgrade index: with 3
		// upgrades, levels 0 and 1 qualify and level 2 does not.
		bool withUg = (tile.BuildData.Upgrades.Count - 1) > tile.Level;
		upgradeOn.SetActive(withUg);
		upgradeOff.SetActive(!withUg);
		
		if (withUg)
		{
			mainInfoUpgrade.SetData(tile);
			// The preview is built for the next level and kept so it can be grayed out below when
			// that level is still locked.
			nextLevelPreview = GUIWndStore.MakeBuildImage(tile.BuildData, nextLevelIconBG, tile.Level+1);
		}
		else
			mainInfoNoUpgrade.SetData(tile);

		if (withUg)
			gemsPanelUpgrade.SetData(tileSrc as TileBuilding);
		else
			gemsPanelWhtUpgrade.SetData(tileSrc as TileBuilding);
		
		if ((tile.BuildData.Upgrades.Count - 1) > tile.Level)
		{
			float rentValue = Utilities.GetRentForHappiness(1f, tile, tile.Level + 1);
			// The text gets tile.Level + 2 while the rent uses index tile.Level + 1, so at level 0
			// the rent is read for index 1 and the text shows 2.
			lblNextLevelDescr.text = Localize.Text("residential_house_update", new { level = tile.Level + 2, rent = rentValue });
			Utilities.setText(lblNextLevelProfit, rentValue);
			Utilities.setText(lblUpgradeCostCoins, tile.BuildData.upgradeGameMoney(tile.Level));

			// The collection item appears only with breakdown on and when Items has an entry for
			// the next level index.
			collectionItem.SetActive(UserProfile.BreakdownEnabled && tile.Level + 1 < tile.BuildData.Items.Count);
			if (UserProfile.BreakdownEnabled && tile.Level+1 < tile.BuildData.Items.Count)
			{
				collectionItemIcon.gameObject.SetActive(true);
				string newIconIndex = tile.BuildData.Items[tile.Level + 1];
				
				Render.SwitchSprite(collectionItemIcon, DataCore.Instance.collectionData[newIconIndex].Image);
				Utilities.FixSpriteScaleByValue(collectionItemIcon, 0.15f, 0.15f);
			}
		}

		// Only residences are gated by player level: if the level listed for the next upgrade is
		// above the player's, the button is hidden and that required level is shown instead.
		if (tile.BuildType==BuildingTypeEnum.RESIDENCE && withUg && tile.BuildData.UpgradesLvl[tile.Level+1]>dataCore.level)
		{
			btnUpgradeNow.SetActive(false);
			nextLevelPreview.GrayscaleRendering = true;
			upgradeCanBeAtGo.SetActive(true);
			Utilities.setText(lblUpgradeCanBeAtLevel, tile.BuildData.UpgradesLvl[tile.Level+1]);
		}
		else
		{
			btnUpgradeNow.SetActive(true);
			upgradeCanBeAtGo.SetActive(false);
		}
		
		Render.Instance.ClearArrows();

		// The first quest whose first task is an upgrade task targeting this tile gets an arrow on
		// the upgrade button; the break keeps it to one arrow.
		foreach (IQuest quest in dataCore.questManager.quests)
		{
			if (quest.tasks[0].type == TaskData.eTaskType.miniQuestUpgradeHouse || quest.tasks[0].type == TaskData.eTaskType.upgradeBuild)
			{
				if (quest.ArrowTarget == tileSrc)
				{
					Timer.Delay(0.5f, () =>
					{
						// The window may be destroyed during the half-second delay, and Unity's
						// null check on a destroyed object then skips the arrow.
						if (this != null)
						{
							Render.MakeArrowForSprite(btnUpgradeNow, Utilities.isDevicePhone() ? Render.ArrowType.bottom : Render.ArrowType.left);
						}
					});
					break;
				}
			}
		}

		if (anchorLayout != null)
		{
			anchorLayout.UpdateLayout();
		}

		alignObjectGroups();
	}

	void Update()
	{
		if (tile.BuildState == BuildingState.RENT_COLLECTION)
		{
			// Fraction of the wait already elapsed: a wait of 30 out of 120 gives 0.75. Both
			// panels are updated because either one may be the active one.
			float line = 1f - (tile.WaitTime / tile.TotalTime);
			mainInfoUpgrade.UpdateProgressValue(line, Utilities.timeFromInt(Mathf.RoundToInt(tile.WaitTime), Utilities.TimeFormat.HH_MM_SS));
			mainInfoNoUpgrade.UpdateProgressValue(line, Utilities.timeFromInt(Mathf.RoundToInt(tile.WaitTime), Utilities.TimeFormat.HH_MM_SS));
		}

		if (tile.WaitTime <= 0)
		{
			CloseSelf();
		}
	}

	private void GoToStoreBusiness()
	{
		CloseSelf();
		GameStateNewBuild.happyQuestTarget = tile;
		if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep > 0)
			Tutorial.ShowMinCoinsBusiness();
		else
		{
			// Пошел в генератор радости
			int maxCost = int.MinValue;
			string chosenBuild = null;
			
			// Search for business with minLevel<level and maxCoins
			BuildingData curBuildingOpens; 
			foreach (KeyValuePair<string,BuildingData> building in DataCore.Instance.buildData)
			{
				curBuildingOpens = building.Value; 
				// Keeps the business with the highest coin cost among those unlocked at or below
				// the player's level with a positive cost; on equal costs the first one met stays.
				if ((curBuildingOpens.BuildType == BuildingTypeEnum.BUSINESS) && (curBuildingOpens.MinLevel <= dataCore.level) && (curBuildingOpens.CostGameMoney > 0) && (curBuildingOpens.CostGameMoney > maxCost))
				{
					maxCost = curBuildingOpens.CostGameMoney;
					chosenBuild = building.Key;
				}
			}
			
			// If no business matches, no store window opens.
			if (chosenBuild != null)
				WindowsController.EnqueueWindow(Prefabs.WindowStore, chosenBuild, false);
			// /Пошел в генератор радости
	    }
	}
	
	private void Upgrade()
	{
		// The upgrade starts and the window closes only when the coins for upgrading from the
		// current level could be spent.
		if (DataCore.UseCoins(tile.BuildData.upgradeGameMoney(tile.Level)))
		{
			tile.StartUpgrade();
			CloseSelf();
		}
	}
}
