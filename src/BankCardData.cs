using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// One store offer parsed from server data. Local price fields fall back to a per-product static
/// cache.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{productIDShort} {totalValue} {productType}")]
public class BankCardData
{
    /// <summary>
    /// A price ratio must exceed this value, 20% above the current price, to show as a discount.
    /// </summary>
    public const float MIN_DISCOUNT_VALUE = 1.2f;

    #region cache

    /// <summary>
    /// Static caches keyed by productID, so cards rebuilt from data keep prices already fetched for
    /// the same product.
    /// </summary>
    private static readonly Dictionary<string, float> mPriceValueCache = new Dictionary<string, float>();
    private static readonly Dictionary<string, string> mPriceDisplayedCache = new Dictionary<string, string>();
    private static readonly Dictionary<string, string> mCurrencyCodeCache = new Dictionary<string, string>();
    private static readonly Dictionary<string, string> mCurrencySymbolCache = new Dictionary<string, string>();

    #endregion

    /// <summary>
    /// Throws if a required key is missing or holds the wrong boxed type; numeric values are
    /// expected as long.
    /// </summary>
    public BankCardData(IDictionary data, bool refreshedInfo = true)
    {
        productID = (string)data["id_full"];
        productIDShort = (string)data["id"];
        // An unknown type code leaves productType at its default value.
        CodeCurrency.TryGetValue((string)data["type"], out productType);
        totalValue = (int)((long)data["value"]);
        // With price test variant "b", coin cards grant ten times the value, but only when
        // refreshedInfo is true.
        if (productType == CurrencyType.CURRENCY_COINS && refreshedInfo && ABTester.GetValue("price").ToLower().Equals("b"))
        {
            totalValue *= 10;
        }
        priceDisplayed = data["price"].ToString();
        active = (long)data["active"] == 1L;
        thebest = (long)data["thebest"] == 1L;
        // Rounded price, for example "4.99" gives 5; priceReal keeps 4.99.
        price = Mathf.RoundToInt(Convert.ToSingle(data["price"]));
        priceReal = Convert.ToSingle(data["price"]);
        valueDiscount = (int)((long)data["value_base"]);
        // The base value is scaled the same way, so the discount shown stays consistent with
        // totalValue.
        if (productType == CurrencyType.CURRENCY_COINS && refreshedInfo && ABTester.GetValue("price").ToLower().Equals("b"))
        {
            valueDiscount *= 10;
        }
        priceBase = Convert.ToSingle(data["price_base"]);
        // "rubies" maps to 1; any other string maps to 0.
        typePay = (eTypePay)((string)data["type_pay"] == "rubies" ? 1 : 0);
        holidayBonus = data.Contains("holiday_bonus") ? (int)((long)data["holiday_bonus"]) : 0;
        productTitle = data.Contains("title") ? data["title"].ToString() : string.Empty;
        productTitleRU = data.Contains("title_ru") ? data["title_ru"].ToString() : string.Empty;
        productDescription = data.Contains("description") ? data["description"].ToString() : string.Empty;
        productDescriptionRU = data.Contains("description_ru") ? data["description_ru"].ToString() : string.Empty;
    }

    /// <summary>
    /// Compares the base price with the local price converted back. For example, base 10 and local
    /// 400 at rate 50 give 10 / 8 = 1.25, which counts as a discount.
    /// </summary>
    public bool isDiscount
    {
        get
        {
            float discountValue = 1.0f;
            // With no local price or rate, the ratio stays 1 and no discount is shown.
            if (priceValue > 0 && BankCardsInfo.currencyRate > 0)
                discountValue = priceBase / (priceValue / BankCardsInfo.currencyRate);
            return discountValue > MIN_DISCOUNT_VALUE;
        }
    }

    /// <summary>
    /// Base price derived from the local price; priceBase is returned when the rate is zero or
    /// less.
    /// </summary>
    public float getNewBasePrice
    {
        get
        {
            float result = priceBase;
            // Recalc discount after changeing currency rate
            if (BankCardsInfo.currencyRate > 0) result = priceValue / BankCardsInfo.currencyRate;
            return result;
        }
    }

    /// <summary>
    /// Old price in local currency, formatted like priceDisplayed. The symbol stays after the
    /// number when the display starts with a digit, and before it otherwise.
    /// </summary>
    public string GetFormatedOldPrice()
    {
        float oldPrice = priceBase * BankCardsInfo.currencyRate;
        // Strips digits, spaces and one decimal part, leaving the currency symbol text.
        string symbol = rgRemovePriceDigits.Replace(priceDisplayed, string.Empty);
        string str;
        if (rgIsDigitFirst.IsMatch(priceDisplayed))
        {
            str = oldPrice.ToString() + " " + symbol;
        }
        else
        {
            str = symbol + oldPrice.ToString();
        }

        return str;
    }

