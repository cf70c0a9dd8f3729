/*
 * Runs five in-game promotional offers (decor discount, territory, breakdown protection, tools
 * pack, storage cells) that share one DataCore through their owner. Game code calls CheckActions
 * with a reason, which tries the matching offers in a fixed order and stops at the first that
 * reports it showed; CheckSaved lets the offers that persist a running timer rebuild their icon
 * and window. Offer state (last shown level, start time, chosen target) lives in DataVault under
 * string keys, so it survives restarts, and most offers fire at most once per player level. A
 * shown offer enqueues a roundabout window whose buy callback either starts a store purchase or
 * places a building, and each Provide method grants the goods once a purchase completes.
 */
using System;
using System.Linq;

using System.Collections.Generic;


using ALNOMEX;
using UnityEngine;

using Object = UnityEngine.Object;



public class PromoActions
{
	private DataCore _dataCore;
	/// <summary>
	/// Holds every offer in construction order so CheckSaved can walk them; only those implementing
	/// ICheckSavedAction (Decor and Tools) take part there.
	/// </summary>
	private List<BasePromoAction> _all = new List<BasePromoAction>();

	public PromoActions(DataCore dataCore)
	{
		_dataCore = dataCore;

		// Each assignment happens inside the Add call, so the list and the named property refer to
		// the same instance, and passing this makes every offer's core resolve to this object's
		// DataCore.
		_all.Add(decor = new Decor(this));
		_all.Add(territory = new Territory(this));
		_all.Add(protect = new Protect(this));
		_all.Add(tools = new Tools(this));
		_all.Add(storage = new Storage(this));
	}

    public Decor decor { get; private set; }
    public Territory territory { get; private set; }
    public Protect protect { get; private set; }
    public Tools tools { get; private set; }
    public Storage storage { get; private set; }

    public abstract class BasePromoAction
	{
		public PromoActions owner { get; private set; }

		/// <summary>
		/// Reads the owner's private field on each access rather than caching it, so offers always
		/// see the DataCore the owner was built with.
		/// </summary>
		public DataCore core { get { return owner._dataCore; } }

		public BasePromoAction(PromoActions owner)
		{
			this.owner = owner;
		}
	}

    #region Public functions and data
    /// <summary>
    /// Each case tries its offers in order and returns as soon as one reports it showed something.
    /// BreakDown expects data to be the TileBuilding that broke, but null or another type is
    /// accepted. FreeSpin and LevelUp currently trigger nothing, and the Storage result is ignored
    /// because nothing follows it.
    /// </summary>
    public void CheckActions(CheckActionReason reason, object data = null)
	{
		switch (reason)
		{
			case CheckActionReason.BreakDown:
				// Once the tools offer icon exists, a breakdown triggers neither the protection
				// nor the tools offer.
				if (GUIToolsActionIcon.instance != null) return;
				// The as cast turns non-building data into null, in which case Protect picks a
				// random eligible building itself.
				if (((ICheckProtectAction)protect).Check(data as TileBuilding)) return; //if shown same action, skip to next
				// Tools is only tried when Protect did not show its window for this breakdown.
				if (((ICheckAction)tools).Check()) return;
				break;

			case CheckActionReason.Territory:
				if (((ICheckAction)territory).Check()) return;
				break;

			case CheckActionReason.FreeSpin:
				break;

			case CheckActionReason.Garbage:
				if (((ICheckAction)decor).Check()) return;
				break;

			case CheckActionReason.LevelUp:
				break;

			case CheckActionReason.Storage:
				((ICheckAction)storage).Check();
				break;
		}
	}

	/// <summary>
	/// Gives each persisted offer a chance to restore its icon and window; the boolean each Check
	/// returns is not used here.
	/// </summary>
	public void CheckSaved()
	{
		foreach (var action in _all)
		{
		    var promoAction = action as ICheckSavedAction;
		    if (promoAction != null)
		    {
		        promoAction.Check();
		    }
		}
	}

	/// <summary>
	/// Convenience overload that discards the discount value.
	/// </summary>
	public bool IsDiscounted(string buildName)
	{
		float d;
		return IsDiscounted(buildName, out d);
	}

	/// <summary>
	/// Only the decor offer gives a discount. Example: while decor is active with buildName "X",
	/// IsDiscounted("X") returns true with discount -0.5; any other name, or an expired offer,
	/// returns false with 0.
	/// </summary>
	public bool IsDiscounted(string buildName, out float discount)
	{
		if (this.decor.isActive && this.decor.buildName == buildName)
		{
			discount = -0.5f;
			return true;
		}
		discount = 0;
		return false;
	}
	#endregion

	#region Debug Methods
	/// <summary>
	/// Moves start so only 10 seconds of the 15-minute window remain: start + 15 min = now + 10 s,
	/// so isActive stays true briefly and then lapses.
	/// </summary>
	[DebugMenu("Mechanics/Promo Actions")]
	void ExpireDecorAction()
	{
		if (decor.isActive)
		{
			decor.start = DateTime.Now.AddMinutes(-15).AddSeconds(10); //skip Actiontune logic of faking dates

			GUIDecorActionIcon.instance.SetData(decor.start, decor.Show);
		}
	}

	/// <summary>
	/// Only clears while inactive; removing the last level key resets lastShownLvl to 0, so the
	/// next Check may pick a decor offer again at any level.
	/// </summary>
	[DebugMenu("Mechanics/Promo Actions")]
	void ClearDecorAction()
	{
		if (!decor.isActive)
		{
			DataVault.Remove("decorAction_startTime");
			DataVault.Remove("decorAction_buildName");
			DataVault.Remove("decorAction_lastLvl");
		}
	}
	#endregion

