// The prefabs and windows that the engine would load from its asset files, by name
// (shared/notes/start-and-jobs.md sections 2.1 and 2.2): each is built once, as a prefab (not in any
// scene), with its component and placeholders for its serialized references; Instantiate makes live
// copies. Names not listed resolve to nothing, as a missing asset does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

static class PrefabNames
{
    // Prefab name -> the name of its main component's class.
    static readonly Dictionary<string, string> components = new Dictionary<string, string>
    {
        ["WndAchievements"] = "GUIWndAchievements", ["wndAdminAward"] = "GUIWndAdminAward",
        ["WndBank"] = "GUIWndBank", ["WndBank_A"] = "GUIWndBank", ["WndBank_B"] = "GUIWndBank",
        ["WndBotAsk"] = "GUIWndBotAsk", ["WndBusinessBuildInfo"] = "GUIWndBusinessBuildInfo", ["WndBuildInfo"] = "GUIWndBuildInfo",
        ["WndBuyLand"] = "GUIWndBuyLand", ["WndChangeBuildingHelp"] = "GUIWndChangeBuildingHelp", ["WndDailyBonus"] = "GUIWndDailyBonus",
        ["WndDecorInfo"] = "GUIWndDecorationInfo", ["WndResidenceInfo"] = "GUIWndResidenceInfo", ["WndResidenceInfo_A_B"] = "GUIWndResidenceInfoAB",
        ["WndProductionInfo"] = "GUIWndProductionInfo", ["WndCollectionBuy"] = "GUICollectionItemBuy", ["wndCollectionBuy_A_B"] = "ABTestCollectionItemBuy",
        ["WndComingSoon"] = "GUIWindow", ["WndConfirmation"] = "GUIWndConfirmation", ["WndContract"] = "GUIWndContract", ["WndDialog"] = "GUIWndDialog",
        ["wndGetNotificationDlg"] = "GUIWndNotificationConfirmation", ["GUIWndExitFromGameConfirmation"] = "GUIWndExitGameConfirmation",
        ["GUIErrorPopup"] = "GUIErrorPopup", ["GUIDontShowPopup"] = "GUIDontShowPopup", ["WndHiddenBuildInfo"] = "GUIWndHiddenBuildInfo",
        ["loading"] = "GUIWindow", ["WindowNewLevel"] = "GUIWindowNewLevel", ["WndNews"] = "GUIWndNews",
        ["WndInfoCoinsNeed"] = "GUIWndStoreNeedCoins", ["WndInfoLevelNeed"] = "GUIWndStoreNeedLevel", ["WndInfoNoSpace"] = "GUIWndNeedTerritory",
        ["WndProcessing"] = "GUIWndProcessing", ["WndProcessingResourceNeed"] = "GUIWndProcessingResourceNeed",
        ["WndProcessing2ResourceNeed"] = "GUIWndProcessing2ResourceNeed", ["WndProductSell"] = "GUIWndProductionSell",
        ["WndProductBuildingUpgrade"] = "GUIWndProductionUpgrade", ["WndQuestComplete"] = "GUIWndQuestComplete", ["WndQuestCompleteLight"] = "GUIWndQuestComplete",
        ["WndTasks"] = "GUIWndTasks", ["WndTasksLight"] = "GUIWndTasks", ["GUIWndAutoQuestTasksLight"] = "GUIWndAutoQuestTasks",
        ["WndAutoQuestCompleteLight"] = "GUIWndAutoQuestComplete", ["GUIWndAutoQuestFailedLight"] = "GUIWndAutoQuestTimeout",
        ["WndStorageFull"] = "GUIWndStorageFull", ["WndTechnologyNewLevel"] = "GUITechnologyWindowNewLevel",
        ["wndRepairedByFriends"] = "GUIWndRepairedByFriends", ["wndActionBank100"] = "GUIWndActionBank100", ["wndSettings"] = "GUIWndSettings",
        ["WndSupport"] = "GUIWndSupport", ["WndSupportWebView"] = "GUIWndSupportWebView", ["wndSocialConnect"] = "GUIWndSocialConnect",
        ["wndSocialFriends"] = "GUIWndSocialFriends", ["WndSaveConflict"] = "GUIWndSaveConflict", ["wndSocialLoad"] = "GUIWndSocialLoad",
        ["wndSocialLoad_Confirm"] = "GUIWndSocialLoadConfirm", ["WndTurtleInfo"] = "GUIWndTurtleProgress", ["wndInviteMoreFriends"] = "GuiWndInviteMoreFriends",
        ["wndNotEnoughMoney"] = "GUIWndNotEnoughMoney", ["wndWOF"] = "GUIWndWOF", ["WndWOFPrize"] = "GUIWndWOFPrize", ["WndAllQuest"] = "GUIWndAllQuest",
        ["WndProductSellCaution"] = "GUIWndProductSellCaution", ["WndBigStorage"] = "GUIWndBigStorage",
        ["WndActionDolphinPropose"] = "GUIWndDolphinActionPropose", ["WndActionDolphinState"] = "GUIWndDolphinActionState", ["WndDolphinInfo"] = "GUIWndDolphinInfo",
        ["WndEventShop"] = "GUIWndHolidayShop", ["WndBankBuySuccess"] = "GUIWndBankBuySuccess", ["WndActionSpin"] = "GUIWndActionSpin",
        ["GUIWndActionsRoundabout"] = "GUIWndActionsRoundabout", ["GUIWndPromosRoundabout"] = "GUIWndPromosRoundabout", ["WndSnapShot"] = "GUIWndSnapShot",
        ["WindowStore"] = "GUIWndStore", ["WndGemStore"] = "GUIWndGemStore", ["WndGemFound"] = "GUIWndGemFound",
        ["WndUFO"] = "GUIWndUFO", ["WndUFOTasks"] = "GUIWndUFOTasks", ["WndUFOSkipConfirm"] = "GUIWndUFOSkipConfirm", ["WndUFOLoad"] = "GUIWndUFOLoad",
        ["GUIContentLoad"] = "GUIWndContentLoad", ["WndMoneyToUser"] = "GUIWndMoneyToUser", ["WndCardPackShop"] = "GUIWndPackStore", ["WndCardPack"] = "GUIWndPackReceive",
        ["WndSocialChoice"] = "GUIWndSocialChoice", ["GUIQuestion"] = "GUIQuestion", ["GUIAdminMessage"] = "GUIAdminMessage",
        ["WndAdminNews"] = "GUIAdminNews", ["WndAdvertisement"] = "GUIWndAdvertisement",
        ["WndLabaratory"] = "GUIWndSecretLab+Scroll2Axis", ["WndLabTasks"] = "GUIWndSecretLabTasks", ["WndLabLoad"] = "GUIWndLabLoad",
        ["WndStorage"] = "GUIWndStorage", ["WndUFOPrize"] = "GUIWndUFOPrize", ["WndUpdateGame"] = "GUIWndUpdate",
        ["WndMandatoryUpdate"] = "GUIWndMandatoryUpdate",
        ["WndRateUs"] = "GUIWndRateUs",
        ["WndBuildingBroken"] = "GUIWndBuildingBroken",
        // Section 2.2: other prefabs loaded by name.
        ["Comix"] = "ShowInternalComix", ["Sprite"] = "tk2dSprite",
        // A comic played over the city (SceneControl.SceduleLoadScene puts it under "Comix"): its one frame, the pictures are art.
        ["comix_tutorial_01"] = "ComixPlayAnimations",
        ["PopupPlaceBuilding"] = "GUIPopupPlaceBuilding", ["PopupEditBuilding"] = "GUIPopupEditBuilding",
        ["GUIWndGarbageCollect"] = "GUIWndGarbageCollect", ["WndDialogTutorial"] = "GUITutorialDialog", ["GUIWndAlertPanel"] = "GUIAlertPanel",
        ["GUIHint"] = "GUIHint", ["HintBuilding"] = "GUIWndHintBuilding",
        ["GUIIconContract"] = "GUIIconContract", ["iconActionBank100"] = "GUIIconBankAction100", ["GUICardPackShop"] = "GUIIconMiniEvent", ["GUIFbAction"] = "GUIFbAction",
        ["WndActionTerretory"] = "GUIWndActionTerritory", ["WndActionStorage"] = "GUIWndActionStorage",
        ["WndActionProtect"] = "GUIWndActionProtect", ["WndActionTools"] = "GUIWndActionTools", ["WndActionDecor"] = "GUIWndActionDecor",
        ["GUIToolsAction"] = "GUIToolsActionIcon", ["GUIDecorAction"] = "GUIDecorActionIcon",
        ["FreeClick/FreeClickSprite"] = "FreeClickSprite",
        ["territoryMarkers"] = "TileHiddenTerritoryBannerTriState", ["territoryMarkers_phone"] = "TileHiddenTerritoryBannerTriState",
        ["SnapShotBaners"] = "SnapShotBanners",
        ["HintCollectProducingItem"] = "HintCollectProducingItem", ["HintCollectProducingItem_phone"] = "HintCollectProducingItem",
        ["HintProducingItem"] = "HintProducingItem", ["GuiMarkerNew"] = "GUINewMarker", ["GuiMarkerNew_phone"] = "GUINewMarker",
        ["GUIEventStore"] = "GUIEventShopIcon", ["GUIDolphinsActionIcon"] = "ActionIconBase",
    };

