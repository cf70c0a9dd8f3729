/*
 * Fills a purchase window for one collection item. It finds which store-visible residence lists
 * the item, and at what position, then shows a scaled model of that residence with its level, plus
 * the item's icon, price and owned count. It then picks build, upgrade or go mode from
 * TestResidencesFactor and from which matching building tiles exist on the map. The tile it
 * settles on is kept in tileBuilding for ShowBuilding. SetData must run before Buy or
 * ShowBuilding, since both read the state it sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class ABTestCollectionItemBuy : GUIWindow
{
    public LocalizeTextField lbl_itemName;
    public tk2dSprite icon;
    public tk2dBaseSprite iconBack;

    public GameObject buildingIcon;
    public tk2dBaseSprite buildingIconBG;  // сюда помещаем загруженный спрайт здания

    /// <summary>
    /// Name of the residence whose Items list holds the current item; it is assigned only on a
    /// match and feeds the tile searches and the store fallback.
    /// </summary>
    private string foundBuildingID;

    public tk2dTextMesh lbl_itemCostInRubies;

    public tk2dTextMesh lbl_decription;
    public tk2dTextMesh lbl_description_build;
    public tk2dTextMesh lbl_description_upgrade;

    public LocalizeTextField lbl_buildingName;
    public LocalizeTextField lbl_buildingLevel;
    public tk2dTextMesh lbl_itemsCount;

    public GameObject btnBuild;
    public GameObject btnUpgrade;
    public GameObject btnGo;

    private CollectionData itemData;
    /// <summary>
    /// Spawned residence model under the background sprite, held so the next SetData can destroy it
    /// before spawning another.
    /// </summary>
    private GameObject buildingRoot;
    /// <summary>
    /// Zero-based position of the item in the residence's Items list, used as the item's level; the
    /// label shows it plus one.
    /// </summary>
    private int itemLevel;
    /// <summary>
    /// Map building chosen for the current mode; ShowBuilding moves the camera to it, or opens the
    /// store when it is null.
    /// </summary>
    private ITileBuilding tileBuilding;

    public override string layer
    {
        get { return "messages"; }
    }

    public void SetData(CollectionData iData)
	{
        // DestroyImmediate removes the previous model at once, so it is gone before the new one is
        // spawned in the same frame.
        if (buildingRoot != null)
        {
            Object.DestroyImmediate(buildingRoot);
        }

        itemData = iData;

        BuildingData buildingData = null;

        // Only store-visible residences are scanned, and itemLevel restarts at zero for each one
        // and counts the items passed before the match; Items of a, b, c with item c give
        // itemLevel 2, shown as level 3.
        foreach (KeyValuePair<string, BuildingData> pair in dataCore.buildData)
        {
            if (pair.Value.BuildType == BuildingTypeEnum.RESIDENCE && pair.Value.IsStoreVisible()) 
            {
                itemLevel = 0;
                foreach (string item in pair.Value.Items)
                {
                    if (item == iData.Name)
                    {
                        buildingData = pair.Value;
                        foundBuildingID = pair.Value.Name;
                        break;
                    }
                    itemLevel++;
                }
            }

            // The inner break only leaves the Items loop; this stops the outer scan at the first
            // residence that lists the item.
            if (buildingData != null) break;
        }

        if (buildingData != null)
        {
            var buildingObject = AqBuildingsManager.Instance.SpawnBuilding(buildingData.Name);

            buildingObject.RootGameObject.SetLayerRecursively(buildingIconBG.gameObject.layer);

            buildingObject.RootGameObject.transform.parent = buildingIconBG.gameObject.transform;
            // Layer and parent are set before the fit, so the model draws on the background's
            // layer and is scaled into the background collider's bounds.
            buildingObject.EncapsulateInsideBounds(buildingIconBG.boxCollider.bounds, 0);

            buildingRoot = buildingObject.RootGameObject;

            // A near-zero alpha keeps the background almost invisible while its renderer is
            // switched on.
            buildingIconBG.color = new Color(1f, 1f, 1f, 0.003921569f);
            buildingIconBG.GetComponent<Renderer>().enabled = true;

            lbl_buildingName.updateText(buildingData.localizedName);
            lbl_buildingLevel.updateText(Localize.Text("LEVEL").ToLower() + " " + (itemLevel + 1));
        }
        else
        {
            Utilities.setText(lbl_buildingName.textField, string.Empty);
            Utilities.setText(lbl_buildingLevel.textField, string.Empty);
        }

        Render.SwitchSprite(icon, itemData.Image);
        Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.7f, 0.6f);

        lbl_itemName.updateText(itemData.localizedName.ToUpper(Localize.GetCulture()));
		Utilities.setText(lbl_itemCostInRubies, string.Empty + itemData.CostRealMoney);

		// The owned-count badge shows only for a nonzero stored count; a missing key counts as
		// none.
		if(dataCore.collectionStorage.ContainsKey(iData.Name) && dataCore.collectionStorage[iData.Name] != 0)
		{
			lbl_itemsCount.transform.parent.gameObject.SetActive(true);
			Utilities.setText(lbl_itemsCount, string.Empty + dataCore.collectionStorage[iData.Name]);
		}else
		{
			Utilities.setText(lbl_itemsCount, string.Empty);
			// This hides the label's parent; a later item with a count shows it again.
			lbl_itemsCount.transform.parent.gameObject.SetActive(false);
		}

        // Level 0 with more still to do means build; a higher level with more to do means upgrade
        // if a suitable tile exists, otherwise build; anything else means go.
        bool stillToBuildOrUpgrade = dataCore.TestResidencesFactor(foundBuildingID,itemLevel);
 

        if (itemLevel == 0 && stillToBuildOrUpgrade)               ////     FIRST LEVEL   -   BUILD
        {
            // Looks for this residence still under construction; SetUpBuild repeats the same
            // search.
            tileBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(t =>
                                                                                        t.Name == foundBuildingID &&
                                                                                        (t.IsConstructingNotFinished));
            SetUpBuild();

        }
        else if (itemLevel > 0 && stillToBuildOrUpgrade)          
        {
            //PREVIOUS  LEVEL  -  UPGRADE
            tileBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(
                t =>
                    t.Name == foundBuildingID
                        && (t.Level == itemLevel - 1 && (t.CanStartUpgradeNow || t.IsUpgrading)
                            || (t.Level == itemLevel && t.IsWaitingForOpening))
            );

            // The search above accepts a tile one level below the item that can upgrade or is
            // upgrading, or a tile at the item's level waiting for opening; for itemLevel 2 that
            // is level 1 upgradable or level 2 waiting. With no match and itemLevel 2 or more, it
            // retries with two levels below, here level 0.
            if (tileBuilding == null && itemLevel >= 2)
            {
                // CHECK PREVIOUS LEVEL  -  UPGRADE
                tileBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(
               t =>
                   t.Name == foundBuildingID
                       && ((t.Level == itemLevel - 2 && (t.CanStartUpgradeNow || t.IsUpgrading))
                           || (t.Level == itemLevel && t.IsWaitingForOpening))
           );
            }

            // With no upgrade candidate the window offers buying instead, and SetUpBuild then
            // replaces tileBuilding with the under-construction search result, which may be null.
            if (tileBuilding != null)
            { 
                SetUpUpgrade();

            }
            else
            {
                // UPDATE TO STORE    - BUY
                SetUpBuild();

            }
        }
        else     ////      FINAL LEVEL   -   GO
        {
            // Go prefers a tile already at or above the item's level and falls back to any tile of
            // this residence.
            tileBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(
                t => t.Name == foundBuildingID && t.Level >= itemLevel);
            if (tileBuilding == null)
            {
                tileBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>
                    (t => t.Name == foundBuildingID);
            }

            SetUpGo();
        }

		// Called last, after the mode methods have switched objects on and off.
		alignObjectGroups();
	}

    /// <summary>
    /// Each mode method shows exactly one of the three descriptions and one of the three buttons,
    /// hiding the other two of each.
    /// </summary>
    void SetUpBuild()
    {
        lbl_decription.gameObject.SetActive (false);
        lbl_description_upgrade.gameObject.SetActive (false);
        lbl_description_build.gameObject.SetActive (true);
        btnBuild.SetActive (true);
        btnGo.SetActive (false);
        btnUpgrade.SetActive (false);

        // This overwrites tileBuilding for every caller, so ShowBuilding leads to an unfinished
        // construction of this residence or, when none exists, to the store.
        tileBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(
            t => t.Name == foundBuildingID
                && (t.IsConstructingNotFinished));


    }

    void SetUpUpgrade()
    {
        lbl_decription.gameObject.SetActive (false);
        lbl_description_upgrade.gameObject.SetActive (true);
        lbl_description_build.gameObject.SetActive (false);
        btnBuild.SetActive (false);
        btnGo.SetActive (false);
        btnUpgrade.SetActive (true);

    }

    void SetUpGo()
    {
        lbl_decription.gameObject.SetActive (true);
        lbl_description_upgrade.gameObject.SetActive (false);
        lbl_description_build.gameObject.SetActive (false);
        btnBuild.SetActive (false);
        btnGo.SetActive (true);
        btnUpgrade.SetActive (false);
    }


    /// <summary>
    /// Spends the price in rubies; only when that succeeds is the purchase logged, one item added
    /// to storage and the window closed, otherwise the window stays open.
    /// </summary>
    private void Buy()
	{
		if (DataCore.UseRubies(itemData.CostRealMoney, true)) {
			Analytics.InventoryItemBuy (itemData.Name, 1);
			DataCore.AddCollectionItemToCollectionStorage (itemData.Name, 1);
			CloseSelf ();
		}
	}

	private void ShowBuilding()
	{
		// All windows close first; with no tile on the map, the store is then queued for the
		// residence's name.
		WindowsController.Instance.CloseAllWindows(false);

        if (tileBuilding != null)
        {
            SceneControl.Instance.MoveCamToBuilding(tileBuilding, 0.3f, false);
            Render.Instance.MakeArrowForTile(tileBuilding);
        }
        else
        {
            WindowsController.EnqueueWindow(Prefabs.WindowStore, foundBuildingID);
        }
    }
}
