/// <summary>
/// Game state to Place a new building.
/// </summary>
using UnityEngine;

/// <summary>
/// State for placing a new building. Activate creates a preview tile, picks a start cell, centers
/// the camera on it and shows GUIPopupPlaceBuilding. Touches then drag the preview cell by cell,
/// and OnUpdate refreshes its road preview.
/// </summary>
public class GameStateNewBuild : GameState
{
	public string buildNameAtStartPlace { get; private set; }
	public System.Action onCancel { get; private set; }

	Vector2 prevCellTouch;
	string buildName;
	Price price;
	bool addBuildingSlot;
	
	TileLayerGround layerGround;
	TileLayer layerBuildings;
	ITileBuilding selectedTile;
	
	bool isSelectedTileActie = false;
	bool needUpdateAdditioanalTiles= false;
	
	public ITileBuilding SelectedTile { get { return selectedTile; } set { selectedTile = value; } }
	/// <summary>
	/// Static quest target that FindPosition uses once and then clears.
	/// </summary>
	public static ITileBuilding happyQuestTarget = null;

	public GameStateNewBuild(string BuildName, Price price,
		bool addBuildingSlot = false, System.Action onCancel = null)
	{
        this.onCancel = onCancel;
		buildNameAtStartPlace = buildName = BuildName;
		this.price = price;
		this.addBuildingSlot = addBuildingSlot;
	}

	public static void PlaceNewBuilding(string BuldName, Price price, bool addBuildingSlot = false,
		System.Action onCancel = null)
	{
		ALNOMEX.Log.Trace ("GameStateNewBuild:PlaceNewBuilding() " + BuldName);

		if(!DataCore.IsBuildingInStorage(BuldName))
		{
			float discount;
			if (DataCore.Instance.promos.IsDiscounted(BuldName, out discount))
			{
				// Applies the promo factor and truncates: an amount of 200 with discount -0.25
				// becomes (int)(200 * 0.75) = 150.
				price = new Price(price.moneyType, (int)(price.amount * (1 + discount)));
			}
		}
		else
		{
			// A building taken from storage costs nothing.
			price = new Price(price.moneyType, 0);
		}

		GameState.switchTo (new GameStateNewBuild(BuldName, price, addBuildingSlot, onCancel));
    }

    public void BackPressed()
    {
        GUIPopupPlaceBuilding.CloseWindow(true);
    }

    public override void OnApplicationPause(bool flag)
    {
        if(flag)
        {
            GUIPopupPlaceBuilding.CloseWindow(false);
        }
        else
        {
            Activate();
        }
    }

    public override void OnApplicationQuit()
    {
        GUIPopupPlaceBuilding.CloseWindow(false);
    }


    public static bool activatedByLongTap = false;
    protected override void Activate()
    {
        base.Activate();
        ALNOMEX.Log.Trace("=== GameStateNewBuild.Activate() ===");
        dataCore.currentMode = DataCore.Mode.NEW_BUILD;

        layerBuildings = Render.Getlayer_Buildings();
        layerGround = Render.Getlayer_Ground();
        selectedTile = TileBuilding.Factory.CreateTest(buildName, Vector2.zero);

        // Buildings that grant territory as a bonus first try the nearest unbought territory. Both
        // searches return Utilities.InvalidFreePos when nothing fits.
        Vector2 pos = selectedTile.BuildData.GiveTerritoryAsBonus ? FindPositionAtNewTerritory() : FindPosition();

        // With no free spot, the preview is put at the map cell under the camera.
        selectedTile.Position = (pos != Utilities.InvalidFreePos) ? pos : AqGameMap.WorldToGameMap(Camera.main.transform.position);

        layerBuildings.AddTile(selectedTile);
        layerBuildings.SelectTile(selectedTile);
        if (selectedTile.BuildType == BuildingTypeEnum.BUSINESS)
        {
            selectedTile.ShowSelfRadius(true);
            selectedTile.HighlightBuilding_Enter();
        }

        selectedTile.StartPreparingBuilding();

        Vector2 camPos = (Vector2)AqGameMap.GameMapToWorld(selectedTile.Position) + new Vector2(layerBuildings.transform.position.x, layerBuildings.transform.position.y);
        sceneControl.MoveCamToPosition(camPos, 0.0f);

        if (Utilities.AllowPutTile(selectedTile))
        {
            layerGround.BuildRoadTo(selectedTile);
        }


        GUIPopupPlaceBuilding.Show(selectedTile, price, addBuildingSlot);
        SceneControl.Instance.mainUIController.ShowHideAllButtonsOnEditBuilding(false);

        sceneControl.mainUIController.ShowMainInterface(false, DataCore.Mode.NEW_BUILD);

		// When no spot was found and onCancel was given, the popup's cancelCall runs at once.
		// Otherwise the bottom-left button is hidden and the no-space window is queued.
		if (pos == Utilities.InvalidFreePos)
		{
			if (onCancel != null)
			{
				GUIPopupPlaceBuilding.Instance.cancelCall();
			}
			else
			{
				GUIPopupPlaceBuilding.Instance.btnLeftBottom.gameObject.SetActive(false);
				WindowsController.EnqueueWindow(Prefabs.WndInfoNoSpace, null);
			}
		}
	}

