/*
 * Shows a residence's level, upgrade price and next-level rent, collection drops, a happiness
 * gauge with rent at sample happiness values, and rent-collection progress. SetData fills
 * everything from the tile and runs again whenever the gem panel adds or removes a gem. Update
 * tracks the rent timer and closes the window when the wait ends. Buttons lead to upgrading, to a
 * business building in the store, or to a happiness help panel that also opens by itself when
 * happiness is zero or less.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIWndResidenceInfo : GUIWindow
{
    /// <summary>
    /// Gauge needle angles in degrees; getValuebyHappyValue maps happiness between them.
    /// </summary>
    private const float ARROW_RED = -57.0f;
    private const float ARROW_RED_ORANGE = -52.0f;
    private const float ARROW_ORANGE_YELLOW = -21.0f;
    private const float ARROW_YELLOW_GREEN = 51.0f;
    private const float ARROW_GREEN = 56.0f;

    public GameObject caseHappy;
    public GameObject caseNoHappy;
    public tk2dTextMesh lblProfitNoHappy;
    public tk2dTextMesh lblCaption;
    public tk2dTextMesh lblLevel;
    public GUIProgressBar progressRentCollection;
    public tk2dBaseSprite smileIcon;
    public tk2dTextMesh lblHappyValue;
    public GameObject upgradeNewRent;
    public GameObject upgradeNewTool;
    public tk2dBaseSprite collectionItemIcon;
    public tk2dTextMesh lblTimeLeftWorking;
    public tk2dTextMesh lblRentProfitValue0;
    public tk2dTextMesh lblRentProfitValue1;
    public tk2dTextMesh lblRentProfitValue2;
    public tk2dTextMesh lblRentProfitValue3;
    public GameObject marker0;
    public GameObject marker1;
    public GameObject marker2;
    public GameObject marker3;
    public GameObject btnToStore;
    public GameObject helpHappy;
    public tk2dTextMesh lblHelpText;
    public tk2dTextMesh lblNextLevelProfit;
    public tk2dTextMesh lblUpgradeCostCoins;
    public tk2dTextMesh lblUpgradeCanBeAtLevel;
    public GameObject upgradeCanBeAtGo;
    public GameObject arrowAxis;
    public GameObject levelPanel;
    public GameObject btnUpgradeNow;
    public GameObject sectionToUpgrade;
    public GameObject lblCollections;
    public tk2dBaseSprite[] itemIcons;
    public GemsPanel gemsPanel;

    private ITileBuilding tile;
    
    /// <summary>
    /// Red, orange, yellow and green, indexed by Utilities.GetHappinessIndex.
    /// </summary>
    private static readonly Color[] textColors = { new Color(0.918f, 0.078f, 0.078f), new Color(0.953f, 0.541f, 0.102f), new Color(1.000f, 0.922f, 0.039f), new Color(0.039f, 0.851f, 0.169f) };

    private bool helpOn = false;
    
    protected override void Awake()
    {
        base.Awake();

        if (GetComponent<GUIAnchorLayout>() != null)
        {
            GetComponent<GUIAnchorLayout>().InitLayout();
        }

        // Both gem events reuse the tile stored by the last SetData call.
        gemsPanel.GemStoneAdded += (a) =>
        {
            SetData(tile);
        };

        gemsPanel.GemStoneRemoved += (a, b) =>
        {
            SetData(tile);
        };
    }

    /// <summary>
    /// Piecewise needle angle: zero or less gives -57, below 0.2 runs from -52 to -21, below 1 runs
    /// from -21 to 51, and 1 or more gives 56. For example, 0.1 gives -36.5 and 0.6 gives 15.
    /// </summary>
    private float getValuebyHappyValue(float happiness)
    {
        float angle = 0f;

        if (happiness <= 0f)
        {
            angle = ARROW_RED;
        }
        else if (happiness < 0.2f)
        {
            angle = Mathf.Lerp(ARROW_RED_ORANGE,ARROW_ORANGE_YELLOW,happiness / 0.2f);
        }
        else if (happiness < 1)
        {
            angle = Mathf.Lerp(ARROW_ORANGE_YELLOW,ARROW_YELLOW_GREEN,(happiness - 0.2f) / 0.8f);
        }
        else if (happiness >= 1f)
        {
            angle = ARROW_GREEN;
        }
        return angle;
    }

	private void SetData(ITileBuilding tileSrc){
		tile = tileSrc;

		Utilities.setText(lblCaption, tile.BuildData.localizedName.ToUpper(Localize.GetCulture()));
        // Level is zero-based, so it is shown plus one.
        Utilities.setText(lblLevel, tile.Level + 1);

        // Upgrade details apply only below the last entry of Upgrades; next-level rent is taken at
        // full happiness.
        if (tile.BuildData.Upgrades.Count - 1 > tile.Level)
        {
            float nextLevelRent = Utilities.GetRentForHappiness(1f, tile, tile.Level + 1);

            Utilities.setText(lblNextLevelProfit, nextLevelRent);
            Utilities.setText(lblUpgradeCostCoins, (tile.BuildData.upgradeGameMoney(tile.Level)));
            upgradeNewTool.SetActive(UserProfile.BreakdownEnabled);
            if (UserProfile.BreakdownEnabled)
            {
                // Shows the collection item tied to the next level when Items has an entry for it.
                if (tile.Level + 1 < tile.BuildData.Items.Count)
                {
                    collectionItemIcon.gameObject.SetActive(true);
                    Render.SwitchSprite(collectionItemIcon, DataCore.Instance.collectionData[tile.BuildData.Items[tile.Level + 1]].Image);

                    Utilities.FixSpriteScaleByValue(collectionItemIcon, 0.15f, 0.15f);
                }
                else
                {
                    collectionItemIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                // Without the tool block, the rent block is moved to x = 0.
                Vector3 loc = upgradeNewRent.transform.localPosition;
                loc.x = 0;
                upgradeNewRent.transform.localPosition = loc;
            }
        }

        // Fills three icon slots with the building's first drop collections; slots beyond the list
        // are hidden, and all of them are hidden when breakdowns are off.
        for (int i = 0; i < 3; i++)
        {
            List<string> names;
            TileBuilding building = tile as TileBuilding;
            if (tile != null)
            {
                names = building.GetAvailibleDropColectionsNames();
            }
            else
            {
                names = new List<string>();
            }

            if (UserProfile.BreakdownEnabled && i < names.Count)
            {
                Render.SwitchSprite(itemIcons[i], DataCore.Instance.collectionData[names[i]].Image);
                
                Utilities.FixSpriteScaleByValue(itemIcons[i], 0.15f, 0.15f);

                itemIcons[i].gameObject.SetActive(true);
            }
            else
            {
                itemIcons[i].gameObject.SetActive(false);
            }
        }

        lblCollections.SetActive(UserProfile.BreakdownEnabled && tile.BuildData.Items.Count > 0);


        // The happiness gauge appears only from the level at which business buildings unlock;
        // below that level, a single rent at 0.5 happiness is shown.
        if (DataCore.Instance.level >= DataCore.Instance.minBusinessBuildingLevel)
        {
            caseHappy.SetActive(true);
            caseNoHappy.SetActive(false);

            arrowAxis.transform.eulerAngles = new Vector3(0, 0, getValuebyHappyValue(tile.Happiness));
            Render.SwitchSprite(smileIcon, Utilities.GetSmileSpriteName(tile.Happiness));

			// Rounded up to a percentage, so 0.615 shows 62.
			Utilities.setText(lblHappyValue, Mathf.CeilToInt(tile.Happiness * 100).ToString());
            lblHappyValue.color = textColors[Utilities.GetHappinessIndex(tile.Happiness)];

            // One rent sample per band at 0, 0.1, 0.6 and 1 happiness; the active marker shows the
            // tile's band: zero or less, up to 0.2, below 1, or 1 and above.
            Utilities.setText(lblRentProfitValue0, Utilities.GetRentForHappiness(0, tile));
            Utilities.setText(lblRentProfitValue1, Utilities.GetRentForHappiness(0.1f, tile));
            Utilities.setText(lblRentProfitValue2, Utilities.GetRentForHappiness(0.6f, tile));
            marker0.SetActive(tile.Happiness <= 0f);
            marker1.SetActive(tile.Happiness > 0f && tile.Happiness <= 0.2f);
            marker2.SetActive(tile.Happiness > 0.2f && tile.Happiness < 1f);
            marker3.SetActive(tile.Happiness >= 1f);
            Utilities.setText(lblRentProfitValue3, Utilities.GetRentForHappiness(1f, tile));
        }
        else
        {
            caseHappy.SetActive(false);
            caseNoHappy.SetActive(true);
            Utilities.setText(lblProfitNoHappy, Utilities.GetRentForHappiness(0.5f, tile));
        }

		levelPanel.SetActive(true);
		sectionToUpgrade.SetActive(tile.BuildData.Upgrades.Count - 1 > tile.Level);
        // For residences, if the next level needs a higher player level, the upgrade button is
        // swapped for a note naming that level.
        if (tile.BuildType == BuildingTypeEnum.RESIDENCE && sectionToUpgrade.activeSelf && tile.BuildData.UpgradesLvl[tile.Level + 1] > dataCore.level)
        {
            btnUpgradeNow.SetActive(false);
            upgradeCanBeAtGo.SetActive(true);
            Utilities.setText(lblUpgradeCanBeAtLevel, Localize.Text("Upgrade can be at level") + " " + tile.BuildData.UpgradesLvl[tile.Level + 1]);
        }
        else
        {
            btnUpgradeNow.SetActive(true);
            upgradeCanBeAtGo.SetActive(false);
        }

        alignObjectGroups();

        // Help opens by itself one second later for a tile with zero or less happiness, unless it
        // is already shown.
        if (!helpOn && tile.Happiness <= 0f)
        {
            StartCoroutine(AutoShowHelp());
        }

		// The upgrade-button arrow is drawn for the first quest whose first task is a house or
		// building upgrade aimed at this tile. The delayed callback checks this != null, so it is
		// skipped if the window has been destroyed in the meantime.
		Render.Instance.ClearArrows();
        foreach (IQuest q in dataCore.questManager.quests)
        {
            if (q.tasks[0].type == TaskData.eTaskType.miniQuestUpgradeHouse || q.tasks[0].type == TaskData.eTaskType.upgradeBuild)
            {
                if (q.ArrowTarget == tileSrc)
                {
                    Timer.Delay(0.5f, () => {
                        if (this != null)
                            Render.MakeArrowForSprite(btnUpgradeNow, Utilities.isDevicePhone() ? Render.ArrowType.top : Render.ArrowType.bottom);
                    });
                    break;
                }
            }
        }

        gemsPanel.SetData(tileSrc as TileBuilding);

        if (GetComponent<GUIAnchorLayout>() != null)
        {
            GetComponent<GUIAnchorLayout>().UpdateLayout();
        }
	}

    IEnumerator AutoShowHelp()
    {
        yield return new WaitForSeconds(1f);
        ShowHelp();
    }

    /// <summary>
    /// Toggles the help panel; StopAllCoroutines cancels a pending automatic opening so it cannot
    /// toggle the panel back. The text key ends with the happiness index. The store button is
    /// hidden at full happiness, and it gets an arrow during the happiness tutorial when this is
    /// the tutorial's zero-happiness tile.
    /// </summary>
    void ShowHelp()
    {
        StopAllCoroutines();

        helpOn = !helpOn;
        if (helpOn)
        {
            helpHappy.SetActive(true);
            Utilities.setText(lblHelpText, Localize.Text("house_happy_description" + Utilities.GetHappinessIndex(tile.Happiness)));

            if (tile.Happiness >= 1f)
            {
                btnToStore.SetActive(false);
            }
            else if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep > 0 && SceneControl.Instance.tutorial.zeroHappyTile == tile)
            {
                Render.MakeArrowForSprite(btnToStore, 180, new Vector2(0, -0.2f));
            }
        }
        else
        {
            helpHappy.SetActive(false);
        }
    }

    /// <summary>
    /// Closes as soon as WaitTime is zero or less, whatever the building state.
    /// </summary>
    void Update()
    {
        if (tile.BuildState == BuildingState.RENT_COLLECTION)
        {
            progressRentCollection.setValue(1 - (float)tile.WaitTime / (float)tile.TotalTime);
            Utilities.setText(lblTimeLeftWorking, Utilities.timeFromInt(Mathf.RoundToInt(tile.WaitTime), Utilities.TimeFormat.HH_MM_SS));
        }

        if (tile.WaitTime <= 0f)
        {
            CloseSelf();
        }
    }

    /// <summary>
    /// Records this tile as the happiness quest target first. Outside the tutorial, it opens the
    /// store on the most expensive coin-priced business unlocked at the player's level: costs of
    /// 500, 1200 and 800 pick 1200, ties keep the first one found, and nothing opens if none
    /// qualifies.
    /// </summary>
    void GoToStoreBusiness()
    {
        CloseSelf();
        
        GameStateNewBuild.happyQuestTarget = tile;

        if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep > 0)
        {
            Tutorial.ShowMinCoinsBusiness();
            return;
        }

        int maxCost = int.MinValue;
        string chosenBuild = null;

        foreach (KeyValuePair<string, BuildingData> pair in DataCore.Instance.buildData)
        {
            if (pair.Value.BuildType == BuildingTypeEnum.BUSINESS && pair.Value.MinLevel <= dataCore.level && pair.Value.CostGameMoney > 0)
            {
                if (pair.Value.CostGameMoney > maxCost)
                {
                    maxCost = pair.Value.CostGameMoney;
                    chosenBuild = pair.Key;
                }
            }
        }

        if (chosenBuild != null)
        {
            WindowsController.EnqueueWindow(Prefabs.WindowStore, chosenBuild);
        }
    }

    /// <summary>
    /// Starts the upgrade and closes only if UseCoins accepts the upgrade price for the current
    /// level.
    /// </summary>
    void Upgrade()
    {
        if (DataCore.UseCoins(tile.BuildData.upgradeGameMoney(tile.Level)))
        {
            tile.StartUpgrade();
            CloseSelf();
        }
    }
}
