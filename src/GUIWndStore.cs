/*
 * Builds a store window with one tab per building type, where each tab shows paged cards of eight
 * to a page. Awake groups the ordered building data into per-tab card lists, lays out one
 * placeholder "soon" card per tab, and starts a coroutine that creates the real cards over time.
 * Selecting a card or a tab also creates the cards on nearby pages straight away. Cards are
 * reached through two indexes: storeData holds each tab's cards by their position on the tab, and
 * cardsList holds all cards in one flat list whose index is also passed through button params.
 * Start runs SetData once to choose the first selection and set the tab markers. WndStoreCard
 * draws one card lazily, and WndStoreColorProbe writes its color into its button's param.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * GUI Window that displays the Stores window
 */

public class GUIWndStore : GUIWindow
{
	public WndStoreDetails details;
	public GameObject cardInstance;
    public Renderer cardSizeQualifierGizmo;
    public Vector2 cardSizeMultiplayers;    // card size qualify gizmo is always 1x1 - to get proper size it gives us multiplayers for width and height of real card

    public Scroll scroll;

    public GameObject[] tabsOn;
    public GameObject[] tabsOff;
    public GameObject[] newMarkers;
    public tk2dTextMesh[] lblNewMarkers;
    public GameObject[] saleMarkers;
    public GameObject businessLock;
    /// <summary>
    /// A page is 4 cards wide and 2 high, so 8 cards fit on a page, and a card's page is
    /// indexOfCardOnTab / 8; for example, index 11 is on page 1.
    /// </summary>
    private const int CELLS_IN_WIDTH = 4;
    private const int CELLS_IN_HEIGHT = 2;
    private const int CELLS_IN_PAGE = CELLS_IN_WIDTH * CELLS_IN_HEIGHT;
    /// <summary>
    /// A tab's index is its position in this list. The storeData keys and the tabsOn, tabsOff,
    /// newMarkers, lblNewMarkers and saleMarkers arrays all use the same index.
    /// </summary>
    private List<BuildingTypeEnum> tabTypes = new List<BuildingTypeEnum>() { BuildingTypeEnum.PRODUCTION, BuildingTypeEnum.RESIDENCE, BuildingTypeEnum.DECOR, BuildingTypeEnum.BUSINESS };
    /// <summary>
    /// Holds one placeholder card per tab, placed in the slot just after that tab's last real card.
    /// </summary>
    private List<GameObject> soonCards;
    private float cardSizeX;
    private float cardSizeY;
    /// <summary>
    /// The key is the tab index, and each list keeps its cards in orderedBuildData order.
    /// </summary>
    private Dictionary<int, List<CardItem>> storeData;
    /// <summary>
    /// Holds every tab's cards in tab order, so each card's position here equals its uniqueIndex.
    /// </summary>
    private List<CardItem> cardsList;
    private int currentTab;
    /// <summary>
    /// This is static, so the selection is kept across instances of the window. It is an index into
    /// cardsList, and -1 means nothing has been selected yet.
    /// </summary>
    private static int lastSelectedCardIndex = -1;

    private int currentScrollPage;
    private const float ON_PAGE_TIMEOUT = 1.0f;
    /// <summary>
    /// Holds the Time.time at which a page was scrolled to; 0 means no page is waiting to have its
    /// new status cleared.
    /// </summary>
    private float onPageTimer = 0.0f;
    private bool dataReceived;
    private bool businessEnabled;

    /// <summary>
    /// Stays null unless the profile's country was found after the first position and moved to the
    /// front of the flag list.
    /// </summary>
    private string firstFlagSelected;

	public GUIWndStore() : base() {}

	/// <summary>
	/// Only these four prefabs may cover the store window.
	/// </summary>
	public override bool IsCanCoveredBy (Prefabs prefab)
	{
			if(prefab == Prefabs.wndNotEnoughMoney || prefab == Prefabs.WndBankBuySuccess || prefab == Prefabs.WndInfoNoSpace || prefab == Prefabs.loading) return true;

			return false;
	}

