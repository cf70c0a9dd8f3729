/*
 * Drives the building store window: a category page, and a sideways-scrolling list of building
 * tiles for one building class with a detail panel and buy buttons for the selected tile.
 * Switching class calls rebuildStore, which reuses or clones tile objects, lays them out by slot
 * and starts coroutines that fill them, some after a delay. selectItemRoutine then waits for its
 * tile to be filled before showing prices, stats and limits. Static fields remember the last class
 * and the last selected slot per class across openings. SetData opens the list at a named
 * building, and purchases close all windows and hand the name and price to GameStateNewBuild.
 */
using ALNOMEX;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class GUIWndBuildGroupSel : GUIWindow
{
	/// <summary>
	/// Plays a short intro slide on the list: it shifts the tile container sideways and tweens it
	/// back to where it stood.
	/// </summary>
	private class AutoScroller
	{
		private GUIWndBuildGroupSel owner;

		private bool started;

		/// <summary>
		/// Container position to return to; Abort snaps back here.
		/// </summary>
		private Vector3 toPos;

		public AutoScroller(GUIWndBuildGroupSel owner)
		{
			this.owner = owner;
			// The offset is up to two pages and needs at least three pages: pagesCount 10 gives 2,
			// pagesCount 3 gives 1, and 2 or fewer gives 0, which leaves started false and plays
			// no animation.
			int num = Mathf.Min(2, Mathf.Max(0, owner.scroll.pagesCount - 2));
			if (num <= 0)
			{
				return;
			}
			Vector3 toP = toPos = owner.scrollContainer.transform.position;
			// Direction depends on the room left: with 10 pages at currentPage 3, 3 + 2 < 10 so
			// the shift is -2 pages; at currentPage 8 it is +2.
			float num2 = ((owner.scroll.currentPage + num >= owner.scroll.pagesCount) ? num : (-num));
			owner.scrollContainer.transform.position = toP + new Vector3(num2 * owner.scroll.pageSize * owner.scroll.pixelSize, 0f, 0f);
			// The tween starts after a tiny delay and only if Abort has not cleared started in
			// between; started is set after scheduling, which works because the delegate runs
			// later.
			Timer.Delay(owner, 0.01f, delegate
			{
				if (started)
				{
					iTween.MoveTo(owner.scrollContainer, iTween.Hash("x", toP.x, "time", 0.5f, "easetype", iTween.EaseType.easeOutCubic));
				}
			});
			started = true;
		}

		/// <summary>
		/// Cancels a running slide and snaps the container to its resting position; rebuildStore
		/// calls this before moving the list, so a stale tween does not fight the new layout.
		/// </summary>
		public void Abort()
		{
			if (started)
			{
				iTween.Stop(owner.scrollContainer);
				owner.scrollContainer.transform.position = toPos;
				started = false;
			}
		}
	}

	/// <summary>
	/// Horizontal gap between collection item icons in the residential panel, in local units.
	/// </summary>
	private const float COL_STEP_BTW_VALUES = 0.25f;

	protected const int MAX_COLLECTION_ITEMS = 5;

	protected const int MAX_PRODUCTS = 6;

	public GameObject containerProduction;

	public GameObject containerResidential;

	public GameObject containerBusiness;

	public GameObject containerDecor;

	public GameObject discountLabel;

	public tk2dTextMesh discountPercents;

	public tk2dTextMesh lblProdTimeToBuild;

	public tk2dTextMesh lblProdEcoValue;

	public GameObject productIcon;

	public GameObject lblProductName;

	/// <summary>
	/// Icon and label clones from the last production panel; they are destroyed and refilled on
	/// each selection.
	/// </summary>
	private GameObject[] productIcons = new GameObject[MAX_PRODUCTS];

	private GameObject[] productLabels = new GameObject[MAX_PRODUCTS];

	public tk2dTextMesh lblResTimeToBuild;

	public tk2dTextMesh lblResRentProfit;

	public GameObject collectionItemIcon;

	public GameObject lblCollectionItemName;

	/// <summary>
	/// Collection icon and label clones from the last residential panel; they are destroyed and
	/// refilled on each selection.
	/// </summary>
	private GameObject[] collectionItemIcons = new GameObject[MAX_COLLECTION_ITEMS];

	private GameObject[] collectionItemLabels = new GameObject[MAX_COLLECTION_ITEMS];

	public GameObject resCollections;

	public GameObject resEcology;

	public tk2dTextMesh lblResEcoValue;

	public tk2dTextMesh lblBusTimeToBuild;

	public tk2dTextMesh lblBusRadiusValue;

	public tk2dTextMesh lblBusHappinessValue;

	public tk2dTextMesh lblEcoValue;

	protected Render render;

	public LocalizeTextField mainCaptionLocalizator;

	public Scroll scroll;

	public tk2dTextMesh itemName;

	public GameObject scrollContainer;

	public GameObject buildInstance;

	public GameObject btnOnlyCoins;

	public GameObject btnOnlyRubies;

	public GameObject btnPlaceFromStorage;

	public GameObject btnBack;

	public tk2dTextMesh priceOnButton;

	public tk2dTextMesh priceRubyOnButton;

	public tk2dTextMesh priceOnlyCoinsOnButton;

	public tk2dTextMesh priceOnlyRubyOnButton;

	public tk2dTextMesh mainCaption;

	public tk2dSlicedSprite mainCaptionBackground;

	public GameObject btnAddBuilding;

	public tk2dTextMesh priceAddBuildingButton;

	public GameObject maxBuildingsReachedMessage;

	public SpriteBlinkAndOnOff maxBuildingsReachedMessageBlinker;

	/// <summary>
	/// Tiles prepared in the scene; the first rebuild copies them into buildings so they are reused
	/// before any clone is made.
	/// </summary>
	public GUIBuildBuyPresent[] poolBuildings;

	protected BuildingTypeEnum currentClass;

	protected BuildingData bData;

	public GameObject page1;

	public GameObject page2;

	public GameObject scrollCam;

	public GameObject arrowMarkerButton;

	public GameObject arrowMarker;

	public GameObject selection;

	public SpriteFadeInOut arrowMarkerFader;

	/// <summary>
	/// Tile spacing in texels, recalculated from the template's renderer in rebuildStore and used
	/// as the scroll page size.
	/// </summary>
	public float itemWidth = 150f;

	/// <summary>
	/// Index into buildings of the selected tile; -1 until something is selected.
	/// </summary>
	protected int selectedItem = -1;

	protected int currentPage = 1;

	/// <summary>
	/// Tiles by list slot; later rebuilds reuse the tile at each slot index before cloning new
	/// ones.
	/// </summary>
	protected List<GUIBuildBuyPresent> buildings = new List<GUIBuildBuyPresent>();

	/// <summary>
	/// Scroll page the guide arrow points at, or -1 when no arrow is set.
	/// </summary>
	private int arrowMarkerIndex = -1;

	protected Dictionary<string, int> resourcesNotEnough = new Dictionary<string, int>();

	public GameObject[] newMarks;

	public GameObject businesTab;

	public GameObject businesTabLock;

	public GameObject[] saleRibbons;

	private bool _busy;

	/// <summary>
	/// True while ShowBuild runs; it suppresses Init's default page switch and rebuildStore's
	/// automatic selection and slide.
	/// </summary>
	private bool fromTask;

	/// <summary>
	/// Highest slot index that the player's level unlocks; it is later replaced by the remembered
	/// selection and turned into a scroll start page.
	/// </summary>
	private int prefferedPage;

	private AutoScroller autoScroller;

	/// <summary>
	/// Number of tiles filled since the last rebuild; selectItemRoutine waits until it passes the
	/// requested index.
	/// </summary>
	private int rebuildedItemsCount;

	/// <summary>
	/// Last selected slot per building class, indexed by the class's numeric value and kept across
	/// window instances; -1 means none.
	/// </summary>
	protected static int[] lastOpenedPages = new int[11]
	{
		-1,
		-1,
		-1,
		-1,
		-1,
		-1,
		-1,
		-1,
		-1,
		-1,
		-1
	};

	protected static BuildingTypeEnum lastOpenedClass = BuildingTypeEnum.NONE;

	/// <summary>
	/// Tab order of the category page; index i here matches newMarks[i] and saleRibbons[i].
	/// </summary>
	protected static BuildingTypeEnum[] buildClassesList = new BuildingTypeEnum[4]
	{
		BuildingTypeEnum.PRODUCTION,
		BuildingTypeEnum.RESIDENCE,
		BuildingTypeEnum.BUSINESS,
		BuildingTypeEnum.DECOR
	};

	/// <summary>
	/// Spacing of product icons; Init widens it to 0.24 on phones, and icons are scaled to 60% of
	/// it.
	/// </summary>
	private float PROD_STEP_BTW_VALUES = 0.195f;

	/// <summary>
	/// While busy, the scroll ignores input; it is set when another window is queued over this one
	/// and cleared in WindowIsActive.
	/// </summary>
	[HideInInspector]
	public bool busy
	{
		get
		{
			return _busy;
		}
		set
		{
			_busy = value;
			scroll.Active = !value;
		}
	}

	/// <summary>
	/// Hides the detail containers, buttons, discount label and sale ribbons, so nothing shows
	/// until a tile is selected or a discount is found.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (containerProduction != null)
		{
			containerProduction.SetActive(false);
		}
		if (containerResidential != null)
		{
			containerResidential.SetActive(false);
		}
		if (containerBusiness != null)
		{
			containerBusiness.SetActive(false);
		}
		if (containerDecor != null)
		{
			containerDecor.SetActive(false);
		}
		if (selection != null)
		{
			selection.SetActive(false);
		}
		if (itemName != null)
		{
			itemName.gameObject.SetActive(false);
		}
		if (btnOnlyCoins != null)
		{
			btnOnlyCoins.SetActive(false);
		}
		if (btnOnlyRubies != null)
		{
			btnOnlyRubies.SetActive(false);
		}
		if (btnPlaceFromStorage != null)
		{
			btnPlaceFromStorage.SetActive(false);
		}
		if (maxBuildingsReachedMessage != null)
		{
			maxBuildingsReachedMessage.SetActive(false);
		}
		if (discountLabel != null)
		{
			discountLabel.SetActive(false);
		}
		// Each saleRibbons entry must be assigned; only rebuildStore turns them back on.
		foreach (GameObject saleRibbon in saleRibbons)
		{
			saleRibbon.SetActive(false);
		}
	}

	/// <summary>
	/// Full setup runs once per window: render is null only before the first call, so later calls
	/// only hide the item name.
	/// </summary>
	protected void Init()
	{
		if ((bool)itemName)
		{
			itemName.gameObject.SetActive(false);
		}
		if (render != null)
		{
			return;
		}
		// Each time the window opens, a new AutoScroller slides the list in.
		OnOpened += delegate
		{
			autoScroller = new AutoScroller(this);
		};
		render = Render.Instance;
		if (Utilities.isDevicePhone())
		{
			PROD_STEP_BTW_VALUES = 0.24f;
		}
		// Opens the last used class, or production the first time; ShowBuild sets fromTask so it
		// can choose its own class.
		if (!fromTask)
		{
			if (lastOpenedClass != BuildingTypeEnum.NONE)
			{
				switchToPage2(lastOpenedClass);
			}
			else
			{
				switchToPage2(BuildingTypeEnum.PRODUCTION);
			}
		}
		// Below the business level, the tab is greyed, its lock icon is kept in colour, and its
		// buttons are rerouted to the level alert instead of opening the page.
		if (dataCore.level < DataCore.Instance.minBusinessBuildingLevel)
		{
			if (lastOpenedClass != BuildingTypeEnum.BUSINESS)
			{
				lastOpenedClass = BuildingTypeEnum.NONE;
			}
			tk2dBaseSprite[] componentsInChildren = businesTab.transform.GetComponentsInChildren<tk2dBaseSprite>(true);
			foreach (tk2dBaseSprite sprite in componentsInChildren)
			{
				sprite.blackAndWhite = true;
			}
			businesTabLock.SetActive(true);
			componentsInChildren = businesTabLock.transform.GetComponentsInChildren<tk2dBaseSprite>(true);
			foreach (tk2dBaseSprite lockSprite in componentsInChildren)
			{
				lockSprite.blackAndWhite = false;
			}
			SpriteButton[] buttons = businesTab.transform.GetComponentsInChildren<SpriteButton>(true);
			foreach (SpriteButton button in buttons)
			{
				button.selector = "ShowLevelAlert";
			}
		}
	}

	/// <summary>
	/// Selector target of the locked business tab buttons; it queues the level-needed window for
	/// the business class.
	/// </summary>
	private void ShowLevelAlert()
	{
		WindowsController.EnqueueWindow(Prefabs.WndInfoLevelNeed, BuildingTypeEnum.BUSINESS, WindowsController.QueueFlags.IgnoreGameState);
	}

	/// <summary>
	/// Called when another window covers this one: it hides the scroll camera once, then marks the
	/// window busy so the list stops scrolling.
	/// </summary>
	public override void WindowIsInactive()
	{
		if (!busy)
		{
			scrollCam.SetActive(false);
		}
		busy = true;
	}

	/// <summary>
	/// Restores the scroll camera and input when this window is on top again.
	/// </summary>
	public override void WindowIsActive()
	{
		if (!scrollCam.activeInHierarchy)
		{
			scrollCam.SetActive(true);
		}
		busy = false;
	}

	/// <summary>
	/// Buys at the regular build price unless the building's limit is reached; in that case
	/// TestForMaxCount shows the add-slot offer instead.
	/// </summary>
	public void Buy()
	{
		Price price = bData.GetBuildPrice();
		if (!TestForMaxCount())
		{
			BuyBuilding(price, false);
		}
	}

	/// <summary>
	/// Buys an extra slot priced by GetAdditionalSlotPrice from the number of slots already bought;
	/// the max-count check is skipped because this purchase raises the limit.
	/// </summary>
	public void AddSlotAndBuy()
	{
		Price price = bData.GetAdditionalSlotPrice(DataCore.Instance.GetAdditionalBuildings(bData.Name));
		BuyBuilding(price, true);
	}

	/// <summary>
	/// Level is the only check here; the name, price and slot flag go to GameStateNewBuild after
	/// all windows close.
	/// </summary>
	private void BuyBuilding(Price price, bool addSlot)
	{
		if (TestForLevel())
		{
			WindowsController.Instance.CloseAllWindows();
			GameStateNewBuild.PlaceNewBuilding(bData.Name, price, addSlot);
		}
	}

	/// <summary>
	/// Returns false and queues the not-enough-money window with the shortfall when the coin or
	/// ruby balance is short; other price kinds pass.
	/// </summary>
	private bool TestForPrice(Price buildPrice)
	{
		if (buildPrice.IsCoins())
		{
			int deficit = buildPrice.GetDeficit();
			if (deficit > 0)
			{
				busy = true;
				WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(MoneyType.COINS, deficit), WindowsController.QueueFlags.IgnoreGameState);
				return false;
			}
		}
		else if (buildPrice.IsRubies())
		{
			int deficit2 = buildPrice.GetDeficit();
			if (deficit2 > 0)
			{
				WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(MoneyType.RUBIES, deficit2), WindowsController.QueueFlags.IgnoreGameState);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Queues the level-needed window and marks the window busy when the player's level is under
	/// the building's MinLevel.
	/// </summary>
	public bool TestForLevel()
	{
		if (dataCore.level < bData.MinLevel)
		{
			busy = true;
			WindowsController.EnqueueWindow(Prefabs.WndInfoLevelNeed, bData, WindowsController.QueueFlags.IgnoreGameState);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the list for currentClass: it hides old tiles, measures sizes, starts one BuildItem
	/// per visible building plus one trailing class tile, sets up the scroll, then selects and
	/// scrolls to the preferred slot.
	/// </summary>
	public void rebuildStore()
	{
		if (autoScroller != null)
		{
			autoScroller.Abort();
		}
		prefferedPage = 0;
		rebuildedItemsCount = 0;
		// Resets the list to x 0 so the tile positions computed below start from a known origin.
		Vector3 position = scroll.movedObject.transform.position;
		position.x = 0f;
		scroll.movedObject.transform.position = position;
		foreach (GUIBuildBuyPresent build in buildings)
		{
			build.gameObject.SetActive(false);
		}
		// First run only: the scene's pooled tiles become the first slots, with no data, so
		// selectItemRoutine waits for them to be filled.
		if (buildings.Count < 1)
		{
			foreach (GUIBuildBuyPresent pooled in poolBuildings)
			{
				buildings.Add(pooled);
				pooled.buildData = null;
				pooled.gameObject.SetActive(false);
			}
		}
		// The template is active only while its renderer bounds are read, then hidden again.
		buildInstance.SetActive(true);
		scroll.width = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.x / SceneControl.texelSize;
		// Tile width in texels with device-specific padding: non-phones use 1.19 × 0.95 ≈ 1.13 and
		// phones 1.1 × 0.94 ≈ 1.03 of the template's width.
		itemWidth = buildInstance.GetComponent<Renderer>().bounds.size.x * ((!Utilities.isDevicePhone()) ? 1.19f : 1.1f) * ((!Utilities.isDevicePhone()) ? 0.95f : 0.94f) / SceneControl.texelSize;
		buildInstance.SetActive(false);
		int num = 0;
		foreach (BuildingData item in DataCore.Instance.orderedBuildData)
		{
			// Keeps buildings of the current class; in the VIP class it also keeps buildings that
			// cost only real money (zero game money, nonzero real money).
			if (currentClass != item.BuildType && (currentClass != BuildingTypeEnum.VIP || item.CostGameMoney != 0 || item.CostRealMoney == 0))
			{
				continue;
			}
			if (item.IsStoreVisible())
			{
				// Tracks the highest slot the player's level unlocks; slot 0 never changes the
				// starting value 0.
				if (item.MinLevel <= dataCore.level && num > prefferedPage)
				{
					prefferedPage = num;
				}
				// BuildItem runs synchronously up to its first yield, so unlocked buildings are
				// placed at once and locked ones later.
				StartCoroutine(BuildItem(num, item));
				num++;
			}
		}
		// The page count excludes the trailing class tile started next; an empty class still gets
		// one page.
		scroll.pagesCount = num;
		StartCoroutine(BuildItem(num, null));
		if (scroll.pagesCount == 0)
		{
			scroll.pagesCount = 1;
		}
		scroll.pageSize = itemWidth;
		scroll.Commit();
		alignObjectGroups();
		// A remembered selection for this class overrides the unlocked-slot choice.
		if (lastOpenedPages[(int)currentClass] > -1)
		{
			prefferedPage = lastOpenedPages[(int)currentClass];
		}
		if (!fromTask)
		{
			selectItem(prefferedPage);
		}
		// The scroll starts two slots before the selection, clamped at 0: selection 5 starts at
		// page 3, selection 1 at page 0.
		prefferedPage -= 2;
		if (prefferedPage < 0)
		{
			prefferedPage = 0;
		}
		scroll.setToPage(prefferedPage);
		GetNewBuildingsCount(0);
		if (!isEffectRunning && !fromTask)
		{
			autoScroller = new AutoScroller(this);
		}
		// Lights the sale ribbon of each tab whose class has any discounted building; ribbons are
		// not switched off here.
		for (int i = 0; i < buildClassesList.Length; i++)
		{
			BuildingTypeEnum buildingTypeEnum = buildClassesList[i];
			foreach (BuildingData current2 in dataCore.buildData.Values)
			{
				if (current2.BuildType == buildingTypeEnum && dataCore.IsDiscounted(current2.Name))
				{
					saleRibbons[i].SetActive(true);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Fills slot n with bData, or with a class tile when bData is null. Buildings of another class
	/// stop at once. Locked buildings and the class tile wait (n - prefferedPage)/40 seconds, using
	/// prefferedPage as it stands when the coroutine starts: slot 8 with preferred slot 3 waits
	/// 0.125 s.
	/// </summary>
	private IEnumerator BuildItem(int n, BuildingData bData)
	{
		if (bData != null && bData.BuildType != currentClass)
		{
			yield break;
		}
		if (bData == null || bData.MinLevel > dataCore.level)
		{
			yield return new WaitForSeconds((float)(n - prefferedPage) / 40f);
		}
		// Reuses the tile already at slot n or clones the template for a new slot.
		GameObject go = ((n >= buildings.Count) ? Object.Instantiate(buildInstance) : buildings[n].gameObject);
		go.SetActive(true);
		go.transform.position = buildInstance.transform.position;
		go.transform.parent = scrollContainer.transform;
		// Centres slot n in its column relative to the middle of the scroll, then scales by
		// texelSize: itemWidth 150 and width 600 put slot 0 at -225 and slot 1 at -75 texels.
		go.transform.localPosition = new Vector3(((float)n + 0.5f) * itemWidth - scroll.width / 2f, 0f, 0f) * SceneControl.texelSize;
		GUIBuildBuyPresent tempBuild = ((n >= buildings.Count) ? go.GetComponent<GUIBuildBuyPresent>() : buildings[n]);
		tempBuild.itemIndex = n;
		if (bData == null)
		{
			tempBuild.ShowBuild(currentClass, this);
		}
		else
		{
			tempBuild.ShowBuild(bData, this);
		}
		// Tells selectItemRoutine that another slot is ready.
		rebuildedItemsCount++;
		if (n >= buildings.Count)
		{
			buildings.Add(tempBuild);
		}
	}

	/// <summary>
	/// Returns the highest slot index among tiles of the given class that the player's level
	/// unlocks, or 0 when none match.
	/// </summary>
	private int GetNewest(BuildingTypeEnum currentClass)
	{
		int result = 0;
		foreach (GUIBuildBuyPresent building in buildings)
		{
			if (building.buildData.BuildType == currentClass && building.buildData.MinLevel <= dataCore.level && building.itemIndex > result)
			{
				result = building.itemIndex;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns true when placed buildings with this name reach maxCount plus bought slots: maxCount
	/// 2, 1 bought slot and 3 placed returns true. The add-slot offer replaces the buy buttons only
	/// when none is waiting in storage; with one in storage it returns true without showing
	/// anything.
	/// </summary>
	public bool TestForMaxCount()
	{
		// Both are reset first so the previous selection's offer does not linger.
		maxBuildingsReachedMessage.SetActive(false);
		btnAddBuilding.SetActive(false);
		List<ITileBuilding> list = new List<ITileBuilding>(Render.Getlayer_Buildings().FindTiles((ITileBuilding tile) => tile.Name == bData.Name));
		int additionalBuildings = DataCore.Instance.GetAdditionalBuildings(bData.Name);
		if (list.Count >= bData.maxCount + additionalBuildings)
		{
			if (!DataCore.Instance.buildingStorage.ContainsKey(bData.Name))
			{
				maxBuildingsReachedMessage.SetActive(true);
				btnOnlyCoins.SetActive(false);
				btnOnlyRubies.SetActive(false);
				btnAddBuilding.SetActive(true);
				Utilities.setText(priceAddBuildingButton, bData.GetAdditionalSlotPrice(additionalBuildings).GetAmount().ToString());
				priceAddBuildingButton.transform.parent.GetComponent<AlignObjects>().ForceAlign();
				maxBuildingsReachedMessageBlinker.blinkAndOn();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Selection is deferred to a coroutine because tiles may still be filling.
	/// </summary>
	public virtual void selectItem(int n)
	{
		StartCoroutine(selectItemRoutine(n));
	}

	private IEnumerator selectItemRoutine(int n)
	{
		// Waits until slot n is built and filled with data and no other window covers this one.
		while (rebuildedItemsCount <= n)
		{
			yield return new WaitForEndOfFrame();
		}
		while (buildings[n] == null || buildings[n].buildData == null)
		{
			yield return new WaitForEndOfFrame();
		}
		while (busy)
		{
			yield return new WaitForEndOfFrame();
		}
		arrowMarkerButton.SetActive(false);
		// Selecting the slot the arrow points at clears the arrow and fades it out.
		if (n == arrowMarkerIndex)
		{
			arrowMarkerIndex = -1;
			HideArrowIfNeed();
		}
		if (n < 0 || n > buildings.Count - 1)
		{
			Log.Trace("GUIWndBuildGroupSel:selectItem() : FAIL TO SELECT");
			yield break;
		}
		// Remembers the slot for this class and the class as last opened; rebuildStore and Init
		// read these next time.
		if (n > -1 && (bool)buildings[n])
		{
			selectedItem = n;
			lastOpenedPages[(int)currentClass] = n;
			lastOpenedClass = currentClass;
		}
		bData = buildings[selectedItem].buildData;
		if ((bool)itemName)
		{
			itemName.gameObject.SetActive(true);
			Utilities.setText(itemName, bData.localizedName);
		}
		Price buildPrice = bData.GetBuildPrice();
		btnOnlyCoins.SetActive(false);
		btnOnlyRubies.SetActive(false);
		btnPlaceFromStorage.SetActive(false);
		// Only the container for the building's type stays visible.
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
		}
		// The selection highlight is reparented to the tile so it scrolls with it.
		selection.transform.parent = buildings[selectedItem].gameObject.transform;
		selection.transform.localPosition = Vector3.zero;
		selection.SetActive(true);
		UpdateNewMarkers();
		// Buildings waiting in storage get a place button instead of a price; either button shows
		// only when AllowedByLevel.
		if (!DataCore.Instance.buildingStorage.ContainsKey(bData.Name))
		{
			float discount;
			discountLabel.SetActive(dataCore.IsDiscounted(bData.Name, out discount));
			Utilities.setText(discountPercents, discount.ToString("P0"));
			// The displayed price is the base amount times (1 + discount), truncated: 1000 with
			// discount 0.2 shows 1200.
			int amount = (int)((float)buildPrice.GetAmount() * (1f + discount));
			if (bData.AllowedByLevel)
			{
				if (buildPrice.IsCoins())
				{
					btnOnlyCoins.SetActive(true);
					Utilities.setText(priceOnlyCoinsOnButton, amount.ToString());
				}
				else if (buildPrice.IsRubies())
				{
					btnOnlyRubies.SetActive(true);
					Utilities.setText(priceOnlyRubyOnButton, amount.ToString());
				}
			}
		}
		else
		{
			btnPlaceFromStorage.SetActive(bData.AllowedByLevel);
		}
		// Runs last so a reached limit hides the buy buttons just shown.
		TestForMaxCount();
		alignObjectGroups();
	}

	/// <summary>
	/// Destroys each non-null entry; the array keeps the references until the next fill overwrites
	/// them.
	/// </summary>
	private void ClearGameObjectsArray(GameObject[] goArray)
	{
		foreach (GameObject go in goArray)
		{
			if (go != null)
			{
				Object.Destroy(go);
			}
		}
	}

	private void SetDecorInfo(BuildingData bData)
	{
		Utilities.setText(lblEcoValue, string.Empty + bData.Ecology);
	}

	private void SetBusinessInfo(BuildingData bData)
	{
		Vector2dInt buildingSize = AqBuildingsManager.Instance.GetBuildingSize(bData.Name);
		// The happiness area is shown as 2 × radius plus building size per axis, with radius X
		// paired with size y: radii 3 and 2 with size x 2, y 4 shows "10 x 6".
		Utilities.setText(lblBusRadiusValue, string.Concat(string.Empty, bData.HappinessRadiusX * 2 + buildingSize.y, " x ", bData.HappinessRadiusY * 2 + buildingSize.x));
		Utilities.setText(lblBusTimeToBuild, Utilities.timeFromIntLetters(bData.BuildingTime));
		Utilities.setText(lblBusHappinessValue, string.Concat(string.Empty, bData.HappinessProfit, " / ", Utilities.timeFromIntLetters(bData.ProductionTime)));
	}

	private void SetResidentialInfo(BuildingData bData)
	{
		Utilities.setText(lblResTimeToBuild, Utilities.timeFromIntLetters(bData.BuildingTime));
		// Rent shows the first EarnSilverProduction value per production cycle.
		Utilities.setText(lblResRentProfit, string.Concat(string.Empty, bData.EarnSilverProduction[0], " / ", Utilities.timeFromIntLetters(bData.ProductionTime)));
		// Buildings with collection items list them instead of ecology; at most five fit in
		// collectionItemIcons.
		if (bData.Items.Count > 0)
		{
			resEcology.SetActive(false);
			resCollections.SetActive(true);
			ClearGameObjectsArray(collectionItemIcons);
			ClearGameObjectsArray(collectionItemLabels);
			int itemIndex = 0;
			foreach (string item in bData.Items)
			{
				GameObject newIconGo = Object.Instantiate(collectionItemIcon);
				newIconGo.SetActive(true);
				GameObject newNameGo = Object.Instantiate(lblCollectionItemName);
				newNameGo.SetActive(true);
				newIconGo.transform.parent = collectionItemIcon.transform.parent;
				newNameGo.transform.parent = collectionItemIcon.transform.parent;
				tk2dSprite newIconSprite = newIconGo.GetComponent<tk2dSprite>();
				Utilities.setText(newNameGo.GetComponent<tk2dTextMesh>(), DataCore.Instance.collectionData[item].localizedName);
				Render.SwitchSprite(newIconSprite, DataCore.Instance.collectionData[item].Image);
				// Icons step 0.25 to the right, starting one step left of the template: item 0 at
				// x - 0.25, item 1 at x, item 2 at x + 0.25.
				newIconGo.transform.localPosition = new Vector3(collectionItemIcon.transform.localPosition.x + COL_STEP_BTW_VALUES * (float)(itemIndex - 1), 0f, collectionItemIcon.transform.localPosition.z);
				newNameGo.transform.localPosition = new Vector3(collectionItemIcon.transform.localPosition.x + COL_STEP_BTW_VALUES * (float)(itemIndex - 1), -0.07f, collectionItemIcon.transform.localPosition.z);
				Utilities.FixSpriteScaleByValue(newIconSprite, 0.15f, 0.15f);
				collectionItemIcons[itemIndex] = newIconGo;
				collectionItemLabels[itemIndex] = newNameGo;
				itemIndex++;
			}
			// The templates are hidden after cloning so only the copies show.
			collectionItemIcon.SetActive(false);
			lblCollectionItemName.SetActive(false);
		}
		else
		{
			resEcology.SetActive(true);
			resCollections.SetActive(false);
			Utilities.setText(lblResEcoValue, string.Empty + bData.Ecology);
		}
	}

	private void SetProductionInfo(BuildingData bData)
	{
		ClearGameObjectsArray(productIcons);
		ClearGameObjectsArray(productLabels);
		int itemIndex = 0;
		foreach (string production in bData.Productions)
		{
			ProductData productData = DataCore.Instance.productData[production];
			// Products whose holiday event filter rejects them are skipped, so itemIndex counts only the
			// icons shown. At most six fit in productIcons.
			if (HolidayEvent.FilterByName(productData.HolidayName))
			{
				GameObject newIconGo = Object.Instantiate(productIcon);
				newIconGo.SetActive(true);
				GameObject newNameGo = Object.Instantiate(lblProductName);
				// Product name labels get their text but are created inactive.
				newNameGo.SetActive(false);
				newIconGo.transform.parent = productIcon.transform.parent;
				newNameGo.transform.parent = productIcon.transform.parent;
				tk2dSprite newIconSprite = newIconGo.GetComponent<tk2dSprite>();
				Utilities.setText(newNameGo.GetComponent<tk2dTextMesh>(), productData.localizedName);
				Render.SwitchSprite(newIconSprite, productData.Image);
				newIconGo.transform.localPosition = new Vector3(productIcon.transform.localPosition.x + PROD_STEP_BTW_VALUES * (float)itemIndex, 0f, productIcon.transform.localPosition.z);
				newNameGo.transform.localPosition = new Vector3(productIcon.transform.localPosition.x + PROD_STEP_BTW_VALUES * (float)itemIndex, -0.07f, productIcon.transform.localPosition.z);
				// Icons are sized to 60% of the spacing: 0.117 by default and 0.144 on phones.
				Utilities.FixSpriteScaleByValue(newIconSprite, PROD_STEP_BTW_VALUES * 0.6f, PROD_STEP_BTW_VALUES * 0.6f);
				productIcons[itemIndex] = newIconGo;
				productLabels[itemIndex] = newNameGo;
				itemIndex++;
			}
		}
		productIcon.SetActive(false);
		lblProductName.SetActive(false);
		Utilities.setText(lblProdEcoValue, string.Empty + bData.Ecology);
		Utilities.setText(lblProdTimeToBuild, string.Empty + Utilities.timeFromIntLetters(bData.BuildingTime));
	}

	/// <summary>
	/// Parses the class name case-insensitively; an unknown name makes Enum.Parse throw
	/// ArgumentException.
	/// </summary>
	public void switchToPage2(string sClassType)
	{
		currentClass = (BuildingTypeEnum)Enum.Parse(typeof(BuildingTypeEnum), sClassType, true);
		lastOpenedClass = currentClass;
		switchToPage(2);
	}

	/// <summary>
	/// Both overloads record the class as last opened and rebuild the list through switchToPage.
	/// </summary>
	public void switchToPage2(BuildingTypeEnum c)
	{
		currentClass = c;
		lastOpenedClass = currentClass;
		switchToPage(2);
	}

	/// <summary>
	/// Sets the caption by localization key: STORE on the category page, otherwise the class name;
	/// NONE leaves it unchanged.
	/// </summary>
	protected void UpdateTitle()
	{
		if (currentPage == 1)
		{
			mainCaptionLocalizator.updateText("STORE");
			return;
		}
		switch (currentClass)
		{
		case BuildingTypeEnum.RESIDENCE:
			mainCaptionLocalizator.updateText("RESIDENTIAL");
			break;
		case BuildingTypeEnum.PRODUCTION:
			mainCaptionLocalizator.updateText("PRODUCTION");
			break;
		case BuildingTypeEnum.DECOR:
			mainCaptionLocalizator.updateText("DECORATIONS");
			break;
		case BuildingTypeEnum.VIP:
			mainCaptionLocalizator.updateText("VIP");
			break;
		case BuildingTypeEnum.BUSINESS:
			mainCaptionLocalizator.updateText("BUSINESS");
			break;
		}
	}

	/// <summary>
	/// Any page other than 1 is treated as the list page. Phones hide the category page and show
	/// Back; other devices leave the category page as it is.
	/// </summary>
	public virtual void switchToPage(int page)
	{
		currentPage = page;
		UpdateTitle();
		if (page == 1)
		{
			page2.SetActive(false);
			page1.SetActive(true);
			btnBack.SetActive(false);
			UpdateNewMarkers();
			return;
		}
		if (Utilities.isDevicePhone())
		{
			page1.SetActive(false);
			btnBack.SetActive(true);
		}
		page2.SetActive(true);
		maxBuildingsReachedMessage.SetActive(false);
		rebuildStore();
	}

	/// <summary>
	/// Fades the arrow in only when a target is set and the marker object is active.
	/// </summary>
	private void ShowArrowIfNeed()
	{
		if (arrowMarkerIndex > -1 && arrowMarker != null && arrowMarker.activeSelf)
		{
			arrowMarkerFader.fadeIn();
		}
	}

	private void HideArrowIfNeed()
	{
		arrowMarkerFader.fadeOut();
	}

	private void TurnOffArrow()
	{
		arrowMarker.SetActive(false);
	}

	/// <summary>
	/// Stops all pending coroutines, including BuildItem and selection waits, before opening at the
	/// named building.
	/// </summary>
	public void SetData(string buildName)
	{
		StopAllCoroutines();
		StartCoroutine(ShowBuild(buildName));
	}

	/// <summary>
	/// Opens the list at a named building. fromTask stays true until the end, so the rebuild
	/// triggered here skips its own selection and slide.
	/// </summary>
	public IEnumerator ShowBuild(string buildName)
	{
		fromTask = true;
		lastOpenedClass = BuildingTypeEnum.NONE;
		Start();
		scroll.Init();
		BuildingData build = BuildingData.ObjectByName(buildName);
		if (build != null)
		{
			switchToPage2(build.BuildType);
			selection.SetActive(false);
			// Polls each frame until some tile shows the building; a delayed locked tile can take
			// several frames.
			do
			{
				yield return new WaitForEndOfFrame();
			}
			while (buildings.Find((GUIBuildBuyPresent b) => b.buildData != null && b.buildData.Name == buildName) == null);
			GUIBuildBuyPresent buildPresent = buildings.Find((GUIBuildBuyPresent b) => b.buildData != null && b.buildData.Name == buildName);
			selectItem(buildings.IndexOf(buildPresent));
			// The arrow and scroll target sit two slots before the building, clamped at 0: slot 6
			// gives 4, slot 2 gives 0.
			arrowMarkerIndex = ((buildings.IndexOf(buildPresent) <= 2) ? 0 : (buildings.IndexOf(buildPresent) - 2));
			scroll.setToPage(arrowMarkerIndex);
			arrowMarkerButton.SetActive(build.AllowedByLevel);
			if (!isEffectRunning)
			{
				autoScroller = new AutoScroller(this);
			}
			// During the tutorial, the arrow button stays hidden.
			if (!DataCore.tutorialFinished)
			{
				arrowMarkerButton.SetActive(false);
			}
		}
		else
		{
			Log.Trace("GUIWndBuildGroupSel:ShowBuild() Not FOUND : " + buildName);
		}
		fromTask = false;
	}

	public void ShowBusiness()
	{
		ShowPage(BuildingTypeEnum.BUSINESS);
	}

	public void ShowDecor()
	{
		ShowPage(BuildingTypeEnum.DECOR);
	}

	/// <summary>
	/// Shared by ShowBusiness and ShowDecor: prepares the window and the scroll, then opens the
	/// given class's list.
	/// </summary>
	public void ShowPage(BuildingTypeEnum c)
	{
		Start();
		scroll.Init();
		switchToPage2(c);
	}

	/// <summary>
	/// Counts buildings that are marked new, visible in the store and of tab class
	/// buildClassesList[index]; index must be 0 to 3.
	/// </summary>
	protected int GetNewBuildingsCount(int index)
	{
		int num = 0;
		foreach (string newBuildingsKey in DataCore.Instance.newBuildingsKeys)
		{
			if (DataCore.Instance.buildData[newBuildingsKey].BuildType == buildClassesList[index] && DataCore.Instance.buildData[newBuildingsKey].IsStoreVisible())
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Clears the anchor's children, then for count &gt; 0 attaches a fresh marker prefab at its
	/// origin showing the count; phones load the _phone variant.
	/// </summary>
	protected void AddMarker(GameObject anchor, int count)
	{
		foreach (Transform item in anchor.transform)
		{
			Object.Destroy(item.gameObject);
		}
		if (count > 0)
		{
			GameObject gameObject = Object.Instantiate(Resources.Load("GuiMarkerNew" + ((!Utilities.isDevicePhone()) ? string.Empty : "_phone"))) as GameObject;
			gameObject.transform.parent = anchor.transform;
			gameObject.transform.localPosition = Vector3.zero;
			GUINewMarker component = gameObject.GetComponent<GUINewMarker>();
			component.SetData(count.ToString());
		}
	}

	/// <summary>
	/// Only anchors active in the hierarchy are refreshed; anchor i counts class
	/// buildClassesList[i].
	/// </summary>
	private void UpdateNewMarkers()
	{
		for (int i = 0; i < newMarks.Length; i++)
		{
			if (newMarks[i].activeInHierarchy)
			{
				AddMarker(newMarks[i], GetNewBuildingsCount(i));
			}
		}
	}

	/// <summary>
	/// Back from the list returns to the category page; from the category page it closes the
	/// window.
	/// </summary>
	public override void Back()
	{
		if (currentPage == 2)
		{
			switchToPage(1);
		}
		else
		{
			CloseSelf();
		}
	}

	/// <summary>
	/// Hides the game parameters shadow before the base close runs.
	/// </summary>
	public override void Close()
	{
		SceneControl.Instance.mainUIController.HideGameParamsAboutShadow();
		base.Close();
	}
}
