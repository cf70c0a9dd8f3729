// Needs: GUIWndBank.cs, GUIWndBankCard.cs (h13) and first-commit BankCardData.cs, BankCardsInfo.cs, StoreKit.cs,
// StoreKitProvider.cs, StoreKitAndroid.cs, IStoreKit.cs, GUIWindow.cs, WindowsController.cs, GUIErrorPopup.cs, Price.cs;
// stubs/Prime31. WindowsController (ShowLoading, GUIErrorPopup) needs SceneControl.Instance.shadowSurface and the
// window prefabs; the host has no game-scene fixture yet, so the constructor builds that scene (DataCore created, a fresh save).
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using Xunit;

public class BankPurchaseTests : System.IDisposable
{
    // The game scene as the host builds it for the game: SceneControl on the scene object (its null
    // serialized references filled in, the menu made as the rules class does), a DataCore for a
    // fresh save, and each window name resolved to an object with its window component.
    // SceneControl is disabled so that its Start (the whole start-up) does not run.
    public BankPurchaseTests()
    {
        EngineLoop.Reset();
        WindowsController.Clear();
        Resources.PrefabResolver = (path, type) =>
        {
            System.Type component;
            if (path == "WndBank" || path == "WndBank_A") component = typeof(GUIWndBank);
            else if (path == "GUIErrorPopup") component = typeof(GUIErrorPopup);
            else if (path == "loading") component = typeof(GUIWindow);
            else return null;
            var go = new GameObject(path);
            go.AddComponent(component);
            return go;
        };
        var sceneObject = new GameObject("GameScene");
        var scene = sceneObject.AddComponent<SceneControl>();
        scene.enabled = false;
        // The shadow plane behind windows fades in and takes taps (ShadowSurface reads both parts).
        scene.shadowSurface = new GameObject("shadowSurface");
        scene.shadowSurface.AddComponent<SpriteFadeInOut>();
        scene.shadowSurface.AddComponent<SpriteButton>();
        scene.menu = new CCMenu();
        scene.dataCore = new DataCore();
        scene.dataCore.questManager.LoadData(new System.Collections.Hashtable());

        // In the game the bank cards are in before the bank is used: BankCardsInfo.UpdateCards reads
        // the server's bank.info reply with LoadCardsInfo. The same reply is read here.
        var reply = ALNOMEX.JsonObject.FromObject("{\"cards\":{\"bankR100\":{\"id_full\":\"bankR100\",\"id\":\"100r\",\"type\":\"r\"," +
            "\"value\":100,\"price\":\"4.99\",\"active\":1,\"thebest\":0,\"value_base\":100,\"price_base\":\"4.99\",\"type_pay\":\"real\"}}," +
            "\"donate_count\":0}");
        const System.Reflection.BindingFlags privateStatic = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        object info = typeof(BankCardsInfo).GetMethod("LoadCardsInfo", privateStatic).Invoke(null, new object[] { reply });
        typeof(BankCardsInfo).GetField("mInfo", privateStatic).SetValue(null, info);

        // The store plugin is bound at start-up, long before a purchase: its billing answer has come.
        Assert.NotNull(StoreKitProvider.storeKit);
        EngineLoop.Frame();
    }

    // The cards read in the set-up are dropped, so no other test sees them.
    public void Dispose()
    {
        typeof(BankCardsInfo).GetField("mInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        WindowsController.Clear();
    }

    static BankCardData RubiesCard() => new BankCardData(new Dictionary<string, object>
    {
        ["id_full"] = "bankR100", ["id"] = "100r", ["type"] = "r", ["value"] = 100L, ["price"] = "4.99",
        ["active"] = 1L, ["thebest"] = 0L, ["value_base"] = 100L, ["price_base"] = "4.99", ["type_pay"] = "real",
    });

    [Fact]
    public void UnpaidPurchaseFromTheBankGrantsNothingAndSaysSo()
    {
        GoogleIAB.TestMakePurchasesSucceed = false;
        int rubiesBefore = DataCore.Instance.rubies;

        GUIWndBank.ShowBank(CurrencyType.CURRENCY_RUBIES, true);
        EngineLoop.Frame();
        var bank = (GUIWndBank)WindowsController.Instance.GetIfOpened(Prefabs.WndBank);
        Assert.NotNull(bank);
        Assert.Equal(CurrencyType.CURRENCY_RUBIES, bank.currency);

        var card = new GameObject("card").AddComponent<GUIWndBankCard>();
        card.SetData(RubiesCard());
        bank.Buy(card);
        for (int i = 0; i < 30 && bank.purchaseInProgress; i++) EngineLoop.Frame();

        Assert.False(bank.purchaseInProgress);
        Assert.True(bank.lastPurchaseFailed);
        Assert.Equal(rubiesBefore, DataCore.Instance.rubies);
        EngineLoop.Frame();
        Assert.True(WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.GUIErrorPopup));
    }

    [Fact]
    public void StorePricesLoseTheirNonBreakingSpaces()
    {
        Assert.Equal("149,00 руб.", GUIWndBankCard.fixupPriceString(" 149,00\u00A0руб. "));
        Assert.Equal(4.99f, ActionsRoundaboutItem.GetPriceValue("$4.99"), 3);
        Assert.Equal(1499f, ActionsRoundaboutItem.GetPriceValue("1 499 руб."), 3);
        Assert.Equal("$9.98", ActionsRoundaboutItem.makePriceString(9.98f, "$4.99"));
    }
}