    protected override void Awake()
    {
		base.Awake();

        details.flagSelector.gameObject.SetActive(false);
        List<string> codes = AqBuildingsManager.Instance.GetFlagsIsoCodes();
        details.flagSelector.SetData(codes);
        // If the profile has a two-letter country that matches a code after position 0 (compared
        // in lower case), that code is moved to the front and the selector is filled again; for
        // example, [a, b, de] with country "DE" becomes [de, a, b].
        UserProfile.Request((UserProfile profile) =>
        {
            if (profile.country != null && profile.country.Length == 2)
            {
                int index = codes.FindIndex(item => item.Equals(profile.country.ToLower()));
                if (index > 0)
                {
                    firstFlagSelected = codes[index];
                    codes.RemoveAt(index);
                    codes.Insert(0, firstFlagSelected);
                    details.flagSelector.SetData(codes);
                }
            }
        }, null, false);


        // Order matters: BuildCards reads the storeData built here.
        SetUpStoreData();
        BuildCards();
        businessEnabled = dataCore.level >= dataCore.minBusinessBuildingLevel;
        scroll.onScrollToPage += OnScrollToPage;
        // The page count is ceil(count / 8), so 13 cards give 2 pages. currentTab is still 0 here.
        scroll.pagesCount = Mathf.CeilToInt((storeData[currentTab].Count) / (float)CELLS_IN_WIDTH / (float)CELLS_IN_HEIGHT);
        scroll.Commit();
        scroll.enableArrows = false;
        OnMouseWheel += GUIWndStore_OnMouseWheel;
    }

    void GUIWndStore_OnMouseWheel (float deltaWheel)
    {
        if(scroll.Active)
        {
            // A positive wheel delta becomes a drag of -1, and a negative or zero delta becomes
            // +1.
            scroll.EmulateDragScrollDelta(deltaWheel > 0 ? -1 : 1);
        }
    }

    protected override void Start ()
    {
        base.Start();
        // SetData is run at most once per instance.
        if (!dataReceived) SetData();
    }

    private void SetUpStoreData()
    {
        storeData = new Dictionary<int, List<CardItem>>();
        for (int i = 0; i < tabTypes.Count; i++)
        {
            // j counts cards, not buildings, so it becomes indexOfCardOnTab; a building merged
            // into an existing card does not advance it.
            int j = 0;
            storeData.Add(i, new List<CardItem>());
            for(int a = 0; a < dataCore.orderedBuildData.Count; ++a)
            {
                BuildingData currentData = dataCore.orderedBuildData[a];
                if (currentData.BuildType == tabTypes[i] && currentData.IsStoreVisible())
                {
                    // A white building that is not a flag gets a card of its own with a null group
                    // name.
                    if (currentData.Color == BuildingColorEnum.White && !currentData.IsFlag())
                    {
                        storeData[i].Add(new CardItem(currentData, j, null));
                        ++j;
                        continue;
                    }
                    // Any other building joins the first card of the same group. The first
                    // building seen becomes dataList[0], which is the building the card shows.
                    int ind = storeData[i].FindIndex(x => x.groupName == currentData.Group);
                    if (ind >= 0)
                    {
                        storeData[i][ind].dataList.Add(currentData);
                    }
                    else
                    {
                        storeData[i].Add(new CardItem(currentData, j, currentData.Group));
                        ++j;
                    }
                }
            }
        }
    }

    private void Update()
    {
        if (onPageTimer > 0 && Time.time - onPageTimer > ON_PAGE_TIMEOUT)
        {
            onPageTimer = 0;
            // One second after a page is reached, every card on it loses its new status; for
            // example, page 1 on a tab of 10 cards clears indices 8 and 9, with both bounds
            // clamped to the count.
            int minInd = Mathf.Min(storeData[currentTab].Count, currentScrollPage * CELLS_IN_PAGE);
            int maxInd = Mathf.Min(storeData[currentTab].Count, (currentScrollPage + 1) * CELLS_IN_PAGE);
            for (int i = minInd; i < maxInd; i++)
            {
                storeData[currentTab][i].ResetNewStatus();
            }
        }
    }

