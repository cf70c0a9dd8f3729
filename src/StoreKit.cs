/*
 * Static facade over BankCardsInfo.Info for store actions, bonuses and product cards, plus a
 * lazily created component that polls that info each frame. Status getters return neutral values
 * when no info is loaded, while getters and lookups that need real data throw instead. Update
 * tells the main UI about action and bonus changes only when their on/off state flips. Purchase
 * and UpdateCardsData pass their work to the store provider and the card info, wrapping the
 * callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class StoreKit : UnityEngine.MonoBehaviour
{
    private static StoreKit instance = null;
    private ALNOMEX.CancelableBunch cbunch;

    private void Awake()
    {
        cbunch = gameObject.AddComponent<ALNOMEX.CancelableBehaviour>().bunch;
    }

    public static bool bankActionPresent
    {
        get 
        { 
            if (BankCardsInfo.Info != null)
                return BankCardsInfo.Info.isActionActive;
            else
                return false;
        }
    }

    /// <summary>
    /// -1 means no card info is loaded, which is distinct from a real count of zero.
    /// </summary>
    public static int bankPaysCount
    {
        get
        {
            if (BankCardsInfo.Info != null)
                return BankCardsInfo.Info.PaysCount;
            else
                return -1;
        }
    }

	/// <summary>
	/// Throws InvalidOperationException when no info is loaded or the action has no duration. The
	/// int cast drops fractions, so 90.7 seconds gives 90.
	/// </summary>
	public static int bankActionTotalTimeSeconds
    {
        get 
        { 
            var value = BankCardsInfo.Info != null ? BankCardsInfo.Info.actionDuration : null;
			if (value == null)
				throw new System.InvalidOperationException();
			return (int)value.Value.TotalSeconds;
        }
    }
	
	public static System.DateTime bankActionStartTime
	{
        get 
        { 
            var value = BankCardsInfo.Info != null ? BankCardsInfo.Info.startOfAction : null;
			if (value == null)
				throw new System.InvalidOperationException();
			return value.Value;
        }
	}

    public static bool bankBonusPresent
    {
        get 
        { 
            if (BankCardsInfo.Info != null)
                return BankCardsInfo.Info.IsBonusExists;
            else
                return false;
        }
    }

    public static float bankBonusValue
    {
        get
        {
            if (BankCardsInfo.Info != null)
                return BankCardsInfo.Info.BonusValue;
            else
                return 0f;
        }
    }

    public static System.TimeSpan bankBonusDuration
    {
        get
        {
            if (BankCardsInfo.Info != null)
                return BankCardsInfo.Info.BonusDuration;
            else
                return System.TimeSpan.Zero;
        }
    }

    public static System.TimeSpan bankBonusRemaining
    {
        get
        {
            if (BankCardsInfo.Info != null)
                return BankCardsInfo.Info.BonusRemaining;
            else
                return System.TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Throws rather than returning an empty array when the info or its id array is missing.
    /// </summary>
    public static string[] productIdentifiers
    {
        get
        {
            var ids = BankCardsInfo.Info != null ? BankCardsInfo.Info.idsArrayReal : null;
			if (ids == null)
				throw new System.InvalidOperationException();
			return ids;
        }
    }

    public static bool ContainsProduct(string id)
    {
        if (BankCardsInfo.Info == null)
            throw new System.InvalidOperationException();
        return BankCardsInfo.Info.Contains(id);
    }

    public static BankCardData[] cards
    {
        get 
        { 
            var ids = BankCardsInfo.Info != null ? BankCardsInfo.Info.cardsArray : null;
            if (ids == null)
                throw new System.InvalidOperationException();
            return ids; 
        }
    }

    public static BankCardData GetProductCard(string id)
    {
        if (BankCardsInfo.Info == null)
            throw new System.InvalidOperationException();
        return BankCardsInfo.Info.GetById(id);
    }

    /// <summary>
    /// The first access creates a GameObject named StoreKit that carries this component, so Unity
    /// then runs its Awake and Update.
    /// </summary>
    public static StoreKit Instance
    {
        get
        {
            if (instance == null)
                instance = new GameObject("StoreKit").AddComponent<StoreKit>();
            return instance;
        }
    }

    /// <summary>
    /// Runs every frame. With no info loaded, the UI keeps the state it was last given.
    /// </summary>
    public void Update()
    {
        if (BankCardsInfo.Info != null)
        {
            StoreKit.SetActionStatus(BankCardsInfo.Info.isActionActive);
            StoreKit.SetBonusStatus(BankCardsInfo.Info.IsBonusExists, BankCardsInfo.Info.BonusValue);
        }
    }

    /// <summary>
    /// Both flags start false, so an action or bonus that is already inactive at startup triggers
    /// no hide call. Only a change of value reaches the UI.
    /// </summary>
    static bool mActionIsActive = false;
    static bool mBonusIsActive = false;

    private static void SetActionStatus(bool on)
    {
        if (mActionIsActive == on)
            return;

        mActionIsActive = on;

        SceneControl.Instance.mainUIController.ShowHideBankAction(mActionIsActive);
    }

    /// <summary>
    /// The value is passed only when the on/off state changes, so a new bonus value with the same
    /// state is not sent to the UI.
    /// </summary>
    private static void SetBonusStatus(bool on, float value)
    {
        if (mBonusIsActive == on)
            return;

        mBonusIsActive = on;

        SceneControl.Instance.mainUIController.ShowHideBankBonus(mBonusIsActive, value);
    }

    public void Purchase(string productId, System.Action successDelegate, System.Action failedDelegate)
    {
        // The wrappers log the outcome and skip a null callback, so either delegate may be null.
        System.Action dSuccess = () =>
        {
            ALNOMEX.Log.Trace("STOREKIT: PurchaseSuccess");
            if(successDelegate != null) successDelegate();
        };
        System.Action dFailed = () =>
        {
            ALNOMEX.Log.Trace("STOREKIT: PurchaseFailed");
            if (failedDelegate != null) failedDelegate();
        };
        
        StoreKitProvider.storeKit.Purchase(productId, dSuccess, dFailed);
    }

    public void UpdateCardsData(System.Action onSuccess = null, System.Action onFail = null)
    {
        // The info and error arguments are discarded; only success or failure is passed on.
        BankCardsInfo.UpdateCards(info => onSuccess.Fire(), error => onFail.Fire());
    }

    public static void ProvideContent(string productId, float priceValue, string currencyCode)
    {
        BankCardsInfo.ProvideContent(productId, priceValue, currencyCode);
    }

    public static void ProvideContent(string productId)
    {
        BankCardsInfo.ProvideContent(productId);
    }

    /// <summary>
    /// Throws KeyNotFoundException carrying the id when no info is loaded or no card matches.
    /// GetProductCard instead throws InvalidOperationException only for missing info and returns
    /// whatever GetById gives.
    /// </summary>
    public BankCardData GetCardByProductId(string productId)
    {
        BankCardData card = null;
        if (BankCardsInfo.Info != null)
            card = BankCardsInfo.Info.GetById(productId);

        if (card != null)
            return card;
        else
            throw new System.Collections.Generic.KeyNotFoundException(productId);
    }

    /// <summary>
    /// Works like GetCardByProductId, but matches through GetByIdShort.
    /// </summary>
    public BankCardData GetCardByProductIdShort(string productIdShort)
    {
        BankCardData card = null;
        if (BankCardsInfo.Info != null)
            card = BankCardsInfo.Info.GetByIdShort(productIdShort);

        if (card != null)
            return card;
        else
            throw new System.Collections.Generic.KeyNotFoundException(productIdShort);
    }
}
