/*
 * Lists stored buildings as a horizontal row of cards and keeps one card selected, filling the
 * lower info panel for that building's type. The player can sell the selected building for coins
 * after a confirmation, or start placing it on the map at no cost. Rebuild runs on activation and
 * after each sale: it measures the card template, reuses or creates one card per storage entry
 * that has copies and a prefab, sizes the scroll, and restores the selection. Selecting a card
 * clears that entry's new count, and three seconds after each rebuild the new flags of all stored
 * buildings are reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BigStorageBuildingsTab : MonoBehaviour, IStorageTab
{	// Bottom part buildin info
    /// <summary>
    /// Horizontal spacing of collection item icons in the residential panel.
    /// </summary>
    const float COL_STEP_BTW_VALUES = 0.25f;
    public GameObject containerProduction;
	public GameObject containerResidential;
	public GameObject containerBusiness;
	public GameObject containerDecor;


	public GameObject emptyStorage;

	public tk2dTextMesh lblProdTimeToBuild;
	public tk2dTextMesh lblProdEcoValue;
	public GameObject productIcon;
	public GameObject lblProductName;

	public tk2dTextMesh lblResTimeToBuild;
	public tk2dTextMesh lblResRentProfit;
	public GameObject collectionItemIcon;
	public GameObject lblCollectionItemName;
    public GameObject resCollections;

    public tk2dTextMesh lblBusTimeToBuild;
	public tk2dTextMesh lblBusRadiusValue;
	public tk2dTextMesh lblBusHappinessValue;

	public tk2dTextMesh lblEcoValue;

	/// <summary>
	/// Product icons and names cloned for the shown production building, kept so the next selection
	/// can destroy them.
	/// </summary>
	GameObject[] productIcons = new GameObject[MAX_PRODUCTS];
	const int MAX_COLLECTION_ITEMS = 5;
	const int MAX_PRODUCTS = 6;
	GameObject[] productLabels = new GameObject[MAX_PRODUCTS];
	/// <summary>
	/// Horizontal spacing of product icons; each icon is scaled to 60% of it.
	/// </summary>
	float PROD_STEP_BTW_VALUES = 0.195f;

	GameObject[] collectionItemIcons = new GameObject[MAX_COLLECTION_ITEMS];
	GameObject[] collectionItemLabels = new GameObject[MAX_COLLECTION_ITEMS];

	public Scroll scroll;
	public tk2dTextMesh itemName;
	public GameObject scrollContainer;
	/// <summary>
	/// Card spacing in texels; Rebuild overwrites it from the template width.
	/// </summary>
	public float itemWidth = 150f;
    public GameObject buildInstance;

    int selectedItem = -1; // (-1; max) for not selected any
	/// <summary>
	/// Card components by slot. Cards are reused by index across rebuilds, so entries past the
	/// current number of cards stay in the list, hidden.
	/// </summary>
	List<BuildingStorageCard> buildings = new List<BuildingStorageCard>();

	/// <summary>
	/// Data of the selected building, read by SellBuilding and PlaceBuilding.
	/// </summary>
	BuildingData bData = null;


    public GameObject scrollCam;
    public GameObject selection;
    public GameObject BtnSell;
    public GameObject BtnPlace;

    public void ActivateTab()
	{
		Rebuild();
	}

	public void DeactivateTab()
	{
		scroll.Active = false;
	}

	/// <summary>
	/// Selects the first card whose building name matches and scrolls to it; each page is one card,
	/// so the card index is the page.
	/// </summary>
	public void ShowItem(string itemName)
	{
		foreach (var building in buildings)
		{
			if (building.buildData.Name == itemName)
			{
				SelectBuilding(building.itemIndex);
				scroll.ScrollToPage(building.itemIndex);
				break;
			}
		}
	}

    /// <summary>
    /// Started by every Rebuild; clears the new markers in storage after three seconds.
    /// </summary>
    IEnumerator ResetNewRoutine() {
	    yield return new WaitForSeconds(3f);
	    DataCore.Instance.ResetNewBuildingsInStorage();
    }

	void SellBuilding()
	{
		// The question shows the sell price of the building selected now. On yes the building
		// leaves storage before the coins are added, and a failed removal ends the sale with
		// nothing paid.
		WindowsController.ShowQuestion(Localize.Text("sell_prove", null) + " " + bData.GetBuildingSellPrice() + " " + Localize.Text("coins_prove", null), delegate(bool yes)
		{
		    if (!yes) return;

		    if (!DataCore.TakeBuildingFromStorage(bData.Name)) return;

		    DataCore.AddCoins(bData.GetBuildingSellPrice());
		    Analytics.BuildSoldFromStorage(bData.Name);
		    Rebuild();

		    // The open storage window, if any, recounts its buildings after the sale.
		    var storageWnd = (WindowsController.Instance.GetIfOpened(Prefabs.WndBigStorage)) as GUIWndBigStorage;
		    if (storageWnd != null)
			    storageWnd.CountBuildings();
		});
	}
	
	void PlaceBuilding() {
	    WindowsController.Instance.CloseAllWindows();
		// Closes every window and starts placement at a price of zero coins.
		GameStateNewBuild.PlaceNewBuilding(bData.Name, new Price(MoneyType.COINS, 0));
	}

	public void SelectBuilding(int n)
	{
		// selectedItem takes n even when n is out of range; Rebuild later maps -1 to the first
		// card and values past the end to the last one.
		selectedItem = n;
		if (n < 0 || n > buildings.Count-1)
		{
			ALNOMEX.Log.Trace("BigStorageBuildingsTab:SelectBuilding() : FAIL TO SELECT");
			return;
		}

		bData = buildings[selectedItem].buildData;
	    buildings[selectedItem].lblNew.SetActive(false);
        // Viewing a building clears its new count in storage; the main counter and any open
        // storage window are refreshed only when that count was above zero.
        var storageEntity = DataCore.Instance.buildingStorage.Find(e => e.buildName == bData.Name);
        if (storageEntity != null && storageEntity.newCount > 0) {
            storageEntity.newCount = 0;
            SceneControl.Instance.mainUIController.UpdateBuildingsCounter();

            var storageWnd = (WindowsController.Instance.GetIfOpened(Prefabs.WndBigStorage)) as GUIWndBigStorage;
            if (storageWnd != null)
                storageWnd.CountBuildings();
        }

        if (itemName != null)
        {
            itemName.gameObject.SetActive(true);
            Utilities.setText(itemName, bData.localizedName);
        }


        // Only the container matching the building type is shown; any other type leaves all four
        // hidden.
        containerProduction.SetActive(bData.BuildType == BuildingTypeEnum.PRODUCTION);
		containerBusiness.SetActive(bData.BuildType == BuildingTypeEnum.BUSINESS);
		containerResidential.SetActive(bData.BuildType == BuildingTypeEnum.RESIDENCE);
		containerDecor.SetActive(bData.BuildType == BuildingTypeEnum.DECOR);

		switch (bData.BuildType)
		{
			case BuildingTypeEnum.PRODUCTION:
				SetProductionInfo(bData);
				break;
			case BuildingTypeEnum.RESIDENCE:
				SetResidentialInfo(bData);
				break;
			case BuildingTypeEnum.BUSINESS:
				SetBusinessInfo(bData);
				break;
			case BuildingTypeEnum.DECOR:
				SetDecorInfo(bData);
				break;

			default:
				break;
		}

        // The selection frame is parented under the chosen card, so it moves with the card when
        // the container scrolls.
        selection.transform.parent = buildings[selectedItem].gameObject.transform;
        selection.transform.localPosition = Vector3.zero;
        selection.SetActive(true);

        BtnSell.SetActive(true);
        BtnPlace.SetActive(true);

    }

	private void Rebuild()
	{
        selection.SetActive(false);
        BtnPlace.SetActive(false);
        BtnSell.SetActive(false);

        // Resets the scrolled object to x 0 before the cards are laid out.
        scroll.movedObject.transform.position = new Vector3(0, scroll.movedObject.transform.position.y, scroll.movedObject.transform.position.z);
		foreach (BuildingStorageCard building in buildings)
		{
            // Cards are hidden, not destroyed; BuildItem shows again the ones it reuses.
            building.gameObject.SetActive(false);
        }
        // The template is active only while its renderer width is read.
        buildInstance.SetActive(true);
        scroll.width = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.x/SceneControl.texelSize;
        var templateRenderer = buildInstance.GetComponent<Renderer>();
        var templateWidth = templateRenderer.bounds.size.x;
        // Phones and other devices use different factors: a template 1 unit wide with texelSize
        // 0.01 gives 1.1 × 0.94 × 100 = 103.4 texels on a phone and 1.19 × 0.95 × 100 = 113.05
        // otherwise.
        itemWidth = templateWidth * (Utilities.isDevicePhone() ? 1.1f : 1.19f) *(Utilities.isDevicePhone() ? 0.94f : 0.95f)/SceneControl.texelSize;
        buildInstance.SetActive(false);


        var i = 0;
		foreach (DataCore.BuildingStorageEntry storageItem in DataCore.Instance.buildingStorage)
		{
			// Only entries with copies left and a prefab get a card, so card indices are not
			// storage indices.
			if (storageItem.count > 0 && AqBuildingsManager.Instance.HasPrefab(storageItem.buildName))
			{
				BuildItem(i, BuildingData.ObjectByName(storageItem.buildName), storageItem.count, storageItem.newCount > 0);
				i++;
			}
		}

		// One page per card, with at least one page even when storage is empty.
		scroll.pagesCount = i;
		if (scroll.pagesCount == 0)
		{
			scroll.pagesCount = 1;
		}
		scroll.pageSize = itemWidth;

		// Scrolling is on only when there are more cards than fit in the window.
		scroll.Active = scroll.pagesCount > scroll.PagesOnWindow;
		scroll.Commit();
		scroll.Active = (i > scroll.PagesOnWindow);
		scroll.updateArrowsVisibility();
		scroll.enableArrows = false;

		emptyStorage.SetActive(i == 0);

		// Empty storage clears the selection and hides every info container. Otherwise the
		// previous selection is kept, clamped to the last card, and -1 becomes the first card.
		if (i == 0)
		{
			selectedItem = -1;
			containerProduction.SetActive(false);
			containerBusiness.SetActive(false);
			containerResidential.SetActive(false);
			containerDecor.SetActive(false);
		}
		else if (selectedItem == -1)
		{
			SelectBuilding(0);
		}
		else if (selectedItem >= i)
		{
			SelectBuilding(i - 1);
		}
		else
		{
			SelectBuilding(selectedItem);
		}

		StartCoroutine(ResetNewRoutine());
	}

	void BuildItem(int n, BuildingData bData, int count, bool isNew = false) {
		// Slot n reuses the existing card there when there is one; otherwise it clones the
		// template and appends the clone.
		GameObject newGO = n < buildings.Count? buildings[n].gameObject : Instantiate(buildInstance);
		newGO.SetActive(true);
		newGO.transform.position = buildInstance.transform.position;
        newGO.transform.parent = scrollContainer.transform;
	    // Cards sit one itemWidth apart, starting from the left edge of the scroll width: with
	    // itemWidth 100, width 400 and texelSize 0.01, card 0 is at x -1.5 and card 1 at -0.5.
	    newGO.transform.localPosition = new Vector3(((n + 0.5f) * itemWidth - scroll.width / 2) * SceneControl.texelSize, buildInstance.transform.localPosition.y, 0);

		var building = n < buildings.Count? buildings[n] : newGO.GetComponent<BuildingStorageCard>();

		building.ShowBuild(bData, count, this, isNew);
		building.itemIndex = n;
		if (n >= buildings.Count)
			buildings.Add(building);
	}

	/// <summary>
	/// Fill info about decor building on left panel
	/// </summary>
	/// <param name="bData"></param>
	private void SetDecorInfo(BuildingData bData)
	{
		Utilities.setText(lblEcoValue, "" + bData.Ecology);
	}

	/// <summary>
	/// Fill info about business building on left panel
	/// </summary>
	/// <param name="bData"></param>
	private void SetBusinessInfo(BuildingData bData)
	{
		var fieldSize = AqBuildingsManager.Instance.GetBuildingSize(bData.Name);
		// The area shown is the happiness radius on each side plus the building size, with the X
		// radius paired with size.y: radii 3 and 2 with fieldSize (2, 4) show 10 x 6.
		Utilities.setText(lblBusRadiusValue, "" + (bData.HappinessRadiusX * 2 + fieldSize.y) + " x " + (bData.HappinessRadiusY * 2 + fieldSize.x));
		Utilities.setText(lblBusTimeToBuild, Utilities.timeFromIntLetters(bData.BuildingTime));
		Utilities.setText(lblBusHappinessValue, "" + bData.HappinessProfit + " / " + Utilities.timeFromIntLetters(bData.ProductionTime));
	}

	/// <summary>
	/// Fill info about residential building on left panel
	/// </summary>
	/// <param name="bData"></param>
	private void SetResidentialInfo(BuildingData bData)
	{
		Utilities.setText(lblResTimeToBuild, Utilities.timeFromIntLetters(bData.BuildingTime));
		// Rent shows the first value of EarnSilverProduction per production period.
		Utilities.setText(lblResRentProfit, "" + bData.EarnSilverProduction[0] + " / " + Utilities.timeFromIntLetters(bData.ProductionTime));

        // The collections block appears only when breakdowns are enabled and the building has
        // items.
        if (UserProfile.BreakdownEnabled && bData.Items.Count > 0) {

            resCollections.SetActive(true);

            // Clones from the previous selection are destroyed first; destroyed entries compare
            // equal to null under Unity's equality, so later clears skip them.
            ClearGameObjectsArray(collectionItemIcons);
            ClearGameObjectsArray(collectionItemLabels);

            var i = 0;
            //make new sprites and labels with item names
            foreach (var itemName in bData.Items)
            {
                var newIconGo = Instantiate(collectionItemIcon);
                newIconGo.SetActive(true);

                var newNameGo = Instantiate(lblCollectionItemName);
                newNameGo.SetActive(true);

                newIconGo.transform.parent = collectionItemIcon.transform.parent;
                newNameGo.transform.parent = collectionItemIcon.transform.parent;

                var newIconSprite = newIconGo.GetComponent<tk2dSprite>();
                Utilities.setText(newNameGo.GetComponent<tk2dTextMesh>(), DataCore.Instance.collectionData[itemName].localizedName);
                Render.SwitchSprite(newIconSprite, DataCore.Instance.collectionData[itemName].Image);

                // Item i sits i-1 steps from the template: item 0 one step to its left, item 1 on
                // it, item 2 one step to its right.
                newIconGo.transform.localPosition = new Vector3(collectionItemIcon.transform.localPosition.x + COL_STEP_BTW_VALUES * (i-1), 0,
                    collectionItemIcon.transform.localPosition.z);
                newNameGo.transform.localPosition = new Vector3(collectionItemIcon.transform.localPosition.x + COL_STEP_BTW_VALUES * (i-1), -0.07f,
                    collectionItemIcon.transform.localPosition.z);

                Utilities.FixSpriteScaleByValue(newIconSprite, 0.15f, 0.15f);

                collectionItemIcons[i] = newIconGo;
                collectionItemLabels[i] = newNameGo;
                i++;
            }

            // The templates are hidden after cloning; each clone is switched on explicitly, so
            // later calls still show their clones.
            collectionItemIcon.SetActive(false);
            lblCollectionItemName.SetActive(false);
        } else {
            resCollections.SetActive(false);
        }
	}

	/// <summary>
	/// Fill info about production building on left panel
	/// </summary>
	/// <param name="bData"></param>
	private void SetProductionInfo(BuildingData bData)
	{
		ClearGameObjectsArray(productIcons);
		ClearGameObjectsArray(productLabels);

		var i = 0;
		foreach (string itemName in bData.Productions)
		{
		    var newIconGo = Instantiate(productIcon);
		    newIconGo.SetActive(true);

		    var newNameGo = Instantiate(lblProductName);
		    // Product name labels are created hidden; only the icons show.
		    newNameGo.SetActive(false);

		    newIconGo.transform.parent = productIcon.transform.parent;
		    newNameGo.transform.parent = productIcon.transform.parent;

		    var newIconSprite = newIconGo.GetComponent<tk2dSprite>();
		    Utilities.setText(newNameGo.GetComponent<tk2dTextMesh>(), DataCore.Instance.productData[itemName].localizedName);
		    Render.SwitchSprite(newIconSprite, DataCore.Instance.productData[itemName].Image);

		    // Product i sits i steps to the right of the template: with the 0.195 step, item 2 is
		    // at template x + 0.39, and each icon is scaled to 0.117.
		    newIconGo.transform.localPosition = new Vector3(productIcon.transform.localPosition.x + PROD_STEP_BTW_VALUES * i, 0,
		        productIcon.transform.localPosition.z);
		    newNameGo.transform.localPosition = new Vector3(productIcon.transform.localPosition.x + PROD_STEP_BTW_VALUES * i, -0.07f,
		        productIcon.transform.localPosition.z);

		    Utilities.FixSpriteScaleByValue(newIconSprite, PROD_STEP_BTW_VALUES * 0.6f, PROD_STEP_BTW_VALUES * 0.6f);

		    productIcons[i] = newIconGo;
		    productLabels[i] = newNameGo;
		    i++;
		}

		productIcon.SetActive(false);
		lblProductName.SetActive(false);
		Utilities.setText(lblProdEcoValue, "" + bData.Ecology);

		Utilities.setText(lblProdTimeToBuild, "" + Utilities.timeFromIntLetters(bData.BuildingTime));
	}

	/// <summary>
	/// Destroys non-null entries but leaves the array slots as they are; the next fill overwrites
	/// them from index 0.
	/// </summary>
	private void ClearGameObjectsArray(GameObject[] goArray)
	{
		foreach (var iconGo in goArray)
		{
			if (iconGo != null)
				Destroy(iconGo);
		}
	}
}