    private void SetData(string buildingName = null)
    {
        dataReceived = true;
        int index = -1;
        if (buildingName != null) {
            // This looks up the card that contains the named building. When found, that card is
            // selected and an arrow is placed on the buy button if the player's level allows the
            // first building, or on the card's level mark if it does not.
            index = cardsList.FindIndex(x => x.IsContains(buildingName));
        }
        if(index >= 0)
        {
            SelectCardInt(index);
            if (cardsList[index].dataList[0].MinLevel <= dataCore.level)
            {
                var r = details.btnBuyForCoins.GetComponentInChildren<Renderer>();
                if(r != null)
                    Render.MakeArrowForSprite(r.gameObject, Render.ArrowType.top);
            }
            else
            {
                Render.MakeArrowForSprite(cardsList[index].card.levelMark, Render.ArrowType.top);
            }
        }
        else
        {
            // With no name, or no match, the static last selection is restored; failing that, the
            // preferred card of the current tab is chosen.
            if (lastSelectedCardIndex >= 0)
            {
                SelectCardInt(lastSelectedCardIndex);
            }
            else
            {
                SelectCardInt(FindPreferredCard(currentTab));
            }
        }
        CheckAndUpdateNewMarkers();

        if (!businessEnabled) 
        {
            // Below minBusinessBuildingLevel the business tab is grayed out, the lock is shown and
            // scaling on select is turned off.
            int i = tabTypes.IndexOf(BuildingTypeEnum.BUSINESS);
            if (i >= 0)
            {
                Render.MakeGray(tabsOff[i], true);
                businessLock.SetActive(true);
                SpriteButton button = tabsOff[i].GetComponentInChildren<SpriteButton>();
                if (button != null)
                {
                    button.scaleOnSelect = false;
                }
            }
        }

        // A tab's sale marker turns on if any building in any of its cards is discounted. The
        // break only leaves the current card's loop, and nothing here turns a marker off.
        for(int i = 0; i < tabTypes.Count; ++i)
        {
            for(int j = 0; j < storeData[i].Count; ++j)
            {
                foreach (BuildingData bd in storeData[i][j].dataList)
                {
                    if(dataCore.promos.IsDiscounted(bd.Name))
                    {
                        saleMarkers[i].SetActive(true);
                        break;
                    }
                }
            }
        }
    }

    public void ShowPage(BuildingTypeEnum c)
    {
        // Building types that are not in tabTypes are ignored.
        int i = tabTypes.IndexOf(c);
        if (i >= 0) SelectTabInt(i);
    }

    void OnScrollToPage(int page)
    {
        // Records the page and starts the timer that Update uses to clear new status.
        onPageTimer = Time.time;
        currentScrollPage = page;
    }

    void BuildCards()
    {

        // The gizmo is 1x1, so its bounds times the multipliers give the real size of a card.
        cardSizeX = cardSizeQualifierGizmo.bounds.size.x * cardSizeMultiplayers.x;
        cardSizeY = cardSizeQualifierGizmo.bounds.size.y * cardSizeMultiplayers.y;
        soonCards = new List<GameObject>();
        cardsList = new List<CardItem>();
        int counter = 0;
        for (int i = 0; i < storeData.Count; i++)
        {
            for (int j = 0; j < storeData[i].Count; j++)
            {
                // uniqueIndex runs on across tabs; if tab 0 has 5 cards, tab 1's first card gets
                // 5.
                storeData[i][j].uniqueIndex = counter;
                ++counter;
                cardsList.Add(storeData[i][j]);
            }

            // The soon card takes slot Count, just after the tab's last card. Its param "-1" makes
            // SelectCard ignore it.
            WndStoreCard card = AddCardGameObject(storeData[i].Count);
            
            card.ShowSoonCard();
            card.gameObject.SetActive(currentTab == i);
            card.btnSelect.param = "-1";
            Render.MakeGray(card.gameObject, true);
            soonCards.Add(card.gameObject);
        }

        StartCoroutine(BuildCardsCoroutine());
        scroll.width = scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.x / SceneControl.texelSize + 1;
        // Both values are converted to texels, and a page is four card widths wide.
        scroll.pageSize = cardSizeX * CELLS_IN_WIDTH / SceneControl.texelSize;
    }

