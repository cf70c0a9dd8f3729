/*
 * Fills one card of the not-enough-money window with a way to get currency. That can be a bank
 * offer, or a suggestion such as the wheel, selling stock, collecting rent, a social login,
 * inviting or asking friends, or producing holiday products. Awake hides every optional element,
 * and SetState then shows only what the chosen state needs, stores the parent window and sets
 * onBtnPressed to that state's action, which BtnPressed fires. For bank offers the card derives a
 * bonus amount from the window's cheapest price per unit and rounds it up per currency.
 */
using System.Collections.Generic;
using static Core;
using UnityEngine;
using System;

public class NotEnoughMoneyCard : MonoBehaviour
{
	/// <summary>
	/// Values are used as indexes into icons, so their order must match the array order given in
	/// the Tooltip.
	/// </summary>
	private enum IconNames
	{
		Storage,
		Wheel,
		Collect,
		VK,
		FB,
		SocialFriends,
		Bank,
		HolidayProduct,
		AskFriends,
	}

	/// <summary>
	/// Several states need a matching param: Bank needs BankCardData, Collect a TileBuilding,
	/// SocialNet a provider string and SellHolidayProduct a List&lt;Technology&gt;.
	/// </summary>
	public enum States
	{
		Bank,            //Банк рубинов
		Storage,         //Склад
		Wheel,           //Колесо Фортуны
		Collect,         //Оплата аренды
		SocialNet,       //Соцсеть
		SocialFriends,   //Приглашение друга
		InviteRandom,     //Приглашение случайного друга
		SellHolidayProduct,
		AskFriends
	}

	[Tooltip("Objects in order: Storage, Wheel, Collect, VK, FB, SocialFriends, Bank, HolidayProduct, AskFriends")]
	public GameObject[] icons;
	/// <summary>
	/// Set by SetState to the icon of the current state. SocialFriends does not set it.
	/// </summary>
	GameObject icon; //текущая картинка на карточке
	
	public GameObject TopBG;          //фон карточки вверху
	public tk2dTextMesh lblDescr;     //текст описания условия для выполнения действия действия
	public tk2dTextMesh lblMoney;     //текст, обычно количество необходимой валюты
	public tk2dSprite iconCoin;       //иконка монет
	public tk2dSprite iconRuby;       //иконка рубинов
	public tk2dSprite iconHoliday;
	public SpriteButton cardButton;   //кнопка действия
	public tk2dTextMesh lblButtonDescr;  //надпись на кнопке действия
	public GameObject bankGroup;      //банк рубинов
    public SpriteButton bankButton;
    public tk2dTextMesh lblPrice;      //цену на банке рубинов
    public tk2dTextMesh lblBonus;      //бонус на банке рубинов
    public GameObject bankSpecial;     //плашка "наилучшее предложение"
	public tk2dSprite iconBest;
	public tk2dSprite iconTop;
	public GameObject bankHoliday;			 //плашка бонуса на ивенте
	public tk2dTextMesh bankHolidayBonus;
	public MeshRenderer avatar;
	public GameObject bankAction;            //Скидка для игроков без данных об оплате
	public GameObject bankActionSpecial;     //Дополнительная плашка - наилучшее предложение и максимальное количество
	public tk2dSlicedSprite redLine;        // Красная черта между ценами
	public tk2dTextMesh lblBankActionValue; // цена без дисконта
	public GameObject holidayBankGroup;  // банки для ивента
	public tk2dSprite holidayBankIcon;   //иконка на банке для ивента
	public tk2dTextMesh holidayBanBtnPrice; // цена на банке для ивента
	/// <summary>
	/// Sprite names for phones, keyed by short product id, with several ids sharing one sprite.
	/// Holiday ids are indexed directly, so a missing holiday id throws KeyNotFoundException. Other
	/// ids are checked first and only logged when missing.
	/// </summary>
	readonly Dictionary<string, string> bankIcons_phone = new Dictionary<string, string>
	{
		{"rubies1", "bank_rubi01_phone"},
		{"rubies2", "bank_rubi01_phone"},
		{"rubies3", "bank_rubi02_phone"},
		{"rubies4", "bank_rubi02_phone"},
		{"rubies5", "bank_rubi03_phone"},
		{"rubies6", "bank_rubi04_phone"},
		{"rubies30", "bank_rubi04_phone"},
		{"eventrubies2", "bank_rubi04_phone"},
		{"rubies7", "bank_rubi05_phone"},
		{"eventrubies1", "bank_rubi05_phone"},
		{"rubies8", "bank_rubi06_phone"},

		{"coins1", "bank_coins01_phone"},
		{"coins2", "bank_coins01_phone"},
		{"coins3", "bank_coins02_phone"},
		{"coins4", "bank_coins02_phone"},
		{"coins5", "bank_coins03_phone"},
		{"coins6", "bank_coins04_phone"},
		{"coins7", "bank_coins05_phone"},
		{"coins8", "bank_coins06_phone"},

		{"holiday1", "event_bank_03"},
		{"holiday2", "event_bank_02"},
		{"holiday3", "event_bank_01"},
	};
    
