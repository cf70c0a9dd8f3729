/*
 * Offers to buy a territory with coins or rubies, or shows why that is not possible yet. SetData
 * allows a normal purchase only when the territory's level is at most the player's level and
 * AllowUnlockNow is true. Otherwise it plays an error, explains the reason, and may offer an
 * unlock-now button priced in rubies. Each purchase method spends the currency and passes the
 * territory to the ground layer only if spending succeeds, then saves the game and closes.
 */
using UnityEngine;

public class GUIWndBuyLand : GUIWindow {
    public tk2dTextMesh lblCoinsCost;
    public tk2dTextMesh lblRubiesCost;
    public tk2dTextMesh lblCoinsOnlyCost;
    public tk2dTextMesh lblRubiesOnlyCost;
    public tk2dTextMesh lblRubiesUnlockNowCost;
    public LocalizeTextField lblMessage;

    public GameObject btnCoins;
    public GameObject btnRubies;
    public GameObject btnRubiesAndCoins;
    public GameObject btnRubiesUnlockNow;

    /// <summary>
    /// Territory and ground layer stored by SetData for the purchase handlers to use later.
    /// </summary>
    int currentTerritoryID;
    TileLayerGround groundLayer;

    /// <summary>
    /// Filled only when a normal purchase is possible; otherwise they stay 0.
    /// </summary>
    int coinsCost = 0;
    int rubiesCost = 0;

    public static void Show (int territoryID) {
        // Negative territory ids are ignored and open no window.
        if (territoryID < 0)
            return;
        WindowsController.EnqueueWindow (Prefabs.WndBuyLand, territoryID);
    }


    public void SetData (int territoryID) {

        this.currentTerritoryID = territoryID;

        DataCore dataCore = DataCore.Instance;
        groundLayer = Render.Getlayer_Ground ();

        bool canBuy = ((dataCore.territories [territoryID].level <= dataCore.level) && dataCore.territories[territoryID].AllowUnlockNow());
        if (canBuy) {
            lblMessage.gameObject.SetActive (false);
            coinsCost = dataCore.territories [territoryID].costCoins;
            rubiesCost = dataCore.territories [territoryID].costRubies;
            btnRubiesAndCoins.SetActive (false);
            // Coins take priority: costs of 500 coins and 10 rubies show only the coins button, 0
            // coins and 10 rubies show the rubies button, and 0 and 0 show neither.
            btnCoins.SetActive (coinsCost > 0);
            btnRubies.SetActive (coinsCost <= 0 && rubiesCost > 0);
            btnRubiesUnlockNow.SetActive (false);
            Utilities.setText (lblCoinsCost, coinsCost + string.Empty);
            Utilities.setText (lblRubiesCost, rubiesCost + string.Empty);
            Utilities.setText (lblRubiesOnlyCost, rubiesCost + string.Empty);
            Utilities.setText (lblCoinsOnlyCost, coinsCost + string.Empty);
        } else {
            AudioManager.PlaySound (AudioManager.SoundID.ERROR, 1.0F);
            lblMessage.gameObject.SetActive (true);
            lblCoinsCost.transform.parent.gameObject.SetActive (false);
            btnCoins.gameObject.SetActive (false);
            btnRubies.gameObject.SetActive (false);
            btnRubiesAndCoins.gameObject.SetActive (false);
            // Here the level requirement is met, so AllowUnlockNow must have been false, and the
            // territory is reported as unreachable.
            if (dataCore.territories[territoryID].level <= dataCore.level) {
                lblMessage.updateText (Localize.Text ("THIS TERRITORY UNREACHABLE FOR PURCHASE"));
            } else {
                lblMessage.updateText (Localize.Text ("WILL BE AVIALABLE ON LEVEL") + " " + DataCore.Instance.territories [territoryID].level);
            }
            //проверяем, разблокирована ли возможность разблокировки сразу
            if ((dataCore.territories [territoryID].costRubies > 0) && (dataCore.territories[territoryID].AllowUnlockNow())) {
                Utilities.setText (lblRubiesUnlockNowCost, dataCore.territories [territoryID].costRubies + string.Empty);
                btnRubiesUnlockNow.SetActive (true);
            } else {
                btnRubiesUnlockNow.SetActive (false);
            }
        }

        // Realigns the groups after the buttons and labels above were shown or hidden.
        alignObjectGroups ();
    }

    public void BuyForCoins () {
        // Nothing happens unless the coins can be spent.
        if (DataCore.UseCoins (coinsCost)) {
            groundLayer.buyLandConfirmed (currentTerritoryID);
            SceneControl.Instance.SaveState ();
            CloseSelf ();
        }
    }

    public void BuyForRubies () {
        if (DataCore.UseRubies (rubiesCost, true)) {
            groundLayer.buyLandConfirmed (currentTerritoryID);
            SceneControl.Instance.SaveState ();
            CloseSelf ();
        }
    }

    void UnlockAndBuy () {
        // The price is read directly from the territory because rubiesCost is left at 0 in the
        // locked branch that shows this button.
        int price = DataCore.Instance.territories [currentTerritoryID].costRubies;
        if (DataCore.UseRubies(price, true)) {
            groundLayer.buyLandConfirmed(currentTerritoryID);
            SceneControl.Instance.SaveState();
            CloseSelf();
        }
    }
}