    private IEnumerator BuildCardsCoroutine()
    {
        // Clones made from the template after this point start inactive until SetData or SetActive
        // turns them on.
        cardInstance.SetActive(false);
        for (int i = 0; i < cardsList.Count; i++)
        {
            // One card is added every 0.02 seconds, and cards already made by
            // CheckAndAddVisibleCards are skipped.
            yield return new WaitForSeconds(0.02f);
            if (cardsList[i].card == null)
            {
                AddCard(cardsList[i]);
            }
        }
    }

    void AddCard(CardItem card)
    {
        WndStoreCard wCard = AddCardGameObject(card.indexOfCardOnTab);
        // For the flag group, the building whose name ends with the preferred code
        // (firstFlagSelected, or else the manager's first code) is swapped into dataList[0] so the
        // card shows it.
        if (card.dataList[0].Group != null && card.dataList[0].Group.Equals("flag"))
        {
            string first = firstFlagSelected ?? AqBuildingsManager.Instance.GetFlagsIsoCodes()[0];
            int index = card.dataList.FindIndex(x => x.Name.ToLower().EndsWith(first));
            if (index >= 0)
            {
                BuildingData bd = card.dataList[index];
                card.dataList[index] = card.dataList[0];
                card.dataList[0] = bd;
            }
        }
        wCard.SetData(card.dataList);
        card.card = wCard;
        // The button param carries uniqueIndex back to SelectCard.
        wCard.btnSelect.param = card.uniqueIndex.ToString();
        wCard.gameObject.SetActive(tabTypes[currentTab] == card.dataList[0].BuildType);
    }

    /// <summary>
    /// Picks the card on the tab with the highest MinLevel that is not above the player's level,
    /// and a tie goes to the later card. For example, with levels 1, 3 and 5 at player level 4, the
    /// card at level 3 wins. If no card qualifies, it returns 0, which is the first card of
    /// cardsList.
    /// </summary>
    int FindPreferredCard(int cTab)
    {
        int maxLevel = 0;
        int preferredIndex = 0;
        for (int i = 0; i < cardsList.Count; i++)
        {
            if (cardsList[i].dataList[0].BuildType == tabTypes[cTab])
			{
				if (cardsList[i].dataList[0].MinLevel >= maxLevel && cardsList[i].dataList[0].MinLevel <= dataCore.level)
				{
					maxLevel = cardsList[i].dataList[0].MinLevel;
					preferredIndex = i;
				}
			}
        }
        return preferredIndex;
    }

    void SelectTab(string tab)
    {
        int cTab;
        // A param that fails to parse gives 0. The business tab is ignored while it is locked, and
        // the selected card switches the tab through SelectCardInt.
        int.TryParse(tab, out cTab);
        if (cTab == tabTypes.IndexOf(BuildingTypeEnum.BUSINESS) && !businessEnabled)
        {
            return;
        }
        SelectCardInt(FindPreferredCard(cTab));
    }

    void SelectTabInt(int cTab)
    {
        // Turns on this tab's highlight and the other tabs' plain buttons, creates the cards
        // around the last selection, shows only this tab's cards and resets the page count.
        currentTab = cTab;
        for (int i = 0; i < tabsOn.Length; i++)
        {
			tabsOn[i].SetActive(i == cTab);
            tabsOff[i].SetActive(!(i == cTab));
        }

        // This reads the static last selection. Before any card has been chosen, the first page
        // is used.
        int page = lastSelectedCardIndex >= 0 ? cardsList[lastSelectedCardIndex].indexOfCardOnTab / CELLS_IN_WIDTH / CELLS_IN_HEIGHT : 0;
        CheckAndAddVisibleCards(page);
        CheckAndUpdateNewMarkers();

        foreach (CardItem card in cardsList)
        {
            if (card.card != null)
            {
                card.card.ShowCard(card.dataList[0].BuildType == tabTypes[cTab]);
            }
        }

        // Only the current tab's soon card stays active.
        for (int i = 0; i < soonCards.Count; ++i) {
            soonCards[i].SetActive(i == cTab);
        }
        scroll.pagesCount = Mathf.CeilToInt((storeData[cTab].Count) / (float)CELLS_IN_WIDTH / (float)CELLS_IN_HEIGHT);
        scroll.Commit();
    }

