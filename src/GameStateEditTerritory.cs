/// <summary>
/// Game state to territory editing. 
/// Create the file the needed territories where the buildings will be spawned.
/// </summary>
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;


/// <summary>
/// Debug editor state for painting territory tiles on the ground layer. Activate loads the
/// Territories text file once, and a coroutine turns its cells into tiles. Touches then add or
/// remove tiles, and Save writes dictTerritories back in the same format.
/// </summary>
public class GameStateEditTerritory : GameState 
{
	/// <summary>
	/// Per-territory record kept in dictTerritories and written by Save; a territory created by
	/// editing starts at level 1 with a cost of one coin.
	/// </summary>
	public class Territory
	{
		public int level = 1;
		public int costCoins = 1;
		public int costRubies; //Оставлена для совместимости с файлом Territories, который пока что не изменяем
		/// <summary>
		/// Map cells of this territory, added and removed together with the tiles on the ground
		/// layer.
		/// </summary>
		public List<Vector2> areas = new List<Vector2>();
	}

	/// <summary>
	/// Keyed by territory number. Load stores each parsed record here before its tiles exist, so
	/// the tiles created later append to that same record and keep its level and costs.
	/// </summary>
	public Dictionary<int, Territory> dictTerritories = new Dictionary<int, Territory>();

	/// <summary>
	/// Taken from DebugWindow.activeWindow on touch begin and move; a touch that saw the window
	/// open ends without placing or removing anything.
	/// </summary>
	private bool wasActivePopupWindow;
	/// <summary>
	/// Set once a drag has placed or removed tiles, so OnTouchEnded does not also treat that touch
	/// as a tap.
	/// </summary>
	private bool wasMultiPlacement;

	private const string PARAMETERS_SEPERATOR = ";";
	private const string KEY_VALUE_SEPERATOR = "|";

	private const string FILE_NAME = "Territories";

	/// <summary>
	/// Save writes this path and Load reads it; LoadTerritories instead reads FILE_NAME through the
	/// asset bundle loader.
	/// </summary>
	private string FILE_PATH = Application.dataPath +"/Prefabs/BasePrefabs/Resources/" + FILE_NAME + ".txt";

    /// <summary>
    /// Static, so the file is parsed and its tiles created only on the first activation in a run,
    /// not again on each re-entry.
    /// </summary>
    private static bool inited = false;
	private List<Vector2> denyTilePositions;

	TileLayerGround layerGround;

	// Класс-обертка для хранения информации о тайлах территорий для последующего создания тайлов с помощью корутин
	private class TerritoryInfo
	{
		public int territoryNum;
		public Territory territory;
		public List<Vector2> Tiles = new List<Vector2>();
	}


	protected override void Activate ()
	{
		base.Activate();
		ALNOMEX.Log.Trace("=== GameStateEditTerritory.Activate() ===");

		denyTilePositions = new List<Vector2>();

		dataCore.currentMode = DataCore.Mode.EDIT_TERRITORY;

		// Fetched before Init, because the tile creation that Load starts adds tiles to this
		// layer.
		layerGround = Render.Getlayer_Ground();

		Init ();
	}


	protected override void Deactivate() 
	{
		ALNOMEX.Log.Trace("=== GameStateEditTerritory.Deactivate() ===");
		base.Deactivate();
	}

	private void Init()
	{
		if (inited) return;

		inited = true;
		Load();
	}


	// Загружаем файл с данными с каждой территории и создаем тайлы, указывая им съответствующий номер территории с помощью корутины
	private void Load()
	{
		ALNOMEX.Log.Trace("FILE_PATH : " + FILE_PATH);
		if (!File.Exists(FILE_PATH))
		{
			ALNOMEX.Log.Trace("GameStateEditTerritory:Load() Load faild : file not exist");
			return;
		}

		List<TerritoryInfo> allInfo = new List<TerritoryInfo> ();

		ALNOMEX.Log.Trace("GameStateEditTerritory:Load()");
		var sr = new StreamReader(FILE_PATH);
		// Only the first line is read; Save writes all territories on one line followed by a line
		// break.
		var fileContents = sr.ReadLine();
		sr.Close();
		
		if (string.IsNullOrEmpty(fileContents)) return;
		
		// Each ';'-separated entry reads number|level|coins|rubies|rubies|x|y|x|y..., so
		// 3|2|100|5|5|4|7|5|7 gives territory 3, level 2, 100 coins and cells (4,7) and (5,7).
		string[] territoriesInfo = fileContents.Split(new string[]{PARAMETERS_SEPERATOR}, System.StringSplitOptions.None);
		foreach (var info in territoriesInfo)
		{
			string[] parameters = info.Split(new string[]{KEY_VALUE_SEPERATOR}, System.StringSplitOptions.None);
			// Entries with two or fewer fields, such as an empty piece, are skipped.
			if (parameters.Length <= 2) continue;

			Territory terr = new Territory();
			int territoryNum = int.Parse(parameters[0]);
			terr.level = int.Parse(parameters[1]);
			terr.costCoins = int.Parse(parameters[2]);
			terr.costRubies = int.Parse(parameters[3]);
			terr.costRubies = int.Parse(parameters[4]);
			dictTerritories [territoryNum] = terr;

			TerritoryInfo tempInfo = new TerritoryInfo ();
			tempInfo.territory = terr;
			tempInfo.territoryNum = territoryNum;

			allInfo.Add (tempInfo);

			// Cell coordinates come in pairs from index 5. With 9 fields, i takes 5 and 7; a final
			// unpaired value is ignored because i must stay below Length-1.
			for (int i = 5; i < parameters.Length-1; i += 2)
			{
				Vector2 tilePos = new Vector2(int.Parse (parameters[i]), int.Parse(parameters[i+1]));
				tempInfo.Tiles.Add (tilePos);
			}
		}
		ALNOMEX.Log.Trace("GameStateEditTerritory:Load() Data loaded. Start create tiles.");

		// Tiles are created by the coroutine, started on PersistentGameObject.Instance, rather
		// than here.
		PersistentGameObject.Instance.StartCoroutine (AddTerritory (allInfo));
	}
		