	#region Decor
	public class Decor : BasePromoAction, ICheckAction, ICheckSavedAction
	{
		/// <summary>
		/// The decor offer is only considered while ecology is at or below -200.
		/// </summary>
		const int ECOLOGY_TO_SHOW_ACTION = -200;
		const string DECOR_ACTION_ICON_NAME = "GUIDecorAction";

		/// <summary>
		/// Persisted total across sessions, while spentOnGarbage below lives in memory only and
		/// starts from zero with each new PromoActions.
		/// </summary>
		int TotalSpentOnGarbage
		{
			get { return DataVault.GetInt32("totalSpentOnGarbage", 0); }
			set { DataVault.SetValue("totalSpentOnGarbage", value); }
		}
		int spentOnGarbage = 0;
		public void GarbageCollected(int coinsSpent)
		{
			spentOnGarbage += coinsSpent;
			TotalSpentOnGarbage += coinsSpent;

			// Example: a persisted total of 40 plus a 20-coin collection gives 60 (> 50) and a
			// session sum of 20 (> 15), so the Garbage check runs; with the same total, two 8-coin
			// collections reach 16 before triggering.
			if (TotalSpentOnGarbage > 50) //First we wait until player will spent more than 50 golds totally
			{
				if (spentOnGarbage > 15) //than he must spent more than 15 golds a time to get promo action
				{
					owner.CheckActions(CheckActionReason.Garbage);
				}
			}
		}

		public Decor(PromoActions owner) : base(owner) { }

		/// <summary>
		/// Stores the player level at which the offer last started; Check requires a strictly
		/// higher level, so the offer fires at most once per level.
		/// </summary>
		int lastShownLvl
		{
			get { return DataVault.GetInt32("decorAction_lastLvl", 0);    }
			set { DataVault.SetValue("decorAction_lastLvl", value); }
		}

        public string buildName {
		    get { return DataVault.GetString("decorAction_buildName", string.Empty);    }
		    private set { DataVault.SetValue("decorAction_buildName", value); }
		}
		public DateTime start
		{
			get { return DataVault.GetDateTime("decorAction_startTime", DateTime.MinValue); }
			set { DataVault.SetValue("decorAction_startTime", value); }
		}
		/// <summary>
		/// Active for 15 minutes after start; with no saved start, MinValue plus 15 minutes is long
		/// past, so it reports inactive.
		/// </summary>
		public bool isActive
		{
			get { return start.AddMinutes(15) > DateTime.Now; }
		}

		/// <summary>
		/// Restores the icon on load while the 15-minute window runs and a building is stored. If
		/// that building's visibility has already ended, all decor keys are removed instead, which
		/// also resets lastShownLvl to 0.
		/// </summary>
		bool ICheckSavedAction.Check()
		{
			if (isActive && !string.IsNullOrEmpty(buildName))
			{
				var building = BuildingData.ObjectByName(buildName);

				// Check end time a second one time. Because there is no continue mechanism
				if (building.VisibleDateEnd <= DateTime.Now)
				{
					DataVault.Remove("decorAction_startTime");
					DataVault.Remove("decorAction_buildName");
					DataVault.Remove("decorAction_lastLvl");
					return false;
				}
				SceneControl.Instance.mainUIController.actionsIcons.AddItemWithName(DECOR_ACTION_ICON_NAME, false)
					.GetComponent<GUIDecorActionIcon>().SetData(start, Show);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Requires no bank offer present, ecology at or below -200, a level above the last shown
		/// one and no running offer. Among visible, level-allowed decor bought with real money that
		/// would bring ecology above zero and is not excluded, it picks the cheapest whose half
		/// price exceeds the player's rubies. Example: rubies 30 with costs 50, 80, 100 gives
		/// halves 25, 40, 50; 25 is not above 30, so 80 wins over 100.
		/// </summary>
		bool ICheckAction.Check()
		{
			if (StoreKit.bankActionPresent || core.ecology > ECOLOGY_TO_SHOW_ACTION || core.level <= lastShownLvl || isActive) return false;

			BuildingData target = null;
			foreach (var b in core.orderedBuildData.FindAll(b => b.BuildType == BuildingTypeEnum.DECOR &&
																				b.VisibleDateEnd > DateTime.Now &&
			                                                    b.AllowedByLevel &&
			                                                    b.CostRealMoney > 0 &&
			                                                    b.Ecology + core.ecology > 0 &&
			                                                    !AqBuildingsManager.Instance.DontGiveInMiniquestAndDiscount.Contains(b.Name)))
			{
				if (b.CostRealMoney/2 > core.rubies)
				{
					if (target == null || target.CostRealMoney > b.CostRealMoney)
					{
						target = b;
					}
				}
			}

			if (target == null) return false;
			Start(target);
			return true;
		}

		/// <summary>
		/// Persists level, name and time before building the icon, because the icon and window read
		/// start and buildName from DataVault.
		/// </summary>
		void Start(BuildingData target)
		{
			lastShownLvl = core.level;
			buildName = target.Name;
			start = DateTime.Now;
			SceneControl.Instance.mainUIController.actionsIcons.AddItemWithName(DECOR_ACTION_ICON_NAME, false)
				.GetComponent<GUIDecorActionIcon>().SetData(start, Show);


			WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, new GUIWndActionsRoundabout.ActionNameWithParams("WndActionDecor", new WndActionDecorParams(buildName, start, Buy)));

			Analytics.ActionDecorStarted(buildName);
		}

		/// <summary>
		/// Sets only name and time, so the offer counts as active for 15 minutes without touching
		/// lastShownLvl, the icon or analytics.
		/// </summary>
		public void TestStart()
		{
			buildName = "roundabout";
			start = DateTime.Now;
		}

		public void Show()
		{
			WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, new GUIWndActionsRoundabout.ActionNameWithParams("WndActionDecor", new WndActionDecorParams(buildName, start, Buy)));
		}

