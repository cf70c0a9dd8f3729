// Road edit mode: a tap on a free cell lays a road for its price, a tap on a road removes it; back leaves edit mode.
using UnityEngine;

public class GameStateEditRoads : GameStateEditBuild
{
	const string ROAD_NAME = "Road";

	protected override DataCore.Mode EditMode { get { return DataCore.Mode.EDIT_ROADS; } }

	protected override void OnTap()
	{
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
			return;
		ITileSprite newRoad = TileSprite.Factory.Create(ROAD_NAME, pos);
		ground.AddTile(newRoad);
		dataCore.AddTile(newRoad, false);
	}
}
