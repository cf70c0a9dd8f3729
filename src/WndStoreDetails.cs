/*
 * Fills a store detail panel for one card whose BuildingData list can hold several colour or flag
 * variants of a building. SetData stores the list and card, saves the shadow surface Z and decides
 * whether the colour picker or flag selector applies. ShowDetails then renders one variant: icon,
 * price, buy buttons, the type-specific panel, lock state and discount. SelectColor and SelectFlag
 * rerun ShowDetails with a chosen index, and Buy starts placing the selected variant or opens the
 * not-enough-money window. Opening and closing the flag selector moves the shadow surface and
 * hides or shows the store scroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class WndStoreDetails : MonoBehaviour
{
    /// <summary>
    /// Added after scaling the text width in GetNewDimensionsUtil.
    /// </summary>
    public float ecoBackSizeOffset = 45;

    public GameObject iconBG;
    public GameObject iconBGLarge;

    public GameObject btnBuyForCoins;
    public GameObject btnBuyForRubies;
    public GameObject btnBuyFree;
    public GameObject levelMarker;
    public tk2dTextMesh lblLevel;
    public tk2dTextMesh lblPriceCoins;
    public tk2dTextMesh lblPriceRubies;
    public tk2dTextMesh lblTitle;
    //ecology
    public GameObject decorContainer;
    public tk2dTextMesh lblEcoDecor;
    public tk2dSlicedSprite decorEcoBack;

    public GameObject colorPickerContainer;
    public WndStoreColorProbe[] pickColors;

    public GameObject btnSelectFlag;
    public WndStoreFlagSelector flagSelector;

    //discount
    public GameObject discountMarker;
    public tk2dTextMesh lblDiscount;

    //workshop
    public GameObject productionContainer;
    public tk2dTextMesh lblEcoProduction;
    public tk2dSlicedSprite productionEcoBack;
    public tk2dSprite[] products;

    public tk2dTextMesh lblSlots;
    public tk2dTextMesh lblSlotsRed;
    public GameObject slotsBg;
    public GameObject slotsBgRed;

    //residential
    public GameObject residentialContainer;
    public GameObject tools;

    public tk2dSprite[] items;
    public tk2dTextMesh lblResTime;
    public tk2dTextMesh lblResCoins;
    public tk2dTextMesh lblLevelResidential;
    public GameObject levelResidential;

    //business
    public GameObject businessContainer;
    public tk2dTextMesh lblHappyValue;
    public tk2dTextMesh lblHappyTime;
    public tk2dTextMesh lblHappyRadius;

    public AlignObjects[] aligners; 
    [HideInInspector]
    public GUIWndStore mainStoreWindow;
    /// <summary>
    /// Index 0 decides the lock and the level badge for the whole card; selectedIndex picks the
    /// shown variant.
    /// </summary>
    List<BuildingData> mData;
    int selectedIndex = 0;

    Price mBuildPrice;
    /// <summary>
    /// Set when the production slot count is full and passed to PlaceNewBuilding.
    /// </summary>
    bool addBuildingSlot = false;

    private bool isFlague;
    private bool isColored;
    private List<string> flagSuffixes;
    private string lastSelectedFlagSuf;
    /// <summary>
    /// Lets ShowDetails without an index return to the last chosen flag.
    /// </summary>
    private int lastSelectedFlagIndex;

    private bool cardLocked = false;


    private ShadowSurface shadow;
    private float shadowLastZ;

    WndStoreCard mCard;
    bool inStorage;

    public void SetData(List<BuildingData> dataList, WndStoreCard card)
    {
        mCard = card;
        mData = dataList;

        shadow = new ShadowSurface(SceneControl.Instance.shadowSurface);
        shadowLastZ = shadow.GetShadowZ();


        // At least two variants are needed; a single coloured building gets no picker.
        isColored =  mData.Count > 1 && mData[0].Color != BuildingColorEnum.None;
        isFlague = mData.Count > 1 && mData[0].IsFlag();

        if (isFlague)
        {
            flagSuffixes = new List<string>();
            mData.ForEach(item =>
            {
                // Each variant's last two name characters become its flag suffix, so a name ending
                // in "us" yields "us".
                flagSuffixes.Add(item.Name.Substring(item.Name.Length - 2));
            });
        }
            

        ShowDetails();
    }


    void ShowDetails(int? index = null)
    {
        int firstActiveColor = -1;
        // The lock follows the first variant's MinLevel, not the selected one.
        cardLocked = mData[0].MinLevel > DataCore.Instance.level; 

        colorPickerContainer.SetActive(isColored && !cardLocked);

        if (isColored)
        {

            for (var i = 0; i < pickColors.Length; i++)
            {
                // Only colours present among the variants are shown. activeInHierarchy also needs
                // colorPickerContainer active, so on a locked card no colour is recorded.
                pickColors[i].gameObject.SetActive(mData.FindIndex(x => x.Color == pickColors[i].color) >= 0);
                if (firstActiveColor < 0 && pickColors[i].gameObject.activeInHierarchy)
                {
                    firstActiveColor = i;
                }
            }
        }
        else
        {
            pickColors.ForEach(x => x.gameObject.SetActive(false));
        }

        btnSelectFlag.SetActive(isFlague);

        // Index priority: explicit argument, then the first shown colour, then the last flag,
        // otherwise 0.
        if (index != null)
        {
            selectedIndex = (int)index;
        }
        else
        {
            if (firstActiveColor >= 0)
            {
                selectedIndex = mData.FindIndex(x => x.Color == pickColors[firstActiveColor].color);
            }
            else if (isFlague)
            {
                selectedIndex = lastSelectedFlagIndex;
            }
            else
            {
                selectedIndex = 0;
            }
        }

        if(mCard!=null)
        {
            mCard.ShowSpecifiedBData(selectedIndex);
        }


        mBuildPrice = mData[selectedIndex].GetPriceIncludeDiscount();

        // Old icons are removed before the new image is added to the chosen background.
        foreach (Transform child in GameObjectUtils.GetChildren(iconBG.transform))
        {
            Destroy(child.gameObject);

        }
        foreach (Transform child in GameObjectUtils.GetChildren(iconBGLarge.transform))
        {
            Destroy(child.gameObject);
        }

        // Only a single-variant decor card uses the large background.
        AqBuilding build = GUIWndStore.MakeBuildImage(mData[selectedIndex], mData.Count == 1 && mData[0].BuildType == BuildingTypeEnum.DECOR ? iconBGLarge : iconBG);

        lblTitle.text = mData[selectedIndex].localizedName;
        // Both labels get the same amount; the currency decides which button is shown.
        lblPriceCoins.text = "" + mBuildPrice.amount;
        lblPriceRubies.text = "" + mBuildPrice.amount;

        bool doHasLevel = DataCore.Instance.level >= mData[selectedIndex].MinLevel;
        inStorage = DataCore.IsBuildingInStorage(mData[selectedIndex].Name);

        // A stored building shows only the free button; otherwise the coin or ruby button matches
        // the price currency. Below the minimum level none is shown.
        btnBuyFree.SetActive(inStorage && doHasLevel);
        btnBuyForCoins.SetActive(mBuildPrice.IsCoins() && doHasLevel && !inStorage);
        btnBuyForRubies.SetActive(mBuildPrice.IsRubies() && doHasLevel && !inStorage);

        decorContainer.SetActive(mData[selectedIndex].BuildType == BuildingTypeEnum.DECOR);
        productionContainer.SetActive(mData[selectedIndex].BuildType == BuildingTypeEnum.PRODUCTION);
        residentialContainer.SetActive(mData[selectedIndex].BuildType == BuildingTypeEnum.RESIDENCE);
        businessContainer.SetActive(mData[selectedIndex].BuildType == BuildingTypeEnum.BUSINESS);


        if (mData[selectedIndex].BuildType == BuildingTypeEnum.PRODUCTION)
        {
            // Counts placed buildings with this name and compares them with maxCount plus
            // DataCore's additional count; 3 of 3 sets addBuildingSlot and shows the red slot
            // background.
            int count = Render.Getlayer_Buildings().FindTiles<ITileBuilding>(tile => tile.Name == mData[selectedIndex].Name).Count();
            int maxCount = mData[selectedIndex].maxCount + DataCore.Instance.GetAdditionalBuildings(mData[selectedIndex].Name);

            lblSlots.text = count + " / " + maxCount;
            lblSlotsRed.text = count + " / " + maxCount;
            addBuildingSlot = count >= maxCount;
            slotsBg.SetActive(!addBuildingSlot);
            slotsBgRed.SetActive(addBuildingSlot);

            lblEcoProduction.text = mData[selectedIndex].Ecology.ToString();
            // The eco background width follows the rendered width of the ecology text.
            productionEcoBack.dimensions = GetNewDimensionsUtil(lblEcoProduction.GetEstimatedMeshBoundsForString(mData[selectedIndex].Ecology.ToString()).size.x, productionEcoBack);

            for (int i = 0; i < products.Length; i++)
            {
                 products[i].gameObject.SetActive(i < mData[selectedIndex].Productions.Count);
                if (i < mData[selectedIndex].Productions.Count)
                {
                    Render.SwitchSprite(products[i], DataCore.Instance.productData[mData[selectedIndex].Productions[i]].Image);
                }
            }
        }
        else if (mData[selectedIndex].BuildType == BuildingTypeEnum.DECOR)
        {
            lblEcoDecor.text = mData[selectedIndex].Ecology.ToString();
            decorEcoBack.dimensions = GetNewDimensionsUtil(lblEcoDecor.GetEstimatedMeshBoundsForString(mData[selectedIndex].Ecology.ToString()).size.x, decorEcoBack);
        }
        else if (mData[selectedIndex].BuildType == BuildingTypeEnum.BUSINESS)
        {
            var size = AqBuildingsManager.Instance.GetBuildingSize(mData[selectedIndex].Name);
            // The radius in each direction is doubled and added to the footprint, with X paired
            // with size.y; radii 2 and 3 with size (4, 5) show "9 x 10".
            lblHappyRadius.text = string.Format(
                "{0} x {1}",
                mData[selectedIndex].HappinessRadiusX * 2 + size.y,
                mData[selectedIndex].HappinessRadiusY * 2 + size.x
            );
            lblHappyTime.text = Utilities.timeFromIntLetters(mData[selectedIndex].ProductionTime);
            lblHappyValue.text = mData[selectedIndex].HappinessProfit.ToString();
        }
        else if (mData[selectedIndex].BuildType == BuildingTypeEnum.RESIDENCE)
        {
            tools.SetActive(UserProfile.BreakdownEnabled);
            if (UserProfile.BreakdownEnabled)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (mData[selectedIndex].Items.Count > i)
                    {
                        Render.SwitchSprite(items[i], DataCore.Instance.collectionData[mData[selectedIndex].Items[i]].Image);
                        items[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        items[i].gameObject.SetActive(false);
                    }
                }
            }
            // Shows the first EarnSilverProduction entry as the coin income.
            lblResCoins.text = mData[selectedIndex].EarnSilverProduction[0].ToString();
            lblResTime.text = Utilities.timeFromIntLetters(mData[selectedIndex].ProductionTime);
        }

        // Realigned after all texts and visibility are set.
        aligners.ForEach(x => x.ForceAlign());

        // Marks the colour swatch matching the selected variant.
        pickColors.ForEach(x => x.selection.SetActive(x.color == mData[selectedIndex].Color));


        //lock level and render Gray when building have minLevel bider that player's level
        levelMarker.SetActive(cardLocked);
        // Grays the whole panel except the object named like levelMarker.
        Render.MakeGray(gameObject, cardLocked, new List<string>() { levelMarker.name });


        if (cardLocked)
        {
            lblLevel.text = mData[0].MinLevel.ToString();
            build.GrayscaleRendering = true;
        }
        // Residential and business cards show their own level badge instead of the generic marker.
        if (lblLevelResidential != null && levelResidential != null
            && (mData[0].BuildType == BuildingTypeEnum.RESIDENCE || mData[0].BuildType == BuildingTypeEnum.BUSINESS)
            && cardLocked)
        {
            lblLevelResidential.text = mData[0].MinLevel.ToString();
            levelResidential.SetActive(cardLocked);
            Render.MakeGray(levelResidential);
            levelMarker.SetActive(false);
        }
        else if (levelResidential != null)
        {
            levelResidential.SetActive(false);
        }

        // show discount
        if (!DataCore.IsBuildingInStorage(mData[selectedIndex].Name) && !cardLocked)
        {
            float discountValue;
            discountMarker.SetActive(DataCore.Instance.promos.IsDiscounted(mData[selectedIndex].Name, out discountValue));
            Utilities.setText(lblDiscount, discountValue.ToString("P0"));
        }

    }

    public void Buy()
    {
        // Affordability is checked again at buy time; a stored building skips it.
        Price price = mData[selectedIndex].GetPriceIncludeDiscount();
        bool canApply = price.CanBeApplied();

        if (canApply || inStorage)
        {
            CloseFlagSelector();

            WindowsController.Instance.CloseAllWindows(false);

            // Placement receives GetBuildPrice, not the discounted price computed above.
            GameStateNewBuild.PlaceNewBuilding(mData[selectedIndex].Name, mData[selectedIndex].GetBuildPrice(), addBuildingSlot );
        }
        else
        {
            WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(price));
        }
    }

    private Vector2 GetNewDimensionsUtil(float xSize, tk2dSlicedSprite slicedSprite)
    {
        // Width = (1 on phones, 2 otherwise) × 1.25 × text width / texelSize + offset; a tablet
        // with width 0.4, texelSize 0.01 and offset 45 gives 145. Height is kept.
        var newDimentions = new Vector2(
            ((Utilities.isDevicePhone() ? 1.0f : 2.0f) * 1.25f * xSize / SceneControl.texelSize + ecoBackSizeOffset),
            slicedSprite.dimensions.y
        );
        return newDimentions;

    }


    #region Color Selection

    void SelectColor(string param)
    {
        int colorIndex = 0;
        // A failed parse leaves colorIndex at 0, which matches a variant whose colour value is 0.
        int.TryParse(param, out colorIndex);

        int index = mData.FindIndex(x => (int)x.Color == colorIndex);

        if (index >= 0)
        {
            ShowDetails(index);
        }

    }

    #endregion

    #region Building Flags
    void SelectFlag(string param)
    {
        // Case-insensitive suffix match; the first matching variant wins.
        int index = mData.FindIndex(x => x.Name.ToLower().EndsWith(param.ToLower()));

        if (index >= 0)
        {
            ShowDetails(index);
            selectedIndex = index;

            // Remembered so reopening the selector and later ShowDetails calls return to this
            // flag.
            lastSelectedFlagSuf = param;
            lastSelectedFlagIndex = index;

        }
       
        // The selector highlight is updated even when no variant matched.
        flagSelector.SelectFlag(param);
    }


    void OpenFlagSelector() {
        if (!cardLocked)
        {
            flagSelector.gameObject.SetActive(true);
            // The shadow surface moves to a fixed offset from the selector's Z; CloseFlagSelector
            // restores the Z saved in SetData.
            shadow.SetSurfaceToZ(flagSelector.transform.position.z + .13f);
            flagSelector.SelectFlag(lastSelectedFlagSuf);
            mainStoreWindow.ShowScroll(false);
        }
    }

    public void CloseFlagSelector()
    {
        flagSelector.gameObject.SetActive(false);
        shadow.SetSurfaceToZ(shadowLastZ);
        mainStoreWindow.ShowScroll(true);
    }



    #endregion
}
