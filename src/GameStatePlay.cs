/*
 * Runs the play-mode game state. On activation it sets the mode to PLAY, restores the
 * hidden-buildings toggle saved at the last deactivation, regenerates people and opens the next
 * queued window. When a touch ends, it goes through a fixed priority chain: tutorial, pickups,
 * humans, buildings, then ground purchase from the base class. The first handler that returns true
 * stops the chain, and if none does, a free-click sprite is shown and arrows are cleared. The
 * building handler picks a window by building name, quest flag, type and build state, and the
 * static Show* helpers enqueue the matching window so other code can reuse them.
 */
using UnityEngine;

using System;

public class GameStatePlay : GameStatePlayBase
{
	/// <summary>
	/// Static so the value outlives any one state instance. Deactivate stores the UI toggle here,
	/// and Activate flips the UI only when its current toggle differs, which brings it back to this
	/// saved value.
	/// </summary>
	static bool sGridModeLastState = false;

	public GameStatePlay() : base()
	{

	}

	protected override void Activate()
	{
		base.Activate();

		ALNOMEX.Log.Trace("=== GameStatePlay.Activate() ===");

		dataCore.currentMode = DataCore.Mode.PLAY;
		if (sGridModeLastState != sceneControl.mainUIController.isHidedBuildingsMode)
		{
			sceneControl.mainUIController.HideShowBuildings();
		}

		Render.Getlayer_Humans().GeneratePeople(false);
		WindowsController.Instance.OpenWindowFromQueue();

		if (SceneControl.Instance != null)
		{
			SceneControl.Instance.UpdateWofTile();
			SceneControl.Instance.UpdateGemStoreButton();
		}
	}

	protected override void Deactivate()
	{
		ALNOMEX.Log.Trace("=== GameStatePlay.Deactivate() ===");

		Render.Getlayer_Humans().HideTiles();
		// Saved before base.Deactivate runs so that the next Activate can restore the same
		// hidden-buildings mode.
		sGridModeLastState = sceneControl.mainUIController.isHidedBuildingsMode;

		base.Deactivate();
	}

	public override void OnTouchMoved(Vector2 touchPos)
	{
		base.OnTouchMoved(touchPos);
		sceneControl.MoveCamera();
	}

	public override void OnTouchEnded(Vector2 touchPos)
	{
		base.OnTouchEnded(touchPos);
		bool isTouchProcessed = false;

		// A tutorial touch returns before the free-click fallback and before every other handler,
		// so while the main tutorial is unfinished no pickup, human, building or ground touch is
		// processed.
		if (ProcessTouch_Tutorial())
		{
			return;
		}

		// The touched building and territory are computed once and shared by the building and
		// buy-ground handlers.
		ITileSprite destTile = Render.Getlayer_Buildings().TouchedTile(false);
		TerritoryData territoryTouched = GetTerritoryTouched();

		DestroyGarbageCollectPopUp();

		// The else-if order sets priority: pickup over human over building over ground, and only
		// the first handler returning true acts.
		if (ProcessTouch_Pickups())
		{
			isTouchProcessed = true;
		}
		else if (ProcessTouch_Humans())
		{
			isTouchProcessed = true;
		}
		else if (ProcessTouch_Buildings(destTile, territoryTouched))
		{
			isTouchProcessed = true;
		}
		else if (ProcessTouch_BuyGrounds(territoryTouched))
		{
			isTouchProcessed = true;
		}

		if (!isTouchProcessed)
		{
			SceneControl.Instance.FreeClickSprite.Activate(SceneControl.Instance.touchPosUV);
			Render.Instance.ClearArrows();
		}
	}

	bool ProcessTouch_Tutorial()
	{
		bool isProcessed = false;

		// Until the main tutorial is finished, every touch counts as processed. After that, only
		// the happy tutorial claims a touch, and only when its step is above zero, it is not
		// finished and it accepts the touched building.
		if (!DataCore.tutorialFinished)
		{
			SceneControl.Instance.tutorial.GameStateTilePressed();
			isProcessed = true;
		}
		else if (Tutorial.HappyTutorialStep > 0 && !Tutorial.HappyTutorialFinished && SceneControl.Instance.tutorial.HappytutorialProgressWithTile(Render.Getlayer_Buildings().TouchedTile(false) as ITileBuilding))
		{
			isProcessed = true;
		}

		return isProcessed;
	}

	bool ProcessTouch_Pickups()
	{
		bool isProcessed = false;
		TileLayer layerPickups = Render.Getlayer_Pickups();

		ITileSprite destTile = layerPickups.TouchedTile(false);
		if (destTile != null)
		{
			TilePickup pickup = (TilePickup)destTile;
			pickup.PickUp();
			isProcessed = true;
		}

		return isProcessed;
	}