	private IEnumerator AddTerritory(List<GameStateEditTerritory.TerritoryInfo> territories)
	{		
		foreach (var info in territories) 
		{
			// Waits 0.1 seconds before each territory, so tile creation for many territories is
			// spread over time instead of one frame.
			yield return new WaitForSeconds (0.1f);

			foreach (var tilePos in info.Tiles)
			{
				CreateAndAddTerritoryTile(info.territoryNum, tilePos);
			}
		}
	}


	private void CreateAndAddTerritoryTile(int territoryNum, Vector2 pos)
	{
		TileTerritory tile = TileTerritory.Factory.Create ("Road", pos, territoryNum);
		layerGround.AddTile (tile);
		dataCore.AddTile (tile, false);

		// Appends the cell to the record Load stored for this number, or creates a default record
		// if none exists.
		AddTerritoryTileToDict (tile.numTerritory, tile.Position);
	}

	
	//Загружаем файл с данными для каждой территории
	public static void LoadTerritories(ref Dictionary<int, TerritoryData> dict)
	{
		// Fills TerritoryData records rather than tiles. The ref argument is replaced with a new
		// dictionary, and a repeated id keeps the later entry.
		var txt = ALNOMEX.AssetBundleLoader.LoadTextAsset(FILE_NAME);

		dict = new Dictionary<int, TerritoryData>();
		var fileContents = txt.text;

		if (fileContents.Length > 0)
		{
			string[] territoriesInfo = fileContents.Split(new string[]{PARAMETERS_SEPERATOR}, System.StringSplitOptions.None);
			foreach (var info in territoriesInfo)
			{
				string[] parameters = info.Split(new string[]{KEY_VALUE_SEPERATOR}, System.StringSplitOptions.None);
				if (parameters.Length <= 2) continue;

				TerritoryData terr = new TerritoryData ();

				terr.id = int.Parse (parameters [0]);

				terr.level = int.Parse (parameters [1]);
				terr.costCoins = int.Parse (parameters [2]);

                /// АБТестирование -- увеличение цены
                if(ABTester.GetValue("price").ToLower().Equals("b"))
                {
                    // Under variant b the coin price is multiplied by ten, so 100 becomes 1000;
                    // any other variant keeps the file value.
                    terr.costCoins *= 10;
                }

                terr.costRubies = int.Parse(parameters [3]);
				terr.costRubies = int.Parse(parameters [4]);

				for (int i = 5; i < parameters.Length-1; i += 2)
				{
					terr.lands.Add (new Vector2(int.Parse (parameters[i]), int.Parse(parameters[i+1])));
				}

				dict [terr.id] = terr;
			}
		}
        ALNOMEX.Log.Trace("TerritoryData:Load success");
	}


	public void Save()
	{	
		ALNOMEX.Log.Trace("GameStateEditTerritory:Save()");

		StreamWriter sw = File.CreateText(FILE_PATH);
		sw.AutoFlush = true;
		// With no tiles on the ground layer, the file is reduced to a single empty line without
		// consulting dictTerritories.
		if (layerGround.TilesCount > 0)
		{
			bool firstIterSection = true;
			foreach (var territoryInfo in dictTerritories)
			{
				string territoryAreasPositions = string.Empty;
				foreach (var pos in territoryInfo.Value.areas)
				{
					territoryAreasPositions += KEY_VALUE_SEPERATOR + (int)pos.x + KEY_VALUE_SEPERATOR + (int)pos.y;
				}
				// Rubies are written twice to fill both the fourth and fifth fields that Load and
				// LoadTerritories read before the coordinates.
				territoryAreasPositions = KEY_VALUE_SEPERATOR + territoryInfo.Value.level + KEY_VALUE_SEPERATOR + territoryInfo.Value.costCoins + KEY_VALUE_SEPERATOR + territoryInfo.Value.costRubies + KEY_VALUE_SEPERATOR + territoryInfo.Value.costRubies +  territoryAreasPositions; 

				// Only the first entry is written without a leading ';', so the line neither
				// starts nor ends with a separator.
				if(firstIterSection)
				{
					firstIterSection = false; 
					sw.Write(territoryInfo.Key + territoryAreasPositions);
				}
				else
				{
					sw.Write(PARAMETERS_SEPERATOR + territoryInfo.Key + territoryAreasPositions);
				}
			}
		}
		else 
		{
			sw.Write (string.Empty);
		}
		sw.WriteLine ();
		sw.Flush ();
		sw.Close ();
		ALNOMEX.Log.Trace("GameStateEditTerritory:Save() complete");
	}

