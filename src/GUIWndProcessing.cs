/*
 * Shows a production building's products as selectable cards, lets the player page through every
 * idle production building on the map, and either starts production or opens windows about missing
 * ingredients or a locked technology. SetData is the hub: it stores the tile, builds the sorted
 * building list once, fills or creates cards, picks a product and refreshes the details, gems and
 * tutorial hooks. The paging arrows slide the window out, swap the tile through SetData at the
 * midpoint, then slide it back while closing is blocked. selectedProductIndex survives SetData
 * calls, so paging resets it to -1 before switching buildings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class GUIWndProcessing : GUIWindow
{
    public LocalizeTextField lblMainCaption;
    public GameObject arrow;
    public GameObject detailsProduction;
    public GameObject detailsProcessing;
    public GameObject actionDolphin;
    public GemsPanel gemsPanel;

    public SpriteButton higherProductionArrow;
    public SpriteButton lowerProductionArrow;

    public GameObject upgradedBGAnimation;

    public tk2dTextMesh lblInStorageProduction;
    public tk2dTextMesh lblInStorageProcessing;

    public List<GameObject> places;
    public GameObject cardInstance;
    public GameObject btnUpgrade;

    private ProductData selectedProduct = null;

    public int selectedProductIndex { get; private set; }

    private ITileBuilding tile = null;
    private string _initialProductName;
    public List<GUIProcessingCard> cards { get; private set; }

    public ITileBuilding Tile
    {
        get { return tile; }
    }

    protected override void Awake()
    {
        base.Awake();
        // -1 means no card is chosen yet, so SetData falls back to the requested or remembered
        // product instead of keeping an index.
        selectedProductIndex = -1;
        if (GetComponent<GUIAnchorLayout>() != null)
            GetComponent<GUIAnchorLayout>().InitLayout();
        higherProductionArrow.onRelease += higherProduction_onRelease;
        lowerProductionArrow.onRelease += lowerProduction_onRelease;
        // A gem change can alter costs and effects shown in the details, so the window is rebuilt
        // for the same tile; this resolves to the private overload with no product name.
        gemsPanel.GemStoneAdded += (_) => { SetData(tile); };
        gemsPanel.GemStoneRemoved += (_, __) => { SetData(tile); };
    }

    /// <summary>
    /// Moves the window along x from startX to endX over 0.3 seconds, stepped each frame by
    /// Timer.WaitWhile until the callback returns false. pos can pass 1 on the last frame, but
    /// Mathf.Lerp clamps its factor, so the window stops at endX. y and z keep their current
    /// values, and onComplete fires once, on the frame pos reaches 1.
    /// </summary>
    private void TweenListing(float startX, float endX, Func<float, float> easing, Action onComplete)
    {
        Vector3 position = gameObject.transform.position;
        position.x = startX;
        const float duration = 0.3f;
        float time = 0;
        Timer.WaitWhile(this, () =>
        {
            time += Time.deltaTime;
            var pos = time / duration;
            position.x = Mathf.Lerp(startX, endX, easing(pos));
            gameObject.transform.position = position;
            if (pos >= 1f)
            {
                onComplete();
                return false;
            }
            return true;
        });
    }

    /// <summary>
    /// Page turn in two tweens: ease in from 0 to direction*4, call onMiddle while off screen, then
    /// start at the opposite side and ease out to 0. With direction 1 the path is 0 to 4, swap,
    /// then -4 to 0. Closing and both arrows stay disabled until the last callback, so a second
    /// press or a close cannot break the chain.
    /// </summary>
    private void DoListing(float direction, Action onMiddle)
    {
        Action<bool> actionBlocking = (block) =>
        {
            closingProhibited = block;
            higherProductionArrow.gameObject.SetActive(!block);
            lowerProductionArrow.gameObject.SetActive(!block);
        };
        actionBlocking(true);
        TweenListing(0f, direction * 4f, EaseFuncs.Get(EaseFuncs.EaseTypes.InCubic), () =>
        {
            onMiddle();
            TweenListing(-direction * 4f, 0f, EaseFuncs.Get(EaseFuncs.EaseTypes.OutCubic), () =>
            {
                actionBlocking(false);
            });
        });
    }

    private void lowerProduction_onRelease()
    {
        DoListing(1f, () =>
        {
            // Previous building with wraparound; adding Count before subtracting keeps the modulo
            // non-negative, e.g. index 0 of 5 gives (0+5-1)%5 = 4.
            int idx = (_productionList.IndexOf(tile) + _productionList.Count - 1) % _productionList.Count;
            // Cleared so the new building chooses its own card instead of reusing the old
            // building's index.
            selectedProductIndex = -1;
            // The product name the window was opened with is carried to each paged building, so
            // one that also makes it preselects it.
            SetData(_productionList[idx], _initialProductName);
        });
    }

    private void higherProduction_onRelease()
    {
        DoListing(-1f, () =>
        {
            // Next building, wrapping from the last back to the first, e.g. index 4 of 5 gives 0.
            int idx = (_productionList.IndexOf(tile) + 1) % _productionList.Count;
            selectedProductIndex = -1;
            SetData(_productionList[idx], _initialProductName);
        });
    }

    private void TryAddToProductionList(ITileBuilding tile)
    {
        _productionList.Add(tile);
    }

    private List<ITileBuilding> _productionList;

    /// <summary>
    /// Built only on the first SetData of this window instance and reused afterwards; it holds
    /// production buildings whose state is IDLE.
    /// </summary>
    private void InitProductionList()
    {
        if (_productionList != null)
            return;
        _productionList = new List<ITileBuilding>();

        foreach (var prodTile in Render.Getlayer_Buildings().FindTiles<ITileBuilding>(
            (t) => t.BuildType == BuildingTypeEnum.PRODUCTION &&
                   t.BuildState == BuildingState.IDLE))
        {
            TryAddToProductionList(prodTile);
        }
        // Sorts by BuildData.MinLevel ascending, then by ordinal name for equal levels, e.g.
        // (3,"B"), (1,"Z"), (3,"A") becomes Z, A, B.
        _productionList.Sort((a, b) =>
        {
            int al = a.BuildData.MinLevel;
            int bl = b.BuildData.MinLevel;
            if (al < bl)
                return -1;
            if (al > bl)
                return 1;
            return string.CompareOrdinal(a.BuildData.Name, b.BuildData.Name);
        });

        // The paging arrows appear only when there is another building to switch to.
        lowerProductionArrow.gameObject.SetActive(_productionList.Count > 1);
        higherProductionArrow.gameObject.SetActive(_productionList.Count > 1);
    }

    public void SetData(TileBuilding tile)
    {
        SetData(tile, null);
    }

    public class SetDataParam
    {
        public ITileBuilding bTile;
        public string productName;
    }
    /// <summary>
    /// Form used when the window is enqueued with a tile and a product to preselect, as Buy does
    /// after showing achievements.
    /// </summary>
    public void SetData(SetDataParam param)
    {
        SetData(param.bTile, param.productName);
    }

    private void SetData(ITileBuilding bTile, string productName = null)
    {
        tile = bTile;
        _initialProductName = productName;
        InitProductionList();
        List<string> products = tile.BuildData.Productions;
        // The last started product is stored per building name by StartProduction; a stored name
        // no longer in this building's list is discarded.
        var selProdName = PlayerPrefs.GetString(tile.Name + "_LastProduct", string.Empty);
        if (!products.Contains(selProdName))
            selProdName = string.Empty;
        
        // The upgrade button shows only when breakdowns are enabled and the building is not yet
        // protected; the upgraded background shows for protected buildings.
        btnUpgrade.SetActive(UserProfile.BreakdownEnabled && !bTile.BreakdownProtect);
        upgradedBGAnimation.SetActive(bTile.BreakdownProtect);

        var selectedIndex = 0;
        lblMainCaption.updateText(tile.BuildData.localizedName);
        MakeCardsIfNeed(products);
        // An explicit productName beats the remembered product; if neither matches, card 0 is
        // used. A productName match also sets questSelectedProductIndex, which later places the
        // pointer arrow.
        for (int i = 0; i < products.Count; i++)
        {
            cards[i].SetData(products[i], this, i);

            if (!string.IsNullOrEmpty(productName))
            {
                if (products[i] == productName)
                {
                    selectedIndex = i;
                    questSelectedProductIndex = i;
                }
            }
            else
            {
                if (products[i] == selProdName)
                    selectedIndex = i;
            }
        }
        // A non-negative index from an earlier selection, as on a WindowIsActive refresh or gem
        // change, keeps the player's current card instead of reapplying the default.
        SelectProduct(selectedProductIndex < 0 ? selectedIndex : selectedProductIndex);
        actionDolphin.SetActive(SelnoMex.Actions.CountBonusProtectBuilding() > 0);

        gemsPanel.SetData(bTile as TileBuilding);

        if (this.GetComponent<GUIAnchorLayout>() != null)
            this.GetComponent<GUIAnchorLayout>().UpdateLayout();

        DataCore.tutorials.WndProcessingShown(this);
    }

    private int questSelectedProductIndex = -1;

    public override void WindowIsActive()
    {
        // tile is an ITileBuilding, so this calls the private overload with a null name, clearing
        // _initialProductName.
        SetData(tile);
    }

    /// <summary>
    /// Grows the card pool to at least productions.Count and never shrinks it; surplus cards are
    /// only hidden. The first card is the cardInstance template itself; each later card is a clone
    /// placed beside the previous place entry and moved -0.01 in z so it draws in front. For 3
    /// products from empty: template, clone at places[0], clone at places[1].
    /// </summary>
    private void MakeCardsIfNeed(List<string> productions)
    {
        if (cards == null)
            cards = new List<GUIProcessingCard>();

        int count = productions.Count;

        if (cards.Count < count)
        {
            // Index of the place used for the next card; -1 means the next card is the template.
            int postPlace = cards.Count - 1;
            for (int i = cards.Count; i < count; i++)
            {
                GameObject newCard;
                if (postPlace >= 0)
                {
                    newCard = GameObject.Instantiate(cardInstance);
                    newCard.transform.parent = places[postPlace].transform.parent;
                    newCard.transform.localPosition = places[postPlace].transform.localPosition + new Vector3(0, 0, -0.01f);
                }
                else
                {
                    newCard = cardInstance;
                }
                cards.Add(newCard.GetComponent<GUIProcessingCard>());
                postPlace++;
            }
        }

        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].gameObject.SetActive(i < count);
        }
    }

    /// <summary>
    /// Highlights only the chosen card, caches its product and index, shows processing details when
    /// the product has ingredients and production details otherwise, and writes the stored amount,
    /// 0 when absent, into both storage labels. productIndex must be a valid card index.
    /// </summary>
    public void SelectProduct(int productIndex)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].SelectProduct(i == productIndex);
        }
        selectedProduct = cards[productIndex].productData;
        selectedProductIndex = productIndex;

        detailsProcessing.SetActive(selectedProduct.Ingredients.Count > 0);
        detailsProduction.SetActive(selectedProduct.Ingredients.Count <= 0);
        Utilities.setText(lblInStorageProduction, (dataCore.productStorage.ContainsKey(selectedProduct.Name)) ? dataCore.productStorage[selectedProduct.Name] : 0);
        Utilities.setText(lblInStorageProcessing, (dataCore.productStorage.ContainsKey(selectedProduct.Name)) ? dataCore.productStorage[selectedProduct.Name] : 0);

        // activeInHierarchy reflects the toggles just above, so the panel turned on for this
        // product receives the data.
        if (detailsProduction.activeInHierarchy)
        {
            detailsProduction.GetComponent<GUIProductionDetails>().SetData(selectedProduct, this.tile as TileBuilding);
        }
        else
        {
            detailsProcessing.GetComponent<GUIProductionDetails>().SetData(selectedProduct, this.tile as TileBuilding);
        }
        // The pointer arrow appears only over the product the window was opened for.
        arrow.SetActive(questSelectedProductIndex == productIndex);
        alignObjectGroups();
        DataCore.tutorials.WndProcessingProductSelected(this, productIndex);
    }

    /// <summary>
    /// With the technology unlocked, checks stock of up to two ingredients: both short opens the
    /// combined window, otherwise the first short one gets its own window, and with nothing short
    /// it pays coins and starts. A locked technology closes this window, queues achievements for
    /// it, then queues this window again for the same tile and product.
    /// </summary>
    private void Buy()
    {
        if (selectedProduct != null)
        {
            if (selectedProduct.existTech())
            {
                #region Buy or Open Buy Menu

                // A flag is true only when that ingredient exists and is in stock; with no
                // ingredients both are false, but every branch below also checks the count, so
                // such a product goes straight to payment.
                bool src1IsEnough = selectedProduct.Ingredients.Count > 0 && (DataCore.Instance.productStorage[selectedProduct.Ingredients[0].Product.Name]
                                    >= selectedProduct.Ingredients[0].Count);
                bool src2IsEnough = selectedProduct.Ingredients.Count > 1 && (DataCore.Instance.productStorage[selectedProduct.Ingredients[1].Product.Name]
                                    >= selectedProduct.Ingredients[1].Count);

                if (!src1IsEnough && !src2IsEnough && selectedProduct.Ingredients.Count > 1)
                {
                    WindowsController.EnqueueWithInitHandler<GUIWndProcessing2ResourceNeed>(Prefabs.WndProcessing2ResourceNeed, (wnd) =>
                    {
                        wnd.SetData(selectedProduct.Ingredients[0].Product.Name, selectedProduct.Ingredients[0].Count,
                            selectedProduct.Ingredients[1].Product.Name, selectedProduct.Ingredients[1].Count);
                    }, true);
                }
                else if (!src1IsEnough && selectedProduct.Ingredients.Count > 0)
                {
                    ShowProcessingResourceNeed(0);
                }
                else if (!src2IsEnough && selectedProduct.Ingredients.Count > 1)
                {
                    ShowProcessingResourceNeed(1);
                }
                else
                {
                    float costMultiplier = 1f;
                    var b = this.tile as TileBuilding;
                    // The gem effect lowers cost proportionally and the clamp keeps the factor in
                    // 0..1, e.g. effect 0.25 on cost 200 gives round(150) = 150; an effect of 1 or
                    // more makes it free.
                    if (b != null)
                        costMultiplier = Mathf.Clamp01(1f - b.GetGemEffectValue(GemsData.PropertyType.DecreaseProductionCost));
                    int totalCost = Mathf.RoundToInt(selectedProduct.CostGameMoney * costMultiplier);
                    // A cost of 0 skips UseCoins; otherwise production starts only if the coins
                    // were taken.
                    if (totalCost <= 0 || DataCore.UseCoins(totalCost))
                    {
                        StartProduction(selectedProduct.Name);
                    }
                }
                #endregion
            }
            else
            {
                CloseSelf();
                WindowsController.EnqueueWindow(Prefabs.WndAchievements, selectedProduct.Technology);
                WindowsController.EnqueueWindow(Prefabs.WndProcessing, new GUIWndProcessing.SetDataParam()
                {
                    bTile = this.tile,
                    productName = this.selectedProduct.Name
                });
            }
        }
    }

    /// <summary>
    /// Saves the product under the building-name key that SetData reads, starts it on the tile,
    /// then closes the active window.
    /// </summary>
    public void StartProduction(string pName)
    {
        PlayerPrefs.SetString(tile.Name + "_LastProduct", pName);
        tile.StartProduction(pName);
        WindowsController.Instance.CloseActiveWindow();
    }

    private void Upgrade()
    {
        WindowsController.EnqueueWindow(Prefabs.WndProductBuildingUpgrade, tile, true);
    }

    public void ClickOnSourceProduct(string id)
    {
        // Ingredient clicks are ignored while the technology is unavailable; id is the ingredient
        // index as text.
        if (!selectedProduct.TechAvailable())
            return;
        int ingredientIndex = int.Parse(id);
        ShowProcessingResourceNeed(ingredientIndex);
    }

    private void ShowProcessingResourceNeed(int id)
    {
        // The product is captured now because the init handler runs later, when the queued window
        // is created.
        ProductData product = selectedProduct;
        WindowsController.EnqueueWithInitHandler<GUIWndProcessingResourceNeed>(Prefabs.WndProcessingResourceNeed, (wnd) =>
        {
            wnd.SetData(product.Ingredients[id].Product.Name, product.Ingredients[id].Count);
        }, true);
    }
}