    // Prefabs shown on the map (over a building), drawn by the main camera: not on the GUI layer.
    static readonly HashSet<string> onMap = new HashSet<string> { "HintBuilding", "HintCollectProducingItem", "HintCollectProducingItem_phone", "HintProducingItem",
        "PopupPlaceBuilding", "PopupEditBuilding", "GUIWndGarbageCollect" };

    // Buttons that a prefab holds without a field pointing at them: name -> the window methods they call
    // (SpriteButton target = the window, selector = the method), as the code's handlers show; "name:Method" names the button,
    // ":Method" makes the prefab's own object the button (a HUD icon); "/name:Method" is made after the prefab's parts (in the
    // next free cell, so that the buttons before keep theirs), where placedIn may put it.
    static readonly Dictionary<string, string[]> buttons = new Dictionary<string, string[]>
    {
        ["wndGetNotificationDlg"] = new[] { "Yes", "No" },
        ["WndQuestComplete"] = new[] { "button_quest_complete:Share" }, ["WndQuestCompleteLight"] = new[] { "button_quest_complete:Share" },
        ["wndSettings"] = new[] { "lang_en:SwitchLanguage:en", "lang_ru:SwitchLanguage:ru", "tab_settings:SelectTab:0", "tab_social:SelectTab:1",
            "tab_faq:SelectTab:2", "GetSupport", "OpenFBGroup", "OpenTWGroup", "OpenGPGroup", "OpenInstGroup",
            "/btnExpandVKGroups:ExpandVKGroups", "/btnOpenVKGroup:OpenVKGroup", "/btnOpenVKGamesGroup:OpenVKGamesGroup" },
        ["GUIWndExitFromGameConfirmation"] = new[] { "button_ok:OkCall", "button_cancel:CloseSelf" },
        ["WndProductSell"] = new[] { "btnSell:Sell" },
        ["WndProductSellCaution"] = new[] { "SellProduct", "DontSell", "ShowQuest" },
        ["WndAutoQuestCompleteLight"] = new[] { "btnSellProducts:Buy" },
        ["WndWOFPrize"] = new[] { "TakePrize" },
        ["wndAdminAward"] = new[] { "TakeAward" },
        ["WndMandatoryUpdate"] = new[] { "UpdateGame" },
        ["wndInviteMoreFriends"] = new[] { "btnInvite:onInvite", "btnCheck:onCheck" },
        ["wndSocialLoad_Confirm"] = new[] { "btnClose:OnBtnClose" },
        ["GUIEventStore"] = new[] { ":OnPress" }, ["GUIDolphinsActionIcon"] = new[] { ":OnPress" },
        ["GUIToolsAction"] = new[] { ":OnPress" }, ["GUIDecorAction"] = new[] { ":OnPress" },
        ["GUIIconContract"] = new[] { ":ShowContract" }, ["iconActionBank100"] = new[] { ":Buy" },
        ["WndActionDolphinPropose"] = new[] { "buy1:Buy:1", "buy2:Buy:2", "buy3:Buy:3" }, ["wndActionBank100"] = new[] { "Buy" },
        ["WndActionStorage"] = new[] { "Buy", "btnClose:OnCloseBtn" },
        ["WndActionTerretory"] = new[] { "BuyBtnPressed", "btnClose:OnCloseBtn" }, ["WndActionProtect"] = new[] { "Buy", "btnClose:OnCloseBtn" },
        ["WndActionTools"] = new[] { "Buy", "btnClose:OnCloseBtn" }, ["WndActionDecor"] = new[] { "btnClose:OnCloseBtn" },
        ["WndActionSpin"] = new[] { "Buy", "btnClose:onCloseBtn" },
        ["WndStorageFull"] = new[] { "toStorage" },
        ["WndSupport"] = new[] { "DescriptionTap", "EMailTap", "Buy" },
        ["WndRateUs"] = new[] { "Rate", "Cancel" },
        ["wndRepairedByFriends"] = new[] { "Share" },
        ["GUIWndGarbageCollect"] = new[] { "garbageCollectButton:Buy" },
        ["WndCollectionBuy"] = new[] { "Buy", "ShowBuilding" },
        ["WndMoneyToUser"] = new[] { "TakeAndClose" }, ["WndUFOLoad"] = new[] { "LoadBay" }, ["WndUFOTasks"] = new[] { "LoadBay" },
        ["WndUFOSkipConfirm"] = new[] { "Buy" },
        ["WndLabLoad"] = new[] { "LoadBay" },
        ["WndBusinessBuildInfo"] = new[] { "btnFinishNow:FinishNow" },
        ["WndGemFound"] = new[] { "CollectGem", "Showinfo" },
        ["WndContract"] = new[] { "stateStart/btnSmall:BuySmall", "stateStart/btnBig:BuyBig", "stateGetReward/btnGetReward:GetReward" },
        ["WndTechnologyNewLevel"] = new[] { "btnOk:OnOkButtonPressed" },
        ["WndDailyBonus"] = new[] { "animBtnCollect/btnCollect:CollectBonus" },
        ["WndAdvertisement"] = new[] { "ToMarket" }, ["WndProcessingResourceNeed"] = new[] { "/btnFindBuild:FindBuild" },
        ["GUIWndAutoQuestFailedLight"] = new[] { "OkClose" }, ["WindowNewLevel"] = new[] { "OKCallback" },
        ["WndInfoNoSpace"] = new[] { "Buy", "ContinuePlacing" },
        // The gems tab's cancel of the spread (its method; placed on the tab).
        ["WndBigStorage"] = new[] { "/btnCancelSpread:CancelSpread" },
    };

