/// <summary>
/// Modal error window on the messages layer, with an OK button, an optional support button and
/// decorations picked by currency type. Show reuses an error popup that is already active and
/// replaces its text, unless the text is the same. Otherwise it queues a new popup, and the init
/// handler fills it through ShowError. ShowError must run before any button is used, because it
/// stores the support choice that both button handlers read.
/// </summary>
public class GUIErrorPopup : GUIWindow
{
    public enum DecorType
    {
        none,
        coins,
        rubies,
        holiday
    }

    public tk2dTextMesh lblMessage;
    public UnityEngine.GameObject btnOk;
    public UnityEngine.GameObject btnSupport;
    public UnityEngine.GameObject commonDecor;
    public Decor[] decorByType;

    [System.Serializable]
    public class Decor
    {
        public DecorType type;
        public UnityEngine.GameObject decorObject;
    }

    private GUIWndSupport.SupportType _supportChoice;

    public override string layer
    {
        get
        {
            return "messages";
        }
    }

    protected override void Awake()
    {
        base.Awake();
        InitWebGLUrl();
    }

    private void InitWebGLUrl()
    {
    }

    public static void Show(string message, GUIWndSupport.SupportType supportChoice = GUIWndSupport.SupportType.TECHNICAL, System.Action onClose = null, DecorType type = DecorType.none)
    {
        var activeErrWnd = WindowsController.Instance.activeWindow as GUIErrorPopup;
        if (activeErrWnd != null)
        {
            // If the active popup already shows the same localized text, the call returns, so
            // repeated identical errors do not stack; in that case the new onClose is not
            // attached.
            if (activeErrWnd.lblMessage.text == Localize.Text(message)) return;
            activeErrWnd.ShowError(Localize.Text(message), supportChoice, false, type);
            // Each reuse adds another close handler, so every caller whose message reached this
            // popup is called once when it closes.
            if (onClose != null) activeErrWnd.OnWindowClosed += (a) => { onClose(); };
        }
        else
        {
            WindowsController.EnqueueWithInitHandler<GUIWindow>(Prefabs.GUIErrorPopup, (wnd)=>
            {
                ((GUIErrorPopup)wnd).ShowError(Localize.Text(message), supportChoice, false, type);
                if (onClose != null) wnd.OnWindowClosed += (a) => { onClose(); };
            }, true);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Change starting position according to window transition rules
        var windowEffect = gameObject.GetComponent<WindowTransitionEffect>();
        var startPosition = UnityEngine.Vector2.zero;

        if (windowEffect != null) startPosition = windowEffect.GetStartPosition();

        // Only x and y come from the transition effect, and z is kept. Without an effect the
        // window starts at the origin.
        transform.position = new UnityEngine.Vector3(startPosition.x, startPosition.y, transform.position.z);
    }

    public static void ShowLoadingError()
    {
        if (ALNOMEX.NetworkService.isServerMaintenance)
        {
            Show("server_maintenance_error");
        }
        else
        {
            Show("loading_error");
        }
    }

    public void ShowError(string err, GUIWndSupport.SupportType choice, bool forbidShadowClose = false, DecorType type = DecorType.none)
    {
        _supportChoice = choice;
        lblMessage.text = err;
        // Sizing maxChars to the message length keeps the text mesh from cutting off long
        // messages.
        lblMessage.maxChars = err.Length;
        lblMessage.Commit();
        closingProhibited = forbidShadowClose;

        // With no support option, the support button is hidden and OK is moved to x = 0.
        if (choice == GUIWndSupport.SupportType.NONE)
        {
            btnSupport.SetActive(false);
            btnOk.transform.localPosition = new UnityEngine.Vector3(0.0f, btnOk.transform.localPosition.y,
                                                                    btnOk.transform.localPosition.z);
        }

        commonDecor.SetActive(type != DecorType.none);

        foreach (Decor d in decorByType)
        {
            // Only entries whose type equals the requested type stay active.
            d.decorObject.SetActive(type == d.type);
        }
    }

    private void SupportButtonPress()
    {
        closingProhibited = false;
        CloseSelf();
        GUIWndSupport.ShowSupport(_supportChoice);
    }

    private void CancelWithCloseAllWindows()
    {
        // Without a support choice, OK only closes this popup. Otherwise it lifts the close lock
        // and closes every window.
        if (_supportChoice == GUIWndSupport.SupportType.NONE) {
            CloseSelf ();return;}
        closingProhibited = false;
        WindowsController.Instance.CloseAllWindows(false);
    }
}