    void SelectCard(string btnParam)
    {
        int cardIndex;
        int.TryParse(btnParam, out cardIndex);
        if (cardIndex == -1) return;
        // Ignores placeholders and any card that is not on the current scroll page; on page 0,
        // only indexOfCardOnTab values 0 to 7 are accepted.
        if (cardsList[cardIndex].indexOfCardOnTab < currentScrollPage * CELLS_IN_WIDTH * CELLS_IN_HEIGHT || cardsList[cardIndex].indexOfCardOnTab >= ((currentScrollPage + 1) * CELLS_IN_WIDTH * CELLS_IN_HEIGHT)) return;
        if (cardsList[cardIndex].card != null)
        {
            cardsList[cardIndex].card.newMark.SetActive(false);
            cardsList[cardIndex].ResetNewStatus();
        }
        // Recounts the new cards on the current tab: cards already made use their newMark state,
        // and cards not yet made check newBuildingsKeys.
        int newCount = 0;
        for(int i = 0; i < cardsList.Count; ++i)
        {
            if(cardsList[i].dataList[0].BuildType.Equals(tabTypes[currentTab]))
            {
                if (cardsList[i].card != null) newCount += cardsList[i].card.newMark.activeInHierarchy ? 1 : 0;
                else newCount += dataCore.newBuildingsKeys.Contains(cardsList[i].dataList[0].Name) ? 1 : 0;
            }
        }
        if (newCount > 0)
        {
            lblNewMarkers[currentTab].text = newCount.ToString();
        }
        else
        {
            // When the count reaches zero the marker is hidden, and its label is left unchanged.
            newMarkers[currentTab].SetActive(false);
        }
        SceneControl.Instance.mainUIController.CheckAndUpdateNewMarkers();
        SelectCardInt(cardIndex);
    }

    void CheckAndAddVisibleCards(int page)
    {
        // Covers the previous page and the given page; for page 2 that is indices 8 to 23, and
        // negative indices from page 0 are skipped.
        for (int i = (page - 1) * CELLS_IN_WIDTH * CELLS_IN_HEIGHT; i < (page + 1) * CELLS_IN_WIDTH * CELLS_IN_HEIGHT; i++)
        {
            if (i >= 0 && i < storeData[currentTab].Count && storeData[currentTab][i].card == null)
            {
                AddCard(storeData[currentTab][i]);
            }
        }
    }

    void SelectCardInt(int cardIndex)
    {
        // The index is stored before SelectTabInt runs, because SelectTabInt reads it to choose
        // which pages to create.
        lastSelectedCardIndex = cardIndex;
        int page = cardsList[cardIndex].indexOfCardOnTab / CELLS_IN_WIDTH / CELLS_IN_HEIGHT;

        CheckAndAddVisibleCards(page);
        
        if (cardsList[cardIndex].dataList[0].BuildType != tabTypes[currentTab])
        {
            SelectTabInt(tabTypes.IndexOf(cardsList[cardIndex].dataList[0].BuildType));
        }

        for (int i = 0; i < cardsList.Count; i++)
        {
            if (cardsList[i].card != null)
            {
                cardsList[i].card.selectionFrame.SetActive(i == cardIndex);
            }
        }

        details.SetData(cardsList[cardIndex].dataList, cardsList[cardIndex].card);

        if (scroll.currentPage != page)
        {
            scroll.setToPage(page - 1);
            scroll.ScrollToPage(page);
            scroll.updateArrowsVisibility(page);
        }
    }

