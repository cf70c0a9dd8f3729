/*
 * A debug-only immediate-mode GUI overlay that draws up to four windows and a tips panel according
 * to flags. The flags are set by buttons inside the windows and by SceneControl.territoryEditMode.
 * Start turns the screen size into scale factors against a 480x320 landscape layout, and every
 * rectangle is multiplied by them. The window callbacks run inside OnGUI, so any button press acts
 * at once, in the same GUI event. Other code can read the static activeWindow flag and the
 * territory numbers chosen in the territory editor windows.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class DebugWindow : MonoBehaviour
{
	public static bool activeWindow = false;
	[HideInInspector]
	public bool doWindow0 = false;

	private float ScreenWidth;
	private float ScreenHeight;
	private float SX;
	private float SY;

	public static int territoryNum;
	public static int selectedTerritoryNum;

	private string territoryNumTextField = "0";
	private bool visibleWndConfigTerritories = false;

	private bool visibleWndGameSaves = false;

	private int selectedDeleteRow = -1;
	private int selectedTerritoryRow = -1;
	private int selectedLoadRow = -1;
	private Vector2 scrollViewVector = Vector2.zero;

	private void Awake ()
	{
		// In non-debug builds the component stays disabled, so Unity never calls OnGUI and nothing
		// is drawn.
		enabled = Debug.isDebugBuild;
	}

	void Start()
	{
		// Taking the longer side as width keeps a landscape layout in either orientation; a
		// 1080x1920 screen gives ScreenWidth 1920, ScreenHeight 1080, SX 4 and SY 3.375.
		ScreenWidth = Mathf.Max(Screen.width, Screen.height);
		ScreenHeight = Mathf.Min(Screen.width, Screen.height);
		SX = ScreenWidth / 480.0f;
		SY = ScreenHeight / 320.0f;
	}
	
	void Update()
	{

	}
		
	void OnGUI()
	{
		if (doWindow0)
		{
			GUI.Window(0, new Rect(10f * SX, 10f * SY, 150f * SX, 300f * SY), windowDraw, SceneManager.GetActiveScene().name);
		}

		if (SceneControl.territoryEditMode)
		{
			float w, h;

			w = 75f * SX;
			h = 110f * SY;
			// The window sits against the right edge (x = ScreenWidth - w) and is centred
			// vertically.
			GUI.Window(0, new Rect(ScreenWidth - w, (ScreenHeight - h) / 2.0f, w, h), WindowTerritoryEditor, "Territory Params");

			if (visibleWndConfigTerritories)
			{
				w = 300f * SX;
				h = 200f * SY;
				GUI.Window(0, new Rect(ScreenWidth / 2.0f - w / 2.0f, (ScreenHeight - h) / 2.0f, w, h), WindowTerritoryConfigEditor, "Territories Config");
			}
			else
			{
				// The tips strip is drawn only while the config window is closed, centred along
				// the bottom 30*SY of the screen.
				GUIStyle guiStyle = new GUIStyle();
				guiStyle.alignment = TextAnchor.MiddleCenter;
				guiStyle.normal.textColor = Color.white;

				GUILayout.BeginArea(new Rect((ScreenWidth - 300f * SX) / 2.0f, ScreenHeight - 30f * SY, 300f * SX, 30f * SY));
				GUILayout.Label("TIPS :", guiStyle);
				GUILayout.Label("Press & Hold \"Space\" key for multiple tile placement", guiStyle);
				GUILayout.Label("Press & Hold \"command\" key for multiple tile remove", guiStyle);
				GUILayout.Label("On finish placement turn off Play button", guiStyle);
				GUILayout.EndArea();
			}
		}

		if (visibleWndGameSaves)
		{
			float w = 300f * SX;
			float h = 200f * SY;
			GUI.Window(0, new Rect((ScreenWidth - w) / 2.0f, (ScreenHeight - h) / 2.0f, w, h), WindowGameSaves, "GameSaves");
		}
	}

	void windowDraw(int windowID)
	{
		// Button rectangles here are relative to the window's own origin, not the screen.
		if (GUI.Button(new Rect(10f * SX, 60f * SY, 50f * SX, 15f * SY), "fps"))
		{
			MacroClass.Stat("fps");
		}

		if (GUI.Button(new Rect(65f * SX, 15f * SY, 50f * SX, 15f * SY), "Clear save"))
		{
			SavesDebugMenu.ClearState();
		}

		if (GUI.Button(new Rect(65f * SX, 30f * SY, 50f * SX, 15f * SY), "Game Saves")) {
			visibleWndGameSaves = true;
			// WindowGameSaves acts on any row index above -1, so both selections are cleared
			// before the window opens.
			selectedDeleteRow = -1;
			selectedLoadRow = -1;
		}

		if (GUI.Button(new Rect(65f * SX, 45f * SY, 50f * SX, 15f * SY), "Throw exception"))
		{
			// The exception is thrown from inside the GUI callback, and its message carries the
			// platform and the build type.
			throw new System.Exception(string.Format("TestException. platform:{0}; build:{1}", Application.platform.ToString(), Debug.isDebugBuild ? "debug" : "release"));
		}

		if (GUI.Button(new Rect(10f * SX, 75f * SY, 50f * SX, 15f * SY), "Social post"))
		{
			Core.SocialManager.StartActivity(
				(uint)SocialManager.Activity.INVITE,
				new System.Collections.Generic.Dictionary<string, string> () {{ "level", "1" }});
		}

		if (GUI.Button(new Rect(10f * SX, 120f * SY, 50f * SX, 30f * SY), "RateUs"))
		{
		}

		GUIStyle guiStyle = new GUIStyle();
		guiStyle.alignment = TextAnchor.MiddleCenter;

		GUI.Label(new Rect(10f * SX, 280f * SY, 130f * SX, 10f * SY), "Content ver:" + GameInfo.AppContentVersion, guiStyle);

		if (Render.Instance != null)
		{
			// One label per layer, stacked 10 units apart from y = 140, with the index cast to
			// DataCore.Layer so the enum name is shown.
			TileLayer[] layers = Render.GetLayers();

			for (int i = 0; i < layers.Length; i++)
			{
				GUI.Label(new Rect(10f * SX, (140 + i * 10) * SY, 130f * SX, 10f * SY), "Layer " + (DataCore.Layer)i + " tiles : " + layers[i].TilesCount);
			}
		}
		GUILayout.BeginArea(new Rect(10f * SX, 190f * SY, 130f * SX, 90f * SY));
		// FindObjectsOfTypeAll also counts inactive objects and loaded assets, and it runs on
		// every OnGUI event while this window is open.
		GUILayout.Label ("Meshes " + Resources.FindObjectsOfTypeAll (typeof(Mesh)).Length);
		GUILayout.Label ("Materials " + Resources.FindObjectsOfTypeAll (typeof(Material)).Length);
		GUILayout.Label ("GameObjects " + Resources.FindObjectsOfTypeAll (typeof(GameObject)).Length);
		GUILayout.Label ("Components " + Resources.FindObjectsOfTypeAll (typeof(Component)).Length);
		// One extra stat is shown, chosen by which component the active window has:
		// GUIWndBuildInfo takes precedence over GUIWndProcessing.
		if (WindowsController.Instance.activeWindow != null && DataCore.Instance != null)
		{
			GUIWndBuildInfo wndBuildInfo = WindowsController.Instance.activeWindow.GetComponent<GUIWndBuildInfo> ();
			if (wndBuildInfo != null)
				GUILayout.Label ("CollectionDropPercent " + DataCore.Instance.CollectionDropPercent ());
			else
			{
				GUIWndProcessing wndProcessing = WindowsController.Instance.activeWindow.GetComponent<GUIWndProcessing> ();
				if (wndProcessing != null)
					GUILayout.Label ("BuildingLife " + wndProcessing.Tile.BuildingLife);
			}
		}
		GUILayout.EndArea();
	}

	void WindowGameSaves(int windowID) {
		// The save list is read again on every GUI event, so files deleted or saved show up at
		// once.
		string[] saveFiles = SavesDebugMenu.GetSaveFiles (null, null);
		List<string> saves = new List<string> (saveFiles);
		string[] deleteMarks = new string[saveFiles.Length];
		int cnt = saves.Count;
		for (int i = 0; i < cnt; ++i)
			deleteMarks [i] = "X";
		// Only the names are sorted; deleteMarks holds the same mark in every row, so delete row i matches
		// name row i.
		saves.Sort ();

		GUIStyle guiStyle = new GUIStyle();
		guiStyle.alignment = TextAnchor.MiddleCenter;
		guiStyle.normal.textColor = Color.white;

		GUILayout.BeginArea(new Rect(0f * SX, 15f * SY, 295f * SX, 80f * SY));
		GUILayout.Label("Load :", guiStyle);
		// The content height allows one spare 14-unit row below the cnt rows.
		scrollViewVector = GUI.BeginScrollView(new Rect(50f * SX, 10f * SY, 200f * SX, 60f * SY), scrollViewVector, new Rect(0f, 0f, 190f * SX, (cnt + 1) * 14 * SY));

		float margin = 135f * SX;
		// Both grids use one column and the same height, so each row is the same 14*SY tall in
		// both; name row i lines up with its X mark.
		selectedLoadRow = GUI.SelectionGrid(new Rect(0f * SX, 0f * SY, margin, cnt * 14 * SY), selectedLoadRow, saves.ToArray(), 1);
		selectedDeleteRow = GUI.SelectionGrid(new Rect(margin, 0f * SY, 50f * SX, cnt * 14 * SY), selectedDeleteRow, deleteMarks, 1);

		if (selectedDeleteRow > -1) {
			// The selection is reset right after the delete; otherwise the still-selected row
			// would delete a file again on the next event.
			System.IO.File.Delete (System.IO.Path.Combine(Application.persistentDataPath, saves[selectedDeleteRow]));
			selectedDeleteRow = -1;
		}
		if (selectedLoadRow > -1) {
      // The load context is set before the level reloads, and the row is cleared first so the
      // reload is not triggered twice.
      SceneControl.SetLoadOnceContext(StateLoadContext.GetExternalSave(saves[selectedLoadRow]));
			selectedLoadRow = -1;
			LoadLevelTracker.instance.ReloadCurrentLevel();
		}
		GUI.EndScrollView();
		GUILayout.EndArea();

		GUILayout.BeginArea(new Rect(100f * SX, 100f * SY, 100f * SX, 60f * SY));
		GUILayout.Label("Save :", guiStyle);


		if (GUILayout.Button("Save")) {
			// The file name is derived from the current level in DataCore.
			string fname = SavesDebugMenu.GetFileNameForCustomSave (DataCore.Instance.level);
      SceneControl.Instance.SaveState(StateWriteContext.MakeContextForCustomSave(fname));
		}
		GUILayout.EndArea();

		if (GUI.Button(new Rect(100f * SX, 165f * SY, 100f * SX, 30f * SY), "Close")) {
			visibleWndGameSaves = false;
		}
	}

	void WindowTerritoryEditor(int windowID)
	{
		// The static flag is true from a left-button press handled in this window until the
		// matching release.
		if (Event.current.button == 0 && Event.current.type == EventType.MouseDown)
		{
			activeWindow = true;
		}
		else if (Event.current.button == 0 && Event.current.type == EventType.MouseUp)
		{
			activeWindow = false;
		}

		GUIStyle guiStyle = new GUIStyle();
		guiStyle.alignment = TextAnchor.MiddleCenter;
		guiStyle.normal.textColor = Color.white;

		GUILayout.BeginArea(new Rect(0f * SX, 15f * SY, 75f * SX, 45f * SY));
		GUILayout.Label("Territory #", guiStyle);
		// The field accepts at most 3 characters; when TryParse fails, for example on "" or "ab",
		// territoryNum becomes 0.
		territoryNumTextField = GUILayout.TextField(territoryNumTextField, 3);
		int.TryParse(territoryNumTextField, out territoryNum);
		GUILayout.EndArea();

		if (GUI.Button(new Rect(5f * SX, 45f * SY, 65f * SX, 25f * SY), "CONFIG"))
		{
			// Opening the config window selects its first row.
			selectedTerritoryRow = 0;
			visibleWndConfigTerritories = true;
		}

		if (GUI.Button(new Rect(5f * SX, 75f * SY, 65f * SX, 25f * SY), "SAVE"))
		{
			((GameStateEditTerritory)GameState.active).Save();
		}
	}

	void WindowTerritoryConfigEditor(int windowID)
	{
		// The flag is set on every draw while this window is open, and only the Close button
		// clears it.
		activeWindow = true;

		scrollViewVector = GUI.BeginScrollView(new Rect(5f * SX, 15f * SY, 150f * SX, 140f * SY), scrollViewVector, new Rect(0f, 0f, 90f * SX, 1000f * SY));

		GameStateEditTerritory gamestate = (GameStateEditTerritory)GameState.active;
		string[] territoryList = new string[gamestate.dictTerritories.Keys.Count];
		int col = 0;

		// Only keys from -1 to 199 are listed, in ascending order, so row order follows territory
		// number.
		for (int i = -1; i < 200; ++i)
		{
			if (gamestate.dictTerritories.ContainsKey(i)) 
			{
				territoryList[col++] = "[" + i + "] : Lvl " + gamestate.dictTerritories[i].level + " | Coins " + gamestate.dictTerritories[i].costCoins + " | Rubies " + gamestate.dictTerritories[i].costRubies;
			}
		}

		selectedTerritoryRow = GUI.SelectionGrid(new Rect(0f * SX, 0f * SY, 135f * SX, territoryList.Length * 14 * SY), selectedTerritoryRow, territoryList, 1);

		GUI.EndScrollView();

		string ss = territoryList[selectedTerritoryRow];
		// The number is read back from the row label: for "[12] : Lvl 3 | ..." IndexOf("]") is 3
		// and Substring(1, 2) gives "12"; "[-1]" gives -1 the same way.
		selectedTerritoryNum = int.Parse(ss.Substring(1, ss.IndexOf("]") - 1));

		// The edit fields sit to the right of the 150*SX-wide list.
		GUILayout.BeginArea(new Rect(20f + 150f * SX, 15f * SY, 80f * SX, 100f * SY));

		GUILayout.Label("Level");
		ss = gamestate.dictTerritories[selectedTerritoryNum].level + "";
		ss = GUILayout.TextField(ss, 3);
		// TryParse writes straight into the dictionary entry's field, so an edit applies on the
		// same event; any text that does not parse, including an empty field, stores 0.
		int.TryParse(ss, out gamestate.dictTerritories[selectedTerritoryNum].level);

		GUILayout.Label("Cost Coins");
		ss = gamestate.dictTerritories[selectedTerritoryNum].costCoins + "";
		ss = GUILayout.TextField(ss, 7);
		int.TryParse(ss, out gamestate.dictTerritories[selectedTerritoryNum].costCoins);

		GUILayout.Label("Cost Rubies");
		ss = gamestate.dictTerritories[selectedTerritoryNum].costRubies + "";
		ss = GUILayout.TextField(ss, 7);
		int.TryParse(ss, out gamestate.dictTerritories[selectedTerritoryNum].costRubies);

		GUILayout.Label("Cost Unlock Rubies");
		ss = gamestate.dictTerritories[selectedTerritoryNum].costRubies + "";
		ss = GUILayout.TextField(ss, 7);
		int.TryParse(ss, out gamestate.dictTerritories[selectedTerritoryNum].costRubies);

		GUILayout.EndArea();

		if (GUI.Button(new Rect(122.5f * SX, 170f * SY, 65f * SX, 25f * SY), "Close"))
		{
			visibleWndConfigTerritories = false;
			activeWindow = false;
		}
	}
}
