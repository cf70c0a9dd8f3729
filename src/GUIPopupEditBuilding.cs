/*
 * Popup with four corner buttons around a building being edited. Callers set selectedTileStatic
 * before calling Show, because Awake runs inside Instantiate and copies it right away. Awake
 * stores the tile's starting position and rotation for CancelCall and hides the top-left button in
 * some cases. Start lifts the tile and shows the buttons. Buttons keep a fixed physical size in
 * millimetres and are re-laid-out when the screen size changes or the camera zooms. okCall
 * validates and commits the placement; CancelCall restores the start state and then goes through
 * okCall. Close tears down the popup and can switch the game state.
 */
using System;
using ALNOMEX;
using static Tutorials;
using UnityEngine;

public class GUIPopupEditBuilding : MonoBehaviour
{
	public tk2dSprite btnLeftBottom;

	public tk2dSprite btnRightBottom;

	public tk2dSprite btnLeftTop;

	public tk2dSprite btnRightTop;

	private const float BUTTON_SIZE_mm = 7.43f;

	private const float BUTTON_SPRITE_FACTOR = 1.121f;

	public static ITileBuilding selectedTileStatic;

	private SceneControl sceneControl;

	private DataCore dataCore;

	private Camera mainCamera;

	private ITileBuilding selectedTile;

	private Vector2 tileStartPos;

	private bool tileStartRotated;

	private float camSize;

	private bool closed;

	private bool switchStateOnClose = true;

	public static GUIPopupEditBuilding Show(ITileSprite tile)
	{
		// Phones load the prefab name with the "_phone" suffix; other devices load the plain name.
		GameObject original = (GameObject)CGResourceLoader.Load("PopupEditBuilding" + ((!Utilities.isDevicePhone()) ? string.Empty : "_phone"));
		GameObject gameObject = UnityEngine.Object.Instantiate(original);
		GUIPopupEditBuilding component = gameObject.GetComponent<GUIPopupEditBuilding>();
		component.transform.parent = tile.Transform;
		return component;
	}

	private void Awake()
	{
		mainCamera = Camera.main;
		// camSize is cached so Update can detect zoom changes.
		camSize = mainCamera.orthographicSize;
		sceneControl = SceneControl.Instance;
		dataCore = DataCore.Instance;
		sceneControl.ScreenSizeChanged += OnScreenSizeChanged;
		Render.SwitchSprite(btnLeftTop, "button_edit-03_ipad3");
		Render.SwitchSprite(btnRightTop, "button_edit-04_ipad3");
		Render.SwitchSprite(btnLeftBottom, "button_edit-01_ipad3");
		Render.SwitchSprite(btnRightBottom, "button_edit-02_ipad3");
		OnScreenSizeChanged();
		selectedTile = selectedTileStatic;
		tileStartPos = selectedTile.Position;
		tileStartRotated = selectedTile.Rotated;
		selectedTile.UpdateEditLightLayer();
		// Broken or unfinished buildings lose the top-left button and skip the gem check below.
		if (selectedTile.IsProductionBroken || selectedTile.IsConstructingNotFinished)
		{
			btnLeftTop.gameObject.SetActive(false);
			return;
		}
		GemsTutorial tutor = DataCore.tutorials.GetTutor<GemsTutorial>();
		// While the gems tutorial disallows destroying stones, a building holding any gems also
		// loses the top-left button.
		if (!tutor.canDestructStones)
		{
			TileBuilding tileBuilding = selectedTile as TileBuilding;
			if (tileBuilding.gemsCount > 0)
			{
				btnLeftTop.gameObject.SetActive(false);
			}
		}
	}

	private void Start()
	{
		UpdatePositionAndScale();
		selectedTile.IsLiftedUp = true;
		SetVisible(true);
	}

	private void Update()
	{
		if (mainCamera.orthographicSize != camSize)
		{
			camSize = mainCamera.orthographicSize;
			UpdatePositionAndScale();
		}
	}