    WndStoreCard AddCardGameObject(int i)
    {
        int cellsInBlock = CELLS_IN_WIDTH * CELLS_IN_HEIGHT;
        // Works out the column x, the row y and the page k; for example, i = 13 gives x = 1, y = 1
        // and k = 1, which places the card at (cardSizeX + 4 * cardSizeX, -cardSizeY) from the
        // template.
        int x = i % cellsInBlock % CELLS_IN_WIDTH;
        int y = i % cellsInBlock / CELLS_IN_WIDTH;
        int k = i / cellsInBlock;
       
        GameObject go = Instantiate(cardInstance);
        go.transform.parent = cardInstance.transform.parent;
        go.transform.localPosition = cardInstance.transform.localPosition + new Vector3(
            x * cardSizeX + k * cardSizeX * CELLS_IN_WIDTH, 
            -y * cardSizeY, 
            0);

        return go.GetComponent<WndStoreCard>();
    }

    public static AqBuilding MakeBuildImage(BuildingData bData, GameObject iconBG, int level = 0)
    {
        // Spawns the building model, puts it under the icon on the icon's layer and fits it inside
        // the background's bounds. A level above 0 sets the Level animator parameter, and
        // production buildings have BreakdownProtected set to 0.
        AqBuilding building = AqBuildingsManager.Instance.SpawnBuilding(bData.Name);
        Renderer bgRenderer = iconBG.GetComponent<Renderer>();
        if (level > 0) {
            building.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Level, level);
        }
        if (building != null) {
            building.RootGameObject.SetLayerRecursively(iconBG.layer);
			building.RootGameObject.transform.parent = iconBG.transform;
            building.RootGameObject.transform.localPosition = Vector3.zero;
            if(bgRenderer != null) building.EncapsulateInsideBounds(bgRenderer.bounds, level);
			if(bData.BuildType == BuildingTypeEnum.PRODUCTION) building.SetAnimatorParam(AqBuilding.AnimationParamsEnum.BreakdownProtected, 0);
        }
      
        return building;
    }

    void CheckAndUpdateNewMarkers()
    {
        // For each tab, counts the cards whose first building is in newBuildingsKeys; buildings
        // after the first in a card are not counted.
        SceneControl.Instance.mainUIController.CheckAndUpdateNewMarkers();
        for(int j = 0; j < storeData.Count; ++j)
        {
			int counter = 0;
            storeData[j].ForEach(x => counter += dataCore.newBuildingsKeys.Contains(x.dataList[0].Name) ? 1 : 0);
			if (counter > 0)
			{
				lblNewMarkers[j].text = counter.ToString();
				newMarkers[j].SetActive(true);
			}
			else
			{
				newMarkers[j].SetActive(false);
			}
        }
    }
	
	public void ShowScroll(bool on)
	{
		// The masked camera, the scroll's Active flag and its object are switched together.
		scroll.maskedCamera.gameObject.SetActive(on);
        scroll.Active = on;
        scroll.gameObject.SetActive(on);
	}

    public override void CloseSelf()
    {
        // A back action first closes the open flag selector, and only closes the window when the
        // selector is not shown.
        if (details.flagSelector.gameObject.activeInHierarchy)
        {
            details.CloseFlagSelector();
        }
        else
        {
            base.CloseSelf();
        }
        
    }

    private void OnDestroy()
    {
        // Unsubscribes so that the scroll stops calling into this destroyed window.
        scroll.onScrollToPage -= OnScrollToPage;
    }
}



/// <summary>
/// Holds the building variants of one card. cardReady makes BuildCard do its work only once, until
/// ShowSpecifiedBData clears it.
/// </summary>
public class WndStoreCard : MonoBehaviour
{
	public tk2dTextMesh lblTitle;
	public GameObject icon;
	public GameObject soon;
	public SpriteButton btnSelect;
	public GameObject selectionFrame;
	public tk2dTextMesh lblPrice;
	public GameObject iconRuby;
	public GameObject iconCoin;
    public AlignObjects alignPrice;
    public GameObject newMark;
    public GameObject levelMark;
    public tk2dTextMesh lblLevel;
    public GameObject canEditIcon;
    public GameObject discountLabel;
    public tk2dTextMesh discountPercents;
    public GameObject strikedPriceLine;

    private bool cardReady;
    private List<BuildingData> mData;

    public WndStoreCard() : base() { }