    // Children that the code finds by name (transform.Find), not through a field: prefab -> names, each a blank sprite.
    static readonly Dictionary<string, string[]> foundByName = new Dictionary<string, string[]>
    {
        ["WndProductSell"] = new[] { "frame_right" },
    };

    // Children that sit on another part of the prefab (a tab that the window shows and hides): prefab -> "part: child child ...".
    static readonly Dictionary<string, string[]> placedIn = new Dictionary<string, string[]>
    {
        ["wndSettings"] = new[] { "windowTabs0: lang_en lang_ru settingSoundCheckBox settingMusicCheckBox settingNotificationOnCheckBox",
            "windowTabs1: btnOpenFBGroup btnOpenTWGroup btnOpenGPGroup btnOpenInstGroup socialFacebook socialVkontakte socialGameCenter socialGooglePlay", "windowTabs2: btnGetSupport lbl_faqUidVersionPanel lbl_faqUidStandaloneOSXPanel faqView",
            "windowTabs1: btnExpandVKGroups VKSocialGroups", "windowTabs1/VKSocialGroups: btnOpenVKGroup btnOpenVKGamesGroup" },
        ["GUIContentLoad"] = new[] { "confirmState: confirmTextPanel confirmOk confirmCancel",
            "progressState: progressTextPanel progressValueTextPanel progressBar progressCancel", "errorState: errorConnectState errorLoadingState errorSupport",
            "errorState/errorConnectState: errorConnectOk", "errorState/errorLoadingState: errorLoadingOk" },
        ["WndBuildInfo"] = new[] { "sectionToUpgrade: btnUpgradeNow", "sectionUpgrading: btnFinishNow" },
        // The residence's help on happiness holds its button to the store's businesses.
        ["WndResidenceInfo"] = new[] { "sectionToUpgrade: btnUpgradeNow", "helpHappy: btnToStore" },
        // The news item, whose copies beside it are the pages, sits in what the scroll moves.
        ["WndNews"] = new[] { "scroll/movedObject: itemInstance" },
        // The daily bonus's day cards, made beside their instance, sit in what its scroll moves too.
        ["WndDailyBonus"] = new[] { "scroll/movedObject: dayCardInstance" },
        // A friend's card holds its invite button on its invite state's part (the code turns the button on in every state).
        ["wndSocialFriends"] = new[] { "friendsList/slotProto/stateObjects0: friendsList/slotProto/btnInvite" },
        // A resident's cancelled order: its card's wait for a new order and the speed-up's price are on the speed-up.
        ["WndAllQuest"] = new[] { "questSlot/goWaitForNewQuest: questSlot/lblNewQuestTimerPanel questSlot/lblSpeedUpCostPanel" },
        ["WndBigStorage"] = new[] { "gemsTab: btnCancelSpread" },
    };

    // Parts of a component that sit on another of its parts, a group that the code shows and hides: class -> "group: field field ...".
    static readonly Dictionary<string, string[]> groups = new Dictionary<string, string[]>
    {
        // A gem slot's hint: its stone's remove and destroy buttons, or, for an empty slot, the storage's stones to place.
        ["GemsPanelHint"] = new[] { "grpGemGroup: btnRemoveGem btnDestroyGem", "grpPlaceGem: btnPlaceGem btnToStore btnPrevStone btnNextStone" },
        // A broken building's help: its login buttons are on the part shown to a player signed in nowhere.
        ["BuildingBrokenFriendsHelp"] = new[] { "connectBlock: btnFBLogin btnVKLogin" },
    };

    public static string[] Groups(Type owner) => groups.TryGetValue(owner.Name, out string[] found) ? found : new string[0];

    // Children that carry a component of their own, found by the window's GetComponentsInChildren: prefab ->
    // "name:Class:field=Value:...:Method()" each (the values the prefab sets; "Method()" a button of the child calling it).
    static readonly Dictionary<string, string[]> rows = new Dictionary<string, string[]>
    {
        ["wndSettings"] = new[] { "socialFacebook:GUIWndSettingsSocialItem:socialPlatform=Facebook",
            "socialVkontakte:GUIWndSettingsSocialItem:socialPlatform=Vkontakte", "socialGameCenter:GUIWndSettingsSocialItem:socialPlatform=GameCenter",
            "socialGooglePlay:GUIWndSettingsSocialItem:socialPlatform=GooglePlayGameServices:ShowLeaderBoards()" },
    };

