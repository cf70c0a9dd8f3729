/*
 * Shows a ring of buttons around a building tile that is being placed, and on confirm either
 * commits the placement or lets the player cancel, recolor or rotate it. Show creates the prefab
 * under the tile and fills in price, slot flag and tile. Awake records the popup in the static
 * instance, and Start lays the buttons out around the tile and locks the coin and eco bars. Update
 * and the screen-size event re-lay the buttons out when zoom or screen size changes. Cancel,
 * confirm and the no-money retry all end in Close, which clears the instance, may switch to the
 * play state and destroys the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIPopupPlaceBuilding : MonoBehaviour {
	public SpriteButton buttonOk;
	public tk2dSprite btnLeftBottom;
	public tk2dSprite btnRightBottom;
	public tk2dSprite btnRightTop;
	public tk2dSprite btnChangeColor;
	public tk2dSprite btnChangeFlag;

	/// <summary>
	/// Passed with the factor below to GUIPopupEditBuilding.SetSpriteToMM for each of the four
	/// buttons resized in OnScreenSizeChanged.
	/// </summary>
	const float BUTTON_SIZE_mm = 7.43f;
	const float BUTTON_SPRITE_FACTOR = 1.121f;

	[HideInInspector] public Price price;
	[HideInInspector] public bool addBuildingSlot;
	DataCore dataCore;

	public ITileBuilding tile = null;

	private float camSize;
	private Camera mainCamera;

	// ColorChange
	BuildingData changeColorCandidate;

	/// <summary>
	/// When true, Close switches to a new GameStatePlay; CloseWindow can set it false so the
	/// current state is kept.
	/// </summary>
	bool switchStateOnClose = true;

	/// <summary>
	/// Set in Awake and cleared in Close, so CloseWindow does nothing once the popup has closed.
	/// </summary>
	static GUIPopupPlaceBuilding instance = null;

	public static GUIPopupPlaceBuilding Instance {
		get { return instance; }
	}

	public static void Show(ITileSprite tile, Price price, bool addBuildingSlot = false) {
		// Awake runs inside Instantiate, so instance is already set here; Start runs later, after
		// price, slot flag and tile are assigned. The `as` cast gives null for a tile that is not
		// an ITileBuilding, and Start then falls back to the last building tile.
		var popup = Object.Instantiate(CGResourceLoader.Load("PopupPlaceBuilding")) as GameObject;
		popup.transform.parent = tile.Transform;
		tile.IsLiftedUp = true;

		var popupScript = popup.GetComponent<GUIPopupPlaceBuilding>();
		popupScript.price = price;
		popupScript.addBuildingSlot = addBuildingSlot;
		popupScript.tile = tile as ITileBuilding;
		GUIAlertPanel.GUIAlert(Localize.Text("building_move"), false);
	}

	public static void CloseWindow(bool switchState) {
		if (instance) {
			instance.switchStateOnClose = switchState;
			instance.cancelCall();
		}
	}

	//--------------------------------------------
	// Unity methods
	//--------------------------------------------

	void Awake() {
		instance = this;
		dataCore = DataCore.Instance;
		mainCamera = Camera.main;
		camSize = mainCamera.orthographicSize;
		SceneControl.Instance.ScreenSizeChanged += OnScreenSizeChanged;

		Render.SwitchSprite(btnRightTop, "button_edit-04_ipad3");
		Render.SwitchSprite(btnLeftBottom, "button_edit-01_ipad3");
		Render.SwitchSprite(btnRightBottom, "button_edit-02_ipad3");
		Render.SwitchSprite(btnChangeColor, "ColorPickerBtn");

		// Until the tutorial is finished, the two right-hand buttons stay hidden.
		if (!Tutorial.tutorialFinished) {
			btnRightBottom.gameObject.SetActive(false);
			btnRightTop.gameObject.SetActive(false);
		}
	}

	void Start() {
		// The predicate accepts every tile, so this takes the last building tile in the layer.
		if (tile == null) {
			TileLayer layer = Render.Getlayer_Buildings();
			tile = layer.FindLastTile<ITileBuilding>(delegate(ITileBuilding t) {
				return true;
			});
		}

		UpdatePositionAndScale();
		SetVisible(true);

		FindChangeColorCandidate();
		btnChangeColor.gameObject.SetActive(changeColorCandidate != null);
		btnChangeFlag.gameObject.SetActive(false);

		((GameStateNewBuild)GameState.active).SelectedTile = tile;

		// The bars stay locked while placing; cancelCall and the okCall paths unlock them again.
		SceneControl.Instance.mainUIController.coinBarLocked = true;
		SceneControl.Instance.mainUIController.ecoBarLocked = true;
	}

	void Update() {
		// camSize holds the last zoom seen, so layout is redone only on frames where the
		// orthographic size changed.
		if (mainCamera.orthographicSize != camSize) {
			camSize = mainCamera.orthographicSize;
			UpdatePositionAndScale();
		}
	}

	//--------------------------------------------
	private void SetVisible(bool visible) {
		// btnChangeFlag is not in this list, so its alpha is left as it is.
		tk2dSprite[] buttons = new tk2dSprite[] { btnLeftBottom, btnRightTop, btnRightBottom, btnChangeColor };
		Color color = new Color(1, 1, 1, visible ? 1 : 0);
		foreach (tk2dSprite button in buttons) {
			button.color = color;
		}
	}

	//--------------------------------------------
	private void UpdatePositionAndScale() {
		// The buttons are resized first so that the renderer bounds read below already reflect the
		// new size.
		OnScreenSizeChanged();

		float scale = 0;
		Bounds bounds = tile.Bounds;
		// Centre of the tile footprint in map units; for example Position (10,4) and Size (3,2)
		// give (11, 4.5). The popup sits one unit below the tile's z.
		Vector2 pos = new Vector2(tile.Position.x + (tile.Size.x - 1) / 2.0f, tile.Position.y + (tile.Size.y - 1) / 2.0f);
		pos = AqGameMap.GameMapToWorld(pos);
		transform.position = new Vector3(pos.x, pos.y, tile.Transform.position.z - 1f);
		
		// Half the smaller side of the tile bounds, but at least one button's width: bounds 4x2
		// give 1, and a button 1.5 wide raises it to 1.5.
		float dist = Mathf.Min(bounds.size.x / 2.0f, bounds.size.y / 2.0f);
		
		dist = Mathf.Max(dist, btnLeftBottom.GetComponent<Renderer>().bounds.size.x);
		
		dist += -dist * scale / 2.0f;
		
		// Buttons go to the four corners at that distance; the color and flag buttons share the
		// top-left corner.
		btnLeftBottom.transform.localPosition = new Vector3(-dist, -dist, -0.1f);
		btnRightBottom.transform.localPosition = new Vector3(dist, -dist, -0.1f);
		btnRightTop.transform.localPosition = new Vector3(dist, dist, -0.1f);
		btnChangeColor.transform.localPosition = new Vector3(-dist, dist, -0.1f);
		btnChangeFlag.transform.localPosition = new Vector3(-dist, dist, -0.1f);
	}

	//--------------------------------------------
	void Close() {
		// Destroy is deferred to the end of the frame, so code that calls Close can keep running
		// afterwards.
		instance = null;
		if (switchStateOnClose) {
			GameState.switchTo(new GameStatePlay());
		}
		Destroy(gameObject);
	}

	//--------------------------------------------
	public void cancelCall() {
		// A tile still in PREPARING_BUILDING is moved to minus its size (size (2,3) goes to
		// (-2,-3)) and destroyed.
		if (tile.BuildState == BuildingState.PREPARING_BUILDING) {
			tile.Position = -tile.Size;
			tile.Destroy();
		}
		Render.Getlayer_Ground().ClearRoadTmpSprites();
		
		SceneControl.Instance.mainUIController.coinBarLocked = false;
		SceneControl.Instance.mainUIController.ecoBarLocked = false;
		// onCancel fires only while the active state is a GameStateNewBuild.
		GameStateNewBuild state = GameState.active as GameStateNewBuild;
		if (state != null) {
			state.onCancel.Fire();
		}
		Close();
	}

	//--------------------------------------------
	private void okCall() {

		// The GameStateNewBuild cast throws if another state is active. buildingFromStorageName
		// decides between buying and taking from storage.
		ITileBuilding newTile = tile;
		string buildingFromStorageName = ((GameStateNewBuild)GameState.active).buildNameAtStartPlace;

		string strTooltip;
		// An invalid spot only shows the reason and returns, leaving the popup open and nothing
		// changed.
		if (!Utilities.AllowPutTileWithReason(newTile, out strTooltip)) {
			GUIAlertPanel.GUIAlert(strTooltip, true);
			return;
		}

		// Decor paid with non-holiday money can be placed again straight away; a quest completing
		// during this call turns that off through the handler below.
		bool allowMultipleBuild = newTile.BuildType == BuildingTypeEnum.DECOR && price.moneyType != MoneyType.HOLIDAY;
		System.Action<IQuest> questCompleteHandler = (quest) => {
			allowMultipleBuild = false;
			SceneControl.Instance.mainUIController.coinBarLocked = false;
			SceneControl.Instance.mainUIController.ecoBarLocked = false;
			SceneControl.Instance.mainUIController.ShowMainInterface(true, DataCore.Mode.PLAY);
		};
		// The handler is subscribed only for the try block, and finally removes it even on an
		// early return or an exception.
		DataCore.questCore.QuestComplete += questCompleteHandler;
		try {
			TileLayerGround layerGround = Render.Getlayer_Ground();

			layerGround.ResetRoadTmpSprites();

			// A road is replaced by a new ground tile at the same position and registered with
			// DataCore; the lifted building tile is destroyed.
			if (newTile.Name == "Road") {
				ITileSprite newRoadTile = TileSprite.Factory.Create(newTile.Name, newTile.Position);
				newTile.Destroy();
				layerGround.AddTile(newRoadTile);
				dataCore.AddTile(newRoadTile, false);
				if (layerGround.IsLandMarksVisible) {
					newTile.Visible = false;
					layerGround.showLandMarksMap();
				}
				
				Close();
				
			} else {
				if (!DataCore.IsBuildingInStorage(buildingFromStorageName)) {
					// If money is short, the not-enough-money window is queued and the method
					// returns without closing. The window's init handler calls okCall again once
					// the deficit reaches 0.
					if (price.GetDeficit() > 0) {
						WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney,
							new GUIWndNotEnoughMoney.NotEnoughValue(price.moneyType, price.GetDeficit()),
							initHandler: delegate(GUIWindow a) {
								if (price.GetDeficit() == 0) {
									okCall();
								}
							}
						);
						return;
					}

					// Buying with addBuildingSlot raises this building's limit and reports the new
					// maximum.
					if (addBuildingSlot) {
						int max = dataCore.AddAdditionalBuilding(newTile.Name);
						Analytics.ManufactureLimitUp(newTile.Name, max);
					}

					if (price.CanBeApplied()) {
						price.Apply();
					}

					// The bars stay locked only for repeatable decor, which goes straight on to
					// placing another copy.
					if (!(newTile.BuildType == BuildingTypeEnum.DECOR && price.moneyType != MoneyType.HOLIDAY)) {	// не детали
						SceneControl.Instance.mainUIController.coinBarLocked = false;
						SceneControl.Instance.mainUIController.ecoBarLocked = false;
					}
				} else {
					// A building from storage never repeats; the bars are unlocked and the main
					// play interface is shown.
					allowMultipleBuild = false;
					SceneControl.Instance.mainUIController.coinBarLocked = false;
					SceneControl.Instance.mainUIController.ecoBarLocked = false;
					SceneControl.Instance.mainUIController.ShowMainInterface(true, DataCore.Mode.PLAY);
				}
				// Buildings that give territory confirm the half-opened territory when its id is
				// positive.
				if (newTile.BuildData.GiveTerritoryAsBonus && Render.Getlayer_Ground().halfOpenedTerritoryID > 0) {
					Render.Getlayer_Ground().buyLandConfirmed(Render.Getlayer_Ground().halfOpenedTerritoryID);
				}
				Close();
				
				newTile.Visible = !SceneControl.Instance.mainUIController.isHidedBuildingsMode;
				newTile.IsLiftedUp = false;
				// StartConstructing is told whether the building came from storage.
				newTile.StartConstructing(DataCore.IsBuildingInStorage(buildingFromStorageName));
				
				dataCore.AddTile(newTile, false);
				if (layerGround.IsLandMarksVisible) {
					newTile.Visible = false;
					layerGround.showLandMarksMap();
				}
				
			}

			if (newTile.BuildType == BuildingTypeEnum.DECOR) {
				ResourceFlyEffect.StartEffect(
					SceneControl.Instance.touchPosUV,
					ResourceFlyEffect.ResourceType.ecology,
					newTile.BuildData.Ecology
				);
			}

			newTile.ClearPaddingSprites();
			Utilities.ClearSpaceFor(newTile);

			DataCore.TestAndRemoveBuildingFromNewList(newTile.Name);

			// The storage item is taken only after the tile is built and registered.
			if (!DataCore.IsBuildingInStorage(buildingFromStorageName)) {
				if (dataCore.promos.decor.isActive && newTile.Name == dataCore.promos.decor.buildName) {
					Analytics.ActionDecorBuildBought();
				}
			} else {
				DataCore.TakeBuildingFromStorage(buildingFromStorageName);
			}
		} finally {
			DataCore.questCore.QuestComplete -= questCompleteHandler;
		}

		// Repeat placement needs enough rubies and coins for another copy. The camera then moves
		// to the placed tile and a new placement starts with the same price object; otherwise the
		// bars are unlocked.
		if (allowMultipleBuild) {
			if (dataCore.rubies >= newTile.BuildData.CostRealMoney && dataCore.coins >= newTile.BuildData.CostGameMoney) {

				SceneControl.Instance.MoveCamToPosition(new Vector2(newTile.Transform.position.x, newTile.Transform.position.y), 0f);
				GameStateNewBuild.PlaceNewBuilding(newTile.BuildData.Name, price, false, null);

			} else {
				SceneControl.Instance.mainUIController.ecoBarLocked = false;
				SceneControl.Instance.mainUIController.coinBarLocked = false;
				SceneControl.Instance.mainUIController.ShowMainInterface(true, DataCore.Mode.PLAY);
			}
		}
	}

	//--------------------------------------------
	void FindChangeColorCandidate() {
		// Colored buildings cycle through buildings of the same group in orderedBuildData order,
		// wrapping around. With 3 entries and the current one at index 2, (2+1)%3 gives index 0. A
		// name that is not found gives index -1, so the first entry is chosen.
		BuildingData bData = tile.BuildData;
		if (bData.Color != BuildingColorEnum.NONE) {
			List<BuildingData> list = dataCore.orderedBuildData.FindAll(x => { return x.Group == bData.Group; });
			if (list.Count > 0) {
				var index = list.FindIndex(x => { return x.Name == bData.Name; });
				changeColorCandidate = list[(index + 1) % list.Count];
			}
		} else if (bData.Group == "flag") {
			// For flags, the last two characters of the tile name, lowercased, give the code. The
			// next code is looked up as a d_flag_ key in upper case, then lower case, then as
			// returned.
			string nextCode = GetNextFlagCode(tile.Name.Substring(tile.Name.Length - 2).ToLower());
			if (!string.IsNullOrEmpty(nextCode)) {
				if (dataCore.buildData.ContainsKey("d_flag_" + nextCode.ToUpper())) {
					changeColorCandidate = dataCore.buildData["d_flag_" + nextCode.ToUpper()];
				} else if (dataCore.buildData.ContainsKey("d_flag_" + nextCode.ToLower())) {
					changeColorCandidate = dataCore.buildData["d_flag_" + nextCode.ToLower()];
				} else if (dataCore.buildData.ContainsKey("d_flag_" + nextCode)) {
					changeColorCandidate = dataCore.buildData["d_flag_" + nextCode];
				}
			}
		}
	}
	public string GetNextFlagCode(string code) {
		return AqBuildingsManager.Instance.GetNextIsoCode(code);
	}

	//--------------------------------------------
	void ChangeColorCall() {
		// The current tile is destroyed and replaced by a test tile of the candidate at the same
		// position. Show then opens a new popup for it, and that popup's Awake takes over the
		// static instance.
		if (changeColorCandidate != null) {
			Vector2 pos = tile.Position;
			tile.Destroy();

			ITileBuilding newTile = TileBuilding.Factory.CreateTest(changeColorCandidate.Name, pos);
			Render.Getlayer_Buildings().AddTile(newTile);
			Render.Getlayer_Buildings().SelectTile(newTile, new SelectTileContext());
			newTile.StartPreparingBuilding();
			Show(newTile, price, addBuildingSlot);
		} else {
			Debug.LogError("NULL");
		}
	}

	//--------------------------------------------
	void ChangeFlagCall() {

	}

	void rotateCall() {
		AudioManager.PlaySound(AudioManager.SoundID.ITEM_ROTATE);
		tile.Rotate();
		TileLayerGround groundLayer = Render.Getlayer_Ground();
		// After rotating, a temporary road is drawn only if the tile can be placed there;
		// otherwise the temporary road sprites are cleared.
		if (Utilities.AllowPutTile(tile)) {
			groundLayer.BuildRoadTo(tile);
		} else {
			groundLayer.ClearRoadTmpSprites();
		}

		tile.UpdateEditLightLayer();
		// The buttons are placed again from the rotated tile's position, size and bounds.
		UpdatePositionAndScale();
	}

	void OnScreenSizeChanged() {
		GUIPopupEditBuilding.SetSpriteToMM(btnLeftBottom, BUTTON_SIZE_mm, BUTTON_SPRITE_FACTOR);
		GUIPopupEditBuilding.SetSpriteToMM(btnRightBottom, BUTTON_SIZE_mm, BUTTON_SPRITE_FACTOR);
		GUIPopupEditBuilding.SetSpriteToMM(btnRightTop, BUTTON_SIZE_mm, BUTTON_SPRITE_FACTOR);
		GUIPopupEditBuilding.SetSpriteToMM(btnChangeColor, BUTTON_SIZE_mm, BUTTON_SPRITE_FACTOR);
	}

	void OnDestroy() {
		// Removes the handler added in Awake.
		SceneControl.Instance.ScreenSizeChanged -= OnScreenSizeChanged;
	}
}
