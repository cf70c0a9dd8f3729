/*
 * Runs a daily-reward promo as an in-game timed action. StartAction fetches the day's info through
 * DolphinActionInfoGetter.logic, stores it in mInfo and registers the action with Actions, while
 * RefreshAction reuses a running instance. infoIsValid records whether the last fetch succeeded
 * and copies it onto the icon's online flag, which decides whether pressing the icon opens the
 * state window or shows a loading error. GetPrize posts the claim to the back end, grants the
 * rewards locally only when the reply confirms receipt, stops the action, and then may restart it
 * or start the purchase offer. Store and Restore persist mInfo under an "info" child.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelnoMex;
using ALNOMEX;

public sealed class ActionDolphin : AqAction
{
    /// <summary>
    /// Day data from the server or from Restore; the property getters read it with no null check,
    /// so UpdateInfo or Restore must have run first.
    /// </summary>
    private IDolphinActionInfo mInfo;
    private bool mInfoIsValid;

    public int productionProtect {
        get { return mInfo.productionProtect; }
        set { mInfo.productionProtect = value; }
    }
    public bool productionProtectPresent {
        get { return mInfo.productionProtectPresent; }
    }
    public int actionTypeIndex {
        get { return mInfo.actionTypeIndex; }
    }

    public override SelnoMex.ActionType id
    {
        get { return SelnoMex.ActionType.ActionDolphin; }
    }

    public override bool stopByTimer
    {
        get { return false;  }
    }

    public override string iconPrefabName
    {
        get { return "GUIDolphinsIcon"; }
    }

    public int daysLeft {
        get { return mInfo.daysLeft; }
    }
    public int day {
        get { return mInfo.day; }
    }
    public int friendsHelp {
        get { return mInfo.friendsHelp; }
    }
    
    public int prizeCoins {
        get { return mInfo.coins; }
    }
    public int prizeRubies {
        get { return mInfo.rubies;}
    }
    public List<RewardItem> prizeItems {
        get { return mInfo.chestInventory; }
    }

    private GUIActionDolphinIcon icon {
        get { return (GUIActionDolphinIcon)actionIcon; }
    }

    /// <summary>
    /// Setting this also pushes the value to the icon when one exists. UpdateDailyInfo sets it
    /// before its success callback, so UpdateInfo sees the fresh value when it decides whether to
    /// refresh or close the open window.
    /// </summary>
    public bool infoIsValid {
        get {
            return mInfoIsValid;
        }
        set {
            mInfoIsValid = value;
            if (icon != null) 
                icon.online = value;
        }
    }
    public void TotalStopAction() {
        mInfo.day = mInfo.totalDays;
    }

    /// <summary>
    /// The new instance is handed to Actions only after the fetch succeeds; on failure or with no
    /// network it is never registered.
    /// </summary>
    public static void StartAction() {
        var action = new ActionDolphin();
        action.UpdateDailyInfo(x => {
            action.SetInfoAndStart(x);
        });
    }

    // refresh action info if exists
    public static void RefreshAction() {
        var action = (ActionDolphin)Actions.GetActionById(SelnoMex.ActionType.ActionDolphin);
        if (action != null) {
            action.UpdateDailyInfo(x => {
                action.UpdateInfo(x);
            });
        } else {
            // With no running action a refresh falls back to a fresh start, so it can also create
            // the action.
            StartAction();
        }
    }

    /// <summary>
    /// onSuccess runs only on a successful fetch; a failed fetch or no network only clears
    /// infoIsValid, which takes the icon offline.
    /// </summary>
    public void UpdateDailyInfo(Action<ActionDolphinInfo> onSuccess) {
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            DolphinActionInfoGetter.logic.GetDayInfo(x => {
                    infoIsValid = true;
                    onSuccess(x);
                },
                () => {
                    infoIsValid = false;
                });
        } else {
            infoIsValid = false;
        }
    }

    /// <summary>
    /// Does nothing until the scene has finished loading and the main UI exists; after that an
    /// "active" subscription refreshes or starts the action, and any other status stops it.
    /// </summary>
    public static void ProfileReceived(UserProfile profile) {
        if (SceneControl.Instance != null && 
            SceneControl.Instance.loadingComplete &&  
            SceneControl.Instance.mainUIController != null) {
            if (profile.promoSubscription == "active") {
                RefreshAction();
            } else {
                Actions.StopById(ActionType.ActionDolphin);
            }
        }
    }

    private void SetInfoAndStart(IDolphinActionInfo info) {
		UpdateInfo(info);
		// UpdateInfo has already set timeLeft; this line also sets timeTotal from the same server
		// value.
		timeLeft = timeTotal = info.timeRemain;
		if (Actions.instance != null)
            Actions.instance.StartAction(this);
    }

    /// <summary>
    /// Keeps the icon visible and marks it ready when the timer has already run out; a state window
    /// that is already open is rebound to this instance.
    /// </summary>
    public override void Init() {
        base.Init();
        SceneControl.Instance.mainUIController.actionsIcons.SetIconAlwaysShown(actionIcon.gameObject, true);
        ((GUIActionDolphinIcon)actionIcon).ready = timeLeft <= 0f;
        
        if (WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndActionDolphinState)) {
            var wnd = WindowsController.Instance.GetIfOpened(Prefabs.WndActionDolphinState) as GUIWndDolphinActionState;
            if (wnd != null)
                wnd.SetData(this);
        }
    }
	public override void Update() {
		base.Update();
        if (timeLeft <= 0f) {
            if (actionIcon != null && icon.ready != (timeLeft <= 0f))
                icon.ready = timeLeft <= 0f;
        }
    }

    /// <summary>
    /// Replaces mInfo and resets timeLeft but leaves timeTotal as it is; an open state window is
    /// refreshed with the new data, or closed if infoIsValid is false.
    /// </summary>
    private void UpdateInfo(IDolphinActionInfo info) {
        mInfo = info;
        timeLeft = info.timeRemain;
        
        // Updating data in widget
        if (WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndActionDolphinState)) {
            GUIWndDolphinActionState wnd = (GUIWndDolphinActionState)WindowsController.Instance.GetIfOpened(Prefabs.WndActionDolphinState);
            if (wnd != null) {
                if (infoIsValid) {
                    wnd.SetData(this);
                } else {
                    wnd.CloseSelf();
                }
            }
        }
    }

    public override void OnIconPress() {
        if (icon.online) {
            if (!WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndActionDolphinState)) {
                WindowsController.EnqueueWindow(Prefabs.WndActionDolphinState, this, false);
            }
        }
        else {
            GUIErrorPopup.ShowLoadingError();
        }
    }

    /// Get prize quest
    public void GetPrize(Action onComplete = null, Action onFailed = null) {
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            var items = new List<object> {
                new RewardItem (QItemType.Coins, mInfo.coins).ToAnalytics(),
                new RewardItem (QItemType.Rubies, mInfo.rubies).ToAnalytics()
            };
            if (mInfo.chestInventory.Count > 0) {
                foreach (var rewardItem in mInfo.chestInventory) {
                    items.Add(rewardItem);
                }
            }

            BackEndRequest.CallWithSession(
                "promos.subscription.receiveDaily", 
                new { day = mInfo.day, items = items },
                (x) => {
                    // Rewards are granted only when the reply's is_received equals "true",
                    // compared case-insensitively; the action is then stopped before onComplete
                    // runs.
                    if (x.Contains("is_received") && x.GetString("is_received").ToLower() == "true") {
                        ChargeUser();
                        SelnoMex.Actions.StopById(SelnoMex.ActionType.ActionDolphin);
                        if (onComplete != null)
                            onComplete();
                    } else if (onFailed != null) {
                        onFailed();
                        return;
                    }
                    // A reply still in progress starts a new dolphin action for the next day,
                    // while a "can_buy" promo status starts the purchase proposal instead.
                    if (x.Contains("is_progress") && x.GetString("is_progress").ToLower() == "true") {
                        StartAction();
                    } else if (x.Contains("promo_status") && x.GetString("promo_status").ToLower() == "can_buy") {
                        ActionDolphinPropose.StartAction(DolphinActionInfoGetter.logic, true);
                    }
                },
                (err) => {
                    if (onFailed != null)
                        onFailed();
                });
        } else {
            // Offline: the action is marked invalid, which takes the icon offline, and the error
            // popup is shown before onFailed runs.
            infoIsValid = false;
            GUIErrorPopup.ShowLoadingError();
            if (onFailed != null)
                onFailed();
        }
    }

    /// <summary>
    /// Grants the stored rewards: coins and rubies by amount, and each chest item by name into the
    /// collection storage, then records the daily claim in analytics.
    /// </summary>
    private void ChargeUser () {
        DataCore.AddCoins(mInfo.coins);
        DataCore.AddRubies(mInfo.rubies);
        if (mInfo.chestInventory.Count > 0) {
            foreach (var rewardItem in mInfo.chestInventory) {
                DataCore.AddCollectionItemToCollectionStorage(rewardItem.name);               
            }
        }
        Analytics.ActionDolphinTrackDaily();
    }

    /// Serializing
	public override void Store(IInfoStorage storage) {
		base.Store(storage);
        mInfo.Store(storage.CreateChild("info"));
    }
    
    public override void Restore(IInfoStorage storage) {
		base.Restore(storage);
        // Restore always builds a fresh ActionDolphinInfo, whatever type mInfo held before;
        // infoIsValid is not changed here.
        mInfo = new ActionDolphinInfo();
		mInfo.Restore(storage.GetChild("info"));
    }
}
