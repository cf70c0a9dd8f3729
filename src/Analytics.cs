// The game's analytics: each event is recorded through the game's log as "Analytics: Name(arg, ...)" and
// counted. The count and the weight of the events since a moment (AnalyticsCost: 0.1 an event, 1 for one that
// spends or buys) tell the autosave when there is something worth saving. CalcHappiness computes the city's
// happiness that the analytics report (and the HUD shows).
using System;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;
using UnityEngine;

public static class Analytics
{
	/// <summary>
	/// Entries of NotificationStatCreated's list. Describe prints each item with its ToString, so
	/// this format is what the log shows.
	/// </summary>
	public class NotificationStatEntry
	{
		public int id;
		public string type;
		public DateTime when;

		public override string ToString()
		{
			// The "u" format prints when in sortable form ending in Z without converting it, so
			// the text is UTC only if when already was.
			return string.Format("#{0} {1} at {2:u}", id, type, when);
		}
	}

	/// <summary>
	/// The weight one plain event adds to AnalyticsCost; ten of them weigh about as much as one
	/// PAID event.
	/// </summary>
	const double PLAIN = 0.1;
	const double PAID = 1.0;

	// Seconds between two sends of the queued one-way commands.
	public static float SendInterval = 10f;

	/// <summary>
	/// Only Record changes these two, and only upward, so the difference between two readings
	/// counts what was recorded in between.
	/// </summary>
	public static int EventsCount { get; private set; }

	public static double AnalyticsCost { get; private set; }

	static void Record(string name, double cost, params object[] args)
	{
		// Every event passes through here: InventoryItemBuy("axe", 2) adds 1 to EventsCount and
		// 1.0 to AnalyticsCost, and logs InventoryItemBuy("axe", 2).
		EventsCount++;
		AnalyticsCost += cost;
		// An event with no arguments logs empty parentheses, as in GameOpen().
		Log.Write("Analytics", "{0}({1})", name, string.Join(", ", args.Select(Describe).ToArray()));
	}

	static string Describe(object value)
	{
		if (value == null)
			return "null";
		if (value is string)
			return "\"" + value + "\"";
		var list = value as System.Collections.IEnumerable;
		// JsonObject is enumerable too but is kept whole, so it prints as its JSON text. Other
		// enumerables are bracketed and described item by item: a string array of "a" and "b"
		// gives ["a", "b"].
		if (list != null && !(value is JsonObject))
			return "[" + string.Join(", ", list.Cast<object>().Select(Describe).ToArray()) + "]";
		// Numbers and other values use their own ToString, which follows the current culture for
		// types that format by it.
		return value.ToString();
	}

	// The mean happiness of the residences, in percent (0 with none); happyProvider may stand in for each
	// residence's own happiness, e.g. to foresee the effect of collecting.
	public static int CalcHappiness(Func<ITileBuilding, float> happyProvider = null)
	{
		// No buildings layer gives 0, the same as a city without residences.
		TileLayerBuildings layer = Render.Getlayer_Buildings();
		if (layer == null)
			return 0;
		// Residences are picked by BuildType alone; other tiles do not count toward the mean.
		List<ITileBuilding> residences = layer.FindTiles<ITileBuilding>(t => t.BuildType == BuildingTypeEnum.RESIDENCE).ToList();
		if (residences.Count == 0)
			return 0;
		// Each share is clamped to 0..1 before summing, so a value above 1 counts as 1. With 0.5,
		// 1.2 and 0.2 the sum is 1.7, which gives 170 / 3 = 56.7, rounded to 57.
		float sum = residences.Sum(t => Mathf.Clamp01(happyProvider != null ? happyProvider(t) : t.Happiness));
		return Mathf.RoundToInt(sum * 100f / residences.Count);
	}

	public static void ProcessStep(object process, object step, object data)
	{
		// The three values are logged in this order, and any of them may be null, which Describe
		// prints as null.
		Record("ProcessStep", PLAIN, process, step, data);
	}