	private Vector2 FindPosition()
	{
		Vector2 pos = Utilities.InvalidFreePos;
		// Business buildings try FindBestPosForBusines in order: near a happiness quest target if
		// there is one, then without a target, then with its last flag set to true.
		if(BuildingData.ObjectByName(buildName).BuildType == BuildingTypeEnum.BUSINESS)
		{
			bool rotRequested = false;
			//Search for happiness building if needed
			if(happyQuestTarget == null)
			{
				// Takes the arrow target of the first incomplete quest whose first task is a
				// happiness mini-quest.
				foreach(var q in DataCore.questCore.quests)
				{
					if(q.IsComplete())
						continue;
					if(q.tasks[0].type == TaskData.eTaskType.miniQuestReachAnyHappiness ||
					   q.tasks[0].type == TaskData.eTaskType.miniQuestReachMaxHappiness)
					{
						happyQuestTarget = q.ArrowTarget;
						break;
					}
				}
			}

			if(happyQuestTarget != null)
			{
				pos = Utilities.FindBestPosForBusines(selectedTile, ref rotRequested, happyQuestTarget);
				// Cleared after one use, so the next placement searches the quests again.
				happyQuestTarget = null;
			}

			if(pos == Utilities.InvalidFreePos)
			{
				pos = Utilities.FindBestPosForBusines(selectedTile, ref rotRequested);
			}
			if(pos == Utilities.InvalidFreePos)
			{
				pos = Utilities.FindBestPosForBusines(selectedTile, ref rotRequested, happyQuestTarget, true);
			}
			// The business search reports the orientation it chose through rotRequested, and the
			// tile is turned to match.
			if(rotRequested != selectedTile.Rotated)
			{
				selectedTile.Rotate();
			}
		}
		if(pos == Utilities.InvalidFreePos)
		{
			bool canRotate = (AqBuildingsManager.Instance.CanRotateBuild(buildName));
			if (canRotate)
			{
				// Rotation is tried on a coin flip, or always when the current orientation finds
				// no spot. The tile is rotated only if the swapped size fits, either plainly or
				// with the true flag.
				if (Random.value > 0.5f || Utilities.FindFreePos(selectedTile.Size) == Utilities.InvalidFreePos)
				{
					Vector2 size = new Vector2(selectedTile.Size.y, selectedTile.Size.x);
					if (Utilities.FindFreePos(size) != Utilities.InvalidFreePos)
					{
						selectedTile.Rotate();
					}
					else if(Utilities.FindFreePos(size, true) != Utilities.InvalidFreePos)
					{
						selectedTile.Rotate();
					}
				}
			}
			// The final search uses the tile's current size, first plainly and then with the true
			// flag.
			pos = Utilities.FindFreePos(selectedTile.Size);
			if (pos == Utilities.InvalidFreePos)
			{
				pos = Utilities.FindFreePos(selectedTile.Size, true);
			}
		}
		return pos;
	}

