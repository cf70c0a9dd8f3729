/*
 * Runs a step-numbered onboarding tutorial for a building game. A static step counter, saved and
 * restored by Save and Load, decides three things: which presses ButtonPressed accepts, where
 * ButtonCreated puts guide arrows as UI sprites appear, and which windows StartTutorial reopens
 * when a session resumes. Coroutines check building and production state once per frame, then
 * place an arrow or finish. The same instance also hosts a happiness mini-quest tutorial keyed by
 * a stored tile id, a speed-up tutorial that reuses step 60 after clearing the finished flag, a
 * social-group join sequence, and wheel-step analytics. Most endings go through FinishTutorial,
 * which stops every coroutine on this component.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// When true, Start marks the tutorial finished and destroys this object instead of starting.
	/// Start also forces it on in territory edit mode.
	/// </summary>
	public bool tutorialDisabled;

	/// <summary>
	/// Quest buttons are captured by name whenever ButtonCreated sees them. Later steps can then
	/// point arrows at them even if the sprites were created before those steps.
	/// </summary>
	tk2dBaseSprite l1q1Button = null;
	tk2dBaseSprite l1q2Button = null;
	tk2dBaseSprite l1q3Button = null;

	/// <summary>
	/// Only arrows assigned here can be removed by DestroyCurrentArrow. Arrows made without storing
	/// the result stay until something else clears them.
	/// </summary>
	GameObject currentArrow = null;

	/// <summary>
	/// Found by the name "farm" on the buildings layer and compared against tapped tiles and
	/// production state in steps 15, 29 and 32.
	/// </summary>
	ITileBuilding farmTile = null;
	ITileBuilding millTile = null;

	/// <summary>
	/// Together with specSpeedUpLastLevel, this stops StartSpecialSpeedUp from repeating for the
	/// same tile at the same player level. For example, tile A at level 5 runs once, a second call
	/// for A at level 5 is ignored, and A at level 6 runs again.
	/// </summary>
	ITileBuilding specSpeedUpTile = null;
	int specSpeedUpLastLevel = 0;

	/// <summary>
	/// Looked up when the house hint button is created, so step 35 can treat a tap on this building
	/// like a press on its balloon.
	/// </summary>
	ITileBuilding residentialTile = null;

	/// <summary>
	/// Step 36 jumps here when breakdowns are disabled. It is also the upper bound used by
	/// IsNailShow.
	/// </summary>
	public const int LEVELUP_STEP = 38;
	/// <summary>
	/// Marker step for the speed-up tutorial. StartTutorial, ButtonPressed, BackButtonPressed and
	/// GameStateTilePressed each handle it.
	/// </summary>
	const int STEP60_SPECIAL_SPEEDUP = 60;
	/// <summary>
	/// Terminal step set before finishing, both when the speed-up production completes and when
	/// resuming from step 71 or 72.
	/// </summary>
	const int STEP69_END = 69;
	/// <summary>
	/// A DataVault key. If its value is "b" in any letter case, the step setter jumps from 6 to 9.
	/// </summary>
	public const string AB_TEST_1ST_DIALOG_KEY_NAME = "ABTest1stDialog";

	/// <summary>
	/// Stages of the social-group join sequence. SocialTutorialProgress accepts each stage only
	/// directly after the one before it.
	/// </summary>
	public enum ST_STEPS
	{
		ST_NONE = 0,
		ST_UIBUTTON,
		ST_TAB,
		ST_GROUPS,
		ST_FINISH,
	}

	/// <summary>
	/// Carries the target object, rotation and offset for the arrow that SocialTutorialProgress
	/// draws at an accepted stage.
	/// </summary>
	public class arrowData
	{
		public UnityEngine.GameObject spriteGO;
		public float rotation;
		public Vector2 offset;

		public arrowData( GameObject _go, float _r, Vector2 _offset)
		{
			spriteGO = _go;
			rotation = _r;
			offset = _offset;
		}
	}

	/// <summary>
	/// The last social stage accepted. ST_NONE means the sequence is not active or was broken.
	/// </summary>
	ST_STEPS _joinToGroupCounter = ST_STEPS.ST_NONE;

	/// <summary>
	/// Returns the speed-up tile's balloon object, or null if there is no tile or the tile has no
	/// balloon. StartTutorial(60) gives up on the speed-up when this is null.
	/// </summary>
	private GameObject specSpeedUpHint
	{
		get
		{
			if (specSpeedUpTile == null)
				return null;

			if (specSpeedUpTile.baloon == null)
				return null;

			return specSpeedUpTile.baloon.gameObject;
		}
	}

	/// <summary>
	/// Raised at the end of FinishTutorial.
	/// </summary>
	public event Action TutorialComplete;

	/// <summary>
	/// Resets all static progress and removes the persisted start flag. IsTutorStarted then reports
	/// false until the step again reaches 10 or the tutorial is marked finished.
	/// </summary>
	public static void Clear()
	{
		HappyTutorialStep = 0;
		HappyTutorialFinished = false;
		DataCore.tutorialFinished = false;
		DataCore.tutorialButtonsLocked = false;
		step = 0;
		DataVault.Remove("tutor_started");
	}

	#region Normal Tutorial

	/// <summary>
	/// Static backing field, so progress is shared by every Tutorial instance and outlives this
	/// component.
	/// </summary>
	static int _step;
	/// <summary>
	/// Offset added to the local step for analytics reports. For example, step 0 is reported as 16
	/// and step 17 as 33.
	/// </summary>
	static int initialTutorialAnalyticsStep = 16;

	public static int step
	{
		get
		{
			return _step;
		}
		// Some incoming values are rewritten before storing. 6 becomes 9 under test variant "b",
		// and 12 always becomes 15, so 12 itself is never stored. Any stored value of 10 or more
		// also sets the persistent start flag, including values restored by Load.
		set
		{
			if (value == 6 && DataVault.GetString(AB_TEST_1ST_DIALOG_KEY_NAME, string.Empty).ToLower() == "b")
				value = 9;

			if (value == 12)
				value = 15;

			_step = value;

			if (value >= 10)
				OnTutorStarted();
		}
	}

	public static bool tutorialFinished
	{
		get
		{
			return DataCore.tutorialFinished;
		}

		// Writes straight through to DataCore. Setting it to true also records the tutorial as
		// started; setting it to false does not clear that record.
		set
		{
			DataCore.tutorialFinished = value;
			
			if (value)
				OnTutorStarted();
		}
	}

	/// <summary>
	/// Reads the persistent flag written by OnTutorStarted, defaulting to false when it was never
	/// set.
	/// </summary>
	public static bool IsTutorStarted()
	{
		return DataVault.GetBoolean("tutor_started", false);
	}

	private static void OnTutorStarted()
	{
		DataVault.SetValue("tutor_started", true);
	}

	/// <summary>
	/// The disabled path sets DataCore's finished flag itself, so other code sees the tutorial as
	/// done even though this object is destroyed.
	/// </summary>
	void Start()
	{
		if (SceneControl.territoryEditMode)
		{
			tutorialDisabled = true;
		}

		if (tutorialDisabled)
		{
			DataCore.tutorialFinished = true;
			UnityEngine.Object.Destroy(gameObject);
		}
		else
		{
			StartCoroutine(WaitAndStartTutorial());
		}
	}

	/// <summary>
	/// Resuming must wait until the scene has loaded, because StartTutorial looks up buildings and
	/// opens windows.
	/// </summary>
	IEnumerator WaitAndStartTutorial()
	{
		while (!SceneControl.Instance.loadingComplete)
		{
			yield return new WaitForEndOfFrame();
		}

		StartTutorial(step);
	}

	/// <summary>
	/// Waits until the step is at least 15 and the farm hint button exists and is active.
	/// farmBtnHintSprite is filled in by ButtonCreated.
	/// </summary>
	IEnumerator WaitFarmBuildingAndNext()
	{
		while (step < 15 || farmBtnHintSprite == null || !farmBtnHintSprite.activeInHierarchy)
		{
			yield return new WaitForEndOfFrame();
		}

		Render.MakeArrowForSprite(farmBtnHintSprite, 0f, new Vector3(0, 0.33f, 0.5f));
		GUITutorialDialog.Show("lana_01_phone", true, Localize.Text("tutorial_01"));
	}

	/// <summary>
	/// Also keeps waiting while the farm is still producing, so the arrow appears only once the
	/// product can be collected at step 32 or later.
	/// </summary>
	IEnumerator WaitLotusProduction()
	{
		while (farmBtnHintSprite == null || step < 32 || !farmBtnHintSprite.activeInHierarchy || (farmTile != null && farmTile.IsProdutionInProgress))
		{
			yield return new WaitForEndOfFrame();
		}

		Render.MakeArrowForSprite(farmBtnHintSprite, 0f, new Vector3(0, 0.33f, 0.5f));
	}

	/// <summary>
	/// Waits for step 33 or later and an active house hint button, then points an arrow above it.
	/// </summary>
	IEnumerator WaitOpenHouse()
	{
		while (houseBtnHintSprite == null || step < 33 || !houseBtnHintSprite.activeInHierarchy)
		{
			yield return new WaitForEndOfFrame();
		}

		Render.MakeArrowForSprite(houseBtnHintSprite, 0f, new Vector3(0, 0.33f, 0.5f));
	}

	/// <summary>
	/// Polls the mill until it exists and has no production running, then jumps to the end step and
	/// finishes.
	/// </summary>
	IEnumerator WaitSugarProducing()
	{
		while (millTile == null || millTile.IsProdutionInProgress)
		{
			yield return new WaitForEndOfFrame();
		}

		step = STEP69_END;
		FinishTutorial();
	}

	/// <summary>
	/// Fixed grid coordinates given to the new farm at step 11 and the new house at step 31, before
	/// a road is built to them.
	/// </summary>
	readonly Vector2 FARM_INITIAL_POSITION = new Vector2(40.0f, 22.0f);
	readonly Vector2 HOUSE_INITIAL_POSITION = new Vector2(42.0f, 19.0f);

	/// <summary>
	/// Called for each created UI sprite. Named buttons are first recorded regardless of step, then
	/// the switch adds a step-specific arrow. The arrow calls pair rotation -90 with an x offset of
	/// 0.33, 180 with a y offset of -0.33, and 0 with a y offset of 0.33.
	/// </summary>
	public void ButtonCreated(tk2dBaseSprite spr)
	{
		if (spr.name == "guiQuest_l1q1")
			l1q1Button = spr;

		if (spr.name == "guiQuest_l1q2")
			l1q2Button = spr;

		if (spr.name == "guiQuest_l1q3")
			l1q3Button = spr;

		// This task button gets an arrow at every step, not just inside the switch.
		if (spr.name == "button_go_l1q3_task0")
			Render.MakeArrowForSprite(spr.gameObject, -90f, new Vector3(0.33f, 0, 0.5f));

		// Either hint name fills the same field, so the farm coroutines wake for the
		// build-complete hint and the production-collect hint alike.
		if (spr.name == "hint_collect_production_farm" || spr.name == "button_hint_farm")
			farmBtnHintSprite = spr.gameObject;

		if (spr.name == "button_hint_residential_house_1")
		{
			houseBtnHintSprite = spr.gameObject;
			residentialTile = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(tile => { 	return tile.Name == "residential_house_1"; } );
		}

		switch (step)
		{
		case 0:
			break;
		case 9:
			if (spr.name == "button_go_l1q1_task1")
				Render.MakeArrowForSprite(spr.gameObject, -90f, new Vector3(0.33f, 0, 0.5f));
			break;
		case 11:
			if (spr.name == "place_building_button_ok")
			{
				// At step 11 the OK button of the placement popup appears while the new-build
				// state is active. The selected farm is moved to its fixed spot and connected by
				// road, and the camera is reset.
				ITileBuilding tileToSet = ((GameState.active as GameStateNewBuild)).SelectedTile;
				if (tileToSet != null)
				{
					tileToSet.Position = FARM_INITIAL_POSITION;
					Render.Getlayer_Ground().BuildRoadTo(tileToSet);
					Render.MakeArrowForSprite(spr.gameObject, 180, new Vector3(0, -0.33f, 0.5f));
					ResetCamera();
				}
			}
			break;
		case 12:
			if (currentArrow == null && l1q1Button != null)
			{
				currentArrow = Render.MakeArrowForSprite(l1q1Button.gameObject, -90f, new Vector3(0.33f, 0, 0.5f));
			}
			break;
		case 13:
			if (spr.name == "button_go_l1q1t1_learn_farming")
			{
				Render.MakeArrowForSprite(spr.gameObject, -90f, new Vector3(0.33f, 0, 0.5f));
			}
			break;
		case 14:
			if (spr.name == "btnResearch_farming")
			{
                GUITutorialDialog.Show("prof_01_phone", true, Localize.Text("tutorial_00"));
                currentArrow = Render.MakeArrowForSprite(spr.gameObject, 180, new Vector3(0, -0.33f, 0.5f));
			}
			break;
		case 16:
			if (spr.name == "button_quest_complete")
			{
				Render.MakeArrowForSprite(spr.gameObject, 180, new Vector3(0, -0.33f, 0.5f));
			}
			break;
		case 17:
			if (l1q2Button != null && currentArrow == null)
			{
                GUITutorialDialog.Show("lana_01_phone", true, Localize.Text("tutorial_08"));
                currentArrow = Render.MakeArrowForSprite(l1q2Button.gameObject, -90f, new Vector3(0.33f, 0, 0.5f));
			}
			break;
		case 23:
			if ((spr.name == "button_go_l1q3t1_produce_1wheat_lotus") ||	// building wheat lotus
			    (spr.name == "button_go_l1q3_task0"))					// producing wheat lotus
			{
				Render.MakeArrowForSprite(spr.gameObject, -90f, new Vector3(0.33f, 0, 0.5f));
			}
			break;
		case 24:
			if (spr.name == "button_produce_wheat_lotus")
			{
                Render.MakeArrowForSprite(spr.gameObject, 180, new Vector3(0, -0.33f, 0.5f));
				StartCoroutine("WaitLotusProduction");
			}
            break;
		case 25:
			// The farm's production hint appearing at step 25 is the cue to point at the third
			// quest button.
			if (spr.name == "production_hint_farm")
			{
				if (l1q3Button != null)
				{
					currentArrow = Render.MakeArrowForSprite(l1q3Button.gameObject, -90f, new Vector3(0.33f, 0, 0.5f));
				}
			}
			break;
		case 31:
			if (spr.name == "place_building_button_ok")
			{
				// The farm is looked up again here. If the player has moved it from its initial
				// position, the house stays where it was put instead of going to the fixed spot.
				farmTile = FindBuildingByName("farm");	// pre-found farm building

				// only if not moved previously
				if (farmTile.Position == FARM_INITIAL_POSITION)
				{
					ITileBuilding tileToSet =  ((GameState.active as GameStateNewBuild)).SelectedTile;
					tileToSet.Position = HOUSE_INITIAL_POSITION;
					Render.Getlayer_Ground().BuildRoadTo(tileToSet);
					ResetCamera();
				}
                Render.MakeArrowForSprite(spr.gameObject, 180, new Vector3(0, -0.33f, 0.5f));
			}
			break;
		case 33:
			if (spr.name == "button_quest_complete")
			{
				Render.MakeArrowForSprite(spr.gameObject, 180, new Vector3(0, -0.33f, 0.5f));
			}
			break;
		case 36:
			if (spr.name == "button_quest_complete")
			{
				Render.MakeArrowForSprite(spr.gameObject, 180, new Vector3(0, -0.33f, 0.5f));
			}
			break;
        case 61:
			if (spr.name == "button_finish_now")
			{
				// Any earlier tracked arrow is removed first, so only one arrow points at the
				// finish-now button.
				DestroyCurrentArrow();
				currentArrow = Render.MakeArrowForSprite(spr.gameObject, 180, new Vector3(0, -0.33f, 0.5f));
			}
			break;
		case 70:
			if (spr.name == "garbageCollectButton")
			{
				currentArrow = Render.MakeArrowForSprite(spr.gameObject, 0f, new Vector3(0, 0.33f, 0.5f));
			}
            break;
		default:
			break;
		}
	}

	/// <summary>
	/// Caps the remaining wait time of the first "residential_house_1" at 3.0. For example, 40
	/// becomes 3.0, while 2 is left as 2.
	/// </summary>
	void FindBungaloAndFinishHim()
	{
		ITileBuilding bungalo = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(tile => { return tile.Name == "residential_house_1"; } );

		if (bungalo != null)
		{
			if (bungalo.WaitTime > 3.0f)
				bungalo.WaitTime = 3.0f;
		}
	}

	/// <summary>
	/// Decides whether a press is allowed at the current step and returns that decision. An
	/// accepted press reports the step to analytics. Advancing the step is left to the caller,
	/// except in the cases that set step themselves. A null button is treated as an empty name.
	/// </summary>
	public bool ButtonPressed(GameObject button)
	{
		string buttonName = button != null ? button.name : string.Empty;

		// While the social loading or bank success window is open, background taps are refused
		// before any logging or step handling.
		if (buttonName == "shadowSurfacePlane" && WindowsController.isAnyVisible)
			if (WindowsController.Instance.IsOpened(Prefabs.wndSocialLoad) || WindowsController.Instance.IsOpened(Prefabs.WndBankBuySuccess))
				return false;

		ALNOMEX.Log.Trace("tutor received btn = '" + buttonName + "' step = " + step);

		bool isAcceptable = false;

		switch (step)
		{
		// Dialogue steps accept only taps on the background plane or dialogue label.
		case 0:
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
			if (buttonName == "shadowSurfacePlane" || buttonName == "lbl_background")
			{
				isAcceptable = true;
			}
			break;
		case 9:
		{
			if (buttonName == "button_go_l1q1_task1"
			    || buttonName == "task_frame_l1q1_task1")
			{
				isAcceptable = true;
			}
			break;
		}
		case 10:
			if (buttonName == "button_buy_for_coins")
			{
				isAcceptable = true;
			}
			break;
		// The placement is accepted only where the tile may be put. The farm is then looked up and
		// the coroutine waiting for its construction starts.
		case 11:
			if (buttonName == "place_building_button_ok" && Utilities.AllowPutTile(GUIPopupPlaceBuilding.Instance.tile))
			{
				isAcceptable = true;
				farmTile = FindBuildingByName("farm");
				StartCoroutine("WaitFarmBuildingAndNext");
			}
			break;
		case 12:
			if (buttonName == "guiQuest_l1q1")
			{
				farmTile = FindBuildingByName("farm");
				StartCoroutine("WaitFarmBuildingAndNext");
				DestroyCurrentArrow();
				isAcceptable = true;
			}
			break;
		case 13:
			if (buttonName == "button_go_l1q1t1_learn_farming"
			    || buttonName == "task_frame_l1q1t1_learn_farming")
			{
				isAcceptable = true;
			}
			break;
		case 14:
			if (buttonName == "btnResearch_farming")
			{
				GUITutorialDialog.TryClearCurrentDialogue();
				DestroyCurrentArrow();
				isAcceptable = true;
			}
			break;
		case 15:
			if (buttonName == "button_hint_farm")
			{
				GUITutorialDialog.TryClearCurrentDialogue();
				farmBtnHintSprite = null;
				isAcceptable = true;
			}
			break;
		case 16:
			if (buttonName == "button_quest_complete")
			{
				isAcceptable = true;
				if (l1q2Button != null)
				{
					currentArrow = Render.MakeArrowForSprite(l1q2Button.gameObject, -90f, new Vector3(0.33f, 0, 0.5f));
				}
			}
			break;
		case 17:
			if (buttonName == "guiQuest_l1q2")
			{
				DestroyCurrentArrow();
				GUITutorialDialog.TryClearCurrentDialogue();
				isAcceptable = true;
			}
			break;
		case 18:
		case 19:
		case 20:
		case 21:
		case 22:
			if (buttonName == "shadowSurfacePlane" || buttonName == "lbl_background")
			{
				isAcceptable = true;
			}
			break;
		case 23:
			if (buttonName == "button_go_l1q3t1_produce_1wheat_lotus" 		// building WL in 3rd miniquest
				|| buttonName == "button_go_l1q3_task0"						// producing WL
				|| buttonName == "task_frame_l1q3t1_produce_1wheat_lotus")
			{
				isAcceptable = true;
			}
			break;
		case 24:
			if (buttonName == "BtnProduce")
			{
				GUITutorialDialog.Show("lana_01_phone", true, Localize.Text("tutorial_02"));
				isAcceptable = true;
			}
			break;
		case 25:
			if (buttonName == "guiQuest_l1q3")
			{
				GUITutorialDialog.TryClearCurrentDialogue();
				DestroyCurrentArrow();
				isAcceptable = true;
			}
			break;
		case 26:
		case 27:
		case 28:
			if (buttonName == "shadowSurfacePlane" || buttonName == "lbl_background")
			{
				isAcceptable = true;
			}
			break;
		case 29:
			if (buttonName == "button_go_l1q3_task0"
			    || buttonName == "task_frame_l1q3_task0")
			{
				isAcceptable = true;
			}
			// At step 29 the farm's wait time is capped at 3.0 for any press, accepted or not.
			if (farmTile != null)
			{
				if (farmTile.WaitTime > 3.0f)
					farmTile.WaitTime = 3.0f;
			}
			break;
		case 30:
			if (buttonName == "button_buy_for_coins")
			{
				isAcceptable = true;
			}
			break;
		case 31:
			if (buttonName == "place_building_button_ok"
			    && Utilities.AllowPutTile(GUIPopupPlaceBuilding.Instance.tile))
			{
				GUITutorialDialog.Show("lana_01_phone", true, Localize.Text("tutorial_03"));
				StartCoroutine(WaitLotusProduction());
				isAcceptable = true;
			}
			break;
		case 32:
			if (buttonName == "hint_collect_production_farm")
			{
				GUITutorialDialog.TryClearCurrentDialogue();
				farmBtnHintSprite = null;
				isAcceptable = true;

				FindBungaloAndFinishHim();
			}
			break;
		case 33:
			if (buttonName == "button_quest_complete")
			{
				isAcceptable = true;
				StartCoroutine("WaitOpenHouse");
			}
			break;
		case 34:
			if (buttonName == "shadowSurfacePlane" || buttonName == "lbl_background")
			{
				isAcceptable = true;
			}
			break;
		case 35:
			if (buttonName == "shadowSurfacePlane" || buttonName == "lbl_background")
			{
				// A background tap at step 35 moves the step back to 34, the dialogue step that
				// accepts the same taps.
				step = 34;
				isAcceptable = true;
			}
			if (buttonName == "button_hint_residential_house_1")
			{
				isAcceptable = true;
			}
			break;
		case 36:
			if (buttonName == "button_quest_complete")
			{
				isAcceptable = true;
				// Without breakdowns the step jumps to 38, skipping 37.
				if (!UserProfile.BreakdownEnabled)
				{
					step = LEVELUP_STEP;
				}
			}
			break;
		case 37:
		case 38:
			if (buttonName == "shadowSurfacePlane")
			{
				isAcceptable = true;
			}
			break;
		case 39:
			// At step 39 any press, including a null one, is accepted and ends the tutorial.
			isAcceptable = true;
			FinishTutorial();
			break;
		case STEP60_SPECIAL_SPEEDUP:
            isAcceptable = true;
			break;
		case 61:
        case 62:
			isAcceptable = true;
			// At steps 61 and 62 any press ends the speed-up, which finishes the whole tutorial.
			FinishSpeedUp(button.name == "button_finish_now");
			break;
        case STEP69_END:
			// This ends the tutorial but leaves isAcceptable false, so the press then goes through
			// the TutorialButtonContext check.
			FinishTutorial();
			break;
		case 71:
			if (buttonName == "garbageCollectButton")
			{
                isAcceptable = true;
				// The step is moved past 71 before finishing.
				step = 79;
				FinishTutorial();
			}
			break;
		default:
			break;
		}

		if (isAcceptable)
		{
			reportEventEndStep();
		}
		else
		{
			// A refused press still goes through if its object carries an enabled
			// TutorialButtonContext. No analytics event is sent in that case.
			if(button != null)
			{
				TutorialButtonContext btnContext = button.GetComponent<TutorialButtonContext>();
				if(btnContext != null)
				{
					if(btnContext.isButtonEnabled == true)
					{
						isAcceptable = true;
					}
				}
			}
		}

		return isAcceptable;
	}

    /// <summary>
    /// True for steps 34 through 38 inclusive.
    /// </summary>
    public static bool IsNailShow()
    {
        return (step > 33) && (step <= LEVELUP_STEP);
    }

	/// <summary>
	/// Pressing back during the speed-up's step 60 or 61 abandons it.
	/// </summary>
	public void BackButtonPressed()
	{
		if (step == STEP60_SPECIAL_SPEEDUP || step == 61)
		{
			FinishSpeedUp(false);
		}
	}

	/// <summary>
	/// Handles taps on map tiles. The happiness and speed-up checks run before the null-tile
	/// return, so at step 60 a tap on empty ground also ends the speed-up.
	/// </summary>
	public void GameStateTilePressed()
	{
		ITileSprite tileSprite = Render.Getlayer_Buildings().TouchedTile(); // Tutorial event

		if (HappyTutorialStep == 1 && tileSprite as ITileBuilding == zeroHappyTile)
		{
			HappytutorialProgressWithTile(tileSprite as ITileBuilding);
		}

		if (step == 90)
		{
			ButtonPressed(null); // force closing dialogues
		}

		// Tapping the marked tile advances to 61 and opens its production window. Tapping any
		// other tile ends the speed-up.
		if (step == STEP60_SPECIAL_SPEEDUP)
		{
			if (tileSprite == specSpeedUpTile)
			{
				reportEventEndStep();
				MakeNextStep();
				DestroyCurrentArrow();

				GameStatePlay.ShowBuildProduction(tileSprite as ITileBuilding, string.Empty);
			}
			else
			{
				FinishSpeedUp(false);
			}
		}

		if (tileSprite == null)
			return;

		if (step == 48 && tileSprite == millTile)
		{
			reportEventEndStep();
			MakeNextStep();
			GameStatePlay.ShowBuildProduction((ITileBuilding)tileSprite, string.Empty);
		}

		// At step 15, tapping the finished farm counts as pressing its hint button. The press is
		// forwarded, the balloon clicked and the step advanced.
		if (step == 15 && tileSprite == farmTile && !farmTile.IsConstructing && farmBtnHintSprite != null)
		{
			ButtonPressed(farmBtnHintSprite);
			farmTile.baloon.Click();
			MakeNextStep();
		}

		// Same as step 15, but at step 32 once production has finished.
		if (step == 32 && tileSprite == farmTile && !farmTile.IsProdutionInProgress && farmBtnHintSprite != null)
		{
			ButtonPressed(farmBtnHintSprite);
			farmTile.baloon.Click();
			MakeNextStep();
		}

        if (step == 35 && tileSprite == residentialTile)
        {
            ButtonPressed(residentialTile.baloon.gameObject);
            residentialTile.baloon.Click();
            MakeNextStep();
        }
    }

	/// <summary>
	/// A button carrying an enabled TutorialButtonContext decides the advance: its stepIncrement is
	/// added if positive, otherwise the step stays. For example, step 17 with increment 3 becomes
	/// 20. Any other button advances by one.
	/// </summary>
	public static void MakeNextStep(GameObject button = null)
	{
		if(button != null)
		{
			TutorialButtonContext btnContext = button.GetComponent<TutorialButtonContext>();
			if(btnContext != null)
			{
				if(btnContext.isButtonEnabled == true)
				{
					if (btnContext.stepIncrement > 0)
					{
						MakeStep(step + btnContext.stepIncrement);
					}
					return;
				}
			}
		}

		MakeStep(step + 1);
	}

	// Fires analytics event about completed tutorial step
	public void reportEventEndStep()
	{
		Analytics.TutorialStep(step + initialTutorialAnalyticsStep);
	}

	/// <summary>
	/// Returns the first building-layer tile whose Name matches.
	/// </summary>
	private ITileBuilding FindBuildingByName(string name)
	{
		return Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(tile => { return tile.Name == name; } );
	}

	/// <summary>
	/// Resumes the tutorial for a stored step. First, if the main tutorial is finished and the
	/// happiness tutorial is mid-way, its target tile and quest are recovered from the stored id; a
	/// missing id or quest resets it. Then each saved step is mapped to a re-entry point. For
	/// example, saved 20 restarts at 17 and saved 27 restarts at 26 with the quest dialog shown.
	/// </summary>
	public void StartTutorial(int nStep)
	{
		if(!HappyTutorialFinished && HappyTutorialStep > 0 && DataCore.tutorialFinished)	// HappyTutorial
		{
			if(zeroHappyTile == null)
			{
				string zeroHappyTileId = SceneControl.Instance.genericConfig["Tutorial::zeroHappytile", string.Empty];
				if (zeroHappyTileId != string.Empty)
				{
					zeroHappyTile = FindTileWithId(zeroHappyTileId);

					if (questHappy == null)
					{
						questHappy = FindTutorialHappyQuest();

						if (questHappy == null)
						{
							Debug.LogWarning("HAPPYTUTORIAL: reset, cant find quest");
							ResetHappyTutorial();
						}
					}
				}
				else
				{
					Debug.LogWarning("HAPPYTUTORIAL: reset, cant find tile");
					ResetHappyTutorial();
				}
			}
		}

		if (tutorialDisabled || DataCore.tutorialFinished)
		{
			return;
		}
		
		// Steps after 11 expect the farm to already exist.
		if (nStep > 11)
			farmTile = FindBuildingByName("farm");
		
		DataCore.tutorialFinished = false;

		switch (nStep)
		{
		case 0:
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
			Analytics.TutorialStep(initialTutorialAnalyticsStep);
			step = 1;
			DataCore.questCore.quests[0].preDialogueViewed = false;
			DataCore.questCore.quests[0].ShowDialog();
			break;
		case 9:
			WindowsController.EnqueueWindow(Prefabs.WndTasks, DataCore.questCore.quests[0]);
			break;
		case 10:
		case 11:
			step = 10;
			// Restarting at 10 or 11 removes any existing farms, so the store purchase and
			// placement happen again with a single farm.
			List<ITileBuilding> farms = Render.Getlayer_Buildings().FindTiles<ITileBuilding>( t => { return t.Name == "farm"; } ).ToList();
			if (farms.Count > 0)
			{
				foreach (var f in farms)
					f.Destroy();
			}
			WindowsController.EnqueueWindow(Prefabs.WindowStore, "farm");
			break;
		case 12:
		case 13:
		case 14:
			// Passes through the setter, which stores 15.
			step = 12;
			break;
		case 15:
			farmTile = FindBuildingByName("farm");
			StartCoroutine("WaitFarmBuildingAndNext");
			break;
		case 16:
			step = 17;
			break;
		case 17:
        case 18:
        case 19:
        case 20:
		case 21:
		case 22:
			step = 17;
			DataCore.questCore.quests[1].preDialogueViewed = false;
			break;
		case 23:
		case 24:
			step = 23;
			WindowsController.EnqueueWindow(Prefabs.WndTasks, DataCore.questCore.quests[1]);
			break;
		case 25:
		case 26:
		case 27:
		case 28:
            step = 26;
            DataCore.questCore.quests[0].preDialogueViewed = false;
			DataCore.questCore.quests[0].ShowDialog();
			break;
		case 29:
		case 30:
        case 31:
		{
			step = 29;
			// Resuming at 29 to 31 removes existing starter houses before reopening the quest
			// tasks, in the same way as the farm steps.
			List<ITileBuilding> houses = Render.Getlayer_Buildings().FindTiles<ITileBuilding>(t => { return t.Name == "residential_house_1"; } ).ToList();
			if (houses.Count > 0)
			{
				foreach (var h in houses)
					h.Destroy();
			}
			WindowsController.EnqueueWindow(Prefabs.WndTasks, DataCore.questCore.quests[0]);
			break;
        }
        case 32:
            GUITutorialDialog.Show("lana_01_phone", true, Localize.Text("tutorial_03"));
			farmTile = FindBuildingByName("farm");
			StartCoroutine("WaitLotusProduction");
			break;
        case 33:
		case 34:
		case 35:
			step = 35;
            StartCoroutine("WaitOpenHouse");
            break;
		case 36:
		case 37:
        case 38:
        case 39:
        case 40:
			FinishTutorial();
			break;
				
		case STEP60_SPECIAL_SPEEDUP:
			// Without a balloon to point at, the speed-up is abandoned at once. Otherwise the
			// tracked arrow moves to the balloon.
			if(specSpeedUpHint == null)
			{
				FinishSpeedUp(false);
			}
			else
			{
				step = STEP60_SPECIAL_SPEEDUP;
				DestroyCurrentArrow();
				currentArrow = Render.MakeArrowForSprite(specSpeedUpHint, 0, new Vector3(0, 0.33f, 0.5f));
			}
            break;

		case 70:
			// Reopens the finished tutorial for the garbage-collect part. ButtonPressed at 71
			// accepts only that button.
			step = 71;
			tutorialFinished = false;
			GUITutorialDialog.Show("lana_01_phone", true, Localize.Text("tutorial_06"));
			break;
		case 71:
		case 72:
			step = STEP69_END;
			FinishTutorial();
			break;

		default:
			// Any unlisted step, for example 50, ends the tutorial.
			FinishTutorial();
			break;
		}

		// Re-applies the resulting step through the setter, so its rewrites and start flag apply
		// to the re-entry value.
		MakeStep(step);
	}

	public static void MakeStep(int newStep)
	{
		// The trace logs the step before the change.
		ALNOMEX.Log.Trace("make tutor step " + step);

		step = newStep;
	}

	public void FinishTutorial()
	{
		// Stops every coroutine on this component, including the waits for farm, house and
		// speed-up production, so none fires after the end.
		StopAllCoroutines();

		DataCore.tutorialFinished = true;
		GUIDailyBonusIcon.UpdateIconState(true);
		DestroyCurrentArrow();
		GUITutorialDialog.TryClearCurrentDialogue();
		Render.Getlayer_Humans().GeneratePeople(false);
		Core.OnTutorialFinished();

		TutorialComplete.Fire();
	}

	private void DestroyCurrentArrow()
	{
		if (currentArrow != null)
		{
			GameObject.Destroy(currentArrow);
			currentArrow = null;
		}
	}

	/// <summary>
	/// Moves the camera to the CameraController's initial position, passing 0 as the second
	/// argument.
	/// </summary>
	static void ResetCamera()
	{
		SceneControl.Instance.MoveCamToPosition(SceneControl.Instance.GetComponent<CameraController>().initialPosition, 0);
	}


    /// <summary>
    /// Field order between the fences must match Load exactly: finished flag, happy-finished flag,
    /// step, happy step.
    /// </summary>
    public static void Save(BinaryWriter Writer)
    {
        Writer.WriteFence();
        Writer.Write(DataCore.tutorialFinished);
        Writer.Write(HappyTutorialFinished);
        Writer.Write(step);
        Writer.Write(HappyTutorialStep);
        Writer.WriteFence();
    }

    public static void Load(IStateLoadContext context)
    {
        BinaryReader Reader = context.reader;

        Reader.ReadFence();
        DataCore.tutorialFinished = Reader.ReadBoolean();
        HappyTutorialFinished = Reader.ReadBoolean();
        // Assigned through the setter, so a saved 6 or 12 is rewritten and a value of 10 or more
        // sets the start flag.
        step = Reader.ReadInt32();
        HappyTutorialStep = Reader.ReadInt32();
        Reader.ReadFence();
    }
	#endregion

	#region Happy Tutorial
	/// <summary>
	/// 0 means inactive and StartHappyTutorial sets 1. When something raises it to 2, the
	/// destination coroutine shows the target and moves it to 3.
	/// </summary>
	static public int HappyTutorialStep;
	static public bool HappyTutorialFinished;

	/// <summary>
	/// The building the happiness mini-quest points at. Its id is kept in genericConfig under
	/// "Tutorial::zeroHappytile" so StartTutorial can find it again.
	/// </summary>
	public ITileBuilding zeroHappyTile;

	IQuest questHappy;
	#region hostClicksFix
	/// <summary>
	/// Set by ButtonCreated and cleared after the farm hint is used at steps 15 and 32, so the farm
	/// coroutines wait for a fresh hint.
	/// </summary>
	GameObject farmBtnHintSprite = null;
	GameObject houseBtnHintSprite = null;
	#endregion

	/// <summary>
	/// When asked, destroys the first mini-quest whose first task is reach-any-happiness. It then
	/// clears the stored tile id and the happiness state on the scene's tutorial instance.
	/// </summary>
	public static void ResetHappyTutorial(bool resetQuest = true)
	{
		if (resetQuest)
		{
			foreach (var q in DataCore.questCore.quests)
			{
				if (q.isMiniQuest && q.tasks[0].type == TaskData.eTaskType.miniQuestReachAnyHappiness)
				{
					q.Destroy();
					break;
				}
			}
		}

		SceneControl.Instance.genericConfig["Tutorial::zeroHappytile"] = string.Empty;
		HappyTutorialFinished = false;
		HappyTutorialStep = 0;
		SceneControl.Instance.tutorial.zeroHappyTile = null;
	}

	/// <summary>
	/// Order matters here: the quest must be generated for the tile before FindTutorialHappyQuest
	/// can return it and aim its arrow.
	/// </summary>
	public void StartHappyTutorial(ITileBuilding tile)
	{
		zeroHappyTile = tile;

		SceneControl.Instance.genericConfig["Tutorial::zeroHappytile"] = zeroHappyTile.id;
		DataCore.questCore.TutorialGenerateMiniQuest(zeroHappyTile);
		questHappy = FindTutorialHappyQuest();
		questHappy.ArrowTarget = zeroHappyTile;
		questHappy.visible = true;
		GUIQuests.FastUpdateQuestList();
		Render.Getlayer_Humans().GeneratePeople(true);

		HappyTutorialStep = 1;

		StartCoroutine(WaitAndShowHappyTutorialDestination());
	}

	/// <summary>
	/// Returns the first quest whose first task is reach-any-happiness, or null. Unlike
	/// ResetHappyTutorial, it does not check isMiniQuest.
	/// </summary>
	private IQuest FindTutorialHappyQuest()
	{
		foreach (var q in DataCore.questCore.quests)
		{
			if (q.tasks[0].type == TaskData.eTaskType.miniQuestReachAnyHappiness)
			{
				return q;
			}
		}
		return null;
	}

	private ITileBuilding FindTileWithId(string id)
	{
		return Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(t => { return t.id == id; } );
	}

	public void HappyTutorialProgress()
	{
		++HappyTutorialStep;
	}

	/// <summary>
	/// Polls until step 2 is reached while the play state is active, then shows the quest
	/// destination and advances to 3.
	/// </summary>
	IEnumerator WaitAndShowHappyTutorialDestination()
	{
		while (HappyTutorialStep != 2 || !(GameState.active is GameStatePlay))
		{
			yield return new WaitForEndOfFrame();
		}

		questHappy.tasks[0].special.ShowDestination();
		HappyTutorialProgress();
	}

	/// <summary>
	/// Opens the quest's task window only at step 1, for the target tile, with a quest present.
	/// Returns whether it did.
	/// </summary>
	public bool HappytutorialProgressWithTile(ITileBuilding tile)
	{
		if (HappyTutorialStep == 1 && tile == zeroHappyTile && questHappy != null)
		{
			QuestExtensions.ShowTasksWindow(questHappy);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Upgrading the target residence fully resets the happiness tutorial, including its quest.
	/// </summary>
	public static void UpgradedBuild(string destId)
	{
		ITileBuilding b = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(tile => { return tile.BuildType == BuildingTypeEnum.RESIDENCE && tile.CheckId(destId); } );

		if( b != null && b == SceneControl.Instance.tutorial.zeroHappyTile)
		{			
			ResetHappyTutorial(true);
		}
	}

	/// <summary>
	/// Opens the store at the business with the lowest positive coin price. Because the comparison
	/// is strict, ties keep the first one enumerated; for prices 300, 150 and 150 the first 150
	/// wins. Nothing opens if none qualify.
	/// </summary>
	public static void ShowMinCoinsBusiness()
	{
		var min = int.MaxValue;
		string minBuildingName = null;
		foreach (var bd in DataCore.Instance.buildData)
		{
			if (bd.Value.BuildType == BuildingTypeEnum.BUSINESS && bd.Value.CostGameMoney > 0 && bd.Value.CostGameMoney < min)
			{
				min = bd.Value.CostGameMoney;
				minBuildingName = bd.Key;
			}
		}
		if (minBuildingName != null)
		{
			WindowsController.EnqueueWindow(Prefabs.WindowStore, minBuildingName);
		}
	}

	/// <summary>
	/// Clearing the stored tile id keeps StartTutorial from trying to restore this tutorial again.
	/// </summary>
	public static void FinishHappyTutorial()
	{
		HappyTutorialFinished = true;
		SceneControl.Instance.genericConfig["Tutorial::zeroHappytile"] = string.Empty;
	}
	#endregion

	#region Special SpeedUp Tutorial
	/// <summary>
	/// Runs only when the main tutorial is finished. The flag is cleared before calling
	/// StartTutorial, which would otherwise return early. The watcher coroutine then ends the
	/// speed-up when the tile's wait time runs out.
	/// </summary>
	public void StartSpecialSpeedUp(ITileBuilding iTile, string dialogueLoclizationkey)
	{
		if (DataCore.tutorialFinished)
		{
			if(iTile != specSpeedUpTile || DataCore.Instance.level != specSpeedUpLastLevel)
			{
				DataCore.tutorialFinished = false;
				specSpeedUpTile = iTile;
				specSpeedUpLastLevel = DataCore.Instance.level;
				GUITutorialDialog.Show("lana_01_phone", true, Localize.Text(dialogueLoclizationkey));
				StartTutorial(STEP60_SPECIAL_SPEEDUP);
				StartCoroutine(WaitSpecialProduction());
			}
		}
	}

	/// <summary>
	/// Returns null when the tile has no active product.
	/// </summary>
	string GetActiveProductName(ITileBuilding tile)
	{
		if (tile.ActiveProduct == null)
		{
			return null;
		}
		return tile.ActiveProduct.Name;
	}

	/// <summary>
	/// Ends the speed-up by finishing the whole tutorial, which sets the finished flag again.
	/// </summary>
	private void FinishSpeedUp(bool accepted)
	{
		FinishTutorial();
	}

	/// <summary>
	/// Polls until the tile's wait time reaches 0 or below, then sets the end step and finishes.
	/// </summary>
	IEnumerator WaitSpecialProduction()
	{
		while (specSpeedUpTile == null || specSpeedUpTile.WaitTime > 0)
		{
			yield return new WaitForEndOfFrame();
		}

		step = STEP69_END;
		FinishSpeedUp(false);
	}
	#endregion

	//=================================================
	// Social tutorial
	public bool SocialTutorialProgress(ST_STEPS nextStep, arrowData aData = null)
	{
		// Each stage advances only directly after the one before it; otherwise the counter falls
		// back to ST_NONE. For example, UIBUTTON then TAB returns true, but TAB straight from NONE
		// returns false. FINISH joins the group and clears arrows even when out of order. An arrow
		// is drawn only while the counter is active.
		switch (nextStep)
		{
			case ST_STEPS.ST_UIBUTTON:
				_joinToGroupCounter = nextStep;
				break;
			case ST_STEPS.ST_TAB:
				_joinToGroupCounter = _joinToGroupCounter == ST_STEPS.ST_UIBUTTON ? nextStep : ST_STEPS.ST_NONE;
				break;
			case ST_STEPS.ST_GROUPS:
				_joinToGroupCounter = _joinToGroupCounter == ST_STEPS.ST_TAB ? nextStep : ST_STEPS.ST_NONE;
				break;
			
			case ST_STEPS.ST_FINISH:
				_joinToGroupCounter = _joinToGroupCounter == ST_STEPS.ST_GROUPS ? nextStep : ST_STEPS.ST_NONE;
				DataCore.questCore.JoinToSocialGroup();
				#region hostClicksFix
				Render.Instance.ClearArrows();
				#endregion
				break;
			default:
				_joinToGroupCounter = ST_STEPS.ST_NONE;
				break;
		}

		if( _joinToGroupCounter != ST_STEPS.ST_NONE && aData != null && aData.spriteGO != null)
			Render.MakeArrowForSprite(aData.spriteGO, aData.rotation, aData.offset );

		return _joinToGroupCounter == nextStep && _joinToGroupCounter != ST_STEPS.ST_NONE;
	}

	/// <summary>
	/// Starts the social sequence with an arrow at the settings button, offset 0.2 upward.
	/// </summary>
	public void StartJoinSG()
	{
		SocialTutorialProgress(ST_STEPS.ST_UIBUTTON, new arrowData( SceneControl.Instance.mainUIController.settingsButton, 0, new Vector2(0, 0.2f) ));
	}
	//=================

	#region WOF Tutorial
	const int WOF_TUTOR_START_STEP = 100;
	/// <summary>
	/// Wheel tutorial stages, numbered from 0. WofStep reports each one shifted by 100; for
	/// example, WndBrokenWOF (3) is reported as 103.
	/// </summary>
	public enum WOFTutorSteps
	{
		QuestRepairGiven = 0,
		QuestRepairPredialog,
		QuestRepairShowDest,

		WndBrokenWOF,
		AskHelpPressed,
		WndFriendsOpened,
		HelpReceived,

        QuestRepairFinished,
        QuestSpinPredialog,
        QuestSpinShowDest,

        WndWOFOpened,
        WOFStartSpin,
        WOFPrizeGet,
        QuestSpinFinished
    }

	/// <summary>
	/// Only sends the analytics event. No tutorial state changes.
	/// </summary>
	public void WofStep(WOFTutorSteps step)
	{
		Analytics.TutorialStep((int)step + WOF_TUTOR_START_STEP);
	}
	#endregion
}
