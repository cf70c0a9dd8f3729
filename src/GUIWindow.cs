using UnityEngine; 
using System; 
using System.Collections.Generic; 
 
/// <summary> 
/// Базовый класс окна интерфейса пользователя. 
/// Метод Close() закрывает окно не моментально, а применяя эффект закрытия или затухание, если они заданы. 
/// </summary> 
public class GUIWindow : MonoBehaviour { 
    #region Serialize properties 
    [HideInInspector] 
    public Prefabs prefabID; 
    [HideInInspector]
    public object internalContext;
    [HideInInspector]
    public DataCore.Mode savedGameMode;
    [HideInInspector]
    public bool closingProhibited;

    /// <summary>
    /// Additional flags set by derived window instance
    /// </summary>
    [Flags]public enum WindowFlags {
        None = 0,
        /// <summary>
        /// An attempt to instantiate window with the same prefab-id as has other opened window will destroy the old window
        /// </summary>
        SingleInstance = 1
    }

    public SpriteFadeInOut fader;
    public virtual string layer { get { return "GUI"; } }
    public virtual WindowFlags Flags { get { return WindowFlags.None; } }
    #endregion 

    public bool isEffectRunning { get; private set; }
    public ALNOMEX.CancelableBunch cbunch { get; private set; }

    #region Events

    /// <summary>
    /// Issues when window is completely opened (after opening animation/effect)
    /// </summary>
    public event Action<GUIWindow> OnOpened;
    /// <summary>
    /// Issues before window is opened
    /// </summary>
    public event Action<GUIWindow> OnBeforeWindowDisplayed;
    /// <summary>
    /// Issues when window begins closing proccess
    /// </summary>
    public event Action<GUIWindow> OnBeforeWindowClosed;
    /// <summary>
    /// Issues when window closing process is completely finished
    /// </summary>
    public event Action<GUIWindow> OnWindowClosed;
    /// <summary>
    /// Issues when window become the foreground one. It is if there is no currently opened child window 
    /// and this window is the next one in the opened window stack
    /// </summary>
    public event Action<GUIWindow> OnWindowActivated;
    /// <summary>
    /// Issues when window is overlayed by child window.
    /// </summary>
    public event Action<GUIWindow> OnWindowDeactivated;
    /// <summary>
    /// Mouse scroll whell event. Issues while a child window for this window doesn't exist.
    /// </summary>
    public event Action<float> OnMouseWheel;

    /// <summary>
    /// Open effent plugin object.
    /// NOTE: Must invoke the completion callback when opening process is completed.
    /// </summary>
    public IOpenEffect openEffect { get { return _openEffect; } set { _openEffect = value; } }
    /// <summary>
    /// Close effect plugin object for the window.
    /// NOTE: Must invoke the completion callback when closing process is completed.
    /// </summary>
    public ICloseEffect closeEffect { get { return _closeEffect; } set { _closeEffect = value; } }

    private void RaiseEvent_OnBeforeWindowDisplayed() {
        if (OnBeforeWindowDisplayed != null) OnBeforeWindowDisplayed(this); 
    } 

    private void RaiseEvent_OnBeforeWindowClosed() {
        if (OnBeforeWindowClosed != null) OnBeforeWindowClosed(this); 
    } 

    private void RaiseEvent_OnWindowClosed() { 
        if (OnWindowClosed != null) OnWindowClosed(this); 
    } 

    private void RaiseEvent_OnWindowActivated() { 
        if (OnWindowActivated != null) OnWindowActivated(this); 
    } 

    private void RaiseEvent_OnWindowDeactivated() { 
        if (OnWindowDeactivated != null) OnWindowDeactivated(this); 
    } 
    #endregion 

    #region Window waiting
    /// <summary>
    /// Counts outstanding close effects and fades; when it drops to 0 the window finishes closing
    /// through Exit.
    /// </summary>
    private int mWaitObjectsCounter;

    public int WaitObjectsCounter 
    { 
        get{return mWaitObjectsCounter;} 
        // Any assignment that sets it to 0 triggers Exit, including a decrement arriving from an
        // effect callback.
        set{mWaitObjectsCounter = value; 
            if (value == 0){Exit();}
        } 
    } 
    #endregion