    #region cache properties

    private string cacheKey { get { return productID; } }

    /// <summary>
    /// Returns the field when it is already set. A default value type or a null or empty string
    /// falls back to the cache entry for productID.
    /// </summary>
    private T getFromCache<T>(T currentValue, IDictionary<string, T> cache)
    {
        if(Extension.IsNullOrEmpty(cacheKey)) return currentValue;
        if(currentValue is ValueType && !currentValue.Equals(default(T))) return currentValue;
        if(currentValue is string && !Extension.IsNullOrEmpty(currentValue as string)) return currentValue;

        T result;
        if(!Extension.IsNullOrEmpty(cacheKey) && cache.TryGetValue(cacheKey, out result)) {
            return result;
        }
        return currentValue;
    }

    /// <summary>
    /// Only non-default values are written, so clearing a field never erases the cached value.
    /// </summary>
    private T setupCache<T>(T value, IDictionary<string, T> cache)
    {
        if(!Extension.IsNullOrEmpty(cacheKey)) {
            if(value is string && !Extension.IsNullOrEmpty(value as string)) cache[cacheKey] = value;
            if(value is ValueType && !value.Equals(default(T))) cache[cacheKey] = value;
        }

        return value;
    }

    #endregion

    #region cached properties
    public float priceValue
    {
        // A price of zero counts as unset and reads the cached price.
        get { return getFromCache(mPriceValue, mPriceValueCache); }
        set { mPriceValue = setupCache(value, mPriceValueCache); }
    }

    public string currencySymbol
    {
        get { return getFromCache(mCurrencySymbol, mCurrencySymbolCache); }
        set { mCurrencySymbol = setupCache(value, mCurrencySymbolCache); }
    }

    public string priceDisplayed
    {
        get { return getFromCache(mPriceDisplayed, mPriceDisplayedCache); }
        set { mPriceDisplayed = setupCache(value, mPriceDisplayedCache); }
    }

    public string currencyCode
    {
        get { return getFromCache(mCurrencyCode, mCurrencyCodeCache); }
        set { mCurrencyCode = setupCache(value, mCurrencyCodeCache); }
    }
    #endregion

    #region fields
    public readonly CurrencyType productType;
    public readonly int productValue;

    public readonly string productID;
    public readonly string productIDShort;
    public readonly int totalValue;
    public readonly float price;
    public readonly float priceReal;
    public readonly bool active;
    public readonly bool thebest;
    public readonly int valueDiscount;
    public readonly float priceBase;
    public readonly eTypePay typePay;
    public readonly int holidayBonus;

    public int extraValue;

    private float mPriceValue;
    private string mCurrencySymbol;
    private string mPriceDisplayed;
    private string mCurrencyCode;

    public string productDescription { get; set; }
    public string productDescriptionRU { get; set; }
    public string productTitle { get; set; }
    public string productTitleRU { get; set; }
    #endregion

    [System.Diagnostics.Conditional("UNUSED")]
    private static void trace(string text)
    {
        ALNOMEX.Log.Write("BankCardData", text);
    }

    public static readonly Dictionary<CurrencyType, string> CurrencyCode = new Dictionary<CurrencyType, string> {
        {CurrencyType.NONE,                    "n"},
        {CurrencyType.CURRENCY_RUBIES,         "r"},
        {CurrencyType.CURRENCY_COINS,          "c"},
        {CurrencyType.CURRENCY_SPINS,          "s"},
        {CurrencyType.CURRENCY_PROTECT,        "p"},
        {CurrencyType.CURRENCY_TOOLS,          "t"},
        {CurrencyType.CURRENCY_TERRITORY,      "ter"},
        {CurrencyType.CURRENCY_STORAGE_CELLS,  "st"},
        {CurrencyType.CURRENCY_HOLIDAY,        "h"},
        {CurrencyType.CURRENCY_HOLIDAY_BUILDING, "hb"},
        {CurrencyType.CURRENCY_DOLPHIN_ACTION, "sb"},
        {CurrencyType.CURRENCY_EVENT_PACK, "ep"},
        {CurrencyType.CURRENCY_PROMO_PACK, "pp"},
    };
    private static readonly Dictionary<string, CurrencyType> CodeCurrency = CurrencyCode.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