	public override void OnTouchBegan(Vector2 touchPos)
	{
		base.OnTouchBegan(touchPos);
		wasActivePopupWindow = DebugWindow.activeWindow;
		wasMultiPlacement = false;
	}

	public override void OnTouchMoved(Vector2 touchPos)
	{
		base.OnTouchMoved(touchPos);
		wasActivePopupWindow = DebugWindow.activeWindow;
		if (wasActivePopupWindow) return;

		// While dragging, Space paints territory under the pointer, Left Command erases it, and
		// any other drag pans the camera.
		if (Input.GetKey(KeyCode.Space))
		{
			PlaceTerritory ();
			wasMultiPlacement = true;
		}
		else if (Input.GetKey(KeyCode.LeftCommand))
		{
			RemoveTerritory ();
			wasMultiPlacement = true;
		}
		else
		{
			sceneControl.MoveCamera ();
		}
	}

	public override void OnTouchEnded(Vector2 touchPos)
	{	
		base.OnTouchEnded(touchPos);
		// A plain tap toggles the cell: an empty ground spot gets a territory tile, and an
		// existing tile is removed.
		if (wasActivePopupWindow || wasMultiPlacement) return;

		Vector2 PositionXY = AqGameMap.WorldToGameMap(sceneControl.touchPosUV); 
		ALNOMEX.Log.Trace("PositionXY " + PositionXY.x + " ," + PositionXY.y);

		ITileSprite touchedTile = layerGround.TouchedTile (); 

		if (touchedTile == null) 
		{	
			PlaceTerritory ();
		}
		else
		{
			RemoveTerritory ();
		}
	}

	private void PlaceTerritory()
	{
		var touchedTile = layerGround.TouchedTile();
		
		if (touchedTile == null)
		{
			var tilePos = AqGameMap.WorldToGameMap (sceneControl.touchPosUV);

			// Placement needs a free cell in the data core and no match in denyTilePositions; the
			// territory number comes from DebugWindow.territoryNum.
			if (dataCore.EmptyCell ((int)tilePos.x, (int)tilePos.y) && AllowPlacement (tilePos)) 
			{
				int numTerritory = DebugWindow.territoryNum;

				TileTerritory tile = TileTerritory.Factory.Create ("Road", tilePos, numTerritory);
				layerGround.AddTile (tile);
				dataCore.AddTile (tile,false);

				AddTerritoryTileToDict (tile.numTerritory, tile.Position);
			}
		}
	}

	private void RemoveTerritory()
	{
		TileTerritory touchedTile = (TileTerritory)layerGround.TouchedTile ();
		
		if (touchedTile != null)
		{
			RemoveTerritoryTileFromDict (touchedTile.numTerritory, touchedTile.Position);
			touchedTile.Destroy ();
		}
	}

	private bool AllowPlacement(Vector2 tilePosition)
	{
		foreach (var pos in denyTilePositions)
		{
			// Compares truncated integer coordinates, so positions within the same cell match.
			if ((int)pos.x == (int)tilePosition.x && (int)pos.y == (int)tilePosition.y) {
				ALNOMEX.Log.Trace ("Deny placement!");
				return false;
			}
		}
		
		return true;
	}


	private void AddTerritoryTileToDict(int numTerritory, Vector2 tilePosition)
	{
		if (dictTerritories.ContainsKey (numTerritory)) {
			dictTerritories [numTerritory].areas.Add (tilePosition);
		} 
		else 
		{
			Territory newTerritory = new Territory ();
			newTerritory.areas.Add (tilePosition);
			dictTerritories [numTerritory] = newTerritory;
		}
	}


	private void RemoveTerritoryTileFromDict(int numTerritory, Vector2 tilePosition)
	{
		// The number must already be a key, because the dictionary indexer throws
		// KeyNotFoundException otherwise.
		dictTerritories [numTerritory].areas.Remove (tilePosition);
		// A territory whose last cell is removed is dropped, so Save never writes an entry without
		// coordinates.
		if (dictTerritories [numTerritory].areas.Count < 1)
		{
			dictTerritories.Remove (numTerritory);
		}
	}
}