	bool ProcessTouch_Humans()
	{

		// While any window is visible, humans are ignored, so the touch falls through to buildings
		// and ground.
		if (WindowsController.isAnyVisible)
		{
			return false;
		}

		bool isProcessed = false;
		TileLayer layerHumans = Render.Getlayer_Humans();

		ITileSprite destTile = Render.Getlayer_Humans().TouchedTile(false);
		// With no human touched directly, the last human whose quest balloon contains the touch is
		// used, so tapping a balloon counts as tapping its human.
		if (destTile == null)
			destTile = layerHumans.FindLastTile<AqHuman>(t => { return (t.Quest != null && t.TouchInBalloon()); });
		if (destTile != null && ((AqHuman)destTile).Quest == null)
			AudioManager.PlaySound(AudioManager.SoundID.HABITANT_CLICK1, 1f);
		if (destTile != null && ((AqHuman)destTile).Quest != null)
		{
			AqHuman aqHuman = (AqHuman)destTile;
			IQuest quest = aqHuman.Quest;

			// The first touch on a hidden quest reveals it, reports it to analytics, regenerates
			// people and refreshes the quest list before its window opens.
			if (!quest.visible)
			{
				quest.visible = true;
				Analytics.AutoquestGet(quest);
				Render.Getlayer_Humans().GeneratePeople(false);
				GUIQuests.FastUpdateQuestList();
			}

			if (QuestExtensions.IsComplete(quest))
				quest.ShowCompleteWindow();
			else
				quest.ShowTasksWindow();

			isProcessed = true;
		}

		return isProcessed;
	}

	bool ProcessTouch_Buildings(ITileSprite destTile, TerritoryData territoryTouched)
	{
		bool isProcessed = false;

		// With nothing touched this is null, the whole block is skipped and the method returns
		// false.
		ITileBuilding destTileBuilding = (ITileBuilding)destTile;
		if (destTileBuilding != null)
		{
			// Named buildings are checked around the balloon test. quest_house23 wins over a
			// clickable balloon, but a clickable balloon wins over quest_house24.
			if (destTile.Name == "quest_house23")
			{
				GUIWndWOF.ShowWindow();
				return true;
			}
			else if (destTileBuilding.baloon.canClick)
			{
				destTileBuilding.baloon.Click();
				return true;
			}
			else if (destTile.Name == "quest_house24")
			{
				GUIWndGemStore.ShowWindow(null);
				return true;
			}

			if (destTileBuilding.IsQuestBuilding)
			{
				if (destTile.Name == "quest_house22")
				{
					((TileBuilding)destTile).ShowRubyFarmInfo();
					return true;
				}
				if (territoryTouched != null && territoryTouched.purchased && destTile.Name == "quest_house12")
				{
					if (DataCore.questCore.gameProgress.isUFOAvailable())
					{
						GUIWndUFO.Show();
						return true;
					}
					if (DataCore.questCore.gameProgress.isUFOFinished() && UFOUtility.IsLabResearched())
					{
						GUIWndSecretLab.Show();
						return true;
					}
				}

				// Unpurchased territory at or below the player's level opens the buy-land window
				// instead of building info.
				if (territoryTouched != null && !territoryTouched.purchased && territoryTouched.level <= dataCore.level)
				{
					WindowsController.EnqueueWindow(Prefabs.WndBuyLand, territoryTouched.id);
					return true;
				}
				else
				{
					// Any quest building except a special building on purchased land ends here.
					// While a territory arrow is parented to the buildings layer, the touch opens
					// the buy-land window; otherwise it shows quest info. Special production
					// buildings on purchased land fall through to the general checks below.
					if (!(destTile is TileSpecialBuilding && territoryTouched.purchased))
					{
						// touch on the territory arrow opens the buy land window
					    if (Render.Instance.currentArrow != null && Render.Instance.currentArrow.transform.parent == Render.Getlayer_Buildings().transform)
						{
							WindowsController.EnqueueWindow(Prefabs.WndBuyLand, territoryTouched.id);
						}
						else
						{
							destTileBuilding.ShowQuestBuildingInfo();
						}

                        return true;
					}

					if (destTile is TileSpecialBuilding && destTile.BuildData.BuildType != BuildingTypeEnum.PRODUCTION)
					{
						destTileBuilding.ShowQuestBuildingInfo();
						return true;
					}
				}
			}

			if (destTileBuilding.IsFlower)
			{
				Render.Getlayer_Buildings().CollectFlower(destTile);
				return true;
			}

			if (TryCollectGarbage(destTile))
			{
				return true;
			}

			// Business buildings show business info unless they are constructing; constructing
			// ones drop to the build-state checks.
			if (destTile.BuildType == BuildingTypeEnum.BUSINESS)
			{
				if (destTileBuilding.BuildState != BuildingState.CONSTRUCTING)
				{
					ShowBusinessBuildInfo(destTile);
					return true;
				}
			}

			// Idle buildings whose first production entry is non-empty open the production flow;
			// other idle ones show decor or build info, and non-idle ones go straight to
			// ShowBuildInfo.
			if (destTileBuilding.BuildState == BuildingState.IDLE)
			{
				if (destTile.BuildData.Productions.Count > 0 &&
					destTile.BuildData.Productions[0].Length > 0)
				{
					ShowBuildProduction(destTileBuilding, String.Empty);
					return true;

				}

				if (destTile.BuildType == BuildingTypeEnum.DECOR)
				{
					destTile.Visible = true;
					ShowDecorInfo(destTile);
					return true;
				}
				else
				{
					destTile.Visible = true;
					ShowBuildInfo(destTileBuilding);
					return true;
				}

			}
			else
			{
				ShowBuildInfo(destTileBuilding);
				return true;
			}
		}

		return isProcessed;
	}