    // Blank art that the code measures, given a size (world units about the object) as its renderer's bounds: prefab ->
    // "path:W H" each. The friends list stacks its slots by the slot's height and hits their buttons inside its scroll's frame (the
    // friends lists share one).
    static readonly Dictionary<string, string[]> sized = new Dictionary<string, string[]>
    {
        ["wndSocialFriends"] = new[] { "friendsList/slotProto:1.5 0.25", "friendsInvite/scroll/maskedCamera/objectFit:5 3" },
        // The news are pages of the scroll, one a view (an update's first).
        ["WndNews"] = new[] { "scroll/movedObject/itemInstance:5 3", "scroll/maskedCamera/objectFit:5 3" },
        // The daily bonus's days are pages of its scroll.
        ["WndDailyBonus"] = new[] { "scroll/maskedCamera/objectFit:5 3" },
        // The store's cards are spaced by its 1 x 1 size gizmo times its multipliers; the not-enough-money cards share out their panel's width.
        ["WindowStore"] = new[] { "cardSizeQualifierGizmo:1 1" }, ["wndNotEnoughMoney"] = new[] { "cards:1.2 0.6" },
        // The storage's stones sit in cells of its first shelf's width.
        ["WndBigStorage"] = new[] { "gemsTab/shelfs0:2 0.2" },
        ["WndActionProtect"] = new[] { "buildFrame:1 1" },
    };

    // Values that a prefab sets on its parts: prefab -> "path:Class:field=Value" each.
    static readonly Dictionary<string, string[]> values = new Dictionary<string, string[]>
    {
        // The daily bonus's scroll is as wide (in texels) as its frame, which shows its days.
        ["WndDailyBonus"] = new[] { "scroll:Scroll:width=1538" },
    };