	public static void ComixStart(object comixName)
	{
		Record("ComixStart", PLAIN, comixName);
	}

	public static void SocialFirstLogin(object providerId, object userId, object userName, object userInfo)
	{
		Record("SocialFirstLogin", PLAIN, providerId, userId, userName, userInfo);
	}

	public static void InventoryItemBuy(object itemName, object count)
	{
		// Spending events like this one weigh PAID (1.0), so a single purchase moves AnalyticsCost
		// as much as ten plain events.
		Record("InventoryItemBuy", PAID, itemName, count);
	}

	public static void ReportSocialCardPosted(object cardId, object providerId)
	{
		Record("ReportSocialCardPosted", PLAIN, cardId, providerId);
	}

	public static void StorageBuy()
	{
		// Has no arguments, so it logs StorageBuy() and still weighs 1.0.
		Record("StorageBuy", PAID);
	}

	public static void AutoquestComplete(object quest)
	{
		// Completing an autoquest is plain, 0.1, as is getting one.
		Record("AutoquestComplete", PLAIN, quest);
	}

	public static void QuestComplete(object questName)
	{
		Record("QuestComplete", PLAIN, questName);
	}

	public static void TutorialStep(object step)
	{
		Record("TutorialStep", PLAIN, step);
	}

	public static void PaymentTrack(object orderId, object productId)
	{
		// Weighs PAID like the other purchases; the order and product ids are logged as given.
		Record("PaymentTrack", PAID, orderId, productId);
	}

	public static void AdVideoStart(object video)
	{
		Record("AdVideoStart", PLAIN, video);
	}

	public static void GemStonePlaced(object gemClass, object property, object buildingName, object lifetime)
	{
		Record("GemStonePlaced", PLAIN, gemClass, property, buildingName, lifetime);
	}

	public static void AutoquestGet(object quest)
	{
		Record("AutoquestGet", PLAIN, quest);
	}

	public static void BankCardClick(object productType, object value, object productId)
	{
		Record("BankCardClick", PLAIN, productType, value, productId);
	}

	public static void QuestSkipTask(object quest, object task)
	{
		// Skipping a task counts as PAID, unlike QuestComplete and QuestCompleteTask, which weigh
		// 0.1.
		Record("QuestSkipTask", PAID, quest, task);
	}

	public static void Achievement(object name, object userLevel)
	{
		Record("Achievement", PLAIN, name, userLevel);
	}

	public static void ActionDolphinTrackDaily()
	{
		Record("ActionDolphinTrackDaily", PLAIN);
	}

	public static void ActionDolphinStart(object productId)
	{
		Record("ActionDolphinStart", PLAIN, productId);
	}

	public static void ActionSpinsSuccess()
	{
		// Only the success event of the spins offer is PAID; ActionSpinsShown and
		// ActionSpinsClosed weigh 0.1.
		Record("ActionSpinsSuccess", PAID);
	}

	public static void BlackFridayPromoBought(object eventName, object packName, object pack)
	{
		// Logs the event name, the pack name and the pack bought, and weighs 1.0.
		Record("BlackFridayPromoBought", PAID, eventName, packName, pack);
	}

	public static void BuildSoldFromStorage(object buildingName)
	{
		Record("BuildSoldFromStorage", PLAIN, buildingName);
	}

	public static void NavigateToUrl(object url)
	{
		Record("NavigateToUrl", PLAIN, url);
	}

	public static void FriendsHelpFix()
	{
		Record("FriendsHelpFix", PLAIN);
	}

	public static void FriendsPresentRecieved(object bonuses)
	{
		// bonuses may be a list, and Describe then prints each bonus inside brackets.
		Record("FriendsPresentRecieved", PLAIN, bonuses);
	}

	public static void GemStoneRemoved(object gemClass, object property, object buildingName)
	{
		Record("GemStoneRemoved", PLAIN, gemClass, property, buildingName);
	}

	public static void BuildingMove(object buildingName)
	{
		Record("BuildingMove", PLAIN, buildingName);
	}