    public List<AlignObjects> objectsToAlign;
	protected DataCore dataCore;

    #region Automatic localization
    private const string AUTO_LOCALIZE_PREFIX = "loc_";
    public bool autoLocalizeWindow;
    #endregion

    public MoneyPanel coinsPanel;
    public MoneyPanel rubiesPanel;
	public bool AlwaysCreateWindow = true;
    public MoneyPanel holidayMoneyPanel;

    /// <summary>
    /// The bunch is created in Awake so derived classes and CloseSelf can cancel pending operations
    /// for the whole life of the window.
    /// </summary>
    protected virtual void Awake() {
        cbunch = gameObject.AddComponent<ALNOMEX.CancelableBehaviour>().bunch;
        if (DataCore.isDataCoreCreated()) {
            dataCore = DataCore.Instance;
            savedGameMode = dataCore.currentMode;
        }
        UpdateLocalization();

        if(holidayMoneyPanel != null)
        {
            holidayMoneyPanel.gameObject.SetActive(HolidayEvent.isStarted);
            holidayMoneyPanel.holidayPanelPlusMarker.SetActive(HolidayEvent.canBuyCurrency);
        }
    }

    protected virtual void Start() {
        if (!fader) { 
            fader = gameObject.GetComponent<SpriteFadeInOut>(); 
        } 
        RaiseEvent_OnBeforeWindowDisplayed(); 
        // The show event is delayed by 0.5 s; the delayed call runs even if the window is
        // destroyed before then.
        Timer.Delay(0.5f, () => GoogleAnalytics.FireEvent("Окно", GetType().Name, "показ", 0));

        // Timing starts only after the open effect finishes. When there is no effect and no
        // OnOpened subscriber, timing never starts and mStopAnalyticsTiming stays null.
        if(openEffect != null) {
            isEffectRunning = true;
            openEffect.Run(() => {
                isEffectRunning = false;
                if(OnOpened != null) OnOpened(this);
                mStopAnalyticsTiming = GoogleAnalytics.StartLogTiming("Окно", GetType().Name, "label");
            });
        }else if(OnOpened != null) {
            OnOpened(this);
            mStopAnalyticsTiming = GoogleAnalytics.StartLogTiming("Окно", GetType().Name, "label");
        }

        if(coinsPanel != null) {
            // This needs dataCore, which is set only when DataCore existed during Awake.
            Utilities.setText(coinsPanel.label.gameObject.GetComponent<tk2dTextMesh>(), dataCore.coins); 
        }

        if (rubiesPanel != null) {
            Utilities.setText(rubiesPanel.label.gameObject.GetComponent<tk2dTextMesh>(), dataCore.rubies);
        }

        if (holidayMoneyPanel != null)
        {
            Utilities.setText(holidayMoneyPanel.label.gameObject.GetComponent<tk2dTextMesh>(), dataCore.holidayMoney);
        }
    }

    public virtual bool IsCanCoveredBy(Prefabs prefab) {
        return true;
    }

    private Action<GUIWindow> onCloseHandler;
    /// <summary>
    /// Only the first handler is kept; calls made while a handler is pending are ignored entirely.
    /// </summary>
    public void Close(Action<GUIWindow> onComplete) {
        if(onCloseHandler != null) return;
        onCloseHandler = onComplete;
        Close();
    }

    public bool isClosing { get; private set; }

    public virtual void Close() { 
        // isClosing blocks close effects from starting twice; it is reset in Exit, so a window
        // that stays alive because AlwaysCreateWindow is false can be closed again.
        if(isClosing) return;
        isClosing = true;
        mStopAnalyticsTiming.Fire();
        Timer.Delay(0.5f, () => GoogleAnalytics.FireEvent("Окно", GetType().Name, "закрытие", 0));
        RaiseEvent_OnBeforeWindowClosed(); 
        if(closeEffect != null) {
            // The increment comes before Run, so an effect that completes synchronously still
            // drops the counter to 0 and exits.
            WaitObjectsCounter++;
            closeEffect.Run(() => {
                WaitObjectsCounter--;
            });
        } else if (fader) { 
            WaitObjectsCounter++; 
            // The fade needs an active object to animate, so a hidden window is shown again for
            // the fade-out.
            if (!gameObject.activeSelf) { 
                gameObject.SetActive(true); 
            } 
            fader.onFadeOut += new SpriteFadeInOut.fadeInOutEventHandler(FadeOutFinished); 
            fader.alpha = 1.0f; 
            fader.fadeOut(); 
        } else { 
            Exit(); 
        } 
    } 