    // What a prefab holds at a reference field that the code needs more of than a blank placeholder ("Class.field"):
    // a child with a component of a class, a number of placeholders for an array ("N*Method": each a button sending Method its index), or "Method()" for a button that
    // calls that method of the field's owner (as the prefab's button is wired); Placeholders.MakePart has the rest.
    static readonly Dictionary<string, string> parts = new Dictionary<string, string>
    {
        ["GUIWndTasks.taskItem"] = "GUIWndTaskInfo", ["GUIWndTasks.profitIcons"] = "4",
        // The quest window's dialog button: the code sets its method (the dialog again, or the happiness comic for a happiness quest).
        ["GUIWndTasks.btnShowDialog"] = "ShowDialogAgain()",
        ["GUIWndTaskInfo.buttonGo"] = "tk2dSprite+ShowTaskDestination()",
        ["GUIWndTaskInfo.buttonSkip"] = "@SkipTask()",
        ["GUIWndStore.cardInstance"] = "WndStoreCard", ["GUIWndStore.tabsOn"] = "4", ["GUIWndStore.tabsOff"] = "4*SelectTab",
        ["GUIWndStore.newMarkers"] = "4", ["GUIWndStore.lblNewMarkers"] = "4", ["GUIWndStore.saleMarkers"] = "4",
        ["WndStoreCard.btnSelect"] = "SelectCard()", ["WndStoreDetails.btnBuyForCoins"] = "button_buy_for_coins:Buy()",
        // The buy for rubies, and from the storage for nothing, in the place of the buy for coins (one of them is shown).
        ["WndStoreDetails.btnBuyForRubies"] = "~Buy()", ["WndStoreDetails.btnBuyFree"] = "~Buy()",
        ["WndStoreDetails.mainStoreWindow"] = "^", ["GUIWndStore.cardSizeMultiplayers"] = "0.75 0.5",
        ["GUIWndNotEnoughMoney.cardExample"] = "cards/cardExample:NotEnoughMoneyCard", ["NotEnoughMoneyCard.icons"] = "9",
        ["NotEnoughMoneyCard.cardButton"] = "BtnPressed()", ["NotEnoughMoneyCard.bankButton"] = "BtnPressed()",
        ["GUIPopupPlaceBuilding.buttonOk"] = "place_building_button_ok:okCall()",
        ["GUIWndQuestComplete.profitIcons"] = "4",
        ["GUIWndAutoQuestTasks.btnOkSell"] = "btnOkSell:OkSell()",
        ["GUIWndAutoQuestComplete.poductIcons"] = "3",
        ["GUIQuests.clonedItem"] = "GUIQuestInfo", ["GUIQuestInfo.storeQuestBack"] = "ShowWindow()", ["GUIQuestInfo.regularQuestBack"] = "ShowWindow()",
        ["GUIQuestInfo.attentionAnim"] = "UnityEngine.Animation", ["GUIQuestInfo.fadeInOut"] = ".",
        ["GUIWndProcessing.cardInstance"] = "GUIProcessingCard", ["GUIWndProcessing.detailsProduction"] = "GUIProductionDetails",
        ["GUIWndProcessing.detailsProcessing"] = "GUIProductionDetails", ["GUIProductionDetails.btnProduce"] = "BtnProduce:tk2dSprite+Buy()",
        // The processing window's product cards: the first is its card, the others are cloned at its places; a card's icon selects it.
        ["GUIWndProcessing.places"] = "3", ["GUIProcessingCard.iconProduct"] = "tk2dSprite+Buy()",
        ["GUIWndProcessingResourceNeed.buyButton"] = "Buy()", ["GUIWndStorageFull.btnBuy"] = "buyCell()",
        ["HintCollectProducingItem.iconBack"] = "Buy()", ["HintProducingItem.iconBack"] = "Buy()",
        ["GUIWndNews.itemInstance"] = "tk2dSprite+GUIWndNewsItem",
        ["GUIWindowNewLevel.cardInstance"] = "GUIWindowNewLevelItem", ["GUIWindowNewLevel.cardTechInstance"] = "GUIWindowNewLevelItem",
        ["GUITechnologyWindowNewLevel.stars"] = "3",
        // An aligner's back is the panel it sits on (it moves itself under it), not a child of its own.
        ["AlignObjects.back"] = "^",
        ["SceneControl.longTapPrefab"] = "UnityEngine.Animation",
        ["GUIWndSettings.settingSoundCheckBox"] = "SoundOnOff()", ["GUIWndSettings.settingMusicCheckBox"] = "MusicOnOff()",
        ["GUIWndSettings.settingNotificationOnCheckBox"] = "NotificationOnOff()",
        ["GUIWndBigStorage.captionKeysByType"] = "Storage,Collections,Buildings,Gems", ["GUIWndBigStorage.storageTabs"] = "productionTab,toolsTab,buildingsTab,gemsTab",
        ["GUIWndBigStorage.tabIconsActive"] = "4", ["GUIWndBigStorage.tabIconsInactive"] = "4*SelectTab",
        ["BigStorageToolsTab.shelfs"] = "2", ["BigStarageGemsTab.shelfs"] = "2",
        ["GUIProductionSellPresent.back"] = "Buy()", ["BigStorageProductionTab.btnExpand"] = "ExpandStorage()",
        ["GUIWndProductionSell.iconCoinLeft"] = "leftPanel/iconCoinLeft:tk2dSprite", ["GUICollectionItem.btn"] = "BuyItem()",
        ["GUIWndAchievements.card"] = "GUIWndAchievementsItem", ["GUIWndAchievementsItem.btn_Research"] = "Research()", ["GUIWndAchievementsItem.stars"] = "3",
        // A technology card's research button is its level-0 part, hidden until a technology at level 0 shows it.
        ["GUIWndAchievementsItem.level0Research"] = "!=btn_Research",
        ["GUIWndWOF.sectorInstance"] = "GUIWOFSector", ["GUIWndWOF.btnStart"] = "StartWheel()", ["GUIWndWOF.btnStartFree"] = "StartWheelFree()",
        ["GUIWndWOF.btnStop"] = "StopWheel()", ["GUIWOFBankPanel.bankCards"] = "3", ["GUIWOFBankPanel.wOFWindow"] = "^", ["GUIWOFSector.iconHideAnimation"] = "^",
        ["GUIWndAdminAward.awardItems"] = "9#awardType",
        // A spin pack's card on the wheel's bank page: its icons by size, its buy button (sending the pack's id) to the page's Buy.
        ["GUIWOFBankCard.icons"] = "3", ["GUIWOFBankCard.btnBuy"] = "Buy()",
        ["FriendsList.slotProto"] = "tk2dSprite+FriendsListSlot", ["FriendsList.scroll"] = "Scroll",
        ["GUIWndSocialConnect.btnFBLogin"] = "FBLogin()", ["GUIWndSocialConnect.btnVKLogin"] = "VKLogin()",
        ["GUIWndSocialFriends.friendsInviteTabs"] = "fb:FriendsInviteTab vk:FriendsInviteTab", ["FriendsInviteTab.goConnect"] = "Connect()", ["FriendsInviteTab.goInvite"] = "Invite()", ["FriendsInviteTab.goActive"] = "Invite()",
        // The invite list's button for all those picked (on a panel that the code hides for a network that invites one at a time) and each friend's.
        ["FriendsInvite.btnInvite"] = "invitePanel/btnInvite:Invite()", ["FriendsInviteSlot.btnInvite"] = "Invite()",
        ["GUIWndBuyLand.btnCoins"] = "BuyForCoins()", ["GUIWndBuyLand.btnRubies"] = "BuyForRubies()", ["GUIWndBuyLand.btnRubiesUnlockNow"] = "UnlockAndBuy()",
        ["GUIWndSettings.windowTabs"] = "3",
        ["GUIWndSaveConflict.localSaveButton"] = "ChooseLocal()", ["GUIWndSaveConflict.cloudSaveButton"] = "ChooseCloud()",
        ["GUIWndDailyBonus.dayCardInstance"] = "GUIDailyBonusCard", ["GUIWndDailyBonus.puzzleParts"] = "4", ["GUIWndDailyBonus.periodColors"] = "3",
        ["GUIWndDailyBonus.chests"] = "3+UnityEngine.Animation", ["GUIWndDailyBonus.locksAnimations"] = "3", ["GUIDailyBonusCard.buttonGetBonus"] = "Buy()",
        ["GUIDailyBonusCard.iconKeys"] = "3+UnityEngine.Animation", ["GUIDailyBonusCard.coinsIconsBig"] = "6", ["GUIDailyBonusCard.coinsIconsShadows"] = "6",
        // A key day's chest: the day cards hide and the window's panels turn (clips the code plays by name, backwards too), the chest
        // of the period opens and the next one comes in, and its prizes fly out (each a copy of a prize item, whose first child
        // holds its animation) until the collect button (on its animation) takes them.
        ["GUIDailyBonusCard.dayOutClip"] = "clip", ["GUIDailyBonusCard.dayInClip"] = "clip",
        ["GUIWndDailyBonus.chestIn"] = "clip", ["GUIWndDailyBonus.chestOut"] = "clip", ["GUIWndDailyBonus.chestOpenAnimations"] = "3",
        ["GUIWndDailyBonus.dayPanelAnim"] = "clip", ["GUIWndDailyBonus.bannerAnim"] = "clip", ["GUIWndDailyBonus.puzzleHideShowAnim"] = "clip",
        ["GUIWndDailyBonus.animBtnCollect"] = "clip",
        ["GUIWndDailyBonus.prizeItemInstance"] = "GUIDailyBonusPrizeItem", ["GUIDailyBonusPrizeItem.icon"] = "tk2dSprite+clip",
        ["GUIDailyBonusPrizeItem.iconBack"] = "tk2dSprite+ComixFlashing",
        ["GUIWndDailyBonus.prizeItemPuzzleInstance"] = "GUIDailyBonusPrizeItemPuzzl", ["GUIDailyBonusPrizeItemPuzzl.lbl_count"] = "tk2dTextMesh+clip+ComixFlashing",
        ["GUIDailyBonusPrizeItemPuzzl.puzzles"] = "3",
        ["GUIWndNewsItem.button"] = "ButtonClick()", ["GUIWndNewsItem.updateButton"] = "UpdateButtonClick()", ["GUIWndNews.closeBtn"] = "CloseSelf()",
        ["GUIWndHolidayShop.slots"] = "5", ["HolidayShopSlot.btnBuyForHolidayMoney"] = "BuyForHolidayMoney()",
        // The holiday shop shows the player's holiday money (the base window fills its panel and Render keeps it up to date).
        ["GUIWndHolidayShop.holidayMoneyPanel"] = "MoneyPanel",
        // The storage's buildings: a card selects its building, which is placed or sold.
        ["BigStorageBuildingsTab.buildInstance"] = "BuildingStorageCard+tk2dSprite+Select()",
        ["BigStorageBuildingsTab.BtnSell"] = "SellBuilding()", ["BigStorageBuildingsTab.BtnPlace"] = "PlaceBuilding()",
        ["GUIWndDolphinActionPropose.cards"] = "3", ["GUIWndDolphinActionPropose.scroll"] = "Scroll+RoundaboutScroll",
        ["GUIErrorPopup.btnSupport"] = "SupportButtonPress()", ["GUIErrorPopup.btnOk"] = "CancelWithCloseAllWindows()",
        // An admin message's set of buttons is the buttons it holds ("0": the prefab holds none there): one set of OK.
        ["GUIAdminMessage.buttonSets"] = "1", ["GUIAdminButtonSet.btnCancle"] = "0", ["GUIAdminButtonSet.btnSupport"] = "0",
        ["GUIWndSupport.alertPanel"] = "tk2dSprite+SpriteBlinkAndOnOff",
        ["GUIWndSnapShot.btnSave"] = "SaveImage()", ["GUIWndSnapShot.btnShareAndroid"] = "sharePanel/btnShareAndroid:ShareImage()",
        ["GUIWndSnapShot.ZoomAnimation"] = "zoom:btnClose,btnSave,sharePanel",
        // The place popup's OK is its bottom left button, its rotate, cancel and colour buttons the others; the edit popup's four buttons sit at the building's corners.
        ["GUIPopupPlaceBuilding.btnLeftBottom"] = "=buttonOk", ["GUIPopupPlaceBuilding.btnRightBottom"] = "btnRotate:rotateCall()",
        ["GUIPopupPlaceBuilding.btnRightTop"] = "btnCancel:cancelCall()", ["GUIPopupPlaceBuilding.btnChangeColor"] = "ChangeColorCall()",
        ["GUIPopupEditBuilding.btnLeftBottom"] = "btnOk:okCall()", ["GUIPopupEditBuilding.btnLeftTop"] = "btnSell:sellCall()",
        ["GUIPopupEditBuilding.btnRightTop"] = "btnCancel:CancelCall()", ["GUIPopupEditBuilding.btnRightBottom"] = "btnRotate:rotateCall()",
        ["GUIWndConfirmation.yesButton"] = "Yes()", ["GUIWndConfirmation.noButton"] = "No()",
        ["GUIWndSettingsSocialItem.item"] = "^", ["GUIWndSettingsSocialItem.logIn"] = "Login()", ["GUIWndSettingsSocialItem.logOut"] = "Logout()",
        ["GUIWndSettingsSocialItem.btnAchievements"] = "ShowAchievements()", ["GUIWndSettingsSocialItem.socialAutoPost"] = "Toggle()",
        ["GUIWndSocialLoad.localSaveButton"] = "ChooseLocal()", ["GUIWndSocialLoad.cloudSaveButton"] = "ChooseCloud()", ["GUIWndSocialLoad.closelButton"] = "OnCancel()",
        // The chosen save's confirmation: its code is typed in the field (a tap on it opens the keyboard) under its four dots, then confirmed.
        ["GUIWndSocialLoadConfirm.inputBackground"] = "tk2dSprite+StartInput()", ["GUIWndSocialLoadConfirm.btnConfirm"] = "tk2dSprite+OnBtnConfirm()",
        ["GUIWndSocialLoadConfirm.dots"] = "4",
        // The accounts to choose from, each card with its choose button (the window hears its release).
        ["GUIWndSocialChoice.cards"] = "2",
        ["FriendsListSlot.btnInvite"] = "Invite()", ["FriendsListSlot.btnConfirmHelp"] = "ConfirmHelp()", ["FriendsListSlot.btnWakeUpFriend"] = "WakeUpFriend()",
        ["FriendsListSlot.btnHelpFriend"] = "HelpFriend()", ["FriendsListSlot.btnConfirmInvited"] = "ConfirmInviteBonus()", ["FriendsListSlot.btnConfirmGift"] = "ConfirmGift()",
        ["FriendsListSlot.btnHolidayGive"] = "HolidayGive()",
        ["FriendsListSlot.stateObjects"] = "-,btnConfirmHelp,btnWakeUpFriend,btnHelpFriend,-,-,-,btnConfirmInvited,-,btnConnect,btnConfirmGift,btnHolidayGive",
        ["BuildingBrokenFriendsHelp.btnAsk"] = "Ask()", ["BuildingBrokenFriendsHelp.btnRemind"] = "Remind()", ["BuildingBrokenFriendsHelp.btnFBLogin"] = "FBLogin()",
        ["FriendsListSlot.btnConnect"] = "Connect()",
        // The friends window's help panel asks the friends again, its holiday panel asks them for holiday money (its sprite greys
        // once asked); a friend's dolphin marker tells of the subscription, whose window signs up; the invite-more window invites
        // or ticks its don't-show-again; the change of the building helped is confirmed or denied.
        ["FriendsHelpPanel.btnAskHelp"] = "AskHelp()", ["FriendsHolidayPanel.askButton"] = "tk2dSprite+AskHolidayMoney()",
        ["FriendsListSlot.subscriptionMarker"] = "ShowDolphinInfo()", ["GUIWndDolphinInfo.btnBuy"] = "Buy()",
        ["GUIWndChangeBuildingHelp.btnConfirm"] = "Confirm()", ["GUIWndChangeBuildingHelp.btnDeny"] = "Deny()",
        ["GUIWndBotAsk.btnAsk"] = "Ask()", ["GUIWndBotAsk.btnInvite"] = "FBInvite()", ["GUIWndBotAsk.btnFBLogin"] = "FBLogin()", ["GUIWndBotAsk.btnVKLogin"] = "VKLogin()",
        ["GUIWndBuildingBroken.btnRepair"] = "Repair()", ["GUIWndBuildingBroken.btnBuyRepair"] = "Repair()", ["GUIWndBuildingBroken.btnUpgrade"] = "Upgrade()",
        ["GUIWndBuildingBroken.iconBuilding"] = "tk2dSlicedSprite",
        ["GUIWndHiddenBuildInfo.btnResearch"] = "Research()", ["GUIWndHiddenBuildInfo.btnFinish"] = "FinishNow()",
        ["GUIWndProductionInfo.btnFinishNow"] = "FinishNow()", ["GUIWndBuildInfo.btnFinishNow"] = "FinishNow()", ["GUIWndBuildInfo.btnUpgradeNow"] = "Upgrade()",
        ["GUIWndResidenceInfo.btnUpgradeNow"] = "Upgrade()", ["GUIWndResidenceInfo.btnToStore"] = "GoToStoreBusiness()", ["GUIWndProcessing.btnUpgrade"] = "Upgrade()",
        ["GUIWndResidenceInfo.itemIcons"] = "3", ["GUIWndBuildInfo.itemIcons"] = "5",
        ["GUIWndProductionUpgrade.btnProtectByRubies"] = "Buy()", ["GUIWndProductionUpgrade.btnBonusProtectFree"] = "BuyBonusProtect()",
        ["GUIWndUFO.bays"] = "1*BayBtnPress", ["GUIWndUFOTasks.UFOTasks"] = "3", ["GUIWndUFOLoad.iconProduct"] = "3",
        ["GUIWndUFOLoad.iconBG"] = "3", ["GUIWndUFOLoad.slots"] = "3", ["GUIWndUFOLoad.lblProductCount"] = "3",
        ["GUIWndSecretLab.sectors"] = "5", ["GUIWndSecretLabTasks.LabTasks"] = "3", ["GUISecretLabTask.btnLoad"] = "Load()",
        ["GUISecretLabTask.btnGo"] = "ShowTaskDestination()", ["GUIUFOTask.btnGo"] = "ShowTaskDestination()",
        // A stone's card browses the stored stones; the daily bonus's arrows, hidden until its scroll leaves the current day, scroll back to it.
        ["GemDescriptionCard.btnPrev"] = "PrevStone()", ["GemDescriptionCard.btnNext"] = "NextStone()",
        ["GUIWndDailyBonus.btnScrollLeft"] = "!ScrollToCurrentDay()", ["GUIWndDailyBonus.btnScrollRight"] = "!ScrollToCurrentDay()",
        // The gem prize's card of its stone, hidden until its Showinfo shows it.
        ["GUIWndGemFound.descriptionCard"] = "!GemDescriptionCard",
        ["GUIWndGemStore.slots"] = "6*ShowInfo", ["GemDescriptionCardStore.btnBuy"] = "BuyStone()",
        // A building's gem slots (each opens its hint, which places a stone from the storage, takes one out or goes to the shop).
        ["GemsPanel.slots"] = "3*OnClick",
        ["GemsPanelHint.btnPlaceGem"] = "tk2dSlicedSprite+PlaceGem()",
        ["GemsPanelHint.btnToStore"] = "tk2dSlicedSprite+BuyGem()",
        ["GemsPanelHint.btnRemoveGem"] = "tk2dSprite+RemoveGem()", ["GemsPanelHint.btnDestroyGem"] = "tk2dSprite+RemoveGem()",
        ["GemsPanelHint.btnPrevStone"] = "PrevStone()",
        ["GemsPanelHint.btnNextStone"] = "NextStone()",
        ["GemsPanelHint.lifetimeTimed"] = "tk2dTextMesh", ["GemsPanelHint.lifetimeImmortal"] = "tk2dTextMesh",
        // The mark that a building with gems carries (the effects pool's prefab).
        ["EffectsManager.buildingGemsEffect"] = "BuildingGemsEffect",
        // The storage's gems tab spreads the stones it selects over the buildings.
        ["BigStarageGemsTab.btnSpread"] = "SpreadGems()",
        ["BigStarageGemsTab.btnSelectAll"] = "SelectAllGems()",
        ["BigStarageGemsTab.btnConfirm"] = "ConfirmSpreadGems()",
        // A stone of the tab (each a copy of it, on the shelves about the tab's middle) opens its card, or is selected for the spread.
        ["BigStarageGemsTab.collectionItem"] = "@tk2dSprite+Showinfo()",
        // The HUD's mini quest icon (its fade is on the icon) opens the window of all the residents' quests, whose cards
        // open their quest and cancel it; a cancelled card's wait for a new order is sped up.
        ["GUIAllQuestInfo.fadeInOut"] = "questPanelIcon:ShowWindow()",
        // The quest list's rows of the UFO's and the laboratory's quests show their place.
        ["GUIQuests.ufoQuestsButton"] = "ShowTarget()", ["GUIQuests.labQuestsButton"] = "ShowTarget()",
        ["QuestSlot.frame"] = "tk2dSprite+ShowQuestInfo()", ["QuestSlot.goNewMiniquestIcon"] = "ShowQuestInfo()",
        ["QuestSlot.goOneReward"] = "AlignObjects", ["QuestSlot.goDenied"] = "DenieQuest()",
        ["QuestSlot.goWaitForNewQuest"] = "SpeedUp()",
        // The protection offer's building is fitted into the bounds of the frame that holds its place; the tools offer's ten
        // crates each sit in a slot of their own (the page shows the slots of the pack's tools), its tool's icon fitted to the crate.
        ["GUIWndActionProtect.buildPositor"] = "buildFrame/buildPositor:tk2dSprite",
        ["GUIWndActionTools.toolCrates"] = string.Join(" ", Enumerable.Range(0, 10).Select(i => "toolSlot" + i + "/toolCrate" + i + ":tk2dSlicedSprite")),
        // A resident's quest window: its go button shows where the task is done.
        ["GUIWndAutoQuestTasks.buttonGoTask"] = "ShowTaskDestination()", ["GUIWndAutoQuestTasks.profitIcons"] = "2",
    };