    /// <summary>
    /// Stores the variant list and draws the first entry.
    /// </summary>
    public void SetData(List<BuildingData> data, float time = 0) {
		mData = data;
		gameObject.SetActive(true);

        BuildCard(mData[0]);
    }

    public void ShowCard(bool on) {
        // Draws the card on first show; otherwise it only switches visibility and refreshes the
        // new mark.
        if (on && !cardReady) {
            gameObject.SetActive(true);
            BuildCard(mData[0]);
        } else {
            gameObject.SetActive(on);
            newMark.SetActive(DataCore.Instance.newBuildingsKeys.Contains(mData[0].Name) && DataCore.Instance.level >= mData[0].MinLevel);
        }
    }

    public void ShowSpecifiedBData(int n) {
        // Redraws the card with variant n, and out-of-range values are ignored.
        if (n >= 0 && n < mData.Count) {
            cardReady = false;
            BuildCard(mData[n]);
            gameObject.SetActive(true);
        }
    }

	public void ShowSoonCard() {
        // A placeholder card shows its soon label and hides the title and price.
        soon.SetActive(true);
		lblTitle.gameObject.SetActive(false);
		lblPrice.gameObject.SetActive (false);
	}

    void BuildCard(BuildingData bData) 
	{
        if (!cardReady)
        {
            Price pr = bData.GetBuildPrice();
            Utilities.FitInSizeWithDownScale(lblTitle, bData.localizedName, icon.GetComponent<Renderer>().bounds.size.x * 0.85f, 2, 0.8f);
            // When the player's level is below MinLevel, the currency icons and price are hidden,
            // the level mark is shown and the card is grayed out apart from the level mark.
            bool cardActive = DataCore.Instance.level >= bData.MinLevel;
            // Removes the previous model, which matters when ShowSpecifiedBData redraws the card
            // with another variant.
            foreach (Transform child in icon.transform.GetChildren())
            {
                Destroy(child.gameObject);
            }
            AqBuilding building = GUIWndStore.MakeBuildImage(bData, icon);
            iconRuby.SetActive(pr.moneyType == MoneyType.RUBIES && cardActive);
            iconCoin.SetActive(pr.moneyType == MoneyType.COINS && cardActive);
            // The edit icon appears only when the card holds more than one variant.
            canEditIcon.SetActive(mData.Count > 1);
            if (!cardActive)
            {
                levelMark.SetActive(true);
                lblLevel.text = bData.MinLevel.ToString();
                building.GrayscaleRendering = true;
                Render.MakeGray(gameObject, true, new List<string>() { levelMark.name });
                Render.MakeGray(selectionFrame, true);
            }
            else
            {
                levelMark.SetActive(false);
            }
            newMark.SetActive(DataCore.Instance.newBuildingsKeys.Contains(bData.Name) && DataCore.Instance.level >= bData.MinLevel);
            gameObject.SetActive(true);
            alignPrice.gameObject.SetActive(cardActive);
            
            int val = pr.amount;
            // The discount label and strike line are only set for buildings that are not in
            // storage. The percentage uses "P0", so 0.25 shows as 25 percent.
            if (!DataCore.IsBuildingInStorage(bData.Name))
            {
                float pervalue;
                discountLabel.SetActive(DataCore.Instance.promos.IsDiscounted(bData.Name, out pervalue));
                strikedPriceLine.SetActive(DataCore.Instance.promos.IsDiscounted(bData.Name));
                discountPercents.setText(pervalue.ToString("P0"));
            }
            // The price shown is the plain build price amount.
            lblPrice.text = val.ToString();
            alignPrice.ForceAlign();
            cardReady = true;
        }
    }
}


/// <summary>
/// In Awake, writes the integer value of its color into the param of the SpriteButton on the same
/// object.
/// </summary>
public class WndStoreColorProbe : MonoBehaviour
{
    public BuildingColorEnum color;
    public GameObject selection;

    void Awake()
    {
        SpriteButton sb = GetComponent<SpriteButton>();
        if (sb != null)
        {
            sb.param = ((int)color).ToString();
        }
    }
}