	private void UpdatePositionAndScale()
	{
		OnScreenSizeChanged();
		float shrinkFactor = 0f;
		Bounds bounds = selectedTile.Bounds;
		// The center of the footprint is Position + (Size - 1) / 2. For example, a tile at (4,6)
		// of size 3x2 gives (5, 6.5), which is then converted to world space. The popup sits one
		// unit nearer negative z than the tile.
		Vector2 vector = new Vector2(selectedTile.Position.x + (selectedTile.Size.x - 1f) / 2f, selectedTile.Position.y + (selectedTile.Size.y - 1f) / 2f);
		vector = AqGameMap.GameMapToWorld(vector);
		base.transform.position = new Vector3(vector.x, vector.y, selectedTile.Transform.position.z - 1f);
		// The offset is half the smaller bounds side, but at least one button width. For example,
		// bounds 4x3 give 1.5, and a button 2 wide raises it to 2. With shrinkFactor at 0, the
		// next line leaves it unchanged.
		float offset = Mathf.Min(bounds.size.x / 2f, bounds.size.y / 2f);
		offset += -offset * shrinkFactor / 2f;
		offset = Mathf.Max(offset, btnLeftBottom.GetComponent<Renderer>().bounds.size.x);
		btnLeftBottom.transform.localPosition = new Vector3(-offset, -offset, -0.1f);
		btnRightBottom.transform.localPosition = new Vector3(offset, -offset, -0.1f);
		btnRightTop.transform.localPosition = new Vector3(offset, offset, -0.1f);
		btnLeftTop.transform.localPosition = new Vector3(-offset, offset, -0.1f);
	}

	private void SetVisible(bool visible)
	{
		tk2dSprite leftBottom = btnLeftBottom;
		// Only alpha changes: 1 for visible, 0 for hidden.
		Color color = new Color(1f, 1f, 1f, (!visible) ? 0f : 1f);
		btnLeftTop.color = color;
		btnRightTop.color = color;
		btnRightBottom.color = color;
		leftBottom.color = color;
	}