    // Numbered parts (the prefab sets each one's id, from 1): prefab -> class whose "id" field is set, and its button's param.
    static readonly Dictionary<string, string> numbered = new Dictionary<string, string>
    {
        ["WndUFO"] = "GUIUFOCargoBay",
        ["WndLabaratory"] = "GUILabaratoryCargoBay+UnityEngine.Animator",
    };

    // Cards that their window clones into a grid of its own (spaced by the size of the card's frame): a card's buttons
    // sit on the card, so that those of every card in the grid are on screen.
    static readonly HashSet<string> cards = new HashSet<string> { "QuestSlot", "NotEnoughMoneyCard", "GUIProcessingCard" };

    public static bool IsCard(Type type) => cards.Contains(type.Name);

    static void AddButton(GameObject window, GameObject on, string entry)
    {
        string[] named = entry.Split(':');
        // "name:Method:param": the button sends its param with the message.
        string selector = named[named.Length > 2 ? 1 : named.Length - 1];
        // ":Method": the object itself is the button (an icon).
        var button = named[0].Length == 0 ? on.AddComponent<SpriteButton>() : Placeholders.Button(on, named.Length > 1 ? named[0] : "btn" + selector);
        if (named[0].Length == 0) on.AddComponent<BoxCollider>().size = new Vector3(0.26f, 0.2f, 0.1f);
        // Its target is the window, or the window's part that has the method (a tab of it).
        bool Has(Component c) => Placeholders.HasMethod(c, selector);
        button.target = window.GetComponents<MonoBehaviour>().Any(Has) ? window : window.GetComponentsInChildren<MonoBehaviour>(true).FirstOrDefault(Has)?.gameObject ?? window;
        button.selector = selector;
        // A popup on the map holds its button over the building it stands on.
        if (onMap.Contains(window.name)) button.transform.localPosition = Vector3.zero;
        if (named.Length > 2) button.param = named[2];
    }