	/// <summary>
	/// Dispatches on build state, and a non-empty productName turns on highlightFinishButton for
	/// the breakdown, production-info and build-info windows. The touch path passes String.Empty,
	/// so it never highlights. States not listed do nothing.
	/// </summary>
	public static void ShowBuildProduction(ITileBuilding tile, String productName)
	{
		switch (tile.BuildState)
		{
			case BuildingState.IDLE:
			case BuildingState.PRODUCTION_COMPLETE:
			case BuildingState.PRODUCTION_BREAKDOWN:
			case BuildingState.PRODUCTION_BREAKDOWN_COMPLETE:
				{
					// waiting for open
					if (tile.IsWaitingForProductCollect || tile.IsWaitingForOpening)
					{
						SceneControl.Instance.MoveCamToPosition(new Vector2(tile.Transform.position.x, tile.Transform.position.y), 0);
						Render.Instance.MakeArrowForTile(tile);
					}
					else if (tile.IsProductionBroken)
					{
						ShowBreakdown(tile, !string.IsNullOrEmpty(productName));

					}
					else
					{
						ShowProduction(tile, productName);
					}
				}
				break;
			case BuildingState.PRODUCTION:
				{
					ShowProductionInfo(tile, !string.IsNullOrEmpty(productName));
				}
				break;
			case BuildingState.RUBY_FARM_PRODUCTION:
			case BuildingState.RUBY_FARM_PRODUCTION_COMPLETE:
				((TileBuilding)tile).ShowRubyFarmInfo();
				break;
			case BuildingState.CONSTRUCTING:
			case BuildingState.UPGRADING:
				ShowBuildInfo(tile, !string.IsNullOrEmpty(productName));
				break;
		}
	}

	static void ShowProduction(ITileBuilding tile, String productName)
	{
		WindowsController.EnqueueWindow(Prefabs.WndProcessing, new GUIWndProcessing.SetDataParam() { bTile = tile, productName = productName });
	}

	static void ShowBreakdown(ITileBuilding tile, bool highlightFinishButton = false)
	{
		WindowsController.EnqueueWindow(Prefabs.WndBuildingBroken, new GUIWndBuildParam() { tile = tile, highlightFinishButton = highlightFinishButton });
	}

	void ShowDecorInfo(ITileSprite tile)
	{
		WindowsController.EnqueueWindow(Prefabs.WndDecorInfo, tile);
	}

	public static void ShowBusinessBuildInfo(ITileSprite tile)
	{
		// Does nothing while post-loading is still pending.
		if (AquapolisGameRules.waitForPostLoadingFinished)
		{
			return;
		}
		WindowsController.EnqueueWindow(Prefabs.WndBusinessBuildInfo, tile);
	}

	public static void ShowBuildInfo(ITileBuilding tile, bool highlightFinishButton = false)
	{
		// For a residence in rent collection, a completed collection clicks its balloon. An
		// ongoing one opens the residence window variant picked by the A/B value
		// "breakdown_window", compared case-insensitively with "b". Every other tile gets the
		// general build-info window.
		if (tile.BuildType == BuildingTypeEnum.RESIDENCE
			&& (tile.BuildState == BuildingState.RENT_COLLECTION || tile.BuildState == BuildingState.RENT_COLLECTION_COMPLETE))
		{
			if (tile.BuildState == BuildingState.RENT_COLLECTION_COMPLETE)
			{
				tile.baloon.Click();
			}
			else if (ABTester.GetValue("breakdown_window").ToLower().Equals("b"))
			{
				WindowsController.EnqueueWindow(Prefabs.WndResidenceInfo_A_B, tile);
			}
			else
			{
				WindowsController.EnqueueWindow(Prefabs.WndResidenceInfo, tile);
			}
		}
		else
		{
			WindowsController.EnqueueWindow(Prefabs.WndBuildInfo, new GUIWndBuildParam() { tile = tile, highlightFinishButton = highlightFinishButton });
		}
	}

	public static void ShowProductionInfo(ITileSprite tile, bool highlightFinishButton = false)
	{
		WindowsController.EnqueueWindow(Prefabs.WndProductionInfo, new GUIWndProductionInfo.SetDataParam { tileSrc = tile, highlightFinishButton = highlightFinishButton });
	}
}