	private void Close()
	{
		selectedTileStatic = null;
		selectedTile.IsLiftedUp = false;
		// Setting closed makes any later CancelCall do nothing.
		closed = true;
		if (switchStateOnClose)
		{
			GameState.switchTo(new GameStateEditBuild());
			// If the move was started by a long tap, edit mode is also toggled through the main UI
			// controller.
			if (GameStateMoveBuild.activatedByLongTap)
			{
				SceneControl.Instance.mainUIController.EnableDisableEditMode();
			}
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Call this before the popup closes to leave the current game state in place.
	/// </summary>
	public void TurnOffSwitchGameStateOnClose()
	{
		switchStateOnClose = false;
	}

	public void CancelCall()
	{
		if (!closed)
		{
			TileLayerGround tileLayerGround = Render.Getlayer_Ground();
			// The rotation is undone only if it differs from the start. Roads are cleared at the
			// current spot and rebuilt at the start position. The restored placement then goes
			// through okCall's usual validation.
			if (tileStartRotated != selectedTile.Rotated)
			{
				selectedTile.Rotate();
			}
			tileLayerGround.clearRoadFrom(selectedTile);
			selectedTile.Position = tileStartPos;
			tileLayerGround.BuildRoadTo(selectedTile);
			okCall();
		}
	}

	public void okCall()
	{
		TileLayerGround tileLayerGround = Render.Getlayer_Ground();
		tileLayerGround.ResetRoadTmpSprites();
		string msg;
		// On a rejected placement, the alert is shown and the popup stays open with the tile still
		// lifted.
		if (!Utilities.AllowPutTileWithReason(selectedTile, out msg))
		{
			GUIAlertPanel.GUIAlert(msg);
			return;
		}
		Utilities.ClearSpaceFor(selectedTile);
		selectedTile.ClearPaddingSprites();
		selectedTile.IsLiftedUp = false;
		dataCore.AddTile(selectedTile);
		Render.Getlayer_Buildings().SelectTile(null);
		// While the landmarks map is shown, the placed tile stays hidden and the map is redrawn.
		if (Render.Getlayer_Ground().IsLandMarksVisible)
		{
			selectedTile.Visible = false;
			tileLayerGround.showLandMarksMap();
		}
		else
		{
			selectedTile.Visible = true;
		}
		Analytics.BuildingMove(selectedTile.Name);
		Close();
	}

	private void rotateCall()
	{
		AudioManager.PlaySound(AudioManager.SoundID.ITEM_ROTATE);
		selectedTile.Rotate();
		selectedTile.UpdateEditLightLayer();
		UpdatePositionAndScale();
	}

	private void sellCall()
	{
		// The prompt shows the sell price between two localized strings. Only a "yes" answer
		// sells.
		WindowsController.ShowQuestion(Localize.Text("sell_prove") + " " + selectedTile.BuildData.GetBuildingSellPrice() + " " + Localize.Text("coins_prove"), delegate(bool yes)
		{
			if (yes)
			{
				SellConfirmed();
			}
		});
	}

	private void SellConfirmed()
	{
		string name = selectedTile.Name;
		selectedTile.Destroy();
		Render.Getlayer_Ground().ClearRoadTmpSprites();
		int buildingSellPrice = selectedTile.BuildData.GetBuildingSellPrice();
		// The sale adds the building's sell price in coins and subtracts its Ecology value from
		// the ecology total.
		DataCore.AddCoins(buildingSellPrice);
		DataCore.Instance.ecology -= selectedTile.BuildData.Ecology;
		// Selling the tile that the tutorial tracks as its zero-happy tile restarts that tutorial.
		if (selectedTile == sceneControl.tutorial.zeroHappyTile)
		{
			Tutorial.ResetHappyTutorial(true);
		}
		Analytics.BuildingSell(name);
		Close();
	}

	private void OnScreenSizeChanged()
	{
		SetSpriteToMM(btnLeftBottom, BUTTON_SIZE_mm, BUTTON_SPRITE_FACTOR);
		SetSpriteToMM(btnLeftTop, BUTTON_SIZE_mm, BUTTON_SPRITE_FACTOR);
		SetSpriteToMM(btnRightBottom, BUTTON_SIZE_mm, BUTTON_SPRITE_FACTOR);
		SetSpriteToMM(btnRightTop, BUTTON_SIZE_mm, BUTTON_SPRITE_FACTOR);
	}

	/// <summary>
	/// Scales a sprite uniformly so its width equals mm * incFactor physical millimetres.
	/// Screen.dpi is 0 when unknown, so 160 is assumed. For example, orthographic size 5 and aspect
	/// 1.5 give 15 world units across. A width of 1200 px at 320 dpi gives 95.25 mm, so about
	/// 0.1575 units per mm. 7.43 * 1.121 ≈ 8.33 mm is then about 1.31 units, and a sprite 2 units
	/// wide at scale 1 gets scale ≈ 0.656.
	/// </summary>
	public static void SetSpriteToMM(tk2dBaseSprite spr, float mm, float incFactor)
	{
		Camera main = Camera.main;
		float dpi = Screen.dpi;
		if (dpi <= 0f)
		{
			dpi = 160f;
		}
		float worldWidth = main.aspect * main.orthographicSize * 2f;
		float screenWidthMm = 25.4f * (float)main.pixelWidth / dpi;
		float worldPerMm = worldWidth / screenWidthMm;
		float spriteWidth = spr.GetComponent<Renderer>().bounds.size.x;
		float newScale = spr.scale.x * worldPerMm * mm * incFactor / spriteWidth;
		spr.scale = new Vector3(newScale, newScale, 1f);
	}

	private void OnDestroy()
	{
		// Unsubscribes from the singleton's event that Awake subscribed to, so it no longer calls
		// into this destroyed popup.
		sceneControl.ScreenSizeChanged -= OnScreenSizeChanged;
	}
}