    // "field=Value": a value that the prefab sets on a component.
    static void SetValue(Component part, string value)
    {
        var field = part.GetType().GetField(value.Split('=')[0]);
        string text = value.Split('=')[1];
        field.SetValue(part, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, text) : Convert.ChangeType(text, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
    }

    public static string Part(Type owner, string field) => parts.TryGetValue(owner.Name + "." + field, out string part) ? part : null;

    static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();

    // Assets that are no prefab, by name: the debug menu's GUI skin (the GUI draws nothing: a skin of default styles).
    static readonly Dictionary<string, Type> assets = new Dictionary<string, Type> { ["DebugMenuSkin"] = typeof(GUISkin) };
    static readonly Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();

    public static Object Resolve(string name, Type type)
    {
        if (name == null) return null;
        if (assets.TryGetValue(name, out Type assetType))
            return loadedAssets.TryGetValue(name, out Object asset) ? asset : loadedAssets[name] = ScriptableObject.CreateInstance(assetType);
        if (type == typeof(tk2dSpriteCollectionData)) return SpriteCollection(name);
        if (type != null && type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return null;
        GameObject prefab = Get(name);
        if (prefab == null) return null;
        if (type == null || type == typeof(Object) || type == typeof(GameObject)) return prefab;
        return prefab.GetComponent(type);
    }

    // A sprite collection is its list of sprite names in data/ (one a line), each a blank placeholder: the art is missing.
    static tk2dSpriteCollectionData SpriteCollection(string path)
    {
        if (!built.TryGetValue(path, out GameObject prefab))
        {
            string file = Path.Combine(Resources.DataFolder, path + ".txt");
            if (File.Exists(file))
                prefab = EngineLoop.BuildPrefab(() =>
                {
                    var collection = new GameObject(Path.GetFileName(path)).AddComponent<tk2dSpriteCollectionData>();
                    foreach (string line in File.ReadAllLines(file))
                        if (line.Trim().Length > 0) collection.AddBlank(line.Trim());
                    return collection.gameObject;
                });
            built[path] = prefab;
        }
        return prefab != null ? prefab.GetComponent<tk2dSpriteCollectionData>() : null;
    }

    static GameObject Get(string name)
    {
        if (built.TryGetValue(name, out GameObject prefab)) return prefab;
        Type component = null;
        string[] more = new string[0];
        if (components.TryGetValue(name, out string className))
        {
            // "Window+Class": the window's object holds that component too (the code gets it from the window's own object).
            more = className.Split('+').Skip(1).ToArray();
            className = className.Split('+')[0];
            component = Placeholders.FindType(className);
            if (component == null) Debug.LogWarning("host: prefab '" + name + "': class " + className + " is not in the build");
        }
        if (component != null)
            prefab = EngineLoop.BuildPrefab(() =>
            {
                var go = new GameObject(name);
                go.layer = onMap.Contains(name) ? 0 : LayerMask.NameToLayer("GUI");
                var main = go.AddComponent(component);
                foreach (string extra in more) go.AddComponent(Placeholders.FindType(extra));
                // A window is built on its layer (the "messages" windows are above the shade that their layer moves up too).
                if (main is GUIWindow window) go.layer = LayerMask.NameToLayer(window.layer);
                buttons.TryGetValue(name, out string[] selectors);
                foreach (string entry in selectors ?? new string[0])
                    if (!entry.Contains('/')) AddButton(go, go, entry);
                if (foundByName.TryGetValue(name, out string[] children))
                    foreach (string child in children) Placeholders.Sprite(go, child);
                if (rows.TryGetValue(name, out string[] rowSpecs))
                    foreach (string[] spec in rowSpecs.Select(r => r.Split(':')))
                    {
                        var row = new GameObject(spec[0]) { layer = go.layer };
                        row.transform.SetParent(go.transform, false);
                        var part = row.AddComponent(Placeholders.FindType(spec[1]));
                        foreach (string value in spec.Skip(2).Where(v => v.Contains('='))) SetValue(part, value);
                        foreach (string method in spec.Skip(2).Where(v => v.EndsWith("()")))
                        {
                            var button = Placeholders.Button(go, "btn" + method.TrimEnd('(', ')'));
                            button.transform.SetParent(row.transform, true);
                            button.target = row;
                            button.selector = method.TrimEnd('(', ')');
                        }
                    }
                Placeholders.FillTree(go);
                // "field/name:Method": the button sits on the object at that field (a state of the window, shown with it), or with no field on the window.
                foreach (string entry in selectors ?? new string[0])
                    if (entry.Contains('/')) AddButton(go, go.transform.Find(entry.Substring(0, entry.IndexOf('/'))).gameObject, entry.Substring(entry.IndexOf('/') + 1));
                if (placedIn.TryGetValue(name, out string[] places))
                    foreach (string place in places)
                    {
                        string[] names = place.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 1; i < names.Length; i++) go.transform.Find(names[i]).SetParent(go.transform.Find(names[0]), true);
                    }
                if (sized.TryGetValue(name, out string[] sizes))
                    foreach (string[] size in sizes.Select(z => z.Split(':', ' ')))
                    {
                        Transform art = go.transform.Find(size[0]);
                        (art.GetComponent<Renderer>() ?? art.gameObject.AddComponent<MeshRenderer>()).bounds = new Bounds(art.position, new Vector3(float.Parse(size[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(size[2], System.Globalization.CultureInfo.InvariantCulture), 0f));
                    }
                if (values.TryGetValue(name, out string[] set))
                    foreach (string[] value in set.Select(v => v.Split(':')))
                        SetValue(go.transform.Find(value[0]).GetComponent(value[1]), value[2]);
                if (numbered.TryGetValue(name, out string numberedClass))
                {
                    int n = 0;
                    foreach (Component part in go.GetComponentsInChildren(Placeholders.FindType(numberedClass.Split('+')[0]), true))
                    {
                        // "Class+Component": each also holds that component (an animator the code gets from it).
                        foreach (string extra in numberedClass.Split('+').Skip(1))
                            if (part.GetComponent(Placeholders.FindType(extra)) == null) part.gameObject.AddComponent(Placeholders.FindType(extra));
                        part.GetType().GetField("id").SetValue(part, ++n);
                        if (part.GetComponent<SpriteButton>() != null) part.GetComponent<SpriteButton>().param = n.ToString();
                    }
                }
                return go;
            });
        built[name] = prefab;
        return prefab;
    }
}