	public static void BuildingSell(object buildingName)
	{
		Record("BuildingSell", PLAIN, buildingName);
	}

	public static void ManufactureLimitUp(object buildingName, object limit)
	{
		Record("ManufactureLimitUp", PLAIN, buildingName, limit);
	}

	public static void ActionDecorBuildBought()
	{
		// Buying the decor offer is PAID, while starting it (ActionDecorStarted) weighs 0.1.
		Record("ActionDecorBuildBought", PAID);
	}

	public static void UserLevelup()
	{
		Record("UserLevelup", PLAIN);
	}

	public static void TechnologyLearn(object productId)
	{
		Record("TechnologyLearn", PLAIN, productId);
	}

	public static void ActionProtectClosed()
	{
		Record("ActionProtectClosed", PLAIN);
	}

	public static void ActionSpinsShown()
	{
		Record("ActionSpinsShown", PLAIN);
	}

	public static void ActionSpinsClosed()
	{
		Record("ActionSpinsClosed", PLAIN);
	}

	public static void ActionStorageShown(object cells, object rubiesCost)
	{
		// rubiesCost is only logged; showing the offer weighs 0.1 whatever the price.
		Record("ActionStorageShown", PLAIN, cells, rubiesCost);
	}

	public static void ActionStorageClosed()
	{
		Record("ActionStorageClosed", PLAIN);
	}

	public static void ActionTerritoryClosed()
	{
		Record("ActionTerritoryClosed", PLAIN);
	}

	public static void AdminAward()
	{
		Record("AdminAward", PLAIN);
	}

	public static void AdVideoWindowOpened(object bannerUrl, object marketUrl)
	{
		Record("AdVideoWindowOpened", PLAIN, bannerUrl, marketUrl);
	}

	public static void AdVideoToMarket(object bannerUrl, object marketUrl)
	{
		Record("AdVideoToMarket", PLAIN, bannerUrl, marketUrl);
	}

	public static void AutoPromoClosed(object promoName, object pack)
	{
		Record("AutoPromoClosed", PLAIN, promoName, pack);
	}

	public static void ProductSell(object productName, object count, object forQuest)
	{
		Record("ProductSell", PLAIN, productName, count, forQuest);
	}

	public static void AutoquestTimeout(object quest)
	{
		Record("AutoquestTimeout", PLAIN, quest);
	}

	public static void BuildingConstructionSpeedup(object buildingName, object upgrading)
	{
		// Speeding up construction is PAID whether or not upgrading is set; that flag is only
		// logged.
		Record("BuildingConstructionSpeedup", PAID, buildingName, upgrading);
	}

	public static void ShowBreakdownTooltip()
	{
		Record("ShowBreakdownTooltip", PLAIN);
	}

	public static void HappySpeedup(object buildingName)
	{
		// HappySpeedup, ResearchSpeedup and ProductSpeedUp are all PAID, one point each.
		Record("HappySpeedup", PAID, buildingName);
	}

	public static void ContractStart(object contractType)
	{
		Record("ContractStart", PLAIN, contractType);
	}

	public static void ContractFinish(object contractType)
	{
		Record("ContractFinish", PLAIN, contractType);
	}

	public static void BonusDaily(object dayIndex, object rubyFarmConstructed)
	{
		Record("BonusDaily", PLAIN, dayIndex, rubyFarmConstructed);
	}

	public static void QuestDialog(object questId, object afterQuest, object page, object seconds)
	{
		// seconds is logged as passed, so its unit comes from the caller.
		Record("QuestDialog", PLAIN, questId, afterQuest, page, seconds);
	}

	public static void GarbageCollect(object name)
	{
		Record("GarbageCollect", PLAIN, name);
	}

	public static void ResearchSpeedup(object buildingName)
	{
		Record("ResearchSpeedup", PAID, buildingName);
	}

	public static void ProductBuy(object productName, object count)
	{
		// ProductBuy weighs 1.0 whatever the count, while ProductSell stays at 0.1.
		Record("ProductBuy", PAID, productName, count);
	}