    public virtual void Back() { 
        CloseSelf(); 
    } 

    /// <summary> 
    /// Сообщает, что окно стало активным 
    /// </summary> 
    public virtual void WindowIsActive() { 
        RaiseEvent_OnWindowActivated(); 
    } 

    /// <summary> 
    /// Сообщает, что окно перестало быть активным 
    /// </summary> 
    public virtual void WindowIsInactive() { 
        RaiseEvent_OnWindowDeactivated(); 
    } 

    /// <summary> 
    /// Triggers alignment of the aligned object groups
    /// </summary> 
    public void alignObjectGroups() { 
        for (int index = 0; index < objectsToAlign.Count; index++) { 
            if (objectsToAlign[index] != null) { 
                objectsToAlign[index].ForceAlign(); 
            } 
        } 
    } 

    public bool isClosingPended { get; private set; }

    /// <summary> 
    /// Закрывает окно через WindowsController, если он создан, иначе напрямую. 
    /// </summary> 
    public virtual void CloseSelf() {
        if(closingProhibited) {
            ALNOMEX.Log.Write("Info", "WINDOWS: GUIWINDOW: Close is prohibit!");
            return;
        }
        // Unity's overloaded equality makes this catch a component that has already been destroyed
        // but is still referenced.
        if(this != null){
            if(cbunch != null) cbunch.Cancel();
            // isClosingPended is reset in Exit, so CloseSelf works once per closing.
            if(!isClosingPended) {
                isClosingPended = true;
                // Going through the controller keeps its window stack in step; it is expected to
                // end in Close.
                if(WindowsController.isCreated) {
                    WindowsController.Instance.CloseSpecificWindow(gameObject);
                }else{
                    Close();
                }
            }
        }else{
            ALNOMEX.Log.Warning("WINDOWS: GUIWINDOW: this=NULL RET");
        }
    } 

    internal void IssueMouseWheel(float mouseScrollWheel) {
        if(OnMouseWheel != null) OnMouseWheel(mouseScrollWheel);
    }

    protected void UpdateLocalization() {
        if (autoLocalizeWindow) {
            AutoLocalizeWindow();
        }
    }

    private void FadeOutFinished() { 
        fader.onFadeOut -= new SpriteFadeInOut.fadeInOutEventHandler(FadeOutFinished); 
        WaitObjectsCounter--; 
    } 

    private void Exit() {
        // The one-shot handler runs before OnWindowClosed and before the object is destroyed or
        // hidden.
        if(onCloseHandler != null) {
            var handler = onCloseHandler;
            onCloseHandler = null;
            handler(this);
        }
        isClosing = false;
        isClosingPended = false;
        RaiseEvent_OnWindowClosed();
        // When AlwaysCreateWindow is false the window is only deactivated, so the same instance
        // can be reused.
        if(AlwaysCreateWindow) Destroy(gameObject);
        else gameObject.SetActive(false);
    }

    private Action mStopAnalyticsTiming;

    void ShowBank(string param)
    {
        SceneControl.Instance.ShowBank(param); 
    }

    #region Automatic localization
    /// <summary>
    /// Includes inactive children. A mesh named "loc_key" gets the text Localize.Text("key").
    /// </summary>
    private void AutoLocalizeWindow() {
        var comps = gameObject.GetComponentsInChildren<tk2dTextMesh>(true);
        foreach (tk2dTextMesh comp in comps) {
            if(comp.name.StartsWith(AUTO_LOCALIZE_PREFIX)) {
                Utilities.setText(comp, Localize.Text(comp.name.Substring(AUTO_LOCALIZE_PREFIX.Length)));
            }
        }
    }
    #endregion

    #region Issuing event -> method call
    private GUIWindow.IOpenEffect _openEffect;
    private GUIWindow.ICloseEffect _closeEffect;

    public interface IOpenEffect {
        void Run(Action onComplete);
    }

    public interface ICloseEffect {
        void Run(Action onComplete);
    }
    #endregion
}