	/// <summary>
	/// Same lookup for non-phone devices, used whenever Utilities.isDevicePhone() is false, so its
	/// keys must stay in step with the phone map.
	/// </summary>
	readonly Dictionary<string, string> bankIcons = new Dictionary<string, string>
	{
		//рубины
		{"rubies1", "rubin_01"},
		{"rubies2", "rubin_01"},
		{"rubies3", "rubin_02"},
		{"rubies4", "rubin_02"},
		{"rubies5", "rubin_03"},
		{"rubies6", "rubin_04"},
		{"rubies30", "rubin_04"},
		{"eventrubies2", "rubin_04"},
		{"rubies7", "rubin_05"},
		{"eventrubies1", "rubin_05"},
		{"rubies8", "rubin_06"},

		{"coins1", "icon_coins-01_ipad3"},
		{"coins2", "icon_coins-01_ipad3"},
		{"coins3", "icon_coins-02_ipad3"},
		{"coins4", "icon_coins-02_ipad3"},
		{"coins5", "icon_coins-03_ipad3"},
		{"coins6", "icon_coins-04_ipad3"},
		{"coins7", "icon_coins-05_ipad3"},
		{"coins8", "icon_coins-06_ipad3"},

		{"holiday1", "event_bank_03"},
		{"holiday2", "event_bank_02"},
		{"holiday3", "event_bank_01"},
	};


	/// <summary>
	/// Step to which the bank bonus is rounded up. Any other currency type makes the lookup throw.
	/// </summary>
	readonly Dictionary<CurrencyType, int> curencyBonusRoundTo = new Dictionary<CurrencyType, int>
	{
		{CurrencyType.CURRENCY_COINS, 1000},
		{CurrencyType.CURRENCY_RUBIES, 10},
		{CurrencyType.CURRENCY_HOLIDAY, 50},
	};

    public GameObject buyBtn;           //кнопка обычной покупки в банк
    public GameObject buyBtnSale;       // кнопка в банке рубинов для случая скидки
    public tk2dTextMesh lblSaleFullValue;       // старая цена
    public tk2dTextMesh lblSaleRealValue;       // цена со скидкой
    public tk2dSlicedSprite saleStroke;         // черта

    public GameObject bgTopSmall;       // верхний фон
    public GameObject bgTopBig;       // верхний фон

    public GameObject eventBG;
    public GameObject eventValueBG;
    public tk2dTextMesh eventValue;

	/// <summary>
	/// The parent window, set by SetState. It supplies the minimum price, minimum values and
	/// maxValue, and performs the purchase.
	/// </summary>
	GUIWndNotEnoughMoney window;
	BankCardData bankCard;  //структура, из которой беруться данные для карточки банка

	/// <summary>
	/// Most states replace this action, but SocialFriends and AskFriends add to it with +=, so any
	/// handler already held on the same card also runs.
	/// </summary>
	Action onBtnPressed; //вызывается при нажатии на кнопку. Разная для каждого условия

