/*
 * Implements two parts of quest handling. The first is mini quests that can be cancelled: they
 * wait until a regen timestamp passes and are then replaced by a freshly generated quest of the
 * reach-and-sell-product type. The second is the per-task "special" objects that the static Create
 * factory builds from each task's type. Progress events reach a task through ProcessEvent, which
 * updates the task's progress and the quest state and then tries to complete the task and its
 * quest. The CanAdvance, IsInProgress and ShowDestination overrides decide whether a task is
 * actionable and point the player at a tile (camera move plus arrow) or at the store. The cancel
 * state lives only in regenStamp: the default DateTime means not cancelled.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public partial class QuestManager {
	private partial class CancelableQuest : AutoQuest, ICancelableQuest, IOldQuestLoadable {
		public override bool visible {
			get {
				return base.visible;
			}

			set {
				// Showing a hidden reach-and-sell quest regenerates it first. SetCanceled(now)
				// leaves zero seconds to wait, so TryRegen passes its time guard. ResetCanceled
				// then clears the stamp even when the regen fails. TryRegen's own `visible =
				// false` goes through this setter with false, so it cannot recurse, and the
				// `base.visible = value` below still applies the requested true.
				if (value && !this.visible && this.needRegenOnShow) {
					SetCanceled(DateTime.UtcNow);
					TryRegen(1);
					ResetCanceled();
				}
				base.visible = value;
			}
		}

		protected override QuestData data {
			get {
				return base.data;
			}

			set {
				base.data = value;
				// The holiday reward is rebuilt only when new data carries a positive holidayMoney
				// during a free-currency holiday. Otherwise any earlier holidayReward is kept.
				if (holidayMoney > 0 && HolidayEvent.isFreeCurrency) {
					holidayReward = new RewardItem(QItemType.HolidayMoney, holidayMoney);
				}
			}
		}

		public override RewardItem reward {
			get {
				// holidayReward replaces the normal reward only while the holiday event has
				// started; outside it the base reward is returned even if holidayReward is set.
				if (holidayReward != null && HolidayEvent.isStarted) {
					return holidayReward;
				}
				return base.reward;
			}
		}


		/// <summary>
		/// Reads tasks[0] without a count check, so the quest must already have at least one task.
		/// </summary>
		private bool needRegenOnShow { get { return tasks[0].type == TaskData.eTaskType.miniQuestReachAndSellProduct; } }

		/// <summary>
		/// Loads a mini quest from the legacy save format; main quests throw.
		/// </summary>
		bool IOldQuestLoadable.Load(SaveContext saveCtx) {
			if (!saveCtx.isMiniQuest) {
				throw new InvalidOperationException("Cannot load main quest");
			}

			if (saveCtx.bVisible) {
				// For a quest that was visible, the remaining timer loses the whole seconds the
				// game was off. For example, a timer of 100 with 30.7 s offline becomes 70 and the
				// quest loads. A timer of 20 with 25 s offline becomes -5 and Load returns false.
				saveCtx.timer -= Mathf.FloorToInt((float)SceneControl.Instance.coreTime.LastGameOffOnTimeoutSeconds);
			}
			// The same 0.05 threshold Update uses for expiry, so an expired timer is not restored.
			if (saveCtx.timer >= 0.05f) {
				var miniType = StringConverter.ToEnum<TaskData.eTaskType>(saveCtx.name);
				var miniData = this.manager.ObjectByType(miniType, saveCtx.destId, saveCtx.miniQuestName);
				if (miniData == null) {
					throw new InvalidOperationException();
				}
				miniData.TargetTileId = saveCtx.TargetTileId;
				var qData = GenerateMiniQuestData(this.manager, miniData, saveCtx.destId, saveCtx.count, saveCtx.timer, saveCtx.earnGameMoney);
				Init(qData);
				// The factory ignores its argument and always builds the task from the first task
				// data.
				InitDynamicData(saveCtx, task => new AutoTask(this, qData.taskDatas[0]));
				return true;
			}

			return false;
		}


		public override void Store(IInfoStorage storage) {
			base.Store(storage);
			// The regen stamp is written only through SetNotDefaultValue, so a quest that is not
			// cancelled stores its default stamp that way.
			storage.SetNotDefaultValue("regenStamp", this.regenStamp);
			if (holidayReward != null) {
				this.holidayReward.Store(storage.CreateChild("holidayReward"));
			}
		}

		public override void Restore(IInfoStorage storage) {
			base.Restore(storage);
			this.regenStamp = storage.GetDateTime("regenStamp");
			// The holiday reward is optional in storage. When the child is absent, holidayReward
			// keeps its current value.
			var holidayRewardStorage = storage.GetChild("holidayReward", true);
			if (holidayRewardStorage != null) {
				this.holidayReward = new RewardItem();
				this.holidayReward.Restore(holidayRewardStorage);
			}
		}

		protected override void RecreateTasks() {
			base.RecreateTasks();
			// Every task's special is cast to QuestTaskSpecial and started, so recreated tasks
			// begin tracking again. A special of any other IQuestTaskSpecial type would make the
			// cast throw.
			foreach	(AutoTask task in this.tasks)  {
				((QuestTaskSpecial) task.special).Start();
			}
		}

		#region IQuest implementation
		
		public override void Start() {
			base.Start();
			// Writes the backing field directly instead of the visible setter, so starting never
			// triggers the regen-on-show path.
			mVisible = false;
            Analytics.AutoquestCreate(taskDatas[0].type, data.timer, this);
		}

		public override void Update( float DeltaTime, bool bAferPause ) {
			if (this.Canceled) {
				// A cancelled quest only waits. Once the stamp has passed, it tries to regenerate
				// and otherwise destroys itself. The early return keeps the timer from running
				// while cancelled.
				if (this.SecondsLeftToRegen <= 0) {
					// ticks is DeltaTime divided by 60 and rounded up: 0.016 gives 1, and 125
					// gives 3 (2.08 rounded up).
					if (TryRegen(Mathf.CeilToInt(DeltaTime/60))) {
						manager.IssueCancellableStatusChanged(this);
					} else {
						Destroy();
					}
				}
				return;
			}
			// The timer runs down only while the quest is visible, allowed to time out, and has a
			// positive timer.
			if( allowTimer && timer > 0 && visible ) {
				curTimerF -= DeltaTime;
				if( curTimerF < 0.05f ) {
                    // Cleared before Destroy so expiry cannot fire twice.
                    allowTimer = false;

					// An expired happiness mini quest resets the happy tutorial if that tutorial
					// is still unfinished.
					if (tasks[0].type == TaskData.eTaskType.miniQuestReachAnyHappiness
                        && !Tutorial.HappyTutorialFinished)
                    {
                        Tutorial.ResetHappyTutorial();
                    }

					Destroy();

					// After a pause the quest expires silently, without the failure window.
					if (!bAferPause) {
						WindowsController.EnqueueWindow(Prefabs.GUIWndAutoQuestFailedLight, this);
					}
				
					return;
				}
			}
        }

		#endregion

		#region ICancelableQuest implementation

		public override ICancelableQuest cancelable {
			// Parsed as Canceled || (tasks.Count > 0 && first task is reach-and-sell). The quest
			// is its own cancel handle in those cases and null otherwise.
			get {return this.Canceled || tasks.Count > 0 && tasks[0].type == TaskData.eTaskType.miniQuestReachAndSellProduct ? this : null;}
		}

		public IQuest quest {
			get {
				return this;
			}
		}

		public bool Canceled {
			// Any non-default stamp counts as cancelled, even one in the past. Only ResetCanceled
			// clears it.
			get {return regenStamp != default(DateTime);}
		}

		public float SecondsLeftToRegen {
			get {
				// Clamped at zero. A stamp 90 s ahead gives 90, and a past stamp gives 0.
				var timeLeft = (float)(this.regenStamp - DateTime.UtcNow).TotalSeconds;
				return Mathf.Max (0, timeLeft);
			}
		}

		public void Cancel() {
			if (this.Canceled) {
				throw new InvalidOperationException("Miniquest is already cancelled");
			}
			// The wait length comes from regenMiniQuestWaitMinutes. Update, or a visible-setter
			// regen, later acts on the stamp.
			SetCanceled(DateTime.UtcNow + TimeSpan.FromMinutes(DataCore.Instance.regenMiniQuestWaitMinutes));
			this.manager.IssueCancellableStatusChanged(this);
            Analytics.AutoquestCancel(this);
		}

		public void SpeedUpRegen(Action<bool> onResult = null) {
			if (!this.Canceled) {
				throw new InvalidOperationException("Miniquest must be cancelled before being regened");
			}
			// Because of the short-circuit, rubies are charged only when some wait remains; a
			// finished wait regenerates for free.
			if (this.SecondsLeftToRegen <= 0 || DataCore.UseRubies(DataCore.Instance.cancelMiniQuestRubies)) {
				// Moving the stamp to now lets TryRegen pass its time guard. If generation then
				// fails, the quest stays cancelled with zero seconds left and Update retries on
				// later frames.
				SetCanceled(DateTime.UtcNow);
				if (TryRegen(1, true)) {
					onResult.Fire(true);
					return;
				}
			}
			onResult.Fire(false);
		}

		#endregion

		private void SetCanceled(DateTime expairStamp) {
			this.regenStamp = expairStamp;
		}

		private void ResetCanceled() {
			this.regenStamp = default(DateTime);
		}

		internal bool TryRegen(int ticks, bool speedUp = false) {
			// All three guards must pass: the quest is cancellable, it is cancelled, and its wait
			// is over.
			if (cancelable == null || !Canceled || SecondsLeftToRegen > 0) {
				return false;
			}
			var generator = MiniQuestGenerator.Create(this.manager, TaskData.eTaskType.miniQuestReachAndSellProduct);
			var data = generator.Generate(ticks);
			// When the generator yields nothing, the quest stays cancelled and unchanged.
			if (data == null) {
				return false;
			}
			Init(data);
			// RecreateTasks also starts each new task's special, which Init alone would not do.
			RecreateTasks();
			ResetCanceled ();
			
			// A sped-up regen keeps the quest's visibility. A timed regen hides it, which makes
			// the next showing go through the visible setter.
			if (speedUp) {
				Analytics.AutoquestSpeedUpRegen(this);
				} else {
				visible = false;
				}
			
			// The manager is notified for both kinds of successful regen.
			this.manager.IssueCancellableStatusChanged(this);
			return true;
		}
	}

    /// <summary>
    /// Base event payload for ProcessEvent. An empty destID by default keeps the destination
    /// comparisons away from null.
    /// </summary>
    private class TaskEventArgs
    {
        public TaskData.eTaskType type;
        public string destID = string.Empty;
    }

    private class TaskProgressEventArgs : TaskEventArgs
    {
        /// <summary>
        /// When set, progress replaces task.progress; otherwise it is added. The default progress
        /// of 1 makes an event count one step. For upgradeBuild tasks, progress is instead compared
        /// with task.level.
        /// </summary>
        public bool isAbsolute;
        public int progress = 1;
    }

	private class TileProgressEventArgs : TaskProgressEventArgs
	{
        public TileBuilding tile;
	}

    private class TaskReachEventArgs : TaskEventArgs
    {
        public int val;
    }

    /// <summary>
    /// Not a progress event, so the base ProcessEvent only reacts to it through ValidateDestination
    /// while the quest is hidden.
    /// </summary>
    private class VisibilityChangeEventArgs : TaskEventArgs
    {
    }

	private abstract partial class QuestTaskSpecial : IQuestTaskSpecial
    {
        /// <summary>
        /// Assigned only by Create after construction, so subclass constructors cannot use it.
        /// </summary>
        public BaseTask task { get; private set; }

        public virtual void ShowDestination() {
            // Subclasses that can point the player somewhere override this. Calling it on the
            // others throws.
            throw new NotSupportedException();
        }

        public virtual bool CanAdvance() {
            return false;
        }

        public virtual bool IsInProgress() {
            return false;
        }

        public virtual void UpdateProgress() {
        }

        public virtual string localizedDescription {
            get {
                return task.localizedDescription;
            }
        }

        public virtual bool MatchDestination(TaskProgressEventArgs args) {
            // Exact destination match by default. ProcessEvent also accepts tiles that
            // Utilities.IsTilesColoredEqual pairs.
            return task.destID == args.destID;
        }

        public virtual void ValidateDestination() {
        }

        public virtual void Skip() {
        }

        public virtual void Start() {
        }

        public virtual void ProcessEvent(TaskEventArgs args) {
            // Hidden quests take no progress; they only get a chance to fix their destination.
            if (!task.quest.visible) {
                ValidateDestination();
                return;
            }
            var progressArgs = args as TaskProgressEventArgs;
            if (progressArgs == null) {
                return;
            }
            // A build event for a DECOR building advances a buildAnyDeco task by one, whatever its
            // destination. Processing then continues into the normal destination check.
            if (task.type == TaskData.eTaskType.buildAnyDeco && progressArgs.type == TaskData.eTaskType.build
                && DataCore.Instance.buildData[progressArgs.destID].BuildType == BuildingTypeEnum.DECOR) {
                task.progress++;
                task.baseQuest.SetState(eState.PROGRESS);
                if (!task.baseQuest.TryComplete()) {
                    SceneControl.Instance.mainUIController.guiQuestsScroll.ShowProgress(task);
                }
            }
            if (!MatchDestination(progressArgs) && !Utilities.IsTilesColoredEqual(task.destID, progressArgs.destID)) {
                return;
            }
            // Non-mini quests ignore events once the target is reached. A count of 0 is treated as
            // a target of 1. Mini quests keep accepting progress beyond the target.
            if (task.progress >= Mathf.Max(1, task.count) && !task.quest.isMiniQuest) {
                return;
            }
            if (task.type == TaskData.eTaskType.upgradeBuild) {
                // For upgrades, the event's progress is the level reached. Only reaching exactly
                // task.level counts, and no progress display is shown.
                if (task.level == progressArgs.progress) {
                    task.progress++;
                    task.baseQuest.SetState(eState.PROGRESS);
                }
            } else {
                if (progressArgs.isAbsolute) {
                    task.progress = progressArgs.progress;
                } else {
                    task.progress += progressArgs.progress;
                }
                // State moves to PROGRESS only for positive progress, so an absolute update to 0
                // leaves the state alone.
                if (task.progress > 0) {
                    task.baseQuest.SetState(eState.PROGRESS);
                }
                SceneControl.Instance.mainUIController.guiQuestsScroll.ShowProgress(task);
            }
            // A positive progress event on the product task's own destination regenerates people
            // on the humans layer.
            if (task.type == TaskData.eTaskType.product && MatchDestination(progressArgs) && progressArgs.progress > 0) {
                Render.Getlayer_Humans().GeneratePeople(false);
            }
            if (task.TryComplete()) {
                // Finishing a happiness mini quest also finishes the happy tutorial if it is still
                // open.
                if (!Tutorial.HappyTutorialFinished && task.type == TaskData.eTaskType.miniQuestReachAnyHappiness) {
                    Tutorial.FinishHappyTutorial();
                }
                task.Complete();
                task.baseQuest.TryComplete();
                return;
            }
            // A task that does not complete is explicitly marked incomplete.
            task.isComplete = false;
        }

        protected void ChangeCount(int delta) {
            // Changes the required count in the task data. If the new target is already met while
            // the quest is hidden, the quest is removed. For example, count 5 with progress 3 and
            // delta -2 gives 3 <= 3, so it is removed.
            task.data.count += delta;
            var quest = (BaseQuest)task.quest;
            if (task.count <= task.progress && !quest.visible) {
                quest.manager.RemoveQuest(quest);
            }
        }

        public static QuestTaskSpecial Create(BaseTask task) {
            QuestTaskSpecial special = null;
            switch (task.type) {
                case TaskData.eTaskType.buildAnyDeco:
                    special = new BuildAndDeco();
                    break;
                case TaskData.eTaskType.build:
                    special = new Build();
                    break;
                case TaskData.eTaskType.upgradeBuild:
                    special = new UpgradeBuild();
                    break;
                case TaskData.eTaskType.product:
                    // product and insertGem tasks are also switched by task name. An insertGem
                    // task with any other name leaves special null and throws below, as does any
                    // type not listed.
                    if (task.name == "l9gem1_task1") {
                        special = new GemProductTutor();
                    } else {
                        special = new Product();
                    }
                    break;
                case TaskData.eTaskType.reach:
                    special = new Reach();
                    break;
                case TaskData.eTaskType.sellProduct:
                    special = new SellProduct();
                    break;
                case TaskData.eTaskType.expandMap:
                    special = new ExpandMap();
                    break;
                case TaskData.eTaskType.learnTech:
                    special = new LearnTech();
                    break;
                case TaskData.eTaskType.upgradeTech:
                    special = new UpgradeTech();
                    break;
                case TaskData.eTaskType.facebook:
                case TaskData.eTaskType.twitter:
                case TaskData.eTaskType.rate:
                    special = new OpenURL();
                    break;
                case TaskData.eTaskType.researchPlace:
                    special = new ReseachPlace();
                    break;
                case TaskData.eTaskType.joinToGroup:
                    special = new JoinToGroup();
                    break;
                case TaskData.eTaskType.joinToSocialGroup:
                    special = new JoinToSocialGroup();
                    break;
                case TaskData.eTaskType.inviteFriend:
                    special = new InviteFriend();
                    break;
                case TaskData.eTaskType.helpFriends:
                case TaskData.eTaskType.holidayFromFriends:
                case TaskData.eTaskType.holidayToFriends:
                    special = new BaseFriend();
                    break;
                case TaskData.eTaskType.UFOProduct:
                    special = new UFOProduct();
                    break;
                case TaskData.eTaskType.SecretLabProduct:
                    special = new SecretLabProduct();
                    break;
                case TaskData.eTaskType.insertGem:
                    if (task.name == "l9gem1_task0") {
                        special = new InsertGemTutor();
                    }
                    break;
                case TaskData.eTaskType.repairBuilding:
                    special = new RepairBuilding();
                    break;
                case TaskData.eTaskType.spinWOF:
                    special = new SpinWOF();
                    break;
                case TaskData.eTaskType.miniQuestCollectFlower:
                    special = new MiniCollectFlower();
                    break;
                case TaskData.eTaskType.miniQuestDestroyGarbage:
                    special = new MiniDestroyGarbage();
                    break;
                case TaskData.eTaskType.miniQuestReachAndSellProduct:
                    special = new MiniReachAndSellProduct();
                    break;
                case TaskData.eTaskType.miniQuestMakeProfitFromBusiness:
                    special = new MiniMakeProfitFromBusiness();
                    break;
                case TaskData.eTaskType.miniQuestReachAnyHappiness:
                    special = new MiniReachAnyHappiness();
                    break;
                case TaskData.eTaskType.miniQuestReachMaxHappiness:
                    special = new MiniReachMaxHappiness();
                    break;
                case TaskData.eTaskType.miniQuestUseUnusedProduction:
                    special = new MiniUseUnusedProduction();
                    break;
                case TaskData.eTaskType.miniQuestUpgradeHouse:
                    special = new MiniUpgradeHouse();
                    break;
                case TaskData.eTaskType.miniQuestClickToComplete:
                    special = new MiniClickToComplete();
                    break;
                case TaskData.eTaskType.miniQuestEcoBeauty:
                    special = new MiniEcoBeauty();
                    break;
                case TaskData.eTaskType.miniQuestEcoProgress:
                    special = new MiniEcoProgress();
                    break;
                case TaskData.eTaskType.miniQuestEcoPerfect:
                    special = new MiniEcoPerfect();
                    break;
                case TaskData.eTaskType.miniQuestEcoCleanup:
                    special = new MiniEcoCleanup();
                    break;
                case TaskData.eTaskType.miniQuestEcoDisaster:
                    special = new MiniEcoDisaster();
                    break;
                case TaskData.eTaskType.miniQuestWatchVideoAD:
                    special = new MiniWatchVideoAD();
                    break;
            }
            if (special == null) {
                throw new Exception("Unknown task type " + task.type);
            }
            special.task = task;
            return special;
        }

        private static void ValidateAutoTaskDestination(AutoTask task, IEnumerable<ITileBuilding> candidates) {
            // A destination still matched by a candidate is kept. Otherwise a random candidate
            // replaces it, and when there is none (a null result) the quest is removed.
            if (candidates.Any(candidate => candidate.CheckId(task.destID))) {
                return;
            }
            var candidateList = new List<ITileBuilding>(candidates);
            var replacement = Extension.GetRandomElement<ITileBuilding>(candidateList, null);
            if (replacement != null) {
                task.ReplaceDestID(replacement.id);
            } else {
                task.quest.manager.RemoveQuest((BaseQuest)task.quest);
            }
        }

        private static void ShowInStore(string buildName) {
            WindowsController.EnqueueWindow(Prefabs.WindowStore, buildName);
        }

        private static void ShowAndMarkOnMap(ITileBuilding tile) {
            if (tile == null) {
                return;
            }
            // Camera move and arrow run after a 0.2 s delay, acting on the tile captured now.
            Timer.Delay(0.2f, () => {
                SceneControl.Instance.MoveCamToBuilding(tile, 0.3f, false);
                Render.Instance.MakeArrowForTile(tile);
            });
        }

        private ITileBuilding SelectTileForUpgradeBuildHilite(TileLayer layer, bool checkAlreadyUsed) {
            ITileBuilding selected = null;
            // Scans tiles named like the destination. With checkAlreadyUsed, the first such tile
            // that any quest already uses as an arrow target ends the whole scan.
            foreach (ITileBuilding tile in layer.AllTiles) {
                if (tile.Name != task.destID) {
                    continue;
                }
                if (checkAlreadyUsed && task.quest.manager.quests.IsObjectUsedForArrowTarget(tile)) {
                    break;
                }
                // Tiles mid-upgrade are skipped. A finished upgrade wins at once. Otherwise the
                // last upgradable tile in scan order is kept.
                if (tile.BuildState == BuildingState.UPGRADING) {
                    continue;
                }
                if (tile.BuildState == BuildingState.UPGRADING_COMPLETE) {
                    selected = tile;
                    break;
                }
                if (CanUpgradeBuilding(tile)) {
                    selected = tile;
                }
            }
            return selected;
        }

        private bool CanUpgradeBuilding(ITileBuilding tileBuild) {
            var levelLimit = task.level + 1;
            // Requires tile level + 1 < task.level. For example, with task.level 3, level 1 passes
            // (2 < 3) but level 2 fails (3 < 3). The second term is task.level - Level - (1 if
            // upgrading) < task.level + 1; for level 1 not upgrading that is 2 < 4.
            if (tileBuild.Level + 1 < task.level
                && task.level - tileBuild.Level - (tileBuild.IsUpgrading ? 1 : 0) < levelLimit) {
                // A passing tile must also have only one upgrade entry, or a level below the last
                // upgrade index. With 4 upgrades, level 1 passes because 1 < 3.
                return tileBuild.BuildData.Upgrades.Count == 1 || tileBuild.Level < tileBuild.BuildData.Upgrades.Count - 1;
            }
            return false;
        }

        private ITileBuilding GetProductionDestination() {
            ITileBuilding destination = null;
            var productName = task.destID;
            var buildingType = GameplayUtilities.BuildingAbleToProduce(productName);
            // Products still needed, with a count of 0 treated as 1.
            var remaining = Mathf.Max(1, task.count) - task.progress;
            if (string.IsNullOrEmpty(buildingType)) {
                // Only logged. The search below then runs with the empty building type.
                ALNOMEX.Log.Error("There are no building types able to produce: " + productName);
            }
            var candidates = Render.Getlayer_Buildings().FindTiles<ITileBuilding>(entry => entry.Name == buildingType).ToList();
            if (candidates.Count == 0) {
                // Fallback to quest buildings whose build data has the producing type.
                candidates = Render.Getlayer_Buildings().FindTiles<ITileBuilding>(entry => entry.IsQuestBuilding && entry.BuildData.Name == buildingType).ToList();
            }
            var allCandidates = new List<ITileBuilding>(candidates);
            // Buildings not under construction or upgrade are preferred. If every candidate is
            // busy, all candidates are used.
            candidates.RemoveAll(candidate => candidate.IsConstructingOrUpgrading);
            if (candidates.Count == 0) {
                candidates = allCandidates;
            }
            if (candidates.Count == 1) {
                destination = candidates[0];
            } else if (candidates.Count > 1) {
                var weighted = new List<KeyValuePair<int, ITileBuilding>>();
                // At least 1, so the division below never divides by zero.
                var maxWaitTime = Mathf.Max(1f, candidates.Max(building => building.WaitTime));
                foreach (var building in candidates) {
                    var weight = 0;
                    if (building.IsWaitingForProductCollect) {
                        // Scores: uncollected output 800 when it is this product, else 300;
                        // production details available 500; waiting for opening 400. Production of
                        // this product scores 600 when at most one is still needed and 100
                        // otherwise, and other production scores 100. Constructing scores 100. Any
                        // other state scores 0.
                        weight = building.ActiveProduct.Name == productName ? 800 : 300;
                    } else if (building.CanShowProductionDetails) {
                        weight = 500;
                    } else if (building.IsWaitingForOpening) {
                        weight = 400;
                    } else if (building.IsProdutionInProgress) {
                        if (building.ActiveProduct.Name == productName) {
                            weight = remaining > 1 ? 100 : 600;
                        } else {
                            weight = 100;
                        }
                        // Adds a bonus of up to 100 for shorter waits. For example, wait 50
                        // against a max of 200 adds floor(75) = 75.
                        weight += Mathf.FloorToInt((1f - building.WaitTime / maxWaitTime) * 100f);
                    } else if (building.IsConstructing) {
                        weight = 100;
                        weight += Mathf.FloorToInt((1f - building.WaitTime / maxWaitTime) * 100f);
                    }
                    weighted.Add(new KeyValuePair<int, ITileBuilding>(weight, building));
                }
                // Sorts by descending weight and takes the highest. List.Sort is unstable, so
                // among equal weights any may come first.
                weighted.Sort((x, y) => y.Key - x.Key);
                destination = weighted[0].Value;
            }
            return destination;
        }

        private void ShowProductDestination() {
            ALNOMEX.Log.Trace("ShowProductDestination " + task.destID + " " + Time.time);
            var productName = task.destID;
            var building = GetProductionDestination();
            if (building != null) {
                // Buildings in a production-related state get an immediate camera move and the
                // production UI. Others get the delayed arrow.
                if (building.CanShowProductionDetails || building.IsProdutionInProgress || building.IsConstructing || building.IsProductionBroken) {
                    SceneControl.Instance.MoveCamToPosition(new Vector2(building.Transform.position.x, building.Transform.position.y), 0f);
                    GameStatePlay.ShowBuildProduction(building, productName);
                } else {
                    ShowAndMarkOnMap(building);
                }
                return;
            }
            // With no building on the map, the store opens on the first production building data
            // that lists this product, in dictionary enumeration order. If none lists it, nothing
            // is shown.
            foreach (var entry in DataCore.Instance.buildData) {
                if (entry.Value.BuildType == BuildingTypeEnum.PRODUCTION && entry.Value.Productions.Contains(task.destID)) {
                    ShowInStore(entry.Key);
                    return;
                }
            }
        }

        private void ShowReachHappinessDestination() {
            // A matching residence becomes the arrow target. When none exists, the quest is
            // destroyed.
            var house = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(tile => tile.BuildType == BuildingTypeEnum.RESIDENCE && tile.CheckId(task.destID));
            if (house != null) {
                task.quest.ArrowTarget = house;
                ShowAndMarkOnMap(house);
            } else {
                ((BaseQuest)task.quest).Destroy();
            }
        }

        private bool CanReachHappiness() {
            // True only for an incomplete task whose matching residence is in the
            // rent-collection-complete state.
            return !task.isComplete && Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(tile =>
                tile.BuildType == BuildingTypeEnum.RESIDENCE && tile.CheckId(task.destID)
                && tile.BuildState == BuildingState.RENT_COLLECTION_COMPLETE) != null;
        }

        #region Special Implementation

        public class BuildAndDeco : QuestTaskSpecial
        {
            public override void ShowDestination() {
                // Picks the decor with the highest game-money price among those allowed by level,
                // free of real money and visible in the store. Because of >=, ties go to the later
                // entry. DefaultIfEmpty turns an empty set into a single null, so Aggregate
                // returns null instead of throwing and no store opens.
                var buildingData = 
                    (from b in DataCore.Instance.buildData.Values
                     where b.BuildType == BuildingTypeEnum.DECOR && b.AllowedByLevel 
                           && b.CostRealMoney == 0 && b.IsStoreVisible()
                     select b).DefaultIfEmpty().
                        Aggregate((buildingData1, building) => (buildingData1 == null || building.CostGameMoney >= buildingData1.CostGameMoney) ? building : buildingData1);
                if (buildingData != null) {
                    QuestTaskSpecial.ShowInStore(buildingData.Name);
                }
            }

            public override bool CanAdvance() {
				// Advanceable while any decor building can currently be built.
				return !task.isComplete && DataCore.Instance.orderedBuildData.Any(
					bData => 
					bData.BuildType == BuildingTypeEnum.DECOR && bData.CanBuild());
            }

			public override bool IsInProgress () {
				// In progress while any decor tile is under construction.
				return !task.isComplete && Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(tile => tile.IsConstructing && tile.BuildData.BuildType == BuildingTypeEnum.DECOR) != null;
			}
        }

        public class Build : QuestTaskSpecial
        {
            public override void ShowDestination() {
                var layer = Render.Getlayer_Buildings();
                var tileCandidates = layer.AllTiles.Cast<ITileBuilding>().Where(tile => tile.Name == task.destID
																					&& tile.IsConstructingNotFinished);
                var count = tileCandidates.Count();
                // Compares unfinished constructions of this building with what is still required.
                // For example, count 3 with progress 1 needs 2, and one tile under construction
                // opens the store. Otherwise the last such tile is marked; with none,
                // ShowAndMarkOnMap ignores the null.
                if ( count < task.count - task.progress) {
                    ShowInStore(task.destID);
                } else {
					var ct = tileCandidates.LastOrDefault();
					task.quest.ArrowTarget = ct;
					ShowAndMarkOnMap(ct);
                }
            }

            public override bool CanAdvance() {
                if (task.isComplete) {
                    return false;
                }
                // Tiles match by quest build key or by name here, unlike ShowDestination, which
                // matches by name only.
                var count = (from tile in Render.Getlayer_Buildings().AllTiles
							where (((ITileBuilding)tile).QuestBuildingDataKey == task.destID || tile.Name == task.destID) &&
																						((ITileBuilding)tile).IsConstructingNotFinished select tile).Count();
                if (count < task.count - task.progress &&
                    DataCore.Instance.orderedBuildData.Any(bData => bData.Name == task.destID && bData.CanBuild())) {
                    return true;
                }
                // When no more can be built, the task can still advance if a matching tile is
                // waiting for opening.
                return Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(tile => (tile.QuestBuildingDataKey == task.destID || tile.Name == task.destID) &&
					tile.IsWaitingForOpening) != null;
            }

			public override bool IsInProgress () {
				if (task.isComplete){
					return false;
				}
				var tileSprites = new List<ITileSprite>(Render.Getlayer_Buildings().AllTiles);
				// Every tile on the layer is cast to TileBuilding.
				return tileSprites.Find(tile => ((TileBuilding)tile).IsConstructing && (((TileBuilding)tile).QuestBuildingDataKey == task.destID || tile.Name == task.destID)) != null;
			}

        }

        public class UpgradeBuild : QuestTaskSpecial
        {
            public override void ShowDestination() {
                var layer = Render.Getlayer_Buildings();
				var tile = task.quest.ArrowTarget;

                // The current arrow target is reused only if it is still a tile on the layer.
                tile = layer.FindFirstTile<ITileBuilding>(tileSample => tileSample == tile);

				// Show only when upgrade is possible
                if (tile != null && tile.BuildState != BuildingState.UPGRADING
                    && tile.BuildState != BuildingState.UPGRADING_COMPLETE
                    && !CanUpgradeBuilding(tile)) {
                    // A target that can no longer be upgraded, and is not mid-upgrade or finished
                    // upgrading, is dropped.
                    task.quest.ArrowTarget = null;
                    tile = null;
                }
                if (tile == null) {
					// Tiles not already arrow targets of any quest are tried first, then any tile,
					// and finally the store.
					tile = SelectTileForUpgradeBuildHilite(layer, true);
				}
				if (tile == null) {
					tile = SelectTileForUpgradeBuildHilite(layer, false);
				}
				task.quest.ArrowTarget = tile;
                if (tile != null) {
                    ShowAndMarkOnMap(tile);
                    return;
                }
                ShowInStore(task.destID);
            }

            public override bool CanAdvance() {
                if (task.isComplete)
                {
                    return false;
                }

				var tile = task.quest.ArrowTarget;
				if (tile == null) {
					tile = SelectTileForUpgradeBuildHilite(Render.Getlayer_Buildings(), false);
				}
				// No candidate, or one mid-upgrade, cannot advance.
				if (tile == null || tile.BuildState == BuildingState.UPGRADING) {
					return false;
				}

                var tileBuild = (ITileBuilding)tile;
                var nextBuildData = tileBuild.BuildData;
                // A finished upgrade can always advance. Otherwise coins must cover the upgrade
                // price at the tile's current level.
                return tile.BuildState == BuildingState.UPGRADING_COMPLETE ||
                    DataCore.Instance.coins >= nextBuildData.upgradeGameMoney(tileBuild.Level);
            }
        }

        public class UFOProduct : QuestTaskSpecial
        {
            public override void UpdateProgress() {
                // Progress mirrors the amount currently held in product storage rather than
                // accumulating events.
                task.progress = DataCore.Instance.productStorage[task.destID];
            }

            public override void ProcessEvent(TaskEventArgs args) {
                // Replaces the base handling entirely. There is no hidden-quest check,
                // destinations match by exact destID only, the state becomes PROGRESS even for a
                // zero amount, and no completion is attempted here.
                var pArgs = args as TaskProgressEventArgs;
                if (pArgs != null && task.destID == args.destID) {
                    task.progress = DataCore.Instance.productStorage[task.destID];
                    task.baseQuest.SetState(eState.PROGRESS);
                    SceneControl.Instance.mainUIController.guiQuestsScroll.ShowProgress(task);
                }
            }

            public override void ShowDestination() {
                this.ShowProductDestination();
            }
        }

        public partial class SecretLabProduct : QuestTaskSpecial
        {
            /// <summary>
            /// Empty override, so progress is not refreshed from any source when UpdateProgress is
            /// called.
            /// </summary>
            public override void UpdateProgress() {}
        }
		#endregion
    }

}
