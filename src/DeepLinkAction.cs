/*
 * Turns a backend JSON description into a runnable deep-link action and activates promo codes with
 * the backend. FromJson picks a subclass by 'action_id': a message window, a window with an image,
 * a promo, or a bonus. Each subclass shows its content in Process and calls the given completion
 * when done. ActivateDeepLink sends a promo id to the backend, refreshes the user profile on
 * success, and turns known error codes into popups.
 */
using System;
using System.Linq;
using ALNOMEX;

public abstract class DeepLinkAction
{
    #region Properties

    public string id { get; private set; }

    #endregion

    #region Enlarge

    /// <summary>
    /// Implementations call onComplete once their content has been shown or dismissed.
    /// </summary>
    public abstract void Process(Action onComplete);

    #endregion

    #region Static Enlarge

    /// <summary>
    /// 'params' must hold at least one element, since its first element is read as the parameter
    /// object before the switch; the bonus case passes the whole array to the consumable factory
    /// instead, and an unknown 'action_id' logs a warning and returns null.
    /// </summary>
    public static DeepLinkAction FromJson(JsonObject json)
    {
        string action_id = json.GetString("action_id");
        JsonArray p = json.GetArray("params");
        JsonObject json_parameters = JsonObject.FromObject(p[0]);
        switch(action_id)
        {
            case DeepLinkActionWindow.ACTION_ID:
                return new DeepLinkActionWindow(json_parameters.GetString("text"), json_parameters.GetString("header"));
            case DeepLinkActionWindowWithImage.ACTION_ID:
                return new DeepLinkActionWindowWithImage(json_parameters.GetString("text"), json_parameters.GetString("header"), json_parameters.GetString("image"));
            case DeepLinkActionPromo.ACTION_ID:
                return new DeepLinkActionPromo(json_parameters.GetString("promo"), json_parameters.GetInt("duration"));
            case DeepLinkActionBonus.ACTION_ID:
                return new DeepLinkActionBonus(BaseConsumable.Factory.Create(p).ToArray());
        }
        Log.Warning($"Undefined DeepLinking action_id={action_id}");
        return null;
    }

    /// <summary>
    /// A null or empty promo id returns without calling onComplete; on success onComplete gets true
    /// before the profile request, and on failure false after the error is shown or logged.
    /// </summary>
    public static void ActivateDeepLink(string promo_id, Action<bool> onComplete = null)
    {
        if(string.IsNullOrEmpty(promo_id))
            return;
        BackEndRequest.Call("promos.deepLinking.get", new { promo_id = promo_id }, (scPromos) =>
        {
            onComplete.Fire(true);
            UserProfile.Request();
        }, (result) =>
        {
            if(!ShowPromoError(result.fatalError.Code, promo_id))
                ALNOMEX.Log.Error("SceneControl.OnDeepLink promos.deepLinking.get error message:" + result.fatalError.Message);
            onComplete.Fire(false);
        });
    }

    /// <summary>
    /// Returns true when one of the four known codes showed a popup; any other code is logged here,
    /// and false makes the caller log the backend message too.
    /// </summary>
    private static bool ShowPromoError(CommandCode errorCode, string promo_id)
    {
        switch(errorCode)
        {
            case CommandCode.CLN_NF:        //310
                GUIErrorPopup.Show("promo_error_not_found", GUIWndSupport.SupportType.TECHNICAL, null, GUIErrorPopup.DecorType.none);
                break;
            case CommandCode.CLN_AU:        //312
                GUIErrorPopup.Show("promo_error_expired", GUIWndSupport.SupportType.TECHNICAL, null, GUIErrorPopup.DecorType.none);
                break;
            case CommandCode.CUS_NMCF:      //324
                GUIErrorPopup.Show("promo_error_user_mismatch", GUIWndSupport.SupportType.TECHNICAL, null, GUIErrorPopup.DecorType.none);
                break;
            case CommandCode.CUS_NMCP:      //325
                GUIErrorPopup.Show("promo_error_already_activated", GUIWndSupport.SupportType.TECHNICAL, null, GUIErrorPopup.DecorType.none);
                break;
            default:
                Log.Error($"Unexpected promo error code: {errorCode} for promo_id={promo_id}");
                return false;
        }
        return true;
    }

