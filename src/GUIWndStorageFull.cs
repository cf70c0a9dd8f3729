/*
 * Window shown when storage is full: it displays the product icon and offers to buy the next
 * storage upgrade or go to the storage window. OpenStorageFull queues the window with the product
 * name. Start then looks up the current upgrade item and shows the buy button and one price icon
 * only for a valid index. buyCell pays in the currency whose icon is still visible and then adds
 * the item's cells.
 */
using UnityEngine;

public class GUIWndStorageFull : GUIWindow
{
    public tk2dBaseSprite iconBG;

    public tk2dSprite icon;

    public tk2dSprite iconCoin;

    public tk2dSprite iconRuby;

    public tk2dTextMesh lblCellPrice;

    public tk2dTextMesh lblInfo;

    public GameObject btnBuy;

    public tk2dTextMesh lblBuy;

    [HideInInspector]
    public string productName;

    /// <summary>
    /// -1 means no upgrade item is available.
    /// </summary>
    private int nStorageUpgradeItem = -1;

    protected override void Start()
    {
        base.Start();

        Render.SwitchSprite(this.icon, this.productName);
        Utilities.FixSpriteScaleBasedOnBack(this.icon, this.iconBG, 0.9f, 0.9f);

        nStorageUpgradeItem = dataCore.CurrentStorageUpgradeItemIndex();

        // The buy button shows only for an index inside storageUpgradeItems, so buyCell can be
        // reached only with a valid index.
        btnBuy.SetActive(nStorageUpgradeItem > -1 && nStorageUpgradeItem < dataCore.storageUpgradeItems.Count);

        if (nStorageUpgradeItem > -1 && nStorageUpgradeItem < dataCore.storageUpgradeItems.Count)
        {
            var storageUpgradeItem = dataCore.storageUpgradeItems[nStorageUpgradeItem];

            // Hides the other currency's icon; buyCell later reads iconRuby's active state to
            // choose rubies or coins.
            if (storageUpgradeItem.isPriceInRubies)
                iconCoin.gameObject.SetActive(false);
            else
                iconRuby.gameObject.SetActive(false);

            Utilities.setText(this.lblBuy, Localize.Text("Buy") + " " + dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells + " " + Localize.Text(Utilities.GetYacheykiStringRus(dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells)) + " " + Localize.Text("for") + " ");
            Utilities.setText(this.lblCellPrice, (storageUpgradeItem.nPrice) + "");
        }

        this.alignObjectGroups();
    }

    public void SetData(string productName)
    {
        this.productName = productName;
    }

    public static void OpenStorageFull(string pName)
    {
        WindowsController.EnqueueWindow(Prefabs.WndStorageFull, pName);
    }

    private void toStorage()
    {
        CloseSelf();

        WindowsController.EnqueueWindow(Prefabs.WndBigStorage, GUIWndBigStorage.TabType.ProductionStorage);
    }

    private void buyCell()
    {
        var nStoragePrice = dataCore.storageUpgradeItems[nStorageUpgradeItem].nPrice;

        try
        {
            if (iconRuby.gameObject.activeSelf)
            {
                if (DataCore.UseRubies(nStoragePrice))
                    AddNewStorageCell();
            }
            else
            {
                if (DataCore.UseCoins(nStoragePrice))
                    AddNewStorageCell();
            }
        }
        finally
        {
            // The storage-buy analytics event fires on every attempt, whether payment succeeded,
            // failed or threw.
            Analytics.StorageBuy();
        }
    }

    private void AddNewStorageCell()
    {
        // Adds the item's cell count to the available cells and resets the counter of storage-full
        // displays.
        this.dataCore.availibleStorageCells += this.dataCore.storageUpgradeItems[nStorageUpgradeItem].nCells;
        this.dataCore.promos.storage.isFullShownTimes = 0;
        CloseSelf();
    }

    public override void Close()
    {
        base.Close();
        // The storage promo check runs after every close, with or without a purchase.
        this.dataCore.promos.CheckActions(PromoActions.CheckActionReason.Storage, null);
    }
}