    public static string GetCurrencyName(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.CURRENCY_COINS:
                return "coins";
            case CurrencyType.CURRENCY_RUBIES:
                return "rubies";
            case CurrencyType.CURRENCY_SPINS:
                return "wheel_spins";
            case CurrencyType.CURRENCY_HOLIDAY:
                return "holiday_money";
            case CurrencyType.CURRENCY_GEM:
                return "gem";
            default:
                return string.Empty;
        }
    }

    public static CurrencyType GetCurrencyFromName(string name)
    {
        switch (name)
        {
            case "coins":
                return CurrencyType.CURRENCY_COINS;
            case "rubies":
                return CurrencyType.CURRENCY_RUBIES;
            case "wheel_spins":
                return CurrencyType.CURRENCY_SPINS;
            case "holiday_money":
                return CurrencyType.CURRENCY_HOLIDAY;
            default:
                return CurrencyType.NONE;
        }
    }

    private static Regex rgIsDigitFirst = new Regex(@"^[\d]+");
    private static Regex rgRemovePriceDigits = new Regex(@"[0-9 ]+([.,][0-9])?");

    /// <summary>
    /// Grants the purchased content for productType, adds any holiday bonus, then reports revenue.
    /// </summary>
    public void ProvideContent()
    {
        DataCore.isPayer = true;
        AudioManager.PlaySound(AudioManager.SoundID.COINS_BUY);

        WindowsController.ShowLoading(false);

        // Captured before content is granted, so the success window reflects the state at purchase
        // time.
        GUIWndBankBuySuccess.BoughtWhenActionActive = StoreKit.bankActionPresent;
        GUIWndBankBuySuccess.paysCount = StoreKit.bankPaysCount;

        switch (productType)
        {
            case CurrencyType.CURRENCY_DOLPHIN_ACTION:
                SelnoMex.Actions.StopById(SelnoMex.ActionType.ActionDolphinPropose);
                UserProfile.Request();
                Analytics.ActionDolphinStart(productIDShort);
                break;
            case CurrencyType.CURRENCY_COINS:
                WindowsController.EnqueueWindow(Prefabs.WndBankBuySuccess, new Price(MoneyType.COINS, totalValue));
                DataCore.AddCoins(totalValue);
                break;
            case CurrencyType.CURRENCY_RUBIES:
                DataCore.AddRubies(totalValue, true);
                DataCore.MarkPlayerAsPayer();
                WindowsController.EnqueueWindow(Prefabs.WndBankBuySuccess, new Price(MoneyType.RUBIES, totalValue));
                break;
            case CurrencyType.CURRENCY_HOLIDAY:
                WindowsController.EnqueueWindow(Prefabs.WndBankBuySuccess, new Price(MoneyType.HOLIDAY, totalValue));
                DataCore.AddHolidayMoney(totalValue);
                break;
            case CurrencyType.CURRENCY_HOLIDAY_BUILDING:
                // Only the two known pack ids map to building indexes; any other id logs a warning
                // and grants nothing.
                int holidayBuildIndex = -1;
                switch (productIDShort)
                {
                    case "holidaybuilding1":
                        holidayBuildIndex = 0;
                        break;
                    case "holidaybuilding2":
                        holidayBuildIndex = 1;
                        break;
                }
                if (holidayBuildIndex == -1)
                {
                    ALNOMEX.Log.Warning("BankCardData: ProvideContent(): Incorrect card");
                    // Returns before the holiday bonus and tracking, so nothing is reported for an
                    // unmatched card.
                    return;
                }
                DataCore.Instance.ProvideHolidayBuilding(holidayBuildIndex);
                break;
            case CurrencyType.CURRENCY_SPINS:
                var wofWindow = WindowsController.Instance.GetIfOpened(Prefabs.wndWOF) as GUIWndWOF;
                if (wofWindow != null)
                    if (wofWindow.bankPanel != null)
                        wofWindow.bankPanel.OnPurchaseSuccess();
                var wofADWindow = WindowsController.Instance.GetIfOpened(Prefabs.WndActionSpin) as GUIWndActionSpin;
                if (wofADWindow != null)
                {
                    wofADWindow.closingProhibited = false;
                    wofADWindow.CloseSelf();
                }
                // Only this promo spin pack sends its own analytics event.
                if (productIDShort == "25wofspinspromo")
                    Analytics.ActionSpinsSuccess();
                break;
            case CurrencyType.CURRENCY_PROTECT:
                DataCore.Instance.promos.protect.Provide();
                break;
            case CurrencyType.CURRENCY_STORAGE_CELLS:
                DataCore.Instance.promos.storage.Provide();
                break;
            case CurrencyType.CURRENCY_TOOLS:
                DataCore.Instance.promos.tools.Provide();
                break;
            case CurrencyType.CURRENCY_TERRITORY:
                DataCore.Instance.promos.territory.Provide();
                break;
            case CurrencyType.CURRENCY_EVENT_PACK:
                // Black Friday packs come from the event's stored pack; others are found by
                // matching the pack's bank card value to productID.
                if (productID.Contains("blackfridaypack"))
                {
                    var pack = BlackFridayEvent.packBackup;

                    if (pack != null)
                    {
                        var apw = WindowsController.Instance.GetIfOpened(Prefabs.GUIWndPromosRoundabout) as GUIWndPromosRoundabout;
                        if (apw != null) apw.CloseRoundabout();

                        var eventName = DataCore.Instance.miniEvent != null && DataCore.Instance.miniEvent.data != null
                            ? DataCore.Instance.miniEvent.data.name
                            : "Cant get event name";

                        Analytics.BlackFridayPromoBought(eventName, BlackFridayEvent.packBackupName, pack.ToJsonBonusObject());
                        GUIWndPackReceive.ProvideAndShow(pack.items);
                    }
                    else
                    {
                        LogMonitor.ReportError(string.Format("[BankCardsInfo] Cannot provide content of card {0} - BlackFridayEvent pack not found", productID), true);
                    }
                }
                else
                {
                    var miniEvent = DataCore.Instance.miniEvent;
                    // Throws if miniEvent itself is null; only missing data yields a null pack.
                    var pack = miniEvent.data != null ? miniEvent.data.packs.Values.FirstOrDefault(p => p.price is ConsumableBankCard && ((ConsumableBankCard)p.price).value == productID) : null;
                    if (pack != null)
                        GUIWndPackReceive.ProvideAndShow(pack.items, miniEvent);
                    else
                    {
                        LogMonitor.ReportError(string.Format("[BankCardsInfo] Cannot provide content of card {0} - MiniEventData pack not found", productID), true);
                    }
                }
                break;
            case CurrencyType.CURRENCY_PROMO_PACK:
                var promoActions = DataCore.Instance.autoPromoActions;
                var packInfo = promoActions.pack;
                var curentPromoName = promoActions.promoName;
                // Falls back to the backup pack when the current one is missing or empty, creating
                // info if needed.
                if (packInfo == null || packInfo.items.IsNullOrEmpty())
                {
                    if (promoActions.info == null) promoActions.info = new AutoPromoInfo();
                    packInfo = promoActions.info.pack = promoActions.packBackup;
                }
                if (packInfo != null && !packInfo.items.IsNullOrEmpty())
                {
                    promoActions.ProvideAndShow();
                    // The promo name is read before clearing, so the delayed discount request
                    // below still has it.
                    promoActions.ClearPromoInfo();

                    if (productIDShort == "promopacksmall" && !curentPromoName.IsNullOrEmpty())
                    {
                        // After 5 seconds, requests the discounted follow-up promo for the small
                        // pack.
                        Timer.Delay(SceneControl.Instance, 5, () => AutoPromoActions.GetPromoWithDiscount(curentPromoName));
                    }
                }
                else
                {
                    LogMonitor.ReportError(string.Format("[BankCardsInfo] Cannot provide content of card {0} - AutoPromoActions pack not found", productID), true);
                }
                break;
            case CurrencyType.NONE:
                ALNOMEX.Log.Warning("BankCardData: ProvideContent(): Unknown card type");
                // Unknown cards return early, with no holiday bonus and no tracking.
                return;
        }

        // The bonus is granted only while the holiday event runs, on top of any content type.
        if (HolidayEvent.isStarted && holidayBonus > 0)
            DataCore.AddHolidayMoney(holidayBonus, null, false);

        // Revenue is tracked only when a local price and currency code are known; otherwise it is
        // logged as an error.
        if (priceValue > 0 && !Extension.IsNullOrEmpty(currencyCode))
        {
            Tracker.InAppPurchase(productID, 1, priceValue, currencyCode);
        }
        else
        {
            ALNOMEX.Log.Error("In app purchase not logged: {0} ${3} '{1}', '{2}'", productID, priceValue, currencyCode, priceReal);
        }
    }
}
