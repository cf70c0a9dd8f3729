// Road edit mode: a tap on a free cell lays a road for its price, a tap on a road removes it; back leaves edit mode.
using UnityEngine;

public class GameStateEditRoads : GameState
{
	const string ROAD_NAME = "Road";
	const float TAP_MAX_MOVE = 20f;

	Vector2 touchStart;
	bool touchIsTap;

	public GameStateEditRoads()
	{
	}

	public void BackPressed()
	{
		sceneControl.mainUIController.EnableDisableEditMode();
	}

	protected override void Activate()
	{
		base.Activate();
		ALNOMEX.Log.Trace("=== GameStateEditRoads.Activate() ===");
		dataCore.currentMode = DataCore.Mode.EDIT_ROADS;
		Render.Getlayer_Buildings().SelectTile(null);
	}

	protected override void Deactivate()
	{
		ALNOMEX.Log.Trace("=== GameStateEditRoads.Deactivate() ===");
		base.Deactivate();
	}

	public override void OnTouchBegan(Vector2 touchPos)
	{
		base.OnTouchBegan(touchPos);
		touchStart = touchPos;
		touchIsTap = true;
	}

	public override void OnTouchMoved(Vector2 touchPos)
	{
		base.OnTouchMoved(touchPos);
		if ((touchPos - touchStart).magnitude > TAP_MAX_MOVE)
			touchIsTap = false;
	}

	public override void OnTouchEnded(Vector2 touchPos)
	{
		base.OnTouchEnded(touchPos);
		if (!touchIsTap)
			return;
		touchIsTap = false;

		TileLayerGround ground = Render.Getlayer_Ground();
		Vector2dInt cell = AqGameMap.WorldToGameMapInt(sceneControl.touchPosUV);
		Vector2 pos = new Vector2(cell.x, cell.y);

		ITileSprite road = System.Linq.Enumerable.FirstOrDefault(ground.AllTiles, t => t.IsRoad && Mathf.RoundToInt(t.Position.x) == cell.x && Mathf.RoundToInt(t.Position.y) == cell.y);
		if (road != null)
		{
			ground.RemoveTile(road);
			dataCore.RemoveTile(road);
			road.Destroy();
			DataCore.AddCoins(road.BuildData.GetBuildingSellPrice());
			return;
		}

		BuildingData roadData;
		if (!dataCore.buildData.TryGetValue(ROAD_NAME, out roadData) || !dataCore.EmptyCell(cell.x, cell.y))
			return;
		TerritoryData territory = TileSprite.GetTerritoryAt(pos);
		if (territory != null && !territory.purchased)
			return;
		if (!DataCore.UseCoins(roadData.CostGameMoney))
		{
			WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new Price(MoneyType.COINS, roadData.CostGameMoney - dataCore.coins));
			return;
		}
		ITileSprite newRoad = TileSprite.Factory.Create(ROAD_NAME, pos);
		ground.AddTile(newRoad);
		dataCore.AddTile(newRoad, false);
	}
}
