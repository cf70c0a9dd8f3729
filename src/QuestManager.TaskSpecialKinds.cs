/*
 * Supplies the per-kind behaviour of quest tasks. Each nested class overrides hooks of
 * QuestTaskSpecial: ProcessEvent reacts to game events, ShowDestination points the player at where
 * the task can be done, CanAdvance and IsInProgress report whether it can start or is under way,
 * UpdateProgress and Start refresh task.progress, and ValidateDestination finishes tasks whose
 * goal is already met. All of them read and write the shared task and its quest, and query global
 * state through DataCore.Instance and the buildings layer from Render. Completion usually has two
 * steps: the task is marked complete or given full progress, then quest.TryComplete is called.
 * Several kinds also drive tutorial steps, UI windows, video ads and social logins.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;

public partial class QuestManager
{
	/// <summary>
	/// Выполнение и отмена квестов для mini-квестом
	/// </summary>
	private abstract partial class QuestTaskSpecial : IQuestTaskSpecial
	{
		#region Inner subclasses

		/// <summary>
		/// Отсылка пришедшей ссылки строительству
		/// </summary>
		public partial class SecretLabProduct : QuestManager.QuestTaskSpecial
		{
			/// <summary>
			/// Reacts only to progress events whose destID equals the task's. It moves the quest
			/// into the PROGRESS state and shows the task's progress in the quest scroll, but does
			/// not complete the task here.
			/// </summary>
			public override void ProcessEvent(TaskEventArgs args)
			{
				if(args is QuestManager.TaskProgressEventArgs  && this.task.destID == args.destID)
				{
					this.task.baseQuest.SetState(QuestManager.eState.PROGRESS);
					SceneControl.Instance.mainUIController.guiQuestsScroll.ShowProgress(this.task);
				}
			}


			/// <summary>
			/// Uses the same product destination helper as the Product kind.
			/// </summary>
			public override void ShowDestination()
			{
				this.ShowProductDestination();
			}
		}

		/// <summary>
		/// Spesial treatment for 'repair' quest: restore good face after building is repaired
		/// </summary>
		public class RepairBuilding : QuestTaskSpecial
		{
			/// <summary>
			/// A repairBuilding event for the same building marks the task complete before asking
			/// the quest to try completing, so the quest's check runs with this task already done.
			/// </summary>
			public override void ProcessEvent(TaskEventArgs args)
			{
				if (args.type == TaskData.eTaskType.repairBuilding && this.task.destID == args.destID) {
					task.Complete();
					this.task.quest.TryComplete();
				}
			}

			public override void ShowDestination()
			{
				// Finds the first building tile whose Name equals destID. The arrow and map mark
				// appear only while that building has an active breakdown, so a repaired or
				// missing building gets no marker.
				var tile = Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(t => t.Name == task.destID);
				if (tile != null && tile.ActiveBreakdown != null) {
					ShowAndMarkOnMap(tile);
					// An automatic help-fix request is sent only when the current friend-help
					// target is a different building, so the same tile is not requested again.
					if (GameFriendsManager.CurrentAskFriendData.building != tile)
						GameFriendsManager.helpFix_RequestAuto(null, null);
				}
				// Если выполнялся квест,связанный с ВОФом, обращаемся к классу Wof для показа подсказки
				if (task.quest.name == WOF_DISCOVER_QUEST)
				{
					// This tutorial step runs even when no broken building was found, because the
					// check sits outside the tile test.
					SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.QuestRepairShowDest);
				}

			}

		}

		public class SpinWOF : QuestTaskSpecial
		{
			public override void ProcessEvent(TaskEventArgs args)
			{
				// Any spinWOF event completes the task; unlike the repair kind, destID is not
				// compared.
				if (args.type == TaskData.eTaskType.spinWOF)
				{
					task.Complete();
					this.task.quest.TryComplete();
				}
			}

			public override void ShowDestination()
			{
				// The destination is a fixed building name, not task.destID. If that building is
				// absent, nothing is marked, but the tutorial step below still runs.
				var tile = Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(t => t.Name == "quest_house23");
				if (tile != null)
					ShowAndMarkOnMap(tile);
				if (task.quest.name == WOF_SPIN_QUEST)
				{
					SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.QuestSpinShowDest);
				}

			}
		}

		/// <summary>
		/// Setup Product quest
		/// </summary>
		public class Product : QuestTaskSpecial
		{
			public override void ShowDestination()
			{
				this.ShowProductDestination();
			}


			/// <summary>
			/// Because &amp;&amp; binds tighter than ||, this is true in two cases. In the first,
			/// the task is open, the product exists in productData, can be produced now, and some
			/// production building lists it. In the second, any READY building has destID as its
			/// active product; this branch does not check isComplete.
			/// </summary>
			public override bool CanAdvance()
			{
				ProductData productData;
				return !task.isComplete
				       && DataCore.Instance.productData.TryGetValue(task.destID, out productData) && productData.CanProduced(false)
				       && Render.Getlayer_Buildings().AllTiles.Any(b => b.BuildType == BuildingTypeEnum.PRODUCTION &&
				                                                         b.BuildData.Productions.Contains(task.destID))
				       || Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(
					       tile => tile.BuildState == BuildingState.READY && tile.ActiveProduct != null && tile.ActiveProduct.Name == task.destID
				       ) != null;
			}


			/// <summary>
			/// An empty destID makes any producing tile count, so the task reads as in progress
			/// whenever anything is being produced.
			/// </summary>
			public override bool IsInProgress()
			{
				if (task.isComplete)
					return false;

				return Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(tile => tile.IsProdutionInProgress && (string.IsNullOrEmpty(task.destID) || tile.ActiveProduct.Name == task.destID)) != null;
			}

			/// <summary>
			/// Получает, задает отображаемый текст задания
			/// </summary>
			public override string localizedDescription
			{
				get
				{
					// Takes the base text and fills in the product-name placeholder for this
					// task's product.
					string locString = base.localizedDescription;
					locString = LocalizeProductName(locString, task.destID);
					return locString;
				}
			}

			/// <summary>
			/// Replaces every "&lt;ProductName&gt;" with the product's localized name in lower
			/// case. For example, "Make &lt;ProductName&gt;" with the name "Bread" gives "Make
			/// bread". A null or unknown product id returns the text unchanged. Other kinds reuse
			/// this for their descriptions.
			/// </summary>
			public static string LocalizeProductName(string locString, string productID)
			{
				var core = DataCore.Instance;
				if (productID != null && core.productData.ContainsKey(productID))
				{
					locString = locString.Replace("<ProductName>", core.productData[productID].localizedName.ToLower());
				}
				return locString;
			}
		}

		public class GemProductTutor : Product
		{
			/// <summary>
			/// Matches only when the event's tile is the gems tutorial's building and that building
			/// was built with a gem. Because of the direct cast, args must be a
			/// TileProgressEventArgs; any other type throws InvalidCastException.
			/// </summary>
			public override bool MatchDestination(TaskProgressEventArgs args)
			{
				var building = GetBuilding();
				var tileArgs = (TileProgressEventArgs)args;
				return building == tileArgs.tile && GetTutor().IsBuildWithGem(building);
			}

			/// <summary>
			/// Prefers the tutorial's building and falls back to the ordinary product destination
			/// when there is none.
			/// </summary>
			public override void ShowDestination()
			{
				var building = GetBuilding();
				if(building != null)
					ShowAndMarkOnMap(building);
				else
					base.ShowDestination();
			}

			/// <summary>
			/// Always reports true, unlike Product, which checks production conditions.
			/// </summary>
			public override bool CanAdvance()
			{
				return true;
			}

			/// <summary>
			/// Looks up the gems tutorial on every call; nothing is cached.
			/// </summary>
			Tutorials.GemsTutorial GetTutor()
			{
				return DataCore.tutorials.GetTutor<Tutorials.GemsTutorial>();
			}

			TileBuilding GetBuilding()
			{
				return GetTutor().GetBuilding();
			}
		}

		/// <summary>
		/// COINS collect or ECOLOGY reach
		/// </summary>
		public class Reach : QuestTaskSpecial
		{
			public override void ShowDestination()
			{
				// For "coins" nothing is shown. For "ecology" the store opens at the first decor,
				// in buildData's enumeration order, that is unlocked at the player's level and
				// adds ecology. Any other id is treated as a product.
				switch (task.destID)
				{
					case "coins":
						break; // any open tile here
					case "ecology":
						foreach (var build in DataCore.Instance.buildData)
						{
							if (build.Value.BuildType == BuildingTypeEnum.DECOR
							    && build.Value.MinLevel <= DataCore.Instance.level
							    && build.Value.Ecology > 0)
							{
								ShowInStore(build.Key);
								// This break leaves only the foreach, so at most one decor is
								// shown; the break after the loop leaves the switch.
								break;
							}
						}
						break;

					default:
						this.ShowProductDestination();
						break;
				}
			}


			/// <summary>
			/// Reach events complete the task once the reported value meets the target; every other
			/// event type goes to the base handler.
			/// </summary>
			public override void ProcessEvent(TaskEventArgs args)
			{
				var argsTaskReach = args as TaskReachEventArgs;
				if (argsTaskReach != null)
				{
					// ignore the event while the quest hasn't been shown yet
					if (!task.quest.visible)
						return;

					// A count below 1 is treated as 1. With count 0, any val of 1 or more
					// completes the task; with count 500, a val of 499 does not.
					if (this.task.destID == argsTaskReach.destID &&
						argsTaskReach.val >= (this.task.count < 1 ? 1 : this.task.count))
					{
						// Sets isComplete directly, then moves the quest to PROGRESS before asking
						// it to complete.
						this.task.isComplete = true;
						this.task.baseQuest.SetState(QuestManager.eState.PROGRESS);
						task.baseQuest.TryComplete();
					}
				}
				else
					base.ProcessEvent(args);
			}


			
			/// <summary>
			/// After the base update, copies the live value into task.progress. This is coins or
			/// ecology from DataCore, otherwise the stored amount of the product, or 0 when the
			/// product has no storage entry.
			/// </summary>
			public override void UpdateProgress()
			{
				base.UpdateProgress();
				var core = DataCore.Instance;
				switch (task.destID)
				{
					case "coins":
						task.progress = core.coins;
						break;
					case "ecology":
						task.progress = core.ecology;
						break;
					default:
						if (core.productStorage.ContainsKey(task.destID)) {
							task.progress = core.productStorage[task.destID];
						} else {
							task.progress = 0;
						}
						break;
				}
			}
			
		}

		public class SellProduct : QuestTaskSpecial
		{
			/// <summary>
			/// When the player already holds some of the product, points an arrow at the storage
			/// button and records the product id in GUIWndBigStorage for the storage window.
			/// Otherwise it uses the product destination helper.
			/// </summary>
			public override void ShowDestination()
			{
				// show storage open button
				if (DataCore.Instance.productStorage[task.destID] > 0) {
					Render.MakeArrowForSprite(UIController.GetStorageBtn(), Render.ArrowType.top);
					GUIWndBigStorage.questProductID = task.destID;
				}
				else {
					this.ShowProductDestination();
				}
			}

			/// <summary>
			/// Both checks here always return true, so this kind is always startable and always
			/// reported as in progress.
			/// </summary>
			public override bool CanAdvance()
			{
				return true;
			}

			public override bool IsInProgress()
			{
				return true;
			}
		}

		/// <summary>
		/// Расширение карты
		/// </summary>
		public class ExpandMap : QuestTaskSpecial
		{
			/// <summary>
			/// destID holds a territory number, and int.Parse throws FormatException for a
			/// non-numeric id. Existing quest arrows are hidden before the territory arrow is
			/// shown.
			/// </summary>
			public override void ShowDestination()
			{
				int id = int.Parse(this.task.destID);
				GUIQuests.HideArrows();
				TerritoryData.ShowArrowTerritory(id);

			}

			/// <summary>
			/// True only for an open task whose territory exists and can currently be bought.
			/// </summary>
			public override bool CanAdvance()
			{
				if (task.isComplete)
					return false;

				TerritoryData t;
				if (DataCore.Instance.territories.TryGetValue(int.Parse(this.task.destID), out t))
				{
					return t.CanBuy();
				}
				return false;
			}

			/// <summary>
			/// When the territory was already purchased, completes the task at once by filling
			/// progress to count and asking the quest to complete.
			/// </summary>
			public override void ValidateDestination()
			{
				TerritoryData t;
				DataCore.Instance.territories.TryGetValue(int.Parse(this.task.destID), out t);

				if (t.purchased)
				{
					// .count used too
					task.progress = task.count;
					task.quest.TryComplete();
				}
			}
		}

		


		public class LearnTech : QuestTaskSpecial
		{
			/// <summary>
			/// Opens the technology window for a known technology id; an unknown id is only logged
			/// and nothing is shown.
			/// </summary>
			public override void ShowDestination()
			{
				if (DataCore.Instance.technologies.ContainsKey(task.destID))
				{
					GUIWndAchievements.ShowTechnologieWindow(task.destID);
				}
				else
				{
					ALNOMEX.Log.Error("Error Not Found Technology Name : " + task.destID);
				}
			}

			/// <summary>
			/// True only while the task is open and the technology's data reports it can be
			/// learned; an unknown id gives false.
			/// </summary>
			public override bool CanAdvance()
			{
				if (task.isComplete)
					return false;

				Technology t;
				if (DataCore.Instance.technologies.TryGetValue(task.destID, out t))
				{
					return t.data.CanLearn();
				}
				return false;
			}

			/// <summary>
			/// A technology with a level above 0 counts as learned. The manager is told first, then
			/// the quest tries to complete. Level 0 or an unknown id leaves progress as the base
			/// update set it.
			/// </summary>
			public override void UpdateProgress()
			{
				base.UpdateProgress();

				Technology t;
				if (DataCore.Instance.technologies.TryGetValue(task.destID, out t))
				{
					if (t.level > 0)
					{
						task.quest.manager.LearnedTechnology(task.destID);

						task.quest.TryComplete();
						return;
					}
				}
			}

		}

		public class UpgradeTech : QuestTaskSpecial
		{
			public override void ShowDestination()
			{
				if (DataCore.Instance.technologies.ContainsKey(task.destID)) {
					GUIWndAchievements.ShowTechnologieWindow(task.destID);
				}
				else {
					ALNOMEX.Log.Error("Error Not Found Technology Name : " + task.destID);
				}
			}

			/// <summary>
			/// Uses the quest's arrow target, or else picks a building through
			/// SelectTileForUpgradeBuildHilite. The task can advance if that building is in the
			/// UPGRADING_COMPLETE state, or if coins cover the upgrade price for its current level.
			/// For example, 500 coins against a price of 400 gives true.
			/// </summary>
			public override bool CanAdvance()
			{
				if (task.isComplete)
					return false;

				var tile = task.quest.ArrowTarget;

				if (tile == null)
					tile = SelectTileForUpgradeBuildHilite(Render.Getlayer_Buildings(), false);

				if (tile != null)
				{
					var data = tile.BuildData;

					if (tile.BuildState == BuildingState.UPGRADING_COMPLETE) {
						return true;
					}

					if (DataCore.Instance.coins >= data.upgradeGameMoney(tile.Level)) {
						return true;
					}
				}

				return false;
			}


			/// <summary>
			/// In progress while any building whose BuildData.Name equals destID is upgrading; the
			/// match is on the building type's name, not on a tile id.
			/// </summary>
			public override bool IsInProgress()
			{
				if (task.isComplete)
					return false;

				return Render
					.Getlayer_Buildings()
					.FindFirstTile<TileBuilding>(tile => tile.IsUpgrading && tile.BuildData.Name == task.destID) != null;
			}
		}

		public class OpenURL : QuestTaskSpecial
		{
			/// <summary>
			/// Opens destID as a URL through Core.OpenURL, then switches the game to a new play
			/// state.
			/// </summary>
			public override void ShowDestination()
			{
				Core.OpenURL(this.task.destID, 0.3f);
				GameState.switchTo(new GameStatePlay());
			}

			public override bool CanAdvance()
			{
				return true;
			}
		}

		public class ReseachPlace : QuestTaskSpecial
		{
			public override void ShowDestination()
			{
				// Buildings are matched by QuestBuildingDataKey equal to destID; nothing is shown
				// when no tile matches.
				var building = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(tile => tile.QuestBuildingDataKey == task.destID);
				if(building != null)
					ShowAndMarkOnMap(building);
			}

			/// <summary>
			/// Can advance while open if a matching building stands on a purchased territory and is
			/// not researching; a tile without a territory is skipped.
			/// </summary>
			public override bool CanAdvance()
			{
				if (task.isComplete)
					return false;

				return Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(tile => {
					if(tile.QuestBuildingDataKey != task.destID) return false;
					var territory = tile.GetTerritory();
					if(territory == null ) return false;

					return territory.purchased && !tile.IsResearching;
				}) != null;
			}
			public override bool IsInProgress()
			{
				if (task.isComplete)
					return false;

				return Render
					.Getlayer_Buildings()
					.FindFirstTile<TileBuilding>(tile => tile.IsResearching && tile.QuestBuildingDataKey == task.destID) != null;
			}

			/// <summary>
			/// In either of the cases below, fills progress to count and asks the quest to
			/// complete.
			/// </summary>
			public override void ValidateDestination()
			{
				// building missing or fully researched
				var building = Render.Getlayer_Buildings()
					.FindFirstTile<ITileBuilding>(tile => tile.QuestBuildingDataKey == task.destID);
				if(building == null || building.Level == building.MaxLevel)
				{
					task.progress = task.count;
					task.quest.TryComplete();
				}
			}

			/// <summary>
			/// Skips research on the first matching building, if one exists.
			/// </summary>
			public override void Skip()
			{
				var tile = targetTile;
				if(tile != null)
					tile.SkipResearch();
			}

			/// <summary>
			/// Each read searches the buildings layer again; the result is not cached.
			/// </summary>
			TileBuilding targetTile
			{
				get
				{
					return Render.Getlayer_Buildings()
						.FindFirstTile<TileBuilding>(tile => tile.QuestBuildingDataKey == task.destID);
				}
			}
		}

		public class JoinToGroup : QuestTaskSpecial, IWebGLUrlSource
		{
			/// <summary>
			/// Closes every window before starting the group-join tutorial flow.
			/// </summary>
			public override void ShowDestination()
			{
				WindowsController.Instance.CloseAllWindows();
				SceneControl.Instance.tutorial.StartJoinSG();
			}

			public override bool CanAdvance() { return true; }

			/// <summary>
			/// The URL is a fixed page address passed through CompleteScheme, unlike
			/// JoinToSocialGroup, which builds it from destID.
			/// </summary>
			string IWebGLUrlSource.url { get { return GameUris.CompleteScheme("facebook.com/example.page", GameUris.Schemes.ValidOrDefault); } }
		}

		/// <summary>
		/// Дословный перевод задачи: присоединиться к группе ВК
		/// </summary>
		public class JoinToSocialGroup : QuestTaskSpecial, IWebGLUrlSource
		{
			public override void ShowDestination()
			{
				// The callback opens destID as a URL only after a successful login and only when
				// destID is set; after a failed login nothing happens.
				Action<bool> goWnd = logined =>
				{
					if (logined && task.destID != null)
					{
						WindowsController.Instance.CloseAllWindows();
						Core.OpenURL(task.destID, 0.3f);
					}
				};

				// A player who is already logged in goes straight to the URL; otherwise the same
				// callback runs when Login finishes.
				var soc = Core.SocialManager.GetProvider<VkontakteProvider>();
				if (soc.IsLogined)
				{
					goWnd(true);
				}
				else
				{
					soc.Login(goWnd);
				}
			}

			public override bool CanAdvance()
			{
				// когда нет сети, квест восстановить нельзя, иначе будет ошибка
				return Application.internetReachability != NetworkReachability.NotReachable;
			}

			string IWebGLUrlSource.url { get { return GameUris.CompleteScheme(task.destID, GameUris.Schemes.ValidOrDefault); } }
		}
			

		public class InviteFriend : QuestTaskSpecial
		{
			public override void ShowDestination()
			{
				// Closes open windows, then queues the social friends window on its invite-list
				// tab.
				WindowsController.Instance.CloseAllWindows();
				WindowsController.EnqueueWindow(Prefabs.wndSocialFriends, GUIWndSocialFriends.Tab.InviteList);
			}

			public override bool CanAdvance() { return true; }
		}


		public class BaseFriend : QuestTaskSpecial
		{
			public override void ShowDestination()
			{
				SceneControl.Instance.ShowFriends();
			}

			public override bool CanAdvance() { return true; }
		}
		
		public class InsertGemTutor : QuestTaskSpecial
		{
			/// <summary>
			/// Ignores the event's content: it matches as soon as the gems tutorial finds any
			/// building with a gem.
			/// </summary>
			public override bool MatchDestination(TaskProgressEventArgs args)
			{
				var tutor = DataCore.tutorials.GetTutor<Tutorials.GemsTutorial>();
				return tutor.FindBuildWithGem() != null;
			}

			/// <summary>
			/// Marks the building the tutorial selects for this task and tells the tutorial it was
			/// shown. With no such building, the store opens at destID instead.
			/// </summary>
			public override void ShowDestination()
			{
				var tutor = DataCore.tutorials.GetTutor<Tutorials.GemsTutorial>();
				TileBuilding building = tutor.InsertGemSelectBuilding(task);
				if(building != null)
				{
					ShowAndMarkOnMap(building);
					tutor.InsertGemBuildingShown();
				}
				else
				{
					ShowInStore(task.destID);
				}
			}

			public override bool CanAdvance()
			{
				return true;
			}
		}
	

		/// <summary>
		/// Собрать цветочки
		/// </summary>
		public class MiniCollectFlower : QuestManager.QuestTaskSpecial
		{
			/// <summary>
			/// Points at the first service building flagged as a flower and stores it as the
			/// quest's arrow target. With none, it shows the alert_no_flower_wait alert.
			/// </summary>
			public override void ShowDestination()
			{
				Predicate<ITileBuilding> buildingPredicate = tile => tile.BuildType == BuildingTypeEnum.SERVICE && tile.IsFlower;

				ITileBuilding building = Render.Getlayer_Buildings().FindFirstTile(buildingPredicate);
				if(building != null)
				{
					task.quest.ArrowTarget = building;
					ShowAndMarkOnMap(building);
				}
				else
					GUIAlertPanel.GUIAlert(Localize.Text("alert_no_flower_wait", null), true);
			}

			
			/// <summary>
			/// Can advance while open and at least one flower building exists, using the same
			/// filter as ShowDestination.
			/// </summary>
			public override bool CanAdvance()
			{
				if (task.isComplete)
					return false;

				Predicate<ITileBuilding> buildingPredicate = tile => tile.BuildType == BuildingTypeEnum.SERVICE && tile.IsFlower;

				return Render.Getlayer_Buildings().FindFirstTile(buildingPredicate) != null;
			}

			/// <summary>
			/// A progress event arriving while the quest is hidden calls ChangeCount(-1) instead of
			/// the base handling. Other events, or any event once the quest is visible, go to the
			/// base.
			/// </summary>
			public override void ProcessEvent(TaskEventArgs args)
			{
				if (!task.quest.visible && args is TaskProgressEventArgs) {
					ChangeCount(-1);
				} else {
					base.ProcessEvent(args);
				}
			}
		}

		/// <summary>
		/// Избавиться от условного мусора (мизинец, часы)
		/// </summary>
		public class MiniDestroyGarbage : QuestManager.QuestTaskSpecial
		{
			/// <summary>
			/// Same flow as the flower kind, but filters service buildings flagged as garbage and
			/// uses the alert_no_garbage_wait alert.
			/// </summary>
			public override void ShowDestination()
			{
				Predicate<ITileBuilding> buildingPredicate = tile => tile.BuildType == BuildingTypeEnum.SERVICE && tile.IsGarbage;

				ITileBuilding building = Render.Getlayer_Buildings().FindFirstTile(buildingPredicate);
				if(building != null)
				{
					task.quest.ArrowTarget = building;
					ShowAndMarkOnMap(building);
				}
				else
					GUIAlertPanel.GUIAlert(Localize.Text("alert_no_garbage_wait", null), true);
			}


			/// <summary>
			/// Can advance while open and any garbage building exists.
			/// </summary>
			public override bool CanAdvance()
			{
				if (task.isComplete)
					return false;

				Predicate<ITileBuilding> buildingPredicate = tile => tile.BuildType == BuildingTypeEnum.SERVICE && tile.IsGarbage;

				return Render.Getlayer_Buildings().FindFirstTile(buildingPredicate) != null;
			}

			/// <summary>
			/// Hidden-quest progress events call ChangeCount(-1), as in the flower kind; everything
			/// else goes to the base.
			/// </summary>
			public override void ProcessEvent(TaskEventArgs args)
			{
				if (!task.quest.visible && args is TaskProgressEventArgs) {
					ChangeCount(-1);
				} else {
					base.ProcessEvent(args);
				}
			}
		}

		public class MiniReachAndSellProduct : QuestManager.QuestTaskSpecial
		{
			/// <summary>
			/// Seeds progress from the current storage amount of the product when the task starts.
			/// </summary>
			public override void Start()
			{
				task.progress = DataCore.Instance.productStorage[task.destID];
			}

			public override void ShowDestination()
			{
				this.ShowProductDestination();
			}


			/// <summary>
			/// A progress event puts the quest in PROGRESS and recounts from storage. For other
			/// events the base handler runs first, and if a visibility change leaves the quest
			/// visible, progress is recounted too.
			/// </summary>
			public override void ProcessEvent(TaskEventArgs args)
			{
				if (args is TaskProgressEventArgs)
				{
					// забрали продукт нужного нам типа
					this.task.baseQuest.SetState(QuestManager.eState.PROGRESS);
					UpdateProgress();
				}
				else
				{
					base.ProcessEvent(args);
					if (args is QuestManager.VisibilityChangeEventArgs  && this.task.quest.visible == true)
					{
						UpdateProgress();
					}
				}
			}



			/// <summary>
			/// Progress always equals the stored amount, so it drops again when stock goes down.
			/// The task tries to complete before the quest does, and the base update runs last.
			/// </summary>
			public override void UpdateProgress()
			{
				task.progress = DataCore.Instance.productStorage[task.destID];
				task.TryComplete();
				((QuestManager.BaseQuest)task.quest).TryComplete();
				base.UpdateProgress();
			}


			/// <summary>
			/// Can advance while open if the production building found for the product is idle and
			/// not broken; IsInProgress below tests the same building for running production.
			/// </summary>
			public override bool CanAdvance()
			{
				if (task.isComplete)
					return false;
				
				var building = GetProductionDestination();
				return building != null && !building.IsProdutionInProgress && !building.IsProductionBroken;
			}


			public override bool IsInProgress()
			{
				if (task.isComplete)
					return false;

				var building = GetProductionDestination();
				return building != null && building.IsProdutionInProgress;

			}

			public override string localizedDescription
			{
				get
				{
					string locString = base.localizedDescription;
					locString = Product.LocalizeProductName(locString, task.destID);
					return locString;
				}
			}
		}

		/// <summary>
		/// Даёт прибыль от бизнеса
		/// </summary>
		public class MiniMakeProfitFromBusiness : QuestTaskSpecial
		{
			/// <summary>
			/// Opens the store at destID.
			/// </summary>
			public override void ShowDestination()
			{
				ShowInStore(task.destID);
			}
		}

		/// <summary>
		/// Прибить любовную болезнь
		/// </summary>
		public class MiniReachMaxHappiness : QuestManager.QuestTaskSpecial
		{
			/// <summary>
			/// Both happiness kinds share this destination helper and CanReachHappiness; they
			/// differ only in the generator whose candidates ValidateDestination passes on.
			/// </summary>
			public override void ShowDestination()
			{
				ShowReachHappinessDestination();
			}

			public override bool CanAdvance()
			{
				return CanReachHappiness();
			}

			public override void ValidateDestination()
			{
				// нужно потому, что квест появляется после разрыва пары и счастье как бы уже игроком достигнуто
				ValidateAutoTaskDestination(
							(QuestManager.AutoTask)task, new QuestManager.MiniQuestGenerator.ReachMaxHappiness(task.quest.manager).GetCandidates(task.quest));
			}
		}

		/// <summary>
		/// Поднять любую семью на уровень
		/// </summary>
		public class MiniReachAnyHappiness : QuestManager.QuestTaskSpecial
		{
			public override void ShowDestination()
			{
				ShowReachHappinessDestination();
			}

			public override bool CanAdvance()
			{
				return CanReachHappiness();
			}

			public override void ValidateDestination()
			{
				// нужно потому, что квест появляется после разрыва пары и счастье как бы уже игроком достигнуто
				ValidateAutoTaskDestination(
							(QuestManager.AutoTask)task, new QuestManager.MiniQuestGenerator.ReachAnyHappiness(task.quest.manager).GetCandidates(task.quest));
			}
		}

		/// <summary>
		/// Произведите простаивающий продукт
		/// </summary>
		public class MiniUseUnusedProduction : QuestManager.QuestTaskSpecial
		{
			/// <summary>
			/// Prefers the tile named by the cancelable quest's targetTileId, otherwise the first
			/// building able to produce destID with its technology available. The chosen building
			/// becomes the arrow target; with none, the product destination helper is used.
			/// </summary>
			public override void ShowDestination()
			{
				var dest = (QuestManager.CancelableQuest)task.quest;
				ITileBuilding target = null;
				if(dest != null && !Extension.IsNullOrEmpty(dest.targetTileId))
				{
					target = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(x=>x.id == dest.targetTileId);
				}
				ITileBuilding building =
					(target  ?? Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(
								 new TileLayerBuildings.ProductionCanProduse(
									 task.destID,TileLayerBuildings.ProductionCanProduse.ProductionFlags.TechAvailable).Predicate));
				if(building != null)
				{
					task.quest.ArrowTarget = building;
					ShowAndMarkOnMap(building);
				}
				else
				{
					ShowProductDestination();
				}
			}

			public override string localizedDescription
			{
				get
				{
					string locString = base.localizedDescription;
					locString = Product.LocalizeProductName(locString, task.destID);
					return locString;
				}
			}
		}

		/// <summary>
		/// Покормить грайловатого жителя
		/// </summary>
		public class MiniUpgradeHouse : QuestManager.QuestTaskSpecial
		{
			/// <summary>
			/// Looks for the building whose id check matches destID. If it no longer exists, the
			/// quest is destroyed instead of pointing anywhere.
			/// </summary>
			public override void ShowDestination()
			{
				ITileBuilding building = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(tile => tile.CheckId(task.destID));
				if(building != null)
				{
					task.quest.ArrowTarget = building;
					ShowAndMarkOnMap(building);
				}
				else
				{
					((QuestManager.BaseQuest)task.quest).Destroy();
				}
			}

			/// <summary>
			/// Passes the UpgradeHouse generator's current candidates for this quest to the
			/// auto-task check.
			/// </summary>
			public override void ValidateDestination()
			{
				ValidateAutoTaskDestination((QuestManager.AutoTask)task,
							new QuestManager.MiniQuestGenerator.UpgradeHouse(task.quest.manager).GetCandidates(task.quest));
			}
		}

		public class MiniClickToComplete : QuestManager.QuestTaskSpecial
		{
			/// <summary>
			/// Nothing needs showing, and the task can always advance.
			/// </summary>
			public override void ShowDestination()
			{
			}

			public override bool CanAdvance()
			{
				return true;
			}
		}


		public abstract class MiniEcoBase : QuestTaskSpecial
		{
			public override void ShowDestination()
			{
				// With no destID, the store opens at the most expensive decor that is still on
				// sale, allowed at the player's level and not in the exclusion list; otherwise it
				// opens at destID.
				if (string.IsNullOrEmpty(task.destID))
				{
					// выбираем самый дорогой валидный декор
					BuildingData costliestDecor = null;
					
					foreach (var decor in DataCore.Instance.buildData.Values)
					{
						// Cost is compared before the exclusion test, and only a strictly higher
						// cost replaces the current pick. With costs 100, 300, 300, 200 and no
						// exclusions, the first 300 is kept.
						if (decor.BuildType == BuildingTypeEnum.DECOR && decor.VisibleDateEnd > DateTime.Now && decor.AllowedByLevel &&
							(costliestDecor == null || decor.CostGameMoney > costliestDecor.CostGameMoney))
						{
							if (!AqBuildingsManager.Instance.DontGiveInMiniquestAndDiscount.Contains(decor.Name))
							{
								costliestDecor = decor;
							}
						}
					}

					// If no decor qualifies, costliestDecor is null and this line throws.
					ShowInStore(costliestDecor.Name);
				}
				else
					ShowInStore(task.destID);
			}
		}

		public class MiniEcoBeauty : MiniEcoBase
		{
			/// <summary>
			/// Replaces "&lt;DecorName&gt;" with the localized name of the decor destID; an id not
			/// found in buildData leaves the text as is.
			/// </summary>
			public override string localizedDescription
			{
				get
				{
					var locString = base.localizedDescription;

					BuildingData bData;
					if(DataCore.Instance.buildData.TryGetValue(task.destID, out bData))
					{
						return locString.Replace("<DecorName>", bData.localizedName);
					}
					return locString;
				}
			}
		}

		public class MiniEcoProgress : MiniEcoBase
		{
		}

		/// <summary>
		/// Seeds progress with the current ecology value at start; MiniEcoCleanup does the same.
		/// </summary>
		public class MiniEcoPerfect : MiniEcoBase
		{
			public override void Start()
			{
				task.progress = DataCore.Instance.ecology;
			}
		}

		public class MiniEcoCleanup : MiniEcoBase
		{
			public override void Start()
			{
				task.progress = DataCore.Instance.ecology;
			}
		}

		public class MiniEcoDisaster : MiniEcoBase
		{}

		public class MiniWatchVideoAD : QuestTaskSpecial
		{
			/// <summary>
			/// When offline, only a loading error is shown. When an ad is available, videoAdEnabled
			/// is set to false before ShowAd is called, and the reward runs only when the callback
			/// reports true. Otherwise the quest is removed and fresh video quest data is
			/// requested.
			/// </summary>
			public override void ShowDestination()
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					GUIErrorPopup.ShowLoadingError();
					return;
				}

				if (Core.VideoAdManager.IsVideoAvailable())
				{
					// на событие закрытия видео-рекламы привязано получение награды
					Action<bool> callback = x =>
						{
							if (x) DataCore.questCore.VideoAdWatched();
						};
					DataCore.questCore.videoAdEnabled = false;
					Core.VideoAdManager.ShowAd(callback);
				}
				else
				{
					// на случай, если видео-реклама оказалась недоступной к моменту, когда надо её показать
					task.quest.manager.RemoveQuest((QuestManager.BaseQuest)task.quest);
					DataCore.questCore.RequestAndFetchVideoQuestData();
				}
			}

			/// <summary>
			/// Left empty, so this kind never completes itself through validation.
			/// </summary>
			public override void ValidateDestination()
			{}

			public override bool CanAdvance()
			{
				return true;
			}
		}
		#endregion
	}
}
