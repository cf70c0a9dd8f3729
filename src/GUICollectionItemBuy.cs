/*
 * Fills a collection item purchase window. It finds the first store-visible residence whose Items
 * list holds the item, and shows that residence's model set to the item's level, plus the item's
 * icon, price and owned count. Buy spends rubies for one more item. ShowBuilding looks up the
 * residence on the map when pressed, then either points the camera at it or opens the store.
 * SetData must run first, as both read the item and residence it stores.
 */
using UnityEngine;

      
public class GUICollectionItemBuy : GUIWindow
{
	public tk2dSprite icon;
	public GameObject buildingIcon;
	public tk2dBaseSprite buildingIconBG;  // сюда помещаем загруженный спрайт здания
    /// <summary>
    /// Residence name found by SetData; while it is null and no tile matches, ShowBuilding does
    /// nothing.
    /// </summary>
    private string foundBuildingID;
    public tk2dBaseSprite iconBack;

    public LocalizeTextField lbl_itemName;
    public tk2dTextMesh lbl_itemCostInRubies;
    public tk2dTextMesh lbl_itemCanFoundIn;

    public LocalizeTextField lbl_buildingName;
    public LocalizeTextField lbl_buildingLevel;
	public tk2dTextMesh lbl_itemsCount;

    [HideInInspector] private CollectionData itemData;
    private GameObject buildingRoot;
    /// <summary>
    /// Zero-based position of the item in the residence's Items list; it sets the model's level and
    /// is shown plus one.
    /// </summary>
    private int itemLevel;

    public override string layer
    {
        get { return "messages"; }
    }

	public void SetData(CollectionData iData)
	{
        // DestroyImmediate removes the previous model before a new one is spawned in the same
        // frame.
        if (buildingRoot != null)
        {
            Object.DestroyImmediate(buildingRoot);
        }

		itemData = iData;

        BuildingData buildingData = null;

		// The first matching residence wins: itemLevel restarts for each residence and counts the
		// items before the match, so item b in a, b, c gives 1 and the label reads level 2.
		foreach (var pair in dataCore.buildData) {
			if (pair.Value.BuildType == BuildingTypeEnum.RESIDENCE && pair.Value.IsStoreVisible()) {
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

            if (buildingData != null) break;
		}

		if (buildingData != null) {
			var buildingObject = AqBuildingsManager.Instance.SpawnBuilding(buildingData.Name);

			buildingObject.RootGameObject.SetLayerRecursively (buildingIconBG.gameObject.layer);

			buildingObject.RootGameObject.transform.parent = buildingIconBG.gameObject.transform;
            // The animator level is set before the bounds fit, which also receives itemLevel.
            buildingObject.SetAnimatorParamImmidiatly(AqBuilding.AnimationParamsEnum.Level, itemLevel);
			buildingObject.EncapsulateInsideBounds (buildingIconBG.boxCollider.bounds, itemLevel);

            buildingRoot = buildingObject.RootGameObject;

			buildingIconBG.color = new Color (1f, 1f, 1f, 0.003921569f);
			buildingIconBG.GetComponent<Renderer> ().enabled = true;

            lbl_buildingName.updateText(buildingData.localizedName);
            lbl_buildingLevel.updateText(Localize.Text("LEVEL").ToLower() + " " + (itemLevel+1));
		} else {
            ALNOMEX.Log.Warning ("ERROR: collection item :" + itemData.Name + ": is not defined in config");
            Utilities.setText(lbl_buildingName.textField, string.Empty);
            Utilities.setText(lbl_buildingLevel.textField, string.Empty);
		}

		Render.SwitchSprite(icon, itemData.Image);
        Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.7f, 0.6f);

        lbl_itemName.updateText(itemData.localizedName.ToUpper(Localize.GetCulture()));
		Utilities.setText(lbl_itemCostInRubies, string.Empty + itemData.CostRealMoney);

		// A missing key or a zero count hides the badge's parent object.
		if(dataCore.collectionStorage.ContainsKey(iData.Name) && dataCore.collectionStorage[iData.Name] != 0)
		{
			lbl_itemsCount.transform.parent.gameObject.SetActive(true);
			Utilities.setText(lbl_itemsCount, string.Empty + dataCore.collectionStorage[iData.Name]);
		}else
		{
			Utilities.setText(lbl_itemsCount, string.Empty);
			lbl_itemsCount.transform.parent.gameObject.SetActive(false);
		}
		
		alignObjectGroups();
	}

	private void Buy()
	{
		// Only a successful ruby spend logs the purchase, adds one item and closes the window.
		if (DataCore.UseRubies(itemData.CostRealMoney, true)) {
			Analytics.InventoryItemBuy (itemData.Name, 1);
			DataCore.AddCollectionItemToCollectionStorage (itemData.Name, 1);
			CloseSelf ();
		}
	}

	private void ShowBuilding()
	{
        // The tile is searched when the button is pressed, and a tile of any level of the
        // residence matches.
        ITileBuilding tileBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(t => t.Name == foundBuildingID);
        if (tileBuilding != null)
        {
            WindowsController.Instance.CloseAllWindows(false);
            // The camera move and arrow wait 0.2 seconds after the windows close.
            Timer.Delay(0.2f, () =>
            {
                SceneControl.Instance.MoveCamToBuilding(tileBuilding, 0.3f, false);
                Render.Instance.MakeArrowForTile(tileBuilding);
            });
        }
        else if(foundBuildingID != null)
        {
            // With no tile on the map, the store opens on this residence; if no residence was
            // found, neither branch runs and the window stays open.
            WindowsController.Instance.CloseAllWindows(false);
            WindowsController.EnqueueWindow(Prefabs.WindowStore, foundBuildingID);
        }
	}
}
