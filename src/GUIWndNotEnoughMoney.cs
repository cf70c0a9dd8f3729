/*
 * Shows a three-card offer when the player lacks coins, rubies or holiday currency, built by
 * SetData from the bank card list, either live or a locally cached copy. A holiday shortfall
 * either lists up to three holiday packs or pairs an ask-friends card with a holiday product to
 * sell. Any other shortfall picks three packs of the needed currency, and for non-payers
 * GetAvailableCards may swap one pack for a free option such as collecting rent, selling storage
 * or a social action. Cards are clones of cardExample. BankPurchase starts a store purchase that
 * closes this window on success, and closes all windows with an error on failure or when offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIWndNotEnoughMoney : GUIWindow
{
    /// <summary>
    /// Amount missing and the currency it is missing in.
    /// </summary>
    public struct NotEnoughValue
    {
        public int count;
        public MoneyType type;
        public NotEnoughValue(MoneyType _type, int _count)
        {
            count = _count;
            type = _type;
        }

        /// <summary>
        /// Takes the shortfall from the price's own deficit rather than from its full cost.
        /// </summary>
        public NotEnoughValue(Price price)
        {
            count = price.GetDeficit();
            type = price.moneyType;
        }
    }

    /// <summary>
    /// Price of the holiday or ruby pack with the smallest amount seen by SetData; stays
    /// float.MaxValue until one is found.
    /// </summary>
    [HideInInspector]
    public float minCardPrice = float.MaxValue;

    /// <summary>
    /// Number of card slots; the layout in SetData places slot i at distance*(i-1), so it is built
    /// around three slots.
    /// </summary>
    const int CARDS_COUNT = 3;

    List<KeyValuePair<NotEnoughMoneyCard.States, object>> availableStates;
    
    /// <summary>
    /// Smallest pack amount per currency found in SetData; stays int.MaxValue for a currency with
    /// no matching card.
    /// </summary>
    [HideInInspector]
    public Dictionary<CurrencyType, int> MinValues = new Dictionary<CurrencyType, int>() { { CurrencyType.CURRENCY_COINS, int.MaxValue }, { CurrencyType.CURRENCY_RUBIES, int.MaxValue }, { CurrencyType.CURRENCY_HOLIDAY, int.MaxValue } };

    public GameObject notEnoughGroup;
    public GameObject iconCoin;
    public GameObject iconRuby;
    public GameObject iconHoliday;
    public tk2dTextMesh lblCount;

    public GameObject holidayBankGroup;    
    
    public GameObject cardExample;
    NotEnoughMoneyCard[] cards;

    public BankCardData bestCard;
    public BankCardData topCard;
    public BankCardData enoughCard;
    /// <summary>
    /// Largest amount among active packs of the needed currency; SetData only raises it and never
    /// resets it.
    /// </summary>
    public int maxValue;

    /// <summary>
    /// Set when the live card list is empty and the cached list is used instead.
    /// </summary>
    [HideInInspector]
    public bool localCardInfo;

    override public string layer
    {
        get
        {
            return "messages";
        }
    }
    /// <summary>
    /// Only the purchase-success window and the loading screen may cover this one.
    /// </summary>
    override public bool IsCanCoveredBy(Prefabs prefab)
    {
        return prefab == Prefabs.WndBankBuySuccess || prefab == Prefabs.loading;
    }
    /// <summary>
    /// Fills the cards for one shortfall. It falls back to cached bank cards, and if there are none
    /// of those either, it closes itself and opens the plain info window with the same shortfall.
    /// </summary>
    void SetData(NotEnoughValue notEnough)
    {
        cards = new NotEnoughMoneyCard[CARDS_COUNT];
        var cardDatas = new List<KeyValuePair<NotEnoughMoneyCard.States, object>>();

        BankCardData[] bankCards;

        if (BankCardsInfo.Info != null && !BankCardsInfo.Info.cardsArray.IsNullOrEmpty())
        {
            bankCards = BankCardsInfo.Info.cardsArray;
        }
        else
        {
            bankCards = BankCardsInfo.TryLoadPreviousCardInfo();
            localCardInfo = true;

            if (bankCards.IsNullOrEmpty())
            {
                CloseSelf();
                WindowsController.EnqueueWindow(Prefabs.WndInfoCoinsNeed, notEnough, true);
                return;
            }
        }

        cardExample.SetActive(true);
        // Slot spacing is 95% of the parent width split over three slots; a parent 3.0 wide gives
        // 0.95, so the cards sit at x = -0.95, 0 and 0.95.
        float distance = cardExample.transform.parent.GetComponent<Renderer>().bounds.size.x * 0.95f / CARDS_COUNT;

        // Coin and ruby icons share the ruby icon's x and y, pushed to z -0.1.
        iconCoin.transform.localPosition = iconRuby.transform.localPosition = new Vector3(iconRuby.transform.localPosition.x, iconRuby.transform.localPosition.y, -0.1f);
        iconCoin.SetActive(notEnough.type == MoneyType.COINS);
        iconRuby.SetActive(notEnough.type == MoneyType.RUBIES);
        iconHoliday.SetActive(notEnough.type == MoneyType.HOLIDAY);

        Utilities.setText(lblCount, notEnough.count);

        if (notEnough.type == MoneyType.HOLIDAY)
        {
            notEnoughGroup.SetActive(!HolidayEvent.canBuyCurrency);
            holidayBankGroup.SetActive(HolidayEvent.canBuyCurrency);

            // Lists holiday packs in card order and stops at three; the pack with the smallest
            // amount also sets MinValues and minCardPrice.
            if (HolidayEvent.canBuyCurrency)
            {

                foreach (BankCardData dat in bankCards)
                {
                    if (dat.productType == CurrencyType.CURRENCY_HOLIDAY) {
                        if (dat.totalValue < MinValues[dat.productType])
                        {
                            MinValues[dat.productType] = dat.totalValue;
                            minCardPrice = dat.price;
                        }
                        cardDatas.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.Bank, dat));
                    }
                    if (cardDatas.Count == CARDS_COUNT) break;
                }
            }
            else
            {
                cardDatas.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.AskFriends, null));
                var techs = dataCore.technologies.Values.ToList();
                // Keeps only "easter" products. With none, the product card is left out.
                techs.RemoveAll((tec) => DataCore.Instance.GetTechnologyProductData(tec.data.name).HolidayName != "easter");
                // Sorting by ascending level lets Take(1) keep the lowest-level easter product
                // before products above the player's level are dropped. The card gets the
                // remaining list, or that single product if none is unlocked yet.
                techs.Sort((a, b) => a.data.level - b.data.level);
                List<Technology> inactualProducts = techs.Take(1).ToList();
                techs.RemoveAll((tec) => tec.data.level > dataCore.level);

                if (inactualProducts.Count > 0)
                    cardDatas.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.SellHolidayProduct, techs.Count > 0 ? techs : inactualProducts));

                // Randomises which slot gets the ask-friends card.
                cardDatas.Shuffle();
            }

            // This path may yield fewer than three cards, so only that many slots are filled.
            for (int i = 0; i < Mathf.Min(CARDS_COUNT, cardDatas.Count); i++)
            {
                cards[i] = UnityEngine.Object.Instantiate(cardExample).GetComponent<NotEnoughMoneyCard>();
                cards[i].gameObject.SetActive(true);
                cards[i].transform.parent = cardExample.transform.parent;
                cards[i].transform.localPosition = new Vector3(distance * (i - 1), cardExample.transform.localPosition.y, cardExample.transform.localPosition.z);

                cards[i].SetState(this, cardDatas[i].Key, cardDatas[i].Value);
            }

            cardExample.gameObject.SetActive(false);
            return;
        }

        //Bank
        notEnoughGroup.SetActive(true);
        holidayBankGroup.SetActive(false);

        // Holiday returned above, so any type other than COINS maps to rubies.
        var currencyType = CurrencyType.CURRENCY_RUBIES;
        switch (notEnough.type)
        {
            case MoneyType.COINS:
                currencyType = CurrencyType.CURRENCY_COINS;
                break;
            case MoneyType.RUBIES:
                currencyType = CurrencyType.CURRENCY_RUBIES;
                break;
        }

        // topCard starts as the first active pack of the needed currency and is replaced by any
        // smaller pack still above the shortfall. Example with shortfall 50 and packs 100, 60, 200
        // in that order: it becomes 100, then 60. The same pass records the minimum coin and ruby
        // amounts and the largest amount in the needed currency.
        foreach (var dat in bankCards)
        {
            if (dat.active && dat.productType == currencyType)
            {
                if (topCard == null || (dat.totalValue < topCard.totalValue && dat.totalValue > notEnough.count))
                {
                    topCard = dat;
                }
            }

            if (dat.active && dat.productType == CurrencyType.CURRENCY_COINS)
            {
                if (dat.totalValue < MinValues[dat.productType])
                {
                    MinValues[dat.productType] = dat.totalValue;
                }
            }

            if (dat.active && dat.productType == CurrencyType.CURRENCY_RUBIES)
            {
                if (dat.totalValue < MinValues[dat.productType])
                {
                    MinValues[dat.productType] = dat.totalValue;
                    minCardPrice = dat.price;
                }
            }

            if (dat.active && dat.productType == currencyType)
            {
                if (dat.totalValue > maxValue)
                {
                    maxValue = dat.totalValue;
                }
            }
        }

        // bestCard ends as the last pack above the shortfall that is not topCard, or as the first
        // non-top pack if none qualifies; in the example it is 200.
        foreach (var dat in bankCards)
        {
            if (dat.active && dat.productType == currencyType)
            {
                if (bestCard == null || dat.totalValue > notEnough.count)
                {
                    //We don't want to show two identical products.
                    if (dat != topCard)
                    {
                        bestCard = dat;
                    }
                }
            }
        }

        cardDatas.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.Bank, topCard));
        cardDatas.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.Bank, bestCard));

        // enoughCard is chosen the same way while excluding both topCard and bestCard; in the
        // example it is 100.
        foreach (var dat in bankCards)
        {
            if (dat.active && dat.productType == currencyType)
            {
                if (enoughCard == null || dat.totalValue > notEnough.count)
                {
                    //We don't want to show two identical products.
                    if (dat != bestCard && dat != topCard)
                    {
                        enoughCard = dat;
                    }
                }
            }
        }

        cardDatas.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.Bank, enoughCard));

        // For non-payers the third pack is replaced by one free option drawn at random;
        // Random.Range with ints excludes the upper bound.
        if (!DataCore.isPayer)
        {
            GetAvailableCards(notEnough);

            if (availableStates.Count > 0)
            {
                cardDatas.RemoveAt(cardDatas.Count - 1);

                // There should be more involved logic to select the so called optimal available free option.
                // For now - let's do something linear.
                cardDatas.Add(availableStates[UnityEngine.Random.Range(0, availableStates.Count)]);
            }
        }

        // Each slot takes a random remaining entry and removes it, so the three entries land in
        // random order; this relies on cardDatas holding exactly three entries.
        for (int i = 0; i < CARDS_COUNT; i++)
        {
            cards[i] = UnityEngine.Object.Instantiate(cardExample).GetComponent<NotEnoughMoneyCard>();
            cards[i].gameObject.SetActive(true);
            cards[i].transform.parent = cardExample.transform.parent;
            cards[i].transform.localPosition = new Vector3(distance * (i - 1), cardExample.transform.localPosition.y, cardExample.transform.localPosition.z);
            int ri = UnityEngine.Random.Range(0, cardDatas.Count);
            cards[i].SetState(this, cardDatas[ri].Key, cardDatas[ri].Value);
            cardDatas.RemoveAt(ri);
        }

        cardExample.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds availableStates. For coins it adds residences with finished rent collection whose
    /// rent at their current happiness covers the shortfall, plus the storage card when selling
    /// everything stored would cover it. For other currencies, and only when online, it adds login
    /// cards for social networks not yet used if the login reward covers the shortfall, and the
    /// invite-friends card if the invite reward covers it and Facebook is logged in.
    /// </summary>
    void GetAvailableCards(NotEnoughValue notEnough)
    {
        availableStates = new List<KeyValuePair<NotEnoughMoneyCard.States, object>>();

        if (notEnough.type == MoneyType.COINS)
        {
            foreach (var tile in Render.Getlayer_Buildings().AllTiles)
            {
                var building = tile as TileBuilding;
                if (building != null)
                {
                    if (building.BuildType == BuildingTypeEnum.RESIDENCE &&
                        building.BuildState == BuildingState.RENT_COLLECTION_COMPLETE &&
                        Utilities.GetRentForHappiness(building.Happiness, building) >= notEnough.count)
                    {
                        availableStates.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.Collect, building));
                    }
                }
            }
            int storageSellValue = 0;
            foreach (KeyValuePair<string, int> pair in DataCore.Instance.productStorage)
            {
                // Sell price times stored quantity, summed over all stored products.
                storageSellValue += ProductData.ObjectByName(pair.Key).getSellPrice() * pair.Value;
            }

            if (storageSellValue >= notEnough.count)
                availableStates.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.Storage, null));
        }
        else
        {
            // Currently we allow to users to share posts inside social networks (but no invitations on real money purchase).
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (notEnough.count <= DataCore.Instance.GetRewardForSocialLogin())
                {
                    if (!Core.SocialManager.GetProvider<FacebookProvider>().IsLoginedBefore && !Core.SocialManager.GetProvider<FacebookProvider>().IsLogined)
                        availableStates.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.SocialNet, "fb"));

                    // The VK option is offered only when the interface language is Russian.
                    if (Localize.Instance.CurrentLanguage == "Russian" &&
                            !Core.SocialManager.GetProvider<VkontakteProvider>().IsLoginedBefore && !Core.SocialManager.GetProvider<VkontakteProvider>().IsLogined)
                        availableStates.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.SocialNet, "vk"));                
                }

                if (notEnough.count <= DataCore.Instance.GetRewardForSocialPost(SocialRewardType.FriendInvite).amount)
                {
                    if (Core.SocialManager.GetProvider<FacebookProvider>().IsLogined)
                        availableStates.Add(new KeyValuePair<NotEnoughMoneyCard.States, object>(NotEnoughMoneyCard.States.SocialFriends, null));
                }
            }
        }
    }

    /// <summary>
    /// When offline this fails straight away, and a null card does nothing. Otherwise it shows the
    /// loading screen, logs the click, registers onPurchaseSuccess and onPurchaseFailed with
    /// cbunch, and hands the returned Succeed and Fail to the store purchase.
    /// </summary>
    public void BankPurchase(BankCardData bcd)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            onPurchaseFailed();
            return;
        }

        if (bcd != null)
        {
            WindowsController.ShowLoading(true, CloseSelf);
            Analytics.BankCardClick(bcd.productType, bcd.totalValue, bcd.productID);

            var cb = cbunch.Add(onPurchaseSuccess, onPurchaseFailed);

            StoreKit.Instance.Purchase(bcd.productID, cb.Succeed, cb.Fail);
        }
    }

    void onPurchaseSuccess()
    {
        WindowsController.ShowLoading(false);
        CloseSelf();
    }

    /// <summary>
    /// Failure closes every open window, not only this one, before showing the error popup.
    /// </summary>
    void onPurchaseFailed()
    {
        WindowsController.Instance.CloseAllWindows();
        GUIErrorPopup.ShowLoadingError();
    }

    /// <summary>
    /// Replaces all open windows with the social friends window on its invite list tab.
    /// </summary>
    public void inviteFriends()
    {
        WindowsController.Instance.CloseAllWindows();
        WindowsController.EnqueueWindow(Prefabs.wndSocialFriends, GUIWndSocialFriends.Tab.InviteList);
    }
}