	public static void ProductSpeedUp(object productName, object buildingName)
	{
		Record("ProductSpeedUp", PAID, productName, buildingName);
	}

	public static void ManufactureUpgrade(object buildingName)
	{
		Record("ManufactureUpgrade", PLAIN, buildingName);
	}

	public static void ActionDolphinBuildingProtectUsed(object buildingName)
	{
		Record("ActionDolphinBuildingProtectUsed", PLAIN, buildingName);
	}

	public static void ManufactureUpgradeByBonus(object buildingName)
	{
		Record("ManufactureUpgradeByBonus", PLAIN, buildingName);
	}

	public static void VideoAdQuestCompleted(object reward)
	{
		Record("VideoAdQuestCompleted", PLAIN, reward);
	}

	public static void GemStoneDrop(object gemClass, object property, object spawnEvent)
	{
		Record("GemStoneDrop", PLAIN, gemClass, property, spawnEvent);
	}

	public static void SnapshotSave()
	{
		Record("SnapshotSave", PLAIN);
	}

	public static void SnapshotShare()
	{
		Record("SnapshotShare", PLAIN);
	}

	public static void WOFTrackBuySpin()
	{
		// Buying a spin is PAID, and the event carries no details.
		Record("WOFTrackBuySpin", PAID);
	}

	public static void KakaoFriendsCountInGame(object count)
	{
		// count is logged as given; the two friend counts are separate events, each weighing 0.1.
		Record("KakaoFriendsCountInGame", PLAIN, count);
	}

	public static void KakaoFriendsCountNotInGame(object count)
	{
		Record("KakaoFriendsCountNotInGame", PLAIN, count);
	}

	public static void NotificationSet(object id, object tag)
	{
		Record("NotificationSet", PLAIN, id, tag);
	}

	public static void NotificationAccepted(object id)
	{
		Record("NotificationAccepted", PLAIN, id);
	}

	public static void NotificationStatAcceptedClient(object id, object secondsLate)
	{
		Record("NotificationStatAcceptedClient", PLAIN, id, secondsLate);
	}

	public static void NotificationStatAcceptedServer(object id)
	{
		Record("NotificationStatAcceptedServer", PLAIN, id);
	}

	public static void NotificationStatCreated(object entries)
	{
		// entries may be a list of NotificationStatEntry, each printed as #id type at time inside
		// the brackets.
		Record("NotificationStatCreated", PLAIN, entries);
	}

	public static void NotificationStatNotAccepted()
	{
		Record("NotificationStatNotAccepted", PLAIN);
	}

	public static void ActionDecorStarted(object buildingName)
	{
		Record("ActionDecorStarted", PLAIN, buildingName);
	}

	public static void ActionTerritoryStarted()
	{
		Record("ActionTerritoryStarted", PLAIN);
	}

	public static void ActionTerritoryShown(object level)
	{
		Record("ActionTerritoryShown", PLAIN, level);
	}

	public static void ActionTerritorySuccess()
	{
		// ActionTerritorySuccess, ActionProtectSuccess, ActionToolsSuccess and
		// ActionStorageSuccess are the PAID ends of their offers; the Shown, Started and Closed
		// events weigh 0.1.
		Record("ActionTerritorySuccess", PAID);
	}

	public static void ActionProtectSuccess()
	{
		Record("ActionProtectSuccess", PAID);
	}

	public static void ActionProtectShown(object buildingName)
	{
		Record("ActionProtectShown", PLAIN, buildingName);
	}

	public static void ActionToolsShown(object tools)
	{
		Record("ActionToolsShown", PLAIN, tools);
	}

	public static void ActionToolsSuccess(object duration)
	{
		// duration is only logged; the weight stays 1.0 whatever its value.
		Record("ActionToolsSuccess", PAID, duration);
	}

	public static void ActionStorageSuccess()
	{
		Record("ActionStorageSuccess", PAID);
	}