    #endregion
}

public class DeepLinkActionWindow : DeepLinkAction
{
    public const string ACTION_ID = "simpleWindow";
    public string text { get; private set; }
    public string header { get; private set; }

    public DeepLinkActionWindow(string text, string header)
    {
        this.text = text;
        this.header = header;
    }

    public override void Process(Action onComplete)
    {
        // Completion fires when the OK window closes; the button result is ignored.
        GUIAdminMessage.ShowMessage(text, header, true, GUIAdminButtons.Ok, (_) => { onComplete.Fire(); });
    }
}

public class DeepLinkActionWindowWithImage : DeepLinkActionWindow
{
    public const string ACTION_ID = "windowWithImage";
    public string image { get; private set; }

    public DeepLinkActionWindowWithImage(string text, string header, string image)
        : base(text, header)
    {
        this.image = image;
    }

    public override void Process(Action onComplete)
    {
        // The completion goes straight to the news window.
        GUIAdminNews.ShowNews(text, header, image, onComplete);
    }
}

public class DeepLinkActionPromo : DeepLinkAction
{
    #region Data types

    /// <summary>
    /// Member names follow the 'promo' strings so TryParseEnum can map them; "1plus1" is matched by
    /// hand because an identifier cannot start with a digit.
    /// </summary>
    public enum Promos
    {
        Undefined,
        protect,
        tools,
        _1plus1,
        territory,
        decor,
        storage,
        subscription,
        spins,
        discountBusiness
    }

    #endregion

    public const string ACTION_ID = "promo";
    public string promo { get; private set; }
    public int duration { get; private set; }
    public Promos promoValue { get; private set; }

    public DeepLinkActionPromo(string promo, int duration)
    {
        this.promo = promo;
        this.duration = duration;
        if(promo == "1plus1")
        {
            promoValue = Promos._1plus1;
            return;
        }
        // Strings that match no member leave promoValue at its default, Undefined.
        Promos value;
        if(StringUtils.TryParseEnum(promo, out value))
        {
            promoValue = value;
        }
    }

    public override void Process(Action onComplete)
    {
        // Only storage and spins start a promo, both once bank card data is available; other
        // values are reported through LogMonitor.
        switch(promoValue)
        {
            case Promos.storage:                        
                WaitForBank(() => 
                {
                    // TryShowManually returning false logs an error; otherwise completion fires
                    // from its started callback.
                    if(!DataCore.Instance.promos.storage
                        .TryShowManually(() =>
                        {
                            Log.Write(nameof(DeepLinkActionPromo), "{0} promo Started", promoValue);
                            onComplete.Fire();
                        }))
                        Log.Error("[DeepLinkActionPromo] {0} promo start FAILED", promoValue);
                });
                break;
            case Promos.spins:
                WaitForBank(() => { GUIWndActionSpin.Show(onComplete); });
                break;
            case Promos.Undefined:
                LogMonitor.ReportError($"[DeepLinkActionPromo] promo='{promo}' not supported");
                break;
            default:
                LogMonitor.ReportError($"[DeepLinkActionPromo] promo='{promo}' not implemented");
                break;
        }
    }

    /// <summary>
    /// Runs the action at once when BankCardsInfo.Info is loaded, otherwise asks StoreKit to update
    /// card data first; a failed update is only logged.
    /// </summary>
    private void WaitForBank(Action onComplete)
    {
        if(BankCardsInfo.Info != null)
            onComplete.Invoke();
        else
            StoreKit.Instance.UpdateCardsData(onComplete, () => { Log.Error("[DeepLinkActionPromo] {0} promo not startd: UpdateCardsData FAILED", promoValue); });
    }
}