	private Vector2 FindPositionAtNewTerritory()
	{
        int nearestTerrId = -1;
        var terrIds = TerritoryData.GetNeighborsToPurchasedTerritories();
        foreach (var t in terrIds)
        {
            // Among unbought neighbors of bought territory that cost rubies, the lowest level
            // wins. Ties keep the first found, so levels 3, 2, 2 pick the first level-2 territory.
            if(!t.purchased && t.costRubies > 0)
            {
                nearestTerrId = (nearestTerrId < 0
                                || t.level < dataCore.territories[nearestTerrId].level)
                                ? t.id
                                : nearestTerrId;
            }
        }

        if (nearestTerrId < 0)
        {
            return FindPosition();
        }

        TileLayerGround layerGround = Render.Getlayer_Ground();
        // Marks the chosen territory as half opened; Deactivate resets this with -1.
        layerGround.SetTerritoryHalfOpened(nearestTerrId);

        Vector2 pos = Utilities.InvalidFreePos;
        bool needRotation = false;
        int matchTiles = 0;
        foreach (var land in dataCore.territories[nearestTerrId].lands)
        {
            // Each land cell is tried as the corner of the footprint, and the spot covering the
            // most territory cells wins. The search stops once all Size.x*Size.y cells are
            // covered, which is 4 for a 2x2 building.
            if (matchTiles == selectedTile.Size.x * selectedTile.Size.y)
                break;
            var rect = new Rect(land.x, land.y, selectedTile.Size.x, selectedTile.Size.y);
            int coveredCells = 0;
            // Only spots accepted by AllowPutTile count. If none is accepted, pos stays invalid
            // and Activate falls back to the camera cell.
            if (Utilities.AllowPutTile((RectInt)rect, true))
            {
                foreach (var pos2check in dataCore.territories[nearestTerrId].lands)
                    if (rect.Contains(pos2check))
                        coveredCells++;
                        
                if (coveredCells > matchTiles)
                {
                    pos = land;
                    matchTiles = coveredCells;
                }
            }
        }

        // The rotated pass replaces the result only on strictly more coverage. The unrotated
        // orientation therefore wins ties, and this pass is skipped entirely when the first pass
        // covered every cell.
        foreach (var land in dataCore.territories[nearestTerrId].lands)
        {
            if (matchTiles == selectedTile.Size.x * selectedTile.Size.y)
                break;
            // Width and height are swapped. Rect.Contains excludes the upper edges, so cells from
            // x to x+width-1 are counted.
            var rotatedRect = new Rect(land.x, land.y, selectedTile.Size.y, selectedTile.Size.x);
            int coveredCells = 0;
            if (Utilities.AllowPutTile((RectInt)rotatedRect, true))
            {
                foreach (var pos2check in dataCore.territories[nearestTerrId].lands)
                    if (rotatedRect.Contains(pos2check))
                        coveredCells++;
                        
                if (coveredCells > matchTiles)
                {
                    pos = land;
                    needRotation = true;
                    matchTiles = coveredCells;
                }
            }
        }

        if(needRotation)
            selectedTile.Rotate();

        return pos;
    }

    protected override void Deactivate()
    {
        selectedTile.ShowSelfRadius(false);
        selectedTile.HighlightBuilding_Leave();
        // Undoes the half-opened marking made for bonus-territory buildings.
        if (selectedTile.BuildData.GiveTerritoryAsBonus)
        {
            var layerGround = Render.Getlayer_Ground();
            layerGround.SetTerritoryHalfOpened(-1);
        }
        layerBuildings.SelectTile(null);

        // The popup is cancelled only if it still exists.
        if (GUIPopupPlaceBuilding.Instance)
            GUIPopupPlaceBuilding.Instance.cancelCall();

        sceneControl.mainUIController.ShowMainInterface(true, DataCore.Mode.PLAY);
        SceneControl.Instance.mainUIController.ShowHideAllButtonsOnEditBuilding(true);

        GUIAlertPanel.CloseAlert();
        ALNOMEX.Log.Trace("=== GameStateNewBuild.Deactivate() ===");
        base.Deactivate();
    }

    public override void OnUpdate()
    {
        if (needUpdateAdditioanalTiles)
        {
            layerGround.ClearRoadTmpSprites();
            if (Utilities.AllowPutTile(selectedTile)) layerGround.BuildRoadTo(selectedTile);
            if (selectedTile.BuildType == BuildingTypeEnum.BUSINESS)
            {
                selectedTile.HighlightBuilding_Update();
            }
            selectedTile.SetEditLightLayerColorIndividualy();
            needUpdateAdditioanalTiles = false;
        }
    }


    public override void OnTouchBegan(Vector2 touchPos)
    {
        base.OnTouchBegan(touchPos);

        isSelectedTileActie = selectedTile.HitTest(sceneControl.touchPosUV);
        if (isSelectedTileActie)
        {
            prevCellTouch = AqGameMap.WorldToGameMapInt(sceneControl.touchPosUV);
        }
    }


    public override void OnTouchMoved(Vector2 touchPos)
    {
        base.OnTouchMoved(touchPos);

        if (isSelectedTileActie)
        {
            Vector2 newPosition = AqGameMap.WorldToGameMapInt(sceneControl.touchPosUV);
            if (prevCellTouch != newPosition)
            {
                selectedTile.Position += newPosition - prevCellTouch;
                needUpdateAdditioanalTiles = true;

                prevCellTouch = newPosition;
            }
        }
        else
        {
            sceneControl.MoveCamera();
        }
    }

    public override void OnTouchEnded(Vector2 touchPos)
    {
        base.OnTouchEnded(touchPos);
        // Cleared so that a move without a new touch begin never drags the preview.
        isSelectedTileActie = false;
    }
}
