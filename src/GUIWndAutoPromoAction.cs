/*
 * Shows a discounted promo pack in one of two modes. It runs standalone from the auto-promo data
 * in DataCore, or embedded in a roundabout that calls SetData(roundabout, info). Show waits until
 * the promo asset bundle is loaded and the windows controller is free, then enqueues the prefab
 * with an optional bank card. Start and the public SetData both fill the labels, work out the
 * pre-discount price and hand the pack items out to the consumable displays, and Start does
 * nothing in roundabout mode. In standalone mode a coroutine counts the promo time down and closes
 * the window, while an instant promo can only be closed after a confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class GUIWndAutoPromoAction : GUIWindow
{
    public tk2dTextMesh lblPackName;
    public tk2dTextMesh lblPackDescription;
    /// <summary>
    /// Slots filled from the pack items: building displays take a group of buildings, and every
    /// other display takes the items whose type is exactly its consumableType.
    /// </summary>
    public BaseConsumableDisplay[] consumableDisplays;

    public tk2dTextMesh lblDiscount;
    public tk2dTextMesh lblOldPrice;
    public tk2dTextMesh lblNewPrice;
    public GameObject timeLeft;
    public tk2dTextMesh lblTimeLeft;
    public GameObject onlyNow;

    /// <summary>
    /// Set only by SetData(roundabout, info); while it is non-null, Start skips its setup, the
    /// close button defers to the roundabout, and Buy backs up the pack.
    /// </summary>
    [HideInInspector]
    public GUIWndPromosRoundabout roundabout = null;

    public tk2dTextMesh lblGatchaCoins;

    /// <summary>
    /// Pack and promo name are assigned only in roundabout mode, so Buy can copy them into the
    /// BlackFridayEvent backups.
    /// </summary>
    private MiniEventData.Pack pack;
    private string promoName = string.Empty;

    /// <summary>
    /// The card whose productID is purchased. If nothing assigned it earlier, it is derived from
    /// the pack price, which must then be a ConsumableBankCard for GetCard to be reachable.
    /// </summary>
    private BankCardData bankCard;

    /// <summary>
    /// Assigned only by a standalone window in Start and cleared in Close.
    /// </summary>
    public static GUIWndAutoPromoAction instance { get; private set; }


    public static void Show(BankCardData bankCard = null, bool openEffect = false)
    {
        // Retry callback that reruns Show with the same arguments once the bundle reports it has
        // loaded.
        var onBundleLoadAction = new Action(() => GUIWndAutoPromoAction.Show(bankCard, openEffect));
        var assetName = "GUIWndAutoPromo" + (Utilities.isDevicePhone() ? "_phone" : string.Empty);

        // Clears any loading indicator before one of the branches below decides whether to show
        // one again.
        WindowsController.ShowLoading (false);
        if (DataCore.Instance.autoPromoActions.assetBundle == null) {
                // The callback passed to ShowLoading unsubscribes the retry before showing the
                // error, so a later bundle load cannot open the window after the error.
                WindowsController.ShowLoading (true, () => {
                    WindowsController.ShowLoading (false);
                    DataCore.Instance.autoPromoActions.onBundleLoaded -= onBundleLoadAction;
                    GUIErrorPopup.ShowLoadingError ();
                });
                // Subscribing the retry and returning means this call shows nothing; the window
                // opens only from onBundleLoaded.
                DataCore.Instance.autoPromoActions.onBundleLoaded += onBundleLoadAction;
                return;
        }
        // A loaded bundle without the device-specific asset is an error with no retry.
        if (!DataCore.Instance.autoPromoActions.assetBundle.Contains(assetName)) {
            GUIErrorPopup.ShowLoadingError();
            return;
        }
        
        // The predicate returns true to keep waiting while another window occupies the controller,
        // and false once this window has been enqueued, which ends the wait.
        Timer.WaitWhile (SceneControl.Instance, () => {
            if (!WindowsController.Instance.isWindowsControllerFree())
                return true;

            if (openEffect) {
                var effect = CGResourceLoader.Load("ActionWindowAppearFX") as GameObject;
                if (effect != null)
                    effect = GameObject.Instantiate(effect);
                // The appear effect is destroyed after 5 seconds whether or not the window is
                // still open.
                Timer.Delay(5f, () => {
                    if (effect != null)
                        GameObject.Destroy(effect);
                });
            }
            
            WindowsController.EnqueueWindow(DataCore.Instance.autoPromoActions.assetBundle.LoadAsset<GameObject>(
                assetName), bankCard);
            
            return false;
        });
    }

    private void SetData(BankCardData bankCard)
    {
        this.bankCard = bankCard;
    }

    public void SetData(GUIWndPromosRoundabout roundabout, AutoPromoInfo info)
    {
        this.roundabout = roundabout;
        pack = info.pack;
        promoName = info.promoName;
        // In roundabout mode the countdown and the "only now" marker are both hidden.
        timeLeft.SetActive(false);
        onlyNow.SetActive(false);
        Utilities.setText(lblPackName, info.promoTitle);
        Utilities.setText(lblPackDescription, info.promoDescription);
        // A discount of 30 produces the label "-30%".
        Utilities.setText(lblDiscount, "-" + info.promoDiscount + "%");
        if (bankCard == null) {
            bankCard = (info.pack.price as ConsumableBankCard).GetCard();
        }
        Utilities.setText(lblNewPrice, bankCard.priceDisplayed);
        // Rebuilds the undiscounted price from the displayed one: a displayed value of 7 with a
        // discount of 30 gives 7 * 100 / (100 - 30) = 10.
        var oldPrice = ActionsRoundaboutItem.GetPriceValue(bankCard.priceDisplayed) * 100f / (100f - info.promoDiscount);
        string oldPriceStr = ActionsRoundaboutItem.makePriceString(oldPrice, bankCard.priceDisplayed);
        Utilities.setText(lblOldPrice, oldPriceStr);

        // Pushes the root object's layer down to every child.
        gameObject.SetLayerRecursively(gameObject.layer);

        // A copy, because the plain displays remove the items they have shown from it.
        var consumables = new List<BaseConsumable>(info.pack.items);
        // Collects the building items into groups, using equal value as the grouping test, so that
        // each group can go to one building display.
        var buildings = ListUtils.SequentialGroup(consumables.Where(i => i is ConsumableBuilding).Select(i => (ConsumableBuilding) i),
            (a, b) => a.value == b.value);
        foreach (var cd in consumableDisplays) {
            var cbd = cd as IConsumableBuildDisplay;
            if (cbd != null) {
                // Picks the first group whose first building has the display's BuildType.
                int index = buildings.FindIndex(list => list[0].GetBuildingData().BuildType == cbd.buildingType);
                if (index >= 0) {
                    var group = buildings[index].Cast<BaseConsumable>().ToArray();
                    // A display stays visible only if its group has items whose counts add up to
                    // more than zero.
                    cd.gameObject.SetActive(group.Length > 0 && group.Sum(c => c.count) > 0);
                    cd.SetConsumables(group);
                    // Removing the used group lets a second display of the same building type take
                    // the next matching group.
                    buildings.RemoveAt(index);
                } else {
                    cd.gameObject.SetActive(false);
                }
            } else {
                // The match is on the exact runtime type, so subclasses of consumableType are not
                // picked up.
                var group = consumables.Where(bc => bc.GetType() == cd.consumableType).ToArray();
                cd.gameObject.SetActive(group.Length > 0 && group.Sum(c => c.count) > 0);
                cd.SetConsumables(group);
                // Items the display reports as shown are removed, so a later display of the same
                // type receives only what is left.
                foreach (var bc in cd.Displayed(group))
                    consumables.Remove(bc);
            }
        }

        if (lblGatchaCoins != null) {
            // The amount is 20 * level * 2; at level 5 the label reads the localized text followed
            // by 200.
            Utilities.setText(lblGatchaCoins, Localize.Text("max_promo") + " " + 20 * dataCore.level * 2);
        }

        // Removes the first Animator found on this object or its children.
        UnityEngine.Object.Destroy(GetComponentInChildren<Animator>());
    }

    protected override void Start()
    {
        if (roundabout != null) {//roundabout is doing it instead of Start()
            return;
        }

        instance = this;

        base.Start();
        // An instant promo forbids closing, shows "only now" instead of a timer, and starts no
        // countdown.
        bool lockedTillEoR = dataCore.autoPromoActions.IsInstant;
        closingProhibited = lockedTillEoR;
        timeLeft.SetActive(!lockedTillEoR);
        onlyNow.SetActive(lockedTillEoR);
        Utilities.setText(lblPackName, dataCore.autoPromoActions.promoTitle);
        Utilities.setText(lblPackDescription, dataCore.autoPromoActions.promoDescription);
        Utilities.setText(lblDiscount, "-" + dataCore.autoPromoActions.promoDiscount + "%");
        if (bankCard == null) {
            // The same bank-card fallback as in SetData, this time reading the pack from the
            // auto-promo data.
            bankCard = (dataCore.autoPromoActions.pack.price as ConsumableBankCard).GetCard();
        }
        Utilities.setText(lblNewPrice, bankCard.priceDisplayed);
        var oldPrice = ActionsRoundaboutItem.GetPriceValue(bankCard.priceDisplayed) * 100f / (100f - dataCore.autoPromoActions.promoDiscount);
        string oldPriceStr = ActionsRoundaboutItem.makePriceString(oldPrice, bankCard.priceDisplayed);
        Utilities.setText(lblOldPrice, oldPriceStr);
        // The start time is recorded only the first time, so reopening the window continues the
        // same countdown instead of restarting it.
        if (dataCore.autoPromoActions.startTime == DateTime.MinValue)
            dataCore.autoPromoActions.startTime = DateTime.Now;

        if (!lockedTillEoR)
            StartCoroutine(timerRoutine());

        // Same distribution of pack items to displays as in SetData, here taken from the
        // auto-promo pack.
        var consumables = new List<BaseConsumable>(dataCore.autoPromoActions.pack.items);
        var buildings = ListUtils.SequentialGroup(consumables.Where(i => i is ConsumableBuilding).Select(i => (ConsumableBuilding) i),
            (a, b) => a.value == b.value);
        foreach (var cd in consumableDisplays) {
            var cbd = cd as IConsumableBuildDisplay;
            if (cbd != null) {
                int index = buildings.FindIndex(list => list[0].GetBuildingData().BuildType == cbd.buildingType);
                if (index >= 0) {
                    var group = buildings[index].Cast<BaseConsumable>().ToArray();
                    cd.gameObject.SetActive(group.Length > 0 && group.Sum(c => c.count) > 0);
                    cd.SetConsumables(group);
                    buildings.RemoveAt(index);
                } else {
                    cd.gameObject.SetActive(false);
                }
            } else {
                var group = consumables.Where(bc => bc.GetType() == cd.consumableType).ToArray();
                cd.gameObject.SetActive(group.Length > 0 && group.Sum(c => c.count) > 0);
                cd.SetConsumables(group);
                foreach (var bc in cd.Displayed(group))
                    consumables.Remove(bc);
            }
        }

        if (lblGatchaCoins != null) {
            Utilities.setText(lblGatchaCoins, Localize.Text("max_promo") + " " + 20 * dataCore.level * 2);
        }
    }

    /// <summary>
    /// Every half second it recomputes the remaining time as promoTime minus the time elapsed since
    /// startTime. For example, 600 - 125.4 = 474.6 is floored to 474 and shown as 07:54. The loop
    /// ends once the remaining time is zero or less, and the window then closes itself.
    /// </summary>
    IEnumerator timerRoutine()
    {
        float secs;
        do {
            secs = dataCore.autoPromoActions.promoTime -
            (float)(System.DateTime.Now - dataCore.autoPromoActions.startTime).TotalSeconds;
            Utilities.setText(lblTimeLeft, Utilities.timeFromInt(Mathf.FloorToInt(secs),
                Utilities.TimeFormat.MM_SS));
            yield return new WaitForSeconds(0.5f);
        } while (secs > 0f);
        CloseSelf();
    }

    void OnCloseBtn()
    {
        // In roundabout mode the whole roundabout closes instead of this window.
        if (roundabout != null) {
            roundabout.CloseRoundabout();
        } else if (dataCore.autoPromoActions.IsInstant) {
            // For an instant promo, the confirmation offers "return" as yes and "cancel" as no,
            // blocks its own closing, and delays its buttons by 1 second.
            WindowsController.EnqueueWindow(Prefabs.WndConfirmation, new GUIWndConfirmation.Params(
                Localize.Text("action_protect_caution"),
                answer => {
                    // Only the "cancel" answer (false) closes the promo: closing is unlocked first
                    // so that CloseSelf is allowed.
                    if (!answer) {
                        closingProhibited = false;
                        CloseSelf();

                        var info = dataCore.autoPromoActions;
                        // IsInstant is checked again because the promo data may have changed while
                        // the dialog was open; analytics is logged and the promo info cleared only
                        // if it is still instant.
                        if (info.IsInstant) {
                            Analytics.AutoPromoClosed(info.promoName, info.pack.ToJsonObject());
                            info.ClearPromoInfo();
                        }
                    }
                }, true, Localize.Text("action_protect_caution_button_return"), Localize.Text("action_protect_caution_button_cancel"), 1), true);
        } else {
            CloseSelf();
        }
    }

    public override void Close()
    {
        // Clearing the static reference keeps callers from reaching a closed window.
        instance = null;
        base.Close();
    }

    void Buy()
    {
        if (roundabout != null) {
            // Backs up the roundabout pack and its name before purchasing, because the roundabout
            // pack is not held in the auto-promo data.
            BlackFridayEvent.packBackup = pack;
            BlackFridayEvent.packBackupName = promoName;
        }
        WindowsController.ShowLoading(true);
        // Loading stays visible until either the success or the failure callback hides it. The
        // failure warning names the auto-promo promoName even in roundabout mode.
        StoreKit.Instance.Purchase(bankCard.productID, () => WindowsController.ShowLoading(false),
            () => {
                ALNOMEX.Log.Warning("AutoPromoAction: " + dataCore.autoPromoActions.promoName +
                                " Purchase unsuccessful");
                WindowsController.ShowLoading(false);
            });
    }
}