	void Awake()
	{
		// Places the coin and holiday icons at the ruby icon's x and y with z -0.1, so all three
		// currency icons share one spot and only the active one shows.
		iconHoliday.transform.localPosition = iconCoin.transform.localPosition = new Vector3(iconRuby.transform.localPosition.x, iconRuby.transform.localPosition.y, -0.1f);

		iconCoin.gameObject.SetActive(false);
		iconRuby.gameObject.SetActive(false);
		iconHoliday.gameObject.SetActive(false);
		foreach (var ic in icons)
			ic.SetActive(false);
		bankGroup.gameObject.SetActive(false);
		cardButton.gameObject.SetActive(false);
		lblMoney.gameObject.SetActive(false);
		lblDescr.gameObject.SetActive(false);
		avatar.gameObject.SetActive(false);
		bankAction.SetActive(false);

		holidayBankGroup.SetActive(false);
	}

    // Задаем условия открытия окна
    public void SetState(GUIWndNotEnoughMoney parentWindow, States state, object param = null)
    {
	    window = parentWindow;
	    gameObject.SetActive(true);

	    // lblMoney and lblDescr are exact complements: text-only states show a description, all
	    // others show an amount.
	    lblMoney.gameObject.SetActive(state != States.Wheel && state != States.Storage && state != States.SellHolidayProduct && state != States.AskFriends);
	    lblDescr.gameObject.SetActive(state == States.Wheel || state == States.Storage || state == States.SellHolidayProduct || state == States.AskFriends);
	    // Bank cards use bankButton and their own backgrounds instead of the action button and
	    // TopBG.
	    cardButton.gameObject.SetActive(state != States.Bank);
	    TopBG.SetActive(state != States.Bank);


        switch (state)
        {
            //Вывести на карточку данные для покупки рубинов
            //{currency = Rubies; value = 5; price = 0.79; id = rubies1}
            case States.Bank:
	            bankGroup.SetActive(true);
                bankButton.gameObject.SetActive(true);
                // Cast with "as", so a param that is not BankCardData yields null.
                bankCard = param as BankCardData;

	            // Case-insensitive match, so "eventrubies1" counts. Event offers get no bonus and
	            // show their total in eventValue.
	            var eventMode = bankCard.productIDShort.ToLower().Contains("eventrubies");

                if (eventBG)
                {
                    eventBG.SetActive(eventMode);
                }
	            // The price divided by (minCardPrice / MinValues) is the amount this price would
	            // buy at the cheapest card's rate; the rest is bonus, rounded up to the currency
	            // step. Example: minCardPrice 1, MinValues for rubies 10, price 5 and total 60
	            // give a base of 50 and a bonus of ceil(10/10)·10 = 10. A total of 63 gives
	            // ceil(1.3)·10 = 20.
	            bankCard.extraValue = eventMode ? 0 : (int)(curencyBonusRoundTo[bankCard.productType]*Mathf.CeilToInt((bankCard.totalValue - bankCard.price/(window.minCardPrice/window.MinValues[bankCard.productType]))/ curencyBonusRoundTo[bankCard.productType]));

                iconCoin.gameObject.SetActive(bankCard.productType == CurrencyType.CURRENCY_COINS);
                iconRuby.gameObject.SetActive(bankCard.productType == CurrencyType.CURRENCY_RUBIES);
                iconHoliday.gameObject.SetActive(bankCard.productType == CurrencyType.CURRENCY_HOLIDAY);
                // The shared bank icon. Holiday products hide it and draw holidayBankIcon instead.
                icon = icons[(int) IconNames.Bank]; //по идее выбирается автоматом
				if (bankCard.productType == CurrencyType.CURRENCY_HOLIDAY)
				{
					holidayBankIcon.gameObject.SetActive(true);
					icon.SetActive(false);
					holidayBankIcon.GetComponent<tk2dSprite>().SetSprite(Utilities.isDevicePhone()?bankIcons_phone[bankCard.productIDShort]:bankIcons[bankCard.productIDShort]);
				}
				else
				{
					icon.SetActive(true);
					holidayBankIcon.gameObject.SetActive(false);
					// The key is checked against the map for the current device type. A missing id
					// is logged, and the icon keeps whatever sprite it already had.
					if ((Utilities.isDevicePhone() && bankIcons_phone.ContainsKey(bankCard.productIDShort)) || 
						(!Utilities.isDevicePhone() && bankIcons.ContainsKey(bankCard.productIDShort)))
					{
						icon.GetComponent<tk2dSprite>().SetSprite(Utilities.isDevicePhone()?bankIcons_phone[bankCard.productIDShort]:bankIcons[bankCard.productIDShort]);
					}
					else
					{
						Debug.LogError("NotEnoughMoneyCard: no icon for shortID:" + bankCard.productIDShort);
					}
					
				}
				icon.transform.parent = transform;

				// The amount shows the total minus the bonus, for example 50 and "+10" for a total
				// of 60. The bonus label is hidden when the bonus is 0 or less.
				Utilities.setText(lblMoney, bankCard.totalValue - bankCard.extraValue);
				Utilities.setText(lblBonus, "+" + bankCard.extraValue);
                lblBonus.gameObject.SetActive(bankCard.extraValue > 0);
                // The sale layout is used only when buyBtnSale is assigned. The stroke width is
                // the old price's text width times the label's x scale, divided by the sprite's
                // texel x, so it spans the old price.
                if (buyBtnSale != null && bankCard.isDiscount)
                {
                    buyBtn.SetActive(false);
                    buyBtnSale.SetActive(true);
                    lblSaleFullValue.text = bankCard.GetFormatedOldPrice();
				    lblSaleRealValue.text = bankCard.priceDisplayed;
                    saleStroke.dimensions = new Vector2(Utilities.TextSizeX(lblSaleFullValue, lblSaleFullValue.text) * lblSaleFullValue.scale.x / saleStroke.CurrentSprite.texelSize.x, saleStroke.dimensions.y);
               }

				// When localCardInfo is set, the card shows the "to bank" text and its button
				// closes all windows and shows the loading error instead of buying.
				if (!window.localCardInfo)
				{
					Utilities.setText(lblPrice, bankCard.priceDisplayed);
					onBtnPressed = () =>
				    {
				        window.BankPurchase(bankCard);
					};
				}
				else
				{
					Utilities.setText(lblPrice, Localize.Text("wnd_not_enough_to_bank"));
					onBtnPressed = () =>
					{
					    WindowsController.Instance.CloseAllWindows();
						GUIErrorPopup.ShowLoadingError();
					};
				}

				// The best and top markers and the holiday bonus plate apply only to non-holiday
				// currencies. The top marker appears when totalValue equals window.maxValue.
				if (bankCard.productType != CurrencyType.CURRENCY_HOLIDAY)
				{
					iconBest.gameObject.SetActive(bankCard.thebest);
					iconTop.gameObject.SetActive(bankCard.totalValue == window.maxValue);

	                bankSpecial.SetActive(bankCard.thebest || bankCard.totalValue == window.maxValue);

					bankHoliday.SetActive(HolidayEvent.isStarted && bankCard.holidayBonus > 0);
					Utilities.setText(bankHolidayBonus, bankCard.holidayBonus);
				}

	            // Bank action layout: the amount shows half the total beside the full total, so a
	            // total of 100 shows 50 and 100. The red line is the amount's text width divided
	            // by the texel x.
	            if (StoreKit.bankActionPresent && bankCard.productType != CurrencyType.CURRENCY_HOLIDAY)
	            {

                    bgTopSmall.SetActive(false);
                    bgTopBig.SetActive(true);
                    lblBonus.gameObject.SetActive(false);
                    bankAction.SetActive(true);
		            Utilities.setText(lblMoney, bankCard.totalValue/2);
		            Utilities.setText(lblBankActionValue, bankCard.totalValue);
		            bankActionSpecial.SetActive(bankCard.thebest || bankCard.totalValue == window.maxValue);

		            redLine.dimensions = new Vector2(Utilities.TextSizeX(lblMoney, lblMoney.text)/redLine.CurrentSprite.texelSize.x, redLine.dimensions.y);
				}

	            // Event mode hides the ruby and coin icons, the amount and the bonus, and shows
	            // the total in eventValue.
	            eventValueBG.SetActive(eventMode);
                if (eventMode)
                {
                    Utilities.setText(eventValue, bankCard.totalValue);
                    iconRuby.gameObject.SetActive(false);
                    iconCoin.gameObject.SetActive(false);
                    lblMoney.gameObject.SetActive(false);
	                lblBonus.gameObject.SetActive(false);
                }

                // Runs last, so it overrides the backgrounds chosen in the bank action block: the
                // big background is used for events or any bonus above 0.
                bgTopSmall.SetActive(!eventMode && bankCard.extraValue <= 0);
                bgTopBig.SetActive(eventMode || bankCard.extraValue > 0);

                break;

            //Колесо фортуны
            case States.Wheel:
				icon = icons[(int) IconNames.Wheel];
				icon.SetActive(true);

                Utilities.setText(lblDescr, Localize.Text("wnd_not_enough_im_lukky"));
                Utilities.setText(lblButtonDescr, Localize.Text("wnd_not_enough_wheel_of_fortune"));

                // Building placement is cancelled before the windows close and the wheel opens.
                onBtnPressed = () =>
                {
					ExitNewBuildMode();
                    WindowsController.Instance.CloseAllWindows();
                    GUIWndWOF.ShowWindow();
                };
                break;
            //Продать продукт из склада
            case States.Storage:
				icon = icons[(int) IconNames.Storage];
				icon.SetActive(true);
                Utilities.setText(lblDescr, Localize.Text("wnd_not_enough_sell_products"));
                Utilities.setText(lblButtonDescr, Localize.Text("wnd_not_enough_to_storage"));
                onBtnPressed = () =>
                {
                    // Closes only the not-enough-money window if it is open, then queues the
                    // storage window on its production tab.
                    var w = WindowsController.Instance.GetIfOpened(Prefabs.wndNotEnoughMoney);
                    if (w != null)
                        w.CloseSelf();

                    WindowsController.EnqueueWindow(Prefabs.WndBigStorage, GUIWndBigStorage.TabType.ProductionStorage, true);
                };
                break;
            case States.Collect:
				//Собрать налоги
				icon = icons[(int) IconNames.Collect];
				icon.SetActive(true);
				iconCoin.gameObject.SetActive(true);

				// A direct cast, so a param that is not a TileBuilding throws
				// InvalidCastException. The amount is the rent for the building's current
				// happiness.
				TileBuilding tb = (TileBuilding) param;
				Utilities.setText(lblMoney, Utilities.GetRentForHappiness(tb.Happiness, tb));
				Utilities.setText(lblButtonDescr, Localize.Text("wnd_not_enough_collect_rent"));

				onBtnPressed = () =>
				{
					WindowsController.Instance.CloseAllWindows();
					// The button closes the windows, moves the camera to the building's x and y,
					// and marks the building with an arrow.
					SceneControl.Instance.MoveCamToPosition(new Vector2(tb.Transform.position.x, tb.Transform.position.y), 0);
					Render.Instance.MakeArrowForTile(tb);
				};
				break;
				
            case States.SocialNet:
                //Ссылка на соцсеть, оплаты входа в соцсеть, список соцсетей, которые могут быть пропущены - FB, VK
                var providerStringParam = param as string;

                // Only "fb" selects the Facebook icon and provider. Any other string, or null,
                // selects VK.
                icon = icons[providerStringParam == "fb" ? (int) IconNames.FB : (int) IconNames.VK]; //по идее выбирается автоматом
                icon.SetActive(true);
                iconRuby.gameObject.SetActive(true);
                Utilities.setText(lblMoney, DataCore.Instance.GetRewardForSocialLogin());
                Utilities.setText(lblButtonDescr, Localize.Text("wnd_not_enough_login"));

                SocialProvider provider = providerStringParam == "fb"
                    ? (SocialProvider)Core.SocialManager.GetProvider<FacebookProvider>()
                    : Core.SocialManager.GetProvider<VkontakteProvider>();

                // The parent window closes after login whatever the result.
                onBtnPressed = () =>
                {
					Action<bool> completion = (success) =>
					{
						if (window != null)
							window.CloseSelf();
					};
					SocialRelationService.Login(provider, completion);
                };
                break;
            case States.SocialFriends:
                // Shows both the friends icon and the FB icon, and leaves the icon field
                // unchanged.
                icons[(int) IconNames.SocialFriends].SetActive(true);
                icons[(int) IconNames.FB].SetActive(true);
                iconRuby.gameObject.SetActive(true);

                Utilities.setText(lblMoney, DataCore.Instance.GetRewardForSocialPost(SocialRewardType.FriendInvite).amount);
                Utilities.setText(lblButtonDescr, Localize.Text("wnd_not_enough_invite"));
                onBtnPressed += window.inviteFriends;
                break;
            //продать продукт холидей
            case States.SellHolidayProduct:
                icon = icons[(int) IconNames.HolidayProduct];
                icon.SetActive(true);
	            
	            List<Technology> holidayProducts = param as List<Technology>;
	            Technology tech;
				// The randomly picked technology sets the icon sprite and is also the one the
				// button acts on.
				if (holidayProducts.TryGetRandomElement(out tech))
					Render.SwitchSprite(icon.GetComponent<tk2dBaseSprite>(), tech.data.image);

                Utilities.setText(lblDescr, Localize.Text("wnd_not_enough_produce_holiday_products"));
                Utilities.setText(lblButtonDescr, Localize.Text("wnd_not_enough_produce"));
                onBtnPressed = () =>
                {
                    ExitNewBuildMode();
                    WindowsController.Instance.CloseAllWindows();
	                // If the player's level is below the technology's level, the technology window
	                // opens instead of marking a building.
	                if (DataCore.Instance.level < tech.data.level)
	                {
		                GUIWndAchievements.ShowTechnologieWindow(tech.data.name);
		                return;
	                }

	                // Marks the first building whose productions list contains the technology's
	                // product id, then stops.
	                foreach (var building in DataCore.Instance.buildData)
	                {
		                string s = tech.data.GetProductIdUsedByTech();
		                if (building.Value.Productions.Contains(s))
		                {
							Utilities.findAndMarkTileWithId(building.Key, ProductData.ObjectByName(s));
			                break;
		                }
	                }
                };
                break;
            case States.AskFriends:
                icon = icons[(int) IconNames.AskFriends];
				icon.SetActive(true);
	            
                Utilities.setText(lblDescr, Localize.Text("wnd_not_enough_ask_friends"));
                Utilities.setText(lblButtonDescr, Localize.Text("wnd_not_enough_btn_ask_friends"));
				onBtnPressed += this.ShowFiendsList;
                break;
        }
    }

    /// <summary>
    /// Cancels placement, closes all windows and queues the friends window on its FriendsList tab.
    /// </summary>
    void ShowFiendsList()
    {
	    ExitNewBuildMode();
        WindowsController.Instance.CloseAllWindows();
        WindowsController.EnqueueWindow(Prefabs.wndSocialFriends, GUIWndSocialFriends.Tab.FriendsList, false);
    }

    //по нажатию на кнопку действия. вызывается onBtnPressed
    void BtnPressed()
    {
        // Runs whatever SetState stored for the current state.
        onBtnPressed.Fire();
    }

    void ExitNewBuildMode()
    {
	    // Acts only when the active game state is GameStateNewBuild and the placement popup
	    // exists.
	    var newBuildState = GameState.active as GameStateNewBuild;
	    if (newBuildState != null && GUIPopupPlaceBuilding.Instance != null)
		    GUIPopupPlaceBuilding.Instance.cancelCall();
	}
}
