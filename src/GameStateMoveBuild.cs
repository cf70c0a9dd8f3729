/// <summary>
/// Game state to Move selected building (In edit mode).
/// </summary>
using UnityEngine;


/// <summary>
/// Edit-mode state for dragging an already placed building. Activate takes the tile out of the data
/// core, clears the roads around it and shows GUIPopupEditBuilding. Touches then move the tile cell
/// by cell while OnUpdate refreshes its road preview.
/// </summary>
public class GameStateMoveBuild : GameState
{
	/// <summary>
	/// Static and overwritten by every constructor call, so it reflects the most recent move.
	/// </summary>
	public static bool activatedByLongTap = false;

	TileLayer layerBuildings;
	TileLayerGround layerGround;
	public ITileBuilding selectedTile { get; private set; }
	
	bool bTouchActive = false;
	Vector2 prevCellTouch;

	private GUIPopupEditBuilding guiPopupEditBuilding;

	bool needUpdateAdditioanalTiles= false;

	public GameStateMoveBuild(ITileBuilding tileBuilding, bool _activatedByLongTap = false)
	{
		selectedTile = tileBuilding;
		activatedByLongTap = _activatedByLongTap;
	}

	public void BackPressed()
	{
		if (guiPopupEditBuilding != null)
		{
			guiPopupEditBuilding.CancelCall();
		}
	}

	public override void OnApplicationPause(bool flag)
	{
		if (flag && guiPopupEditBuilding != null)
		{
			guiPopupEditBuilding.CancelCall();
		}
	}
	
	public override void OnApplicationQuit()
	{
		if (guiPopupEditBuilding != null)
		{
			guiPopupEditBuilding.CancelCall();
		}
	}
	
	protected override void Activate()
	{
		base.Activate();
		ALNOMEX.Log.Trace("=== GameStateMoveBuild.Activate() ===");
		
		dataCore.currentMode = DataCore.Mode.MOVE_BUILD;
		
		selectedTile.Visible = true;
		
		layerBuildings = Render.Getlayer_Buildings();
		layerBuildings.SelectTile(selectedTile);
		
		layerGround = Render.Getlayer_Ground();
		
		if (selectedTile.BuildType == BuildingTypeEnum.BUSINESS) 
		{
			selectedTile.ShowSelfRadius(true);
			selectedTile.HighlightBuilding_Enter();
		}
		
		dataCore.RemoveTile(selectedTile);
		
		int minX = (int)selectedTile.Position.x;
		int maxX = (int)selectedTile.Position.x + (int)selectedTile.Size.x;
		int minY = (int)selectedTile.Position.y;
		int maxY = (int)selectedTile.Position.y + (int)selectedTile.Size.y;
		
		// Clears road in the one-cell ring around the footprint. For position (10,20) and size
		// 2x3, rows y=19 and y=23 are cleared for x 9..12, then columns x=9 and x=12 for y 20..22.
		for (int x = minX-1; x < maxX+1; x++)
		{
			layerGround.clearRoadFrom(x, minY-1);
			layerGround.clearRoadFrom(x, maxY  );
		}
		
		for (int y = minY; y < maxY; y++)
		{
			layerGround.clearRoadFrom(minX-1, y);
			layerGround.clearRoadFrom(maxX  , y);
		}
		
		layerGround.BuildRoadTo(selectedTile);
		
		GUIPopupEditBuilding.selectedTileStatic = selectedTile;
		guiPopupEditBuilding = GUIPopupEditBuilding.Show(selectedTile);
		
		SceneControl.Instance.mainUIController.ShowHideAllButtonsOnEditBuilding(false);
		
		GUIAlertPanel.GUIAlert(Localize.Text("building_move", null), false);
	}
	
	protected override void Deactivate()
	{
		ALNOMEX.Log.Trace("=== GameStateMoveBuild.Deactivate() ===");
		selectedTile.ShowSelfRadius(false);
		selectedTile.HighlightBuilding_Leave ();
		
		if (guiPopupEditBuilding != null)
		{
			guiPopupEditBuilding.TurnOffSwitchGameStateOnClose();
			guiPopupEditBuilding.CancelCall();
		}
		
		SceneControl.Instance.mainUIController.ShowHideAllButtonsOnEditBuilding(true);
		
		base.Deactivate();
	}
	
	public override void OnUpdate()
	{	
		// Road preview and highlight are rebuilt at most once per frame, after a drag or
		// DebugEntry has set the flag.
		if (needUpdateAdditioanalTiles)
		{
			layerGround.ClearRoadTmpSprites ();
			if (Utilities.AllowPutTile(selectedTile)) layerGround.BuildRoadTo(selectedTile);

			if (selectedTile.BuildType == BuildingTypeEnum.BUSINESS) 
			{
				selectedTile.HighlightBuilding_Update();
			}

			selectedTile.SetEditLightLayerColorIndividualy ();
			needUpdateAdditioanalTiles = false;
		}
	}
	
	public override void OnTouchBegan( Vector2 touchPos)
	{
		base.OnTouchBegan(touchPos);
		
		// Only a touch that starts on the building drags it. Any other touch pans the camera and,
		// on release, cancels the popup.
		bTouchActive = selectedTile.HitTest(sceneControl.touchPosUV);
		if (bTouchActive)
		{
			prevCellTouch = AqGameMap.WorldToGameMapInt(sceneControl.touchPosUV); 
		}
	}

	public void DebugEntry(Vector2 newpos)
	{
		selectedTile.Position = newpos;
		needUpdateAdditioanalTiles = true;
	}

	public override void OnTouchMoved( Vector2 touchPos)
	{
		base.OnTouchMoved(touchPos);
		
		if (bTouchActive)
		{
			Vector2 newPosition = AqGameMap.WorldToGameMapInt(sceneControl.touchPosUV);
			if (prevCellTouch != newPosition)
			{
				// Moves by the change in cell rather than to the touched cell, so the grab offset
				// is kept; going from (5,5) to (6,4) shifts the building by (1,-1).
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
	
	public override void OnTouchEnded( Vector2 touchPos)
	{
		base.OnTouchEnded(touchPos);
		
		if (bTouchActive) return;
		guiPopupEditBuilding.CancelCall();
	}
}