		/// <summary>
		/// Checks the player's rubies against half the building's real-money cost and shows the
		/// not-enough window with that half amount when short. Otherwise it closes the offer window
		/// and all others, then enters building placement with a ruby price of the building's
		/// CostRealMoney.
		/// </summary>
		public void Buy()
		{
			if (core.rubies < core.buildData[buildName].CostRealMoney/2)
			{
				WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(MoneyType.RUBIES, core.buildData[buildName].CostRealMoney/2), true);
				return;
			}

			var win = WindowsController.Instance.GetIfOpened(Prefabs.GUIWndActionsRoundabout) as GUIWndActionsRoundabout;
			if (win != null)
			{
				win.CloseToBuyNonMometal();
			}
			WindowsController.Instance.CloseAllWindows();

			GameStateNewBuild.PlaceNewBuilding(buildName, new Price(MoneyType.RUBIES, core.buildData[buildName].CostRealMoney));
		}
	}
	#endregion

	#region Territory
	public class Territory : BasePromoAction, ICheckAction
	{
		/// <summary>
		/// The offer only starts while the player holds fewer than 20 rubies, and StopIfNeed ends
		/// it once they reach 20.
		/// </summary>
		const int TERRITORY_ACTION_RUBIES = 20; //unlock when player rubies less than constant

        //id of the action cards in appStores
        const string CardID = "territory";

	    public Territory(PromoActions owner) : base(owner) { }

		int lastShownLvl
		{
			get { return DataVault.GetInt32("territoryAction_lastLvl", 0); }
			set { DataVault.SetValue("territoryAction_lastLvl", value); }
		}

		/// <summary>
		/// Defaults to -1 until TryShow records the tapped land; Provide reads it to open that
		/// land.
		/// </summary>
		int territoryId
		{
			get { return DataVault.GetInt32("territoryAction_terID", -1); }
			set { DataVault.SetValue("territoryAction_terID", value); }
		}

		public bool isActive
		{
			get { return DataVault.GetInt32("territoryAction_active", 0) == 1; }
			set { DataVault.SetValue("territoryAction_active", value ? 1 : 0); }
		}

		/// <summary>
		/// Returns true whenever the offer is already active, and false in every other case, even
		/// when it activates here. Activation itself shows no window: banners are refreshed and the
		/// window comes later from TryShow.
		/// </summary>
		bool ICheckAction.Check()
		{
			if (isActive) return true; //we cant spawn many targets, so action is active if we assigned target

			if (core.level <= lastShownLvl) return false;
			if (core.rubies >= TERRITORY_ACTION_RUBIES || DataCore.isPayer) return false;

			BankCardData actionCard = null;
			BankCardData[] cards;
		    // StoreKit.cards can throw when the store is not ready; the previously saved card info
		    // is used instead.
		    try
		    {
		        cards = StoreKit.cards;
		    }
		    catch
		    {
		        cards = BankCardsInfo.TryLoadPreviousCardInfo();
		    }
			foreach (var card in cards)
			{
				if (card.productIDShort == CardID)
				{
					actionCard = card;
					break;
				}
			}

			if (actionCard == null) return false; //we can't play promo without card

			//ok. we've checked all possible cases and told, we can play action
			//but we need to wait until player will achieve lvl needed for action relevantness
			//we will check it in the next lines
			//if we can't play it right now - we'll try next time


			//now we want to find neighbors
			var needAction = false;
			foreach (var t in TerritoryData.GetNeighborsToPurchasedTerritories())
			{
				// Any neighbour land the player can already unlock at this level aborts without
				// updating lastShownLvl, so a later check can retry. Example: at level 10 with
				// neighbours at levels 12 and 15, one costing rubies, the offer activates; at
				// level 12 it returns at the first neighbour.
				if (t.level <= core.level) return false; //no more actions, since we can open a few lands at once

				if (t.costRubies > 0) needAction = true;
			}
			if (needAction)
			{
				// Recording the level means that after Stop the offer cannot reactivate until the
				// player levels up again.
				lastShownLvl = core.level;
				isActive = true;

				//Update all flags on update so it will be instantly turned off
				TerritoryBannerVisuals.UpdateAllBanners();

				Analytics.ActionTerritoryStarted();
			}
			return false;
			//if we shown action already - we will get true from first line. it is not supposed to show two actions at all
		}

		/// <summary>
		/// Returns true when it handled the tap, including the missing-card error, and false when
		/// the land does not qualify: the offer must be active and the land known, cost rubies and
		/// require a level above the player's.
		/// </summary>
		public bool TryShow(int territoryID)
		{
			if (isActive && core.territories.ContainsKey(territoryID) && core.territories[territoryID].costRubies > 0 && core.territories[territoryID].level > core.level)
			{
				BankCardData actionCard = null;
				BankCardData[] cards;
				try
				{
					cards = StoreKit.cards;
				}
				catch
				{
					cards = BankCardsInfo.TryLoadPreviousCardInfo();
				}
				foreach (var card in cards)
				{
					if (card.productIDShort == CardID)
					{
						actionCard = card;
						break;
					}
				}
				if (actionCard == null)
				{
					Log.Warning("Territory Action Card not Found!");
					GUIErrorPopup.ShowLoadingError();
					return true;
				}
                
                // Saved before the window opens so that Provide, which runs after purchase, knows
                // which land to open.
                territoryId = territoryID;

                // The buy callback shows loading with a handler that repeats the failure handling,
                // then starts the purchase; success only hides the loading screen, as Provide does
                // the granting.
                var wndParams = new ActionTerritoryParams(territoryID, actionCard.priceDisplayed, () =>
				{
					WindowsController.ShowLoading(true, () =>
					{
						Log.Warning("TerritoryAction: Purchase failed");
						WindowsController.Instance.CloseAllWindows();
						GUIErrorPopup.ShowLoadingError();
					});

					StoreKit.Instance.Purchase(actionCard.productID, () =>
					{
						WindowsController.ShowLoading(false);
					},
					() => {
						Log.Warning("TerritoryAction: Purchase failed");
						WindowsController.Instance.CloseAllWindows();
						GUIErrorPopup.ShowLoadingError();
					});

                });

				WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, new GUIWndActionsRoundabout.ActionNameWithParams("WndActionTerretory", wndParams));

				Analytics.ActionTerritoryShown(core.territories[territoryID].level);
			    return true;
			}
		    return false;
		}

		/// <summary>
		/// Ignored while the game is loading. Stops the offer once rubies reach 20 or any neighbour
		/// land has become reachable at the player's level.
		/// </summary>
		public void StopIfNeed()
		{
			if (isActive && !AquapolisGameRules.isLoading)
			{
				var closeAction = false;
				foreach (var t in TerritoryData.GetNeighborsToPurchasedTerritories())
				{
					if (t.level <= core.level)
					{
						closeAction = true;
						break;
					}
				}

				if (core.rubies >= TERRITORY_ACTION_RUBIES || closeAction)
				{
					Stop();
				}
			}
		}

		/// <summary>
		/// Clearing the flag and refreshing banners removes the offer marker from every land.
		/// </summary>
		public void Stop() //just to track rubies change and drop action when player has enough rubies
		{
			isActive = false;
			TerritoryBannerVisuals.UpdateAllBanners();
		}

		/// <summary>
		/// Closes windows, centres the camera on the saved land, confirms the land purchase through
		/// the ground layer and saves state.
		/// </summary>
		public void Provide()
		{
			WindowsController.Instance.CloseAllWindows(true); //close existing windows and order_tut

			var dataCore = DataCore.Instance;
			var land = dataCore.territories[territoryId];
			var layer = Render.Getlayer_Ground();
			// The ground layer's local offset is added so the world point matches where that layer
			// draws the land.
			var diff = new Vector2(layer.transform.localPosition.x, layer.transform.localPosition.y); //layer posGameMap - land posGameMap
			var pointTarget = AqGameMap.GameMapToWorld(land.centerPos()) + (Vector3)diff;
			SceneControl.Instance.MoveCamToPosition((Vector2)pointTarget, 0);

			Render.Getlayer_Ground().buyLandConfirmed(territoryId);

            SceneControl.Instance.SaveState();

			Analytics.ActionTerritorySuccess();
		}
	}
	#endregion

	#region Production breakdown
	public class Protect : BasePromoAction, ICheckProtectAction
	{
        const string CardID = "protection"; //id of the action cards in appStores
	    
        int lastShownLvl
        {
            get { return DataVault.GetInt32("protectAction_lastLvl", 0); }
            set { DataVault.SetValue("protectAction_lastLvl", value); }
        }

	    /// <summary>
	    /// Persisted so Provide can find the chosen building after the store purchase returns,
	    /// possibly in a later session.
	    /// </summary>
	    string buildingUID
	    {
            get { return DataVault.GetString("protectAction_buildUID", string.Empty); }
            set { DataVault.SetValue("protectAction_buildUID", value); }
        }

		public Protect(PromoActions owner) : base(owner) { }

		/// <summary>
		/// Looks up the building by the saved id; if none matches, it lets the active window close,
		/// closes all windows and logs. Otherwise it moves the camera over 0.5 seconds and then
		/// protects and repairs the building.
		/// </summary>
		public void Provide()
		{
		    var buildingUID = this.buildingUID;
		    TileBuilding targetBuilding = null;
            foreach (var tileBuilding in Render.Getlayer_Buildings().AllTiles)
            {
                var tb = tileBuilding as TileBuilding;
                if (tb != null && tb.id == buildingUID)
                {
                    targetBuilding = tb;
                    break;
                }
            }
		    if (targetBuilding == null)
		    {
		        WindowsController.Instance.activeWindow.closingProhibited = false;
                WindowsController.Instance.CloseAllWindows();
                Log.Error("ProtectAction: can't find build bt GUID:" + buildingUID);
                return;
            }

		    Log.Trace("ProtectAction: Purchase success");
			Analytics.ActionProtectSuccess();
			
			WindowsController.Instance.CloseAllWindows(true);
			SceneControl.Instance.MoveCamToBuilding(targetBuilding, 0.5f, true);

		    // Waits the same 0.5 seconds as the camera move before repairing, and clears a pending
		    // friend help request if it targets this building.
		    Timer.Delay(0.5f, () =>
		    {
                //Fix building and protect it
		        targetBuilding.BreakdownProtect = true;
		        targetBuilding.FixProductionBreakdown(false);
		        if (targetBuilding.id == GameFriendsManager.CurrentAskFriendData.buildGUID)
		        {
		            GameFriendsManager.helpFix_Remove();
		        }
		    });
		}

		/// <summary>
		/// Requires a level above the last shown one, fewer than 200 rubies, no building already
		/// protected, and enough broken production buildings whose breakdown cannot be fixed
		/// directly.
		/// </summary>
		bool ICheckProtectAction.Check(TileBuilding target)
		{
			if (core.level <= lastShownLvl) return false;
			if (core.rubies >= 200) return false; //if we have shown action, we can't monitor rubies count and robes action when player has enough rubies

			//First we find all protected and all unprotected builds
			var isProtected = false;
			var unProtected = new List<TileBuilding>();
			foreach (TileBuilding build in Render.Getlayer_Buildings().AllTiles)
			{
				if (build.BreakdownProtect)
				{
					isProtected = true;
					// A single protected building anywhere disables the offer, so the scan stops
					// at the first one.
					break;
				}

				if (build.BuildType == BuildingTypeEnum.PRODUCTION && build.ActiveBreakdown != null && !build.ActiveBreakdown.CanFixBrokenProduction)
				{
					unProtected.Add(build);
				}
			}

			// Example: on the first show (lastShownLvl 0) two such broken buildings suffice; after
			// showing at level 7, three are needed.
			if (isProtected || unProtected.Count < (lastShownLvl <= 0 ? 2 : 3)) return false;

			// With no target a random eligible building is chosen; a passed target not in the list
			// makes the check fail.
			if (target == null)
			{
				unProtected.TryGetRandomElement(out target);
			}

			if (unProtected.Contains(target))
			{
			    buildingUID = target.id;

                BankCardData rubies = null;
			    BankCardData actionCard = null;
                try
                {
                    foreach (var card in StoreKit.cards)
                    {
                        if (card.productIDShort.Contains("rubies"))
                        {
                            // Takes the first rubies card seen, then any later one worth more than
                            // 200 but less than the current choice. Example: totals 500, 300, 1200
                            // in that order end with 300.
                            if (rubies == null || (card.totalValue > 200 && card.totalValue < rubies.totalValue)) rubies = card;
                        }
                        if (card.productIDShort == CardID)
                        {
                            actionCard = card;
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    Log.Error("ProtectAction: Can't get storekit cards");
                    return false; //we should not use StoreKit until it will be ready
                }
			    if (rubies == null || actionCard == null)
			    {
			        Log.Error("ProtectAction: Can't get rubies or protect cards");
			        return false;
			    }

                
			    // The window shows a rubies pack price next to the protection card price.
			    var smallPrice = rubies.priceDisplayed;
			    var bigPrice = actionCard.priceDisplayed;

				System.Action buy = () =>
				{
					WindowsController.EnqueueWindow(Prefabs.loading);

					StoreKit.Instance.Purchase(actionCard.productID, () =>
					{
						WindowsController.ShowLoading(false);
					},
					() => {
						Log.Warning("ProtectAction: Purchase failed");
						WindowsController.Instance.CloseAllWindows();
						GUIErrorPopup.ShowLoadingError();
					});

				};

				// Recorded before the window opens, so the offer will not return at this level
				// whether or not the player buys.
				lastShownLvl = core.level;
				var wndParams = new TestWndActionProduction(target.Name, buy, smallPrice, bigPrice);

				WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, new GUIWndActionsRoundabout.ActionNameWithParams("WndActionProtect", wndParams));

				Analytics.ActionProtectShown(target.Name);
			    return true;

			}
		    return false;
		}
	}
	#endregion

	#region Tools Pack
	public class Tools : BasePromoAction, ICheckAction, ICheckSavedAction
	{
        //id of the action cards in appStores
        const string CardID = "tools";
        const string IconName = "GUIToolsAction";

	    public Tools(PromoActions owner) : base(owner) { }

		int lastShownLvl
		{
			get { return DataVault.GetInt32("toolsAction_lastShownLvl", 0); }
			set { DataVault.SetValue("toolsAction_lastShownLvl", value); }
		}

		DateTime start
		{
			get { return DataVault.GetDateTime("toolsAction_startTime", DateTime.MinValue); }
			set { DataVault.SetValue("toolsAction_startTime", value); }
		}

		/// <summary>
		/// Restores the offer only within one hour of start. It rebuilds the saved ten-item pack
		/// and its total cost, and any store failure leaves both prices empty rather than aborting.
		/// </summary>
		bool ICheckSavedAction.Check()
		{
			if (DateTime.Now - start < TimeSpan.FromHours(1.0))
			{
			    var serializedPack = DataVault.GetString("toolsAction_pack", string.Empty);
			    // A missing pack splits into one empty name, so anything other than exactly ten
			    // names ends the restore.
			    var toolsNames = serializedPack.Split(new[] {","}, StringSplitOptions.None);
			    if (toolsNames.Length != 10)
			    {
			        return false;
			    }

			    var toolsCost = 0;
				var toolsPack = new CollectionData[10];
				for (int i = 0; i < 10; i++)
				{
					toolsPack[i] = CollectionData.ObjectByName(toolsNames[i]);
					toolsCost += toolsPack[i].CostRealMoney;
				}


				BankCardData bigActionCard = null;
			    BankCardData smallActionCard = null;
			    string smallPrice, bigPrice;
			    try {
			        foreach (var card in StoreKit.cards)
			        {
			            if (card.productIDShort.Contains("rubies"))
			            {
			                if (smallActionCard == null || (card.totalValue > toolsCost && card.totalValue < smallActionCard.totalValue)) smallActionCard = card;
			            }
			            if (card.productIDShort == CardID)
			            {
			                bigActionCard = card;
			            }
			        }
			        smallPrice = smallActionCard.priceDisplayed;
			        bigPrice = bigActionCard.priceDisplayed;
			    }
			    catch (Exception)
                {
			        smallPrice = string.Empty;
			        bigPrice = string.Empty;
			    }

			    // The tools card is captured here; if it was not found earlier, it is searched
			    // again at tap time, and a store failure closes windows and shows an error.
			    System.Action onBuyTouched = () => {
					if (bigActionCard == null) {
						try {
							foreach (var card in StoreKit.cards) {
								if (card.productIDShort == CardID) {
									bigActionCard = card;
									break;
								}
							}
						}
						catch {
							WindowsController.Instance.CloseAllWindows();
							GUIErrorPopup.ShowLoadingError();
							return;
						}
					}
					BuyToolsPack(bigActionCard.productID);
				};


				var windowParams = new TestWndActionTools(toolsPack, start, onBuyTouched, smallPrice, bigPrice);

				SceneControl.Instance.mainUIController.actionsIcons.AddItemWithName(IconName, false);
				GUIToolsActionIcon.SetData(windowParams);

				WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, new GUIWndActionsRoundabout.ActionNameWithParams("WndActionTools", windowParams));
				Log.Trace("ToolsAction: Restored");
				return true;
			}
		    return false;
		}

		/// <summary>
		/// Skipped for payers and at or below the last shown level. Collects, per repair item, how
		/// many are missing across broken production buildings that cannot be fixed directly.
		/// </summary>
		bool ICheckAction.Check()
		{
			if (DataCore.isPayer || core.level <= lastShownLvl) return false;
			
			
			var toolsNeed = new Dictionary<CollectionData, int>();

			int count;
			foreach (TileBuilding building in Render.Getlayer_Buildings().AllTiles)
			{
				if (building.BuildType == BuildingTypeEnum.PRODUCTION && building.ActiveBreakdown != null && !building.ActiveBreakdown.CanFixBrokenProduction)
				{
					foreach (BreakdownData.RepairItemEntry reps in building.ActiveBreakdown.ItemsToRepair)
					{
						if (!core.collectionStorage.TryGetValue(reps.RepairItem.Name, out count))
						{
							count = 0;
						}

						// Each building is compared with the whole storage, so shortfalls add up.
						// Example: storage holds 1 wrench, one building needs 3 and another 2,
						// giving 2 + 1 = 3 needed.
						if (count < reps.Count)
						{
							if (toolsNeed.ContainsKey(reps.RepairItem))
							{
								toolsNeed[reps.RepairItem] += (reps.Count - count);
							}
							else
							{
								toolsNeed.Add(reps.RepairItem, reps.Count - count);
							}
						}
					}

				}
			}

			var hasExpansiveItems = false;
		    foreach (var collectionData in toolsNeed.Keys)
		    {
                // The pack is only offered when some item costing at least 5 is missing at least
                // twice.
                if (collectionData.CostRealMoney >= 5 && toolsNeed[collectionData] >= 2)
                {
                    hasExpansiveItems = true;
                    break;
                }
		    }
		    if (!hasExpansiveItems)
		    {
				return false;
		    }

		    var toolsPack = makeToolsPack(toolsNeed);

		    var toolsCost = 0;
		    foreach (var item in toolsPack)
		    {
		        // makeToolsPack returns empty slots when one of its pools is empty, and such a
		        // pack is not offered.
		        if (item == null)
		        {
		            return false;
		        }
		        toolsCost += item.CostRealMoney;
		    }

            BankCardData smallCard = null;
		    BankCardData bigCard = null;
		    try
		    {
		        foreach (var card in StoreKit.cards)
		        {
		            if (card.productIDShort.Contains("rubies"))
		            {
		                // Same card choice as the protection offer, but the threshold is the
		                // pack's total ruby cost.
		                if (smallCard == null || (card.totalValue > toolsCost && card.totalValue < smallCard.totalValue)) smallCard = card;
		            }
		            if (card.productIDShort == CardID)
		            {
		                bigCard = card;
		            }
		        }
		    }
		    catch (InvalidOperationException)
		    {
		        Log.Error("ToolsAction: Can't get storekit cards");
		        return false;
		    }

            if (smallCard == null || bigCard == null)
            {
                Log.Error("ToolsAction: Can't get rubies or tools cards");
                return false;
            }
            var smallPrice = smallCard.priceDisplayed;
		    var bigPrice = bigCard.priceDisplayed;
            
		    var toolsNames = new string[10];
		    for (int i = 0; i < 10; i++)
		    {
		        toolsNames[i] = toolsPack[i].Name;
		    }
		    // The names are stored comma-joined so restore and Provide rebuild the same ten items;
		    // the split later assumes names contain no commas.
		    DataVault.SetValue("toolsAction_pack", String.Join(",", toolsNames));

		    System.Action onBuyTouched = () => BuyToolsPack(bigCard.productID);

            // Level and start are saved only after every check has passed, so a failed attempt can
            // retry at the same level.
            lastShownLvl = core.level;
			start = DateTime.Now;

            var windowParams = new TestWndActionTools(toolsPack, start, onBuyTouched, smallPrice, bigPrice);

			SceneControl.Instance.mainUIController.actionsIcons.AddItemWithName(IconName, false);
			GUIToolsActionIcon.SetData(windowParams);

			WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, new GUIWndActionsRoundabout.ActionNameWithParams("WndActionTools", windowParams));

		    Analytics.ActionToolsShown(toolsNames);
		    return true;
		}

        /// <summary>
        /// Fills ten slots in three stages and then sorts them by cost. Slots 0 to 4 come from
        /// needed items costing 5 or more, slots 5 to 7 from lower-level items, and slots 8 and 9
        /// from higher-level items owned fewer than twice. An empty pool returns the array early
        /// with nulls left in it.
        /// </summary>
        private CollectionData[] makeToolsPack(Dictionary<CollectionData, int> toolsNeed)
        {
            var pack = new CollectionData[10];

            //1. Add all expansive things, that we need + expansiveness
			var packIndex = 0; // index of setted element
			var uniques = new List<CollectionData>(); // things, that we cant make many times
			foreach (var item in toolsNeed.Keys)
			{
				if (item.CostRealMoney >= 5)
				{
					// Each item is repeated by its missing count. Example: A (cost 5) missing 2
					// and B (cost 8) missing 1 give A, A, B, and cycling fills A, A, B, A, A.
					for (int i = 0; i < toolsNeed[item]; i++)
					{
						uniques.Add(item);
					}
				}
			}
			if (uniques.Count <= 0) return pack; // if not enough uniques, than we cant create toolpack
			// Cost is weighted by 100, so it dominates and level only breaks ties while level
			// differences stay under 100; the cheapest comes first.
			uniques.Sort((x, y) => (x.CostRealMoney*100 + x.Level) - (y.CostRealMoney*100 + y.Level));
			while (packIndex < 5)
			{
				foreach (var collectionData in uniques)
				{
					pack[packIndex] = collectionData;

					packIndex++;
					if (packIndex >= 5) break;
				}
			}


            //2. Add something not so expansive
			uniques.Clear();
			foreach (var data in CollectionData.Collections())
			{
				// pack[0] is the cheapest first-stage item, whose level sets the boundary for the
				// next two stages.
				if (data.Level < pack[0].Level) uniques.Add(data);
			}
			if (uniques.Count <= 0) return pack; // if not enough uniques, than we cant create toolpack
			// Sorts by owned count, then higher level first among equal counts; slots 5, 6 and 7
			// all receive the single top entry.
			uniques.Sort((x, y) => (core.GetCollectionCount(x.Name)*100 - x.Level) - (core.GetCollectionCount(y.Name)*100 - y.Level));
			while (packIndex < 8)
			{
				pack[packIndex] = uniques[0];
				packIndex++;
			}


			//3. Add the things player never build && more expansive than the first in pool
			uniques.Clear();
			foreach (var data in CollectionData.Collections())
			{
				if (data.Level > pack[0].Level && core.GetCollectionCount(data.Name) < 2) uniques.Add(data);
			}
			if (uniques.Count <= 0) return pack; // if not enough uniques, than we cant create toolpack
			// Lowest levels first, cycled if only one candidate exists, so slots 8 and 9 may hold
			// the same item.
			uniques.Sort((x, y) => x.Level - y.Level);
			while (packIndex < 10)
			{
				foreach (var collectionData in uniques)
				{
					pack[packIndex] = collectionData;
					packIndex++;
					if (packIndex >= 10) break;
				}
			}


			//4. Sort Pack
			uniques.Clear();
			foreach (var item in pack)
			{
				uniques.Add(item);
			}
			// Most expensive first; List.Sort is not stable, so equal-cost items may change order.
			uniques.Sort((x, y) => y.CostRealMoney - x.CostRealMoney);
            pack = uniques.ToArray();
			return pack;
        }

        /// <summary>
        /// Shows loading and starts the purchase; success only hides loading, while failure closes
        /// all windows and shows an error.
        /// </summary>
        private void BuyToolsPack(string cardID)
        {
            WindowsController.EnqueueWindow(Prefabs.loading);

            StoreKit.Instance.Purchase(cardID, () =>
            {
                WindowsController.ShowLoading(false);
            },
            () => {
                Log.Warning("ToolsAction: Purchase failed");
                WindowsController.Instance.CloseAllWindows();
                GUIErrorPopup.ShowLoadingError();
            });
        }

		/// <summary>
		/// Reads the saved pack and ignores it unless it has ten names. It removes the offer icon
		/// when all its UI holders exist, lets an open tools window deliver the reward through its
		/// animation, or else adds each name once to collection storage.
		/// </summary>
		public void Provide()
		{
			var pack = DataVault.GetString("toolsAction_pack", string.Empty);
			var items = pack.Split(new[] { "," }, StringSplitOptions.None);
		    if (items.Length != 10)
		    {
		        Log.Error("ProtectAction: Incorrect tools pack length");
		        return;
		    }
		    if (SceneControl.Instance != null && SceneControl.Instance.mainUIController != null && SceneControl.Instance.mainUIController.actionsIcons != null && GUIToolsActionIcon.instance != null)
		    {
		        SceneControl.Instance.mainUIController.actionsIcons.RemoveIcon(GUIToolsActionIcon.instance.gameObject);
		    }


		    if (GUIWndActionTools.windowInstance != null)
		    {
                //windows will be closed when player make rewards animation
				GUIWndActionTools.windowInstance.GetToolsAnimation();
		    }
		    else
		    {
                //just add items to collection storage
                foreach (var item in items)
                {
                    DataCore.AddCollectionItemToCollectionStorage(item, 1);
                }
            }

		    var duration = DateTime.Now - start;
		    // Resetting start to MinValue pushes it far beyond the one-hour window, so the
		    // saved-offer restore no longer triggers.
		    start = DateTime.MinValue;

		    Log.Trace("ToolsAction: Purchase success");
		    Analytics.ActionToolsSuccess(duration);
		}
	}
	#endregion

	#region Storage
	public class Storage : BasePromoAction, ICheckAction
	{
		const int STORAGE_UPGRADES_BEFORE_START = 3;
		const int FULL_STORAGES_TO_START = 2;
		const int FULL_STORAGES_TO_RESTART = 4;
		const int MIN_RUBIES_COST = 40;

		public Storage(PromoActions owner) : base(owner) { }

		public int isFullShownTimes
		{
			get { return DataVault.GetInt32("storageFullShownTimes", 0); }
			set { DataVault.SetValue("storageFullShownTimes", value); }
		}

		public bool isShown
		{
			get { return DataVault.GetInt32("storageActionShown", 0) == 1; }
			set { DataVault.SetValue("storageActionShown", value ? 1 : 0); }
		}

		bool ICheckAction.Check()
		{
			// Only for players who never bought rubies and are not payers, after at least three
			// storage upgrades.
			if (core.playerBoughtRubies || DataCore.isPayer || core.CurrentStorageUpgradeItemIndex() < STORAGE_UPGRADES_BEFORE_START) return false;

			// Counts each qualifying check. Example: before the first show, the first check leaves
			// the count at 1 and returns, and the second reaches 2 and tries to show; once isShown
			// is set the threshold is 4, and Provide resets the count to 0.
			isFullShownTimes++;
			if (isFullShownTimes < (isShown ? FULL_STORAGES_TO_RESTART : FULL_STORAGES_TO_START)) return false;

			return TryShow();
		}

		/// <summary>
		/// Shows the offer without the counter or player gating in Check.
		/// </summary>
		public bool TryShowManually(System.Action onShown = null)
		{
			return TryShow(onShown);
		}

		/// <summary>
		/// Uses the first card that sells storage cells; onShown is forwarded through Fire to the
		/// callback run when the window opens.
		/// </summary>
		bool TryShow(System.Action onShown = null)
		{
			BankCardData actionCard = null;
			try
			{
				foreach (var card in StoreKit.cards)
				{
					if (card.productType == CurrencyType.CURRENCY_STORAGE_CELLS)
					{
						actionCard = card; 
						break;
					}
				}
			}
			catch (InvalidOperationException)
			{
				Log.Error("StorageAction: Can't get storekit cards");
				return false; //we should not use StoreKit until it will be ready
			}

			if (actionCard == null)
			{
				Log.Error("StorageAction: Can't get bank card");
				return false;
			}

			int cells, rubiesCost;
			GetParameters(out cells, out rubiesCost);

			System.Action buy = () =>
			{
				WindowsController.EnqueueWindow(Prefabs.loading);

				StoreKit.Instance.Purchase(actionCard.productID, () =>
				{
					WindowsController.ShowLoading(false);
				},
				() => {
					Log.Warning("StorageAction: Purchase failed");
					WindowsController.Instance.CloseAllWindows(true);
					GUIErrorPopup.ShowLoadingError();
				});

			};

			// The window shows the card price next to the cells and ruby cost worked out by
			// GetParameters.
			var wndParams = new GUIWndActionStorage.WindowParameters(buy, actionCard.priceDisplayed, cells, rubiesCost);
			WindowsController.EnqueueWindow(Prefabs.GUIWndActionsRoundabout, new GUIWndActionsRoundabout.ActionNameWithParams("WndActionStorage", wndParams), false, null, window => onShown.Fire());
			return true;
		}

		/// <summary>
		/// Recomputes the cells from the current upgrade index at purchase time, adds them, resets
		/// the counter, and then asks whether to open the production storage tab.
		/// </summary>
		public void Provide()
		{
			int cells, rubiesCost;
			GetParameters(out cells, out rubiesCost);
			core.availibleStorageCells += cells;
			isFullShownTimes = 0;

			Analytics.ActionStorageSuccess();

			WindowsController.Instance.CloseAllWindows(true);
			WindowsController.ShowQuestion("purchase_success_storage", answer =>
			{
				if(answer)WindowsController.EnqueueWindow(Prefabs.WndBigStorage, GUIWndBigStorage.TabType.ProductionStorage);
			}, false, "wnd_not_enough_to_storage", "Close");
		}

		/// <summary>
		/// Sums consecutive upgrade items from the current one until their price reaches 40 or the
		/// list ends. Example: prices 15, 20, 10 with 5 cells each give 15, then 35, then 45, so 15
		/// cells for 45 rubies; past the end of the list both stay 0.
		/// </summary>
		public void GetParameters(out int cellsAdd, out int rubiesCost)
		{
			cellsAdd = 0;
			rubiesCost = 0;
			var index = core.CurrentStorageUpgradeItemIndex();
			while ( rubiesCost < MIN_RUBIES_COST && index < core.storageUpgradeItems.Count)
			{
				cellsAdd += core.storageUpgradeItems[index].nCells;
				rubiesCost += core.storageUpgradeItems[index].nPrice;
				index++;
			}
		}
	}
	#endregion



    //Are action is priserved in DataVault ?
    private interface ICheckSavedAction { bool Check(); }
    //Action must be checked manually on some selected points
    private interface ICheckAction { bool Check(); }
	//Action must be checked in specific way and has target build
	private interface ICheckProtectAction { bool Check(TileBuilding target); }

    /// <summary>
    /// The values are explicit, and only BreakDown carries data, a target building.
    /// </summary>
    public enum CheckActionReason
    {
		BreakDown = 0, //must have target build
		Territory = 1,
		FreeSpin = 2,
		Garbage = 3,
		LevelUp = 4,
	    Storage = 5,
    }
}