	public static void QuestCreateProductionSubQuest(object quest)
	{
		Record("QuestCreateProductionSubQuest", PLAIN, quest);
	}

	public static void QuestCreate(object quest)
	{
		Record("QuestCreate", PLAIN, quest);
	}

	public static void QuestCompleteTask(object questName, object taskName)
	{
		Record("QuestCompleteTask", PLAIN, questName, taskName);
	}

	public static void AutoquestCreate(object taskType, object timer, object quest)
	{
		Record("AutoquestCreate", PLAIN, taskType, timer, quest);
	}

	public static void AutoquestCancel(object quest)
	{
		Record("AutoquestCancel", PLAIN, quest);
	}

	public static void AutoquestSpeedUpRegen(object quest)
	{
		// Speeding up regeneration is PAID, while creating, cancelling or timing out an autoquest
		// weighs 0.1.
		Record("AutoquestSpeedUpRegen", PAID, quest);
	}

	public static void GameSaveConflictShown(object mine, object theirs, object source)
	{
		// Both save descriptions and the source go through Describe, so a null side prints as
		// null.
		Record("GameSaveConflictShown", PLAIN, mine, theirs, source);
	}

	public static void GameSaveApplied(object saveInfo)
	{
		Record("GameSaveApplied", PLAIN, saveInfo);
	}

	public static void GameSaveTriggered(object trigger)
	{
		// Recording a trigger is itself an event: it adds one to EventsCount and 0.1 to
		// AnalyticsCost.
		Record("GameSaveTriggered", PLAIN, trigger);
	}

	public static void EndSessionEvent()
	{
		// Session and open or close events carry no arguments and weigh 0.1 like any plain event.
		Record("EndSessionEvent", PLAIN);
	}

	public static void GameClose()
	{
		Record("GameClose", PLAIN);
	}

	public static void StartSessionEvent()
	{
		Record("StartSessionEvent", PLAIN);
	}

	public static void GameOpen()
	{
		Record("GameOpen", PLAIN);
	}

	public static void SendDeepLinks()
	{
		Record("SendDeepLinks", PLAIN);
	}

	public static void UserLogined(object providerId, object userId)
	{
		// Both ids are logged as given, provider first.
		Record("UserLogined", PLAIN, providerId, userId);
	}

	public static void SocialRelationReplaceUser(object status, object uid, object token)
	{
		Record("SocialRelationReplaceUser", PLAIN, status, uid, token);
	}

	public static void SocialRelationAskYesAuto(object status)
	{
		Record("SocialRelationAskYesAuto", PLAIN, status);
	}

	public static void SocialRelationAsk(object status, object isOld)
	{
		Record("SocialRelationAsk", PLAIN, status, isOld);
	}

	public static void TechnologyLevelup(object productId, object level)
	{
		Record("TechnologyLevelup", PLAIN, productId, level);
	}

	public static void FlowerCollect()
	{
		Record("FlowerCollect", PLAIN);
	}

	public static void TerritoryBuy(object level)
	{
		// Buying territory is PAID, with the level logged as given.
		Record("TerritoryBuy", PAID, level);
	}

	public static void UFoOpenBay(object questName, object count, object prize)
	{
		Record("UFoOpenBay", PLAIN, questName, count, prize);
	}

	public static void RENNEZAPromoShow(object slotType)
	{
		// The four RENNEZAPromo events share one shape: slotType is logged as given and the weight
		// is 0.1.
		Record("RENNEZAPromoShow", PLAIN, slotType);
	}

	public static void RENNEZAPromoClick(object slotType)
	{
		Record("RENNEZAPromoClick", PLAIN, slotType);
	}

	public static void RENNEZAPromoMarket(object slotType)
	{
		Record("RENNEZAPromoMarket", PLAIN, slotType);
	}

	public static void RENNEZAPromoClose(object slotType)
	{
		// Closing weighs 0.1, like showing, clicking and going to the market.
		Record("RENNEZAPromoClose", PLAIN, slotType);
	}
}
