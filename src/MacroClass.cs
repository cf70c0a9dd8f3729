/*
 * A static collection of debug commands, each exposed through a DebugMenu attribute (with a menu
 * path) or a Macro attribute (with an optional argument hint). The commands open GUI windows,
 * persist graphics overrides in PlayerPrefs, set backend debug flags, toggle scene objects, edit
 * the tile world, dump quest and data state, and control miniquests. Menu handlers shaped as
 * string in, string[] out share one pattern: a non-empty value applies a setting, and the returned
 * array lists the choices the menu offers. Static state links some calls: mPlaneGo, _delays,
 * profileObjectsCache (Start must come before Stop) and the flag that drives the people-generation
 * coroutine. Lookup dictionaries map lowercased command words to actions or component types.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;

using ALNOMEX;

internal static class MacroClass
{
	/// <summary>
	/// make android exception on screen on/off
	/// </summary>
	[DebugMenu("Tools")]
	public static void MakeExceptionOnScreenOnOff()
	{
		// The Java object is built with no constructor arguments only to reach its class;
		// CallStatic then invokes the named static Java method with no arguments.
		AndroidJavaObject androidJavaObject = new AndroidJavaObject("com.ixvevik.aquapolisgame.AquapolisApplication", new object[0]);
		androidJavaObject.CallStatic("IssueScreenOnOffException", new object[0]);
	}

	/// <summary>
	/// Macro for make crash
	/// </summary>
	[DebugMenu("Tools")]
	public static void ForceCrashException()
	{
		// Same pattern as above, but it invokes the static Java method named ForceCrashException
		// on the same class.
		AndroidJavaObject androidJavaObject = new AndroidJavaObject("com.ixvevik.aquapolisgame.AquapolisApplication", new object[0]);
		androidJavaObject.CallStatic("ForceCrashException", new object[0]);
	}

	[DebugMenu("GUI/Banks")] private static void ShowBankA()
	{ WindowsController.EnqueueWindow(Prefabs.WndBank); }

	[DebugMenu("GUI/Banks")] private static void ShowBankB()
	{ WindowsController.EnqueueWindow(Prefabs.WndBank); }

	[DebugMenu("GUI/MiniEvent", null, true)] private static void ShowStore()
	{ GUIWndPackStore.Show(); }
	/// <summary>
	/// The receive window opens only when the mini event reports at least one not-consumed item; at
	/// zero the command does nothing.
	/// </summary>
	[DebugMenu("GUI/MiniEvent")] private static void ReceiveNotConsumed()
	{ if (DataCore.Instance.miniEvent.notConsumedCount > 0) {GUIWndPackReceive.Show(); }}
	[DebugMenu("GUI/MiniEvent")] private static void ClearNotConsumed()
	{ DataCore.Instance.miniEvent.Debug_ClearNotConsumed(); }
	[DebugMenu("GUI/MiniEvent")] 
	private static string[] StealPack(string packName)
	{ 
		// With a pack name, this shows that pack's items in the receive window, and it returns
		// every pack name so the menu can list them as choices.
		MiniEvent me = DataCore.Instance.miniEvent;
		if (me.data == null)
		{
			// No event data is loaded, so there are no packs to offer and the menu gets an empty
			// choice list.
			return new string[0];
		}

		MiniEventData.Pack data;
		// An unknown or empty name shows no window, but the key list is still returned below.
		if (me.data.packs.TryGetValue(packName, out data))
		{
			GUIWndPackReceive.ProvideAndShow(data.items);
		}

		return me.data.packs.Keys.ToArray();
	}


	[DebugMenu("GUI/GUIDontShowPopup", "CanLostProgress", true)]
	public static void GUIDontShowPopup_CanLostProgress()
	{
		GUIDontShowPopup.ShowCanLostProgress();
	}

	/// <summary>
	/// Choices for the override menu below; "OFF" is the entry that clears the stored value.
	/// </summary>
	private static string[] tk2dSystemOverrideValues = new string[] { "OFF", "1x", "2x" };
	[DebugMenu("Tools/Graphics")] 
	private static string[] tk2dSystemOverride(string value) 
	{ 
		// An empty value only reads the choices back. "1x" or "2x" is stored as is, and any other
		// non-empty value such as "OFF" becomes null, which deletes the PlayerPrefs key through
		// the setter.
		if (!String.IsNullOrEmpty(value))
			tk2dSystemOverridePlatform = value == "1x" || value == "2x" ? value : null;
		return tk2dSystemOverrideValues;
	}

	/// <summary>
	/// Caches the scene object named "PlaneGo", which the ShadowPlane getter looks up lazily.
	/// </summary>
	private static GameObject mPlaneGo;

	[DebugMenu("Tools/Graphics")] private static bool ShadowPlane
	{
		get 
		{
			// The lookup runs again whenever the cache is null, including after the object is
			// destroyed, because Unity's null comparison treats destroyed objects as null.
			if (mPlaneGo == null)
			{
				mPlaneGo = GameObject.Find("PlaneGo");
			}
			// Returns false when no such object exists, so the menu shows the option as off.
			return mPlaneGo != null ? mPlaneGo.activeSelf : false; 
		}
		set
		{
			// The setter acts only on the cached object, so it has an effect only after the getter
			// has found the plane at least once.
			if(mPlaneGo != null)
			{
				mPlaneGo.SetActive(value);
			}
		}
	}

	#region Device type override

	private static string[] deviceTypeOverrideValues = new string[] { "OFF", "Phone", "Pad" };
	[DebugMenu("Tools/Graphics")] 
	private static string[] deviceTypeOverride(string value) 
	{ 
		// Maps "Phone" to true and "Pad" to false; "OFF" or any other non-empty value maps to
		// null, which removes the stored override.
		if (!String.IsNullOrEmpty(value))
			isDevicePhoneOverride = value == "Phone" ? (bool?)true : value == "Pad" ? (bool?)false : null;
		return deviceTypeOverrideValues;
	}

	/// <summary>
	/// Persisted under a PlayerPrefs key so the choice survives restarts; the getter returns null
	/// when the key is absent.
	/// </summary>
	public static string tk2dSystemOverridePlatform
	{
		get { return PlayerPrefs.GetString("tk2dSystemForcePlatform", null); }
		// A null or empty value deletes the key instead of storing an empty string, so "no
		// override" always means the key is absent.
		private set { if (!String.IsNullOrEmpty(value)) PlayerPrefs.SetString("tk2dSystemForcePlatform", value); else PlayerPrefs.DeleteKey("tk2dSystemForcePlatform"); }
	}

	public static bool? isDevicePhoneOverride
	{
		// Stored as the int 1 or 0. A missing key reads as null (no override), and any non-zero
		// stored value reads as true.
		get { return PlayerPrefs.HasKey("deviceTypeOverride") ? !(PlayerPrefs.GetInt("deviceTypeOverride") == 0) : (bool?)null; }
		private set { if (value != null) PlayerPrefs.SetInt("deviceTypeOverride", value.Value ? 1 : 0); else PlayerPrefs.DeleteKey("deviceTypeOverride"); }
	}

	#endregion

	[DebugMenu("Tools/Network", "AlwaysError")]
	private static bool NetworkAlwaysError
	{
		// Forwards directly to the backend provider's static debug flag, so the menu reflects and
		// changes that flag's current value.
		get { return ALNOMEX.BackendProviderUnityEngine.DebugAlwaysError; }
		set { ALNOMEX.BackendProviderUnityEngine.DebugAlwaysError = value; }
	}

	[DebugMenu("Tools/Network", "Delay")]
	private static string[] NetworkDelay(string value) 
	{ 
		// The value is parsed with int.Parse, so a non-numeric string throws a FormatException.
		// Choosing "5" sets DebugDelay to 5.
		if (!String.IsNullOrEmpty(value))
			ALNOMEX.BackendProviderUnityEngine.DebugDelay = int.Parse(value);
		if (_delays == null)
		{
			// Choices "0" through "30" are built once on first use and then reused from _delays.
			_delays = new string[31];
			for (int i = 0; i < _delays.Length; i++)
			{
				_delays[i] = i.ToString();
			}
		}
		return _delays;
	}

	private static string[] _delays;

	[DebugMenu("Tools/Network", null, true)]
	private static void RecreateUser()
	{
		WindowsController.Instance.CloseAllWindows();

		// Logs out of social providers (the null argument is passed as the exception), then marks
		// the user for recreation before the session restarts.
		Core.SocialManager.LogoutAllExceptProvider(null);
		UserNetworkSessionController.Debug_PendRecreateUser();
		// The loading screen is shown first; the callback passed to WaitForSessionStart hides it
		// once the new session begins.
		WindowsController.ShowLoading(true);
		BackEndRequest.WaitForSessionStart(() => WindowsController.ShowLoading(false));
	}

	/// <summary>
	/// Loads save-dump file for the level from the persistent data path
	/// </summary>
	[Macro]
	public static string Load(int level)
	{
		string result = "File not found";

		// For level 3 the pattern is "cs_l3_*.dat". Only the first match returned by
		// Directory.GetFiles is used, and that order comes from the file system.
		string filter = string.Format("cs_l{0}_*.dat", level);
		var files = System.IO.Directory.GetFiles(Application.persistentDataPath, filter);

		if (files.Length > 0)
		{
			result = string.Format("Loading {0}", files[0]);
			// Only the file name, without its directory, is passed to build the external-save
			// context.
			var stateLoadContext = StateLoadContext.GetExternalSave(System.IO.Path.GetFileName(files[0]));
			// The one-shot load context must be set before the reload so that the reloaded level
			// picks up this save.
			SceneControl.SetLoadOnceContext(stateLoadContext);

			LoadLevelTracker.instance.ReloadCurrentLevel();
		}

		return result;
	}

	/// <summary>
	/// Deactivate/Activates game objects with name
	/// </summary>
	[Macro(Description = "On|Off")]
	public static void GoSetActive(string name, string onOff)
	{
		// Both the pattern and each transform name are lowercased, so matching ignores case.
		name = name.ToLower().Trim();
		Wildcard wildcard = new Wildcard(name);

		string modeStr = onOff.Trim().ToLower();
		bool mode = false;
		// "on" and "off" pick the mode. Any other value leaves mode false, so matching objects are
		// deactivated, and it also forces the on-screen log visible.
		switch(modeStr)
		{
		case "on": 
			mode = true;
			break;
		case "off":
			mode = false;
			break;
		default:
			OnScreenLog.VisibleAnyway = true;
			break;
		}

		// Resources.FindObjectsOfTypeAll also returns inactive objects, which is what lets this
		// command switch disabled objects back on.
		var objs = Resources.FindObjectsOfTypeAll(typeof(Transform));

		foreach(Transform trans in objs)
		{
			if( trans != null && wildcard.Match(trans.name.ToLower()) )
			{
				trans.gameObject.SetActive(mode);
			}
		}
	}

	/// <summary>
	/// Fills all cells with empty roads
	/// </summary>
	[Macro]
	public static void FillRoads()
	{
		// Scans a fixed 99 by 99 grid (coordinates 0 to 98) and places a "Road" test tile in each
		// cell that DataCore reports as empty.
		TileLayer tileLayer = Render.Getlayer_Ground();

		for(int j = 0; j < 99; j++)
		{
			for(int i = 0; i < 99; i++)
			{
				Vector2 coord = new Vector2(i, j);

				if(DataCore.Instance.EmptyCell((int)coord.x, (int)coord.y))
				{
					ITileBuilding road = TileBuilding.Factory.CreateTest("Road", coord);
					// Each road is added both to the ground render layer and to DataCore, so the
					// visuals and the game data stay in step.
					tileLayer.AddTile(road);
					DataCore.Instance.AddTile(road, false);
				}
			}
		}
	}

	/// <summary>
	/// Opens all territories
	/// </summary>
	[Macro]
	public static void OpenAllTerritories()
	{
		var groundTileLayer = Render.Getlayer_Ground();
		// Tries territory indices 0 to 39. An exception from one index is caught and ignored, so
		// the remaining indices are still attempted.
		for (int i = 0; i < 40; i++)
		{
			try
			{
				groundTileLayer.buyLandConfirmed(i);
			}
			catch(Exception)
			{
				// ignored
			}
		}
	}

	[Macro(Description="Sets life for Building called [name]")]
	public static string Building_SetBuildingLife(string buildingName, float life)
	{
		string s = string.Empty;

		TileLayerBuildings layerBuildings = Render.Getlayer_Buildings();
		// Returns the first building whose Name equals the argument exactly, compared
		// case-sensitively.
		ITileBuilding buildingITile = layerBuildings.FindFirstTile<ITileBuilding>(
			(building) =>
			{
				return building.Name == buildingName;
			} );
		TileBuilding buildingTile = buildingITile as TileBuilding;

		// The result text tells three cases apart: no building found, a building that is not a
		// TileBuilding, or the life value applied.
		if(buildingITile == null)
		{
			s = string.Format("Building called '{0}' not found", buildingName);
		}
		else if(buildingTile == null)
		{
			s = string.Format("Building called '{0}' is not TileBuilding", buildingName);
		}
		else
		{
			buildingTile.Debug_SetBuildingLife(life);
			s = string.Format("Building:'{0}'; BuildingLife was set to {1}", buildingTile.Name, life);
		}

		return s;
	}

	[Macro(Description="On|Off")]
	public static void Log(string OnOff)
	{
		// Only "off" hides the log; "on" and any unrecognised value both make it visible.
		switch(OnOff.Trim().ToLower())
		{
		case "on": 
			OnScreenLog.VisibleAnyway = true;
			break;
		case "off":
			OnScreenLog.VisibleAnyway = false;
			break;
		default:
			OnScreenLog.VisibleAnyway = true;
			break;
		}
	}

	[Macro]
	public static void SysInfo()
	{
        var sb = new StringBuilder();
        sb.AppendFormat("SystemInfo.deviceModel={0}\n", SystemInfo.deviceModel);
        sb.AppendFormat("SystemInfo.deviceName={0}\n", SystemInfo.deviceName);
        // This line prints DeviceId.id rather than the SystemInfo property its label names.
        sb.AppendFormat("SystemInfo.deviceUniqueIdentifier={0}\n", DeviceId.id);
        sb.AppendFormat("SystemInfo.graphicsDeviceID={0}\n", SystemInfo.graphicsDeviceID);
        sb.AppendFormat("SystemInfo.graphicsDeviceName={0}\n", SystemInfo.graphicsDeviceName);
        sb.AppendFormat("SystemInfo.graphicsDeviceVendor={0}\n", SystemInfo.graphicsDeviceVendor);
        sb.AppendFormat("SystemInfo.graphicsDeviceVendorID={0}\n", SystemInfo.graphicsDeviceVendorID);
        sb.AppendFormat("SystemInfo.graphicsDeviceVersion={0}\n", SystemInfo.graphicsDeviceVersion);
        sb.AppendFormat("SystemInfo.graphicsMemorySize={0}\n", SystemInfo.graphicsMemorySize);
        sb.AppendFormat("SystemInfo.graphicsShaderLevel={0}\n", SystemInfo.graphicsShaderLevel);
        sb.AppendFormat("SystemInfo.maxTextureSize={0}\n", SystemInfo.maxTextureSize);
        sb.AppendFormat("SystemInfo.npotSupport={0}\n", SystemInfo.npotSupport);
        sb.AppendFormat("SystemInfo.operatingSystem={0}\n", SystemInfo.operatingSystem);
        sb.AppendFormat("SystemInfo.processorCount={0}\n", SystemInfo.processorCount);
        sb.AppendFormat("SystemInfo.processorType={0}\n", SystemInfo.processorType);
        sb.AppendFormat("SystemInfo.supportedRenderTargetCount={0}\n", SystemInfo.supportedRenderTargetCount);
        sb.AppendFormat("SystemInfo.supports3DTextures={0}\n", SystemInfo.supports3DTextures);
        sb.AppendFormat("SystemInfo.supportsAccelerometer={0}\n", SystemInfo.supportsAccelerometer);
        sb.AppendFormat("SystemInfo.supportsComputeShaders={0}\n", SystemInfo.supportsComputeShaders);
        sb.AppendFormat("SystemInfo.supportsGyroscope={0}\n", SystemInfo.supportsGyroscope);
        sb.AppendFormat("SystemInfo.supportsImageEffects={0}\n", SystemInfo.supportsImageEffects);
        sb.AppendFormat("SystemInfo.supportsInstancing={0}\n", SystemInfo.supportsInstancing);
        sb.AppendFormat("SystemInfo.supportsLocationService={0}\n", SystemInfo.supportsLocationService);
        sb.AppendFormat("SystemInfo.supportsRenderToCubemap={0}\n", SystemInfo.supportsRenderToCubemap);
        sb.AppendFormat("SystemInfo.supportsShadows={0}\n", SystemInfo.supportsShadows);
        sb.AppendFormat("SystemInfo.supportsSparseTextures={0}\n", SystemInfo.supportsSparseTextures);
        sb.AppendFormat("SystemInfo.systemMemorySize={0}\n", SystemInfo.systemMemorySize);
        // The report is one "name=value" line per property, all written as a single error-level
        // log entry.
        Debug.LogError(sb.ToString());
    }

	/// <summary>
	/// Prints AskFriendData
	/// </summary>

	[Macro]
	public static string AskFriendInfo()
	{
		return GameFriendsManager.CurrentAskFriendData.ToString();
	}

	/// <summary>
	/// Tries to remove already received AskFriendData
	/// </summary>
	[Macro]
	public static void AskFriendRemove()
	{
		GameFriendsManager.helpFix_Remove();
	}

	[Macro(Description="On | Off")]
	public static void Fx(string OnOff)
	{
		// Names of scene objects toggled together. Names not found in the scene are skipped.
		List<string> gosNames = new List<string>()
		{
			"FX", // Fx, caustic, light
			"Fishs",// Fish
			"Caustic_v2",
			"L_A",
			"Billboards",
		};

		foreach(string name in gosNames)
		{
			GameObject go = GameObject.Find(name);
			if(go != null)
			{
				// Only "on", after trimming and ignoring case, activates the objects; every other
				// value deactivates them.
				go.SetActive( OnOff.ToLower().Trim() == "on" );
			}
		}
	}

	[Macro(Description="On | Off")]
	public static void Sound(string OnOff)
	{
		AudioManager audioManager = PersistentGameObject.GetOrAddComponent<AudioManager>();
		// Sound and music are both driven by the same test, so any value other than "on" disables
		// both.
		audioManager.SoundEnabled = OnOff.ToLower().Trim() == "on";
		audioManager.MusicEnabled = OnOff.ToLower().Trim() == "on";
	}

	/// <summary>
	/// Shared between AutoTest_GeneratePeople and its coroutine. It prevents a second coroutine
	/// from starting, and clearing it ends the loop.
	/// </summary>
	private static bool bGeneratePeopleTestRunning = false;

	[Macro(Description="Start | Stop")]
	public static void AutoTest_GeneratePeople(string param)
	{
		// The parameter is lowercased but not trimmed, so " start" falls through to the final
		// branch, which only logs the running state.
		if(param.ToLower() == "start")
		{
			if(!bGeneratePeopleTestRunning)
			{
				bGeneratePeopleTestRunning = true;
				CoroutineHelper.StartCoroutineWrapper( GeneratePeopleTestRoutine() );
				ALNOMEX.Log.Error("AutoTest_GeneratePeople: Started");
			}
			else
			{
				ALNOMEX.Log.Error("AutoTest_GeneratePeople running");
			}
		}
		else if(param.ToLower() == "stop")
		{
			if(bGeneratePeopleTestRunning)
			{
				bGeneratePeopleTestRunning = false;
			}
			else
			{
				ALNOMEX.Log.Error("AutoTest_GeneratePeople not running");
			}
		}
		else
		{
			ALNOMEX.Log.Error("AutoTest_GeneratePeople: running=" + bGeneratePeopleTestRunning);
		}
	}

	/// <summary>
	/// Cycles through three steps, one per end of frame: 0 generates people, 1 clears garbage and
	/// flowers, 2 refreshes miniquests, then back to 0. A full cycle therefore spans three frames.
	/// </summary>
	static IEnumerator GeneratePeopleTestRoutine()
	{
		int cur = 0;

		while(bGeneratePeopleTestRunning)
		{
			// The flag is checked only at the top of the loop, so a Stop issued during this wait
			// still lets one more step run before the loop exits.
			yield return new WaitForEndOfFrame();
			
			if(cur == 0)
			{
				cur = 1;

				Render.Getlayer_Humans().GeneratePeople(true);
			}
			else if(cur == 1)
			{
				cur = 2;

				ClearGarbage();
				ClearFlowers();

			}
			else if(cur == 2)
			{
				cur = 0;

				Render.Getlayer_Humans().RefreshMiniQuests();
			}
		}

		ALNOMEX.Log.Error("AutoTest_GeneratePeople: Stopped");
	}

	[Macro(Description="Full | Refresh")]
	public static void GeneratePeople(string param)
	{
		// Any value other than "full" or "refresh" is ignored without a message.
		if(param.ToLower() == "full")
		{
			Render.Getlayer_Humans().GeneratePeople(true);
		}
		else if(param.ToLower() == "refresh")
		{
			Render.Getlayer_Humans().RefreshMiniQuests();
		}
	}

	[Macro]
	public static void AutoTest_EditBuildings()
	{
		// The coroutine runs on the SceneControl instance, so it is tied to that component's
		// lifetime.
		SceneControl.Instance.StartCoroutine( SceneControl.Instance.AutoTest_EditBuildingsProc() );
	}

	[Macro]
	public static void ClearPrefs()
	{
		// Erases every PlayerPrefs key, including the graphics and device overrides and
		// DbgSkipDialogs; Save then writes the change to storage.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	[Macro]
	public static string StringTemplate(string template, string param1, string param2)
	{
		// The two parameters are wrapped in a QuickObject and passed as the template's data when
		// rendering.
		return new StringTemplate(template).ToString(new ALNOMEX.StringTemplate.QuickObject<string, string>(param1, param2));
	}

	/// <summary>
	/// Holds the object names captured at Start until Stop; null means no profile is running.
	/// </summary>
	private static string[] profileObjectsCache = null;
	[Macro(Description="Start | Stop")]
	public static void ProfileObjects(string StartStop = "Start")
	{
		string mode = StartStop.ToLower();
		if(mode == "start")
		{
			if(profileObjectsCache != null)
			{
				ALNOMEX.Log.Error("Execute ProfileObjects Stop first");
				return;
			}

			// FindObjectsOfType returns only active loaded objects, so inactive ones are left out
			// of both snapshots.
			var objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
			profileObjectsCache = new string[ objs.Length ];
			for(int i = 0; i < objs.Length; ++i)
			{
				profileObjectsCache[i] = objs[i].name;
			}
			
			ALNOMEX.Log.Trace("ProfileObjects Started");
		}
		else if(mode == "stop")
		{
			if(profileObjectsCache == null)
			{
				ALNOMEX.Log.Error("Execute ProfileObjects Start first");
				return;
			}

			var objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
			string[] objNames = new string[ objs.Length ];
			for(int i = 0; i < objs.Length; ++i)
			{
				objNames[i] = objs[i].name;
			}
			objs = null;

			StringBuilder res = new StringBuilder();
			res.AppendFormat("Objects at start: {0}\n", profileObjectsCache.Length);
			res.AppendFormat("Objects at stop : {0}\n", objNames.Length);
			res.AppendLine(" -- Removed -- ");
			// Objects are compared by name alone. If two objects share a name and only one remains
			// at Stop, nothing is reported as removed.
			for(int i = 0; i < profileObjectsCache.Length; ++i)
			{
				if( Array.IndexOf(objNames, profileObjectsCache[i]) == -1 )
				{
					res.AppendLine( profileObjectsCache[i] );
				}
			}
			res.AppendLine(" -- Added -- ");
			for(int i = 0; i < objNames.Length; ++i)
			{
				if( Array.IndexOf(profileObjectsCache, objNames[i]) == -1 )
				{
					res.AppendLine( objNames[i] );
				}
			}

			// The cache is cleared so that a new Start is allowed.
			profileObjectsCache = null;

			var path = @"c:\ProfileObjects.txt";
			System.IO.File.WriteAllText(path, res.ToString());
			ALNOMEX.Log.Error("ProfileObjects Stopped. Log at: " + path);
		}
	}

	[Macro(Description="what:= BuildingId | QuestState | LocFile | Territories; dest:= Console | File")]
	public static string Dump(string what, string dest)
	{
		// Both arguments are trimmed and lowercased, so "BuildingId" and " buildingid " select the
		// same dump.
		what = what.ToLower().Trim();
		dest = dest.ToLower().Trim();

		string msg = string.Empty;

		StringBuilder sb = null;
		switch(what)
		{
			case "buildingid":
				sb = new StringBuilder("---------\n");
				foreach( var pair in DataCore.Instance.buildData)
				{
					// The key is right-aligned to 30 characters, and the id and build type to 10
					// each.
					sb.AppendFormat("{0, 30} {1, 10} {2, 10}\n", pair.Key, pair.Value.Id, pair.Value.BuildType);
				}
				sb.AppendLine("---------");
				break;
			case "queststate":
			// Both spellings select the quest-state dump.
			case "questsstate":
				sb = CollectDumpQuestsState();
				break;
			case "locfile":
				sb = new StringBuilder("---------\n");
				foreach(var loc in Localize.AllEntries)
				{
					sb.AppendLine(loc);
				}
				sb.AppendLine("---------");
				break;
			case "territories":
				int totalTilesCount = 0;
				sb = new StringBuilder("---------\n");
				sb.AppendFormat("Territories count = {0}\n", DataCore.Instance.territories.Count);
				foreach(var tNumToData in DataCore.Instance.territories)
				{
					// Sums the land counts of every territory to give the total printed after the
					// list.
					totalTilesCount += tNumToData.Value.lands.Count;
					sb.AppendFormat("  territory: id:{0}; tiles count: {1}\n",  tNumToData.Key, tNumToData.Value.lands.Count);
				}
				sb.AppendFormat("\ntotal lands count: {0}\n", totalTilesCount);
				sb.AppendLine("---------");
				break;
			default:
				// An unknown "what" still produces text, "invalid param", which is sent to the
				// chosen destination like any other dump.
				sb = new StringBuilder("invalid param");
				break;
		}

		switch(dest)
		{
			case "console":
				Debug.LogError(sb.ToString());
				msg = "out done to console.";
				break;
			case "file":
				msg = "out done to file: " + SaveDumpSb(sb);
				break;
			default:
				// An unknown destination falls back to the console and says so in the returned
				// message.
				msg = "unrecognized dest. out done to console.";
				Debug.LogError(sb.ToString());
				break;
		}
		return msg;
	}

	private static string SaveDumpSb(StringBuilder sb)
	{
		// Overwrites the same fixed file on every call and returns its path for the caller's
		// message.
		System.IO.File.WriteAllText(@"c:\AqDump.txt", sb.ToString());
		return @"c:\AqDump.txt";
	}

	/// <summary>
	/// Sorts every quest definition into report groups. Quests neither completed nor active are
	/// pending, and pending ones whose CanRun fails are also listed as "cannot run". Completed or
	/// active quests whose CanRun still succeeds go under "Passed can run"; for example, an active
	/// quest whose CanRun returns true lands in that last list.
	/// </summary>
	private static StringBuilder CollectDumpQuestsState()
	{
		var completeQuestsCopy = new List<string>();
		var questsCopy = new List<string>();
		var pendingCompare = new List<string>();
		var pendingNotCanRun = new List<string>();
		var pendingAndPass = new List<string>();

		var dc = DataCore.Instance;
		var questManager = dc.questManager;
		// Quest names are copied into plain lists first, and all the Contains checks below run
		// against those copies.
		foreach(var qName in questManager.completeQuests)
		{
			completeQuestsCopy.Add(qName);
		}
		foreach(var q in questManager.quests)
		{
			questsCopy.Add(q.name);
		}

		foreach(var qNameData in dc.questManager.questDatas)
		{
			string questName = qNameData.Key;
			bool bInComplete = completeQuestsCopy.Contains(questName);
			bool bInQuests = questsCopy.Contains(questName);

			if(!bInComplete && !bInQuests)
			{
				pendingCompare.Add(questName);

				if(!qNameData.Value.CanRun(questManager))
				{
					pendingNotCanRun.Add(questName);
				}
			}
			else if(qNameData.Value.CanRun(questManager))
			{
				pendingAndPass.Add(questName);
			}
		}

		var sb = new StringBuilder();
		sb.AppendLine("-- Completed --");
		foreach(var q in completeQuestsCopy)
		{
			sb.AppendLine(q);
		}

		sb.AppendLine(string.Empty);
		sb.AppendLine("-- Active --");
		foreach(var q in questsCopy)
		{
			sb.AppendLine(q);
		}

		sb.AppendLine(string.Empty);
		sb.AppendLine("-- Pending (all - active - completed) --");
		foreach(var q in pendingCompare)
		{
			sb.AppendLine(q);
		}

		sb.AppendLine(string.Empty);
		sb.AppendLine("-- Pending cannot run --");
		foreach(var q in pendingNotCanRun)
		{
			sb.AppendLine(q);
		}

		sb.AppendLine(string.Empty);
		sb.AppendLine("-- Passed can run --");
		foreach(var q in pendingAndPass)
		{
			sb.AppendLine(q);
		}
		sb.AppendLine("-- EOF --");
		return sb;
	}

	[Macro(Description="Mini | Def | DefNew")]
	public static void DumpQuests(string mode = "")
	{
		StringBuilder sb = new StringBuilder();

		string m = mode.ToLower().Trim();
		if(m == "mini")
		{

			// "mini" lists miniquests from the reversed quest list as name-localizedName pairs,
			// wrapped in rich-text colour tags.
			foreach (IQuest q in ListUtils.GetReversed(DataCore.questCore.quests).Where(q => q.isMiniQuest))
			{
				sb.AppendFormat("<color=yellow>{0}-{1}</color>", q.name , q.localizedName);
				sb.AppendFormat("{0}   ", Environment.NewLine);
			}
		}
		else if(m == "def" || m == string.Empty)
		{
			// "def", or an empty mode, lists non-mini quests, each followed by its tasks with
			// their progress.
			foreach (IQuest q in ListUtils.GetReversed(DataCore.questCore.quests).Where(q => !q.isMiniQuest))
			{
				sb.AppendFormat("<color=yellow>{0}-{1}</color>", q.name , q.localizedName);
				sb.AppendFormat("{0}   ", Environment.NewLine);
				foreach (IQuestTask task in q.tasks)
				{
					sb.AppendFormat("<color=grey>task:</color>{0}<color=grey>; progress:</color>{1};  \n", task.name, task.progress);
				}
			}
		}
		else if(m == "defnew")
		{
			// "defnew" reads the current QuestData list from DataCore instead of the live quest
			// objects.
			List<QuestData> curQuestDatas = DataCore.Instance.GetCurrentQuests();
			foreach(QuestData qd in curQuestDatas)
			{
				sb.AppendFormat("<color=yellow>{0}-{1}</color>", qd.name , qd.localizedName);
				sb.AppendFormat("{0}   ", Environment.NewLine);

				ALNOMEX.Log.Error(sb.ToString());
			}
		}
		else
		{
			ALNOMEX.Log.Error("Invalid param.");
			return;
		}

		ALNOMEX.Log.Error(sb.ToString());
	}

	#region cmd stat

	/// <summary>
	/// Maps each lowercased stat name to the component type added to the persistent object.
	/// </summary>
	private static readonly Dictionary<string, Type> allStatsTypes = new Dictionary<string, Type>()
	{
		{"fps", typeof(Stat_Fps)},
		{"counters", typeof(Stat_Counters)},
		{"building", typeof(Stat_Building)},
		{"custom", typeof(Stat_Custom) },
	};

	[Macro(Description="Fps | Counters | Building | Custom")]
	public static void Stat(string Param = "")
	{
		string param = Param.Trim().ToLower();

		// An empty parameter disables every stat component, adding any that are missing so that
		// each one exists afterwards.
		if(param == string.Empty)
		{
			// disable all
			foreach(var statPair in allStatsTypes)
			{
				var stat = PersistentGameObject.GetOrAddComponent(statPair.Value) as Stat_Base;
				stat.Enabled = false;
			}
		}
		else
		{
			foreach(var statPair in allStatsTypes)
			{
				// A matching name toggles that one stat and sets 10 updates per second; an unknown
				// name changes nothing.
				if(param == statPair.Key)
				{
					var stat = PersistentGameObject.GetOrAddComponent(statPair.Value) as Stat_Base;
					stat.Enabled = !stat.Enabled;
					stat.UpdatesPerSecond = 10f;
				}
			}
		}
	}

	[Macro(Description="type = Coins | Rubies | Xp")]
	public static void AddAdminAward(AdminAwardTypes type, int amount)
	{
		// Enqueues the admin-award window with a test message naming the type and the amount to
		// grant.
		WindowsController.EnqueueWindow(Prefabs.wndAdminAward, 
		                                new GUIWndAdminAward.AwardData()
		                                {
											message = "Test Admin Award:\n" + type, 
											data = new AdminAwardData() 
											{ 
												type = type,
												amount = amount
											}
		                                });
	}

	#endregion

	[Macro(Description="Rect | Poly")]
	public static string DrawTileBounds(string mode, bool bShow = true)
	{
		Action showAction = null;

		string ret = "mode '" + mode + "' not found.";

		var param = mode.Trim().ToLower();
		// The trimmed, lowercased mode must match a key exactly. "Rect" with bShow true subscribes
		// the rect drawer and returns "Rect True"; an unknown "x" returns "mode 'x' not found.
		// True".
		foreach(var pair in showTileBoundsFuntions)
		{
			if(param == pair.Key)
			{
				showAction = pair.Value;
				ret = mode;
				break;
			}
		}

		if(showAction != null)
		{
			if(bShow)
			{
				// The drawer then runs on every UpdateHelper update until the same mode is called
				// with false, which unsubscribes it.
				UpdateHelper.OnUpdate += showAction;
			}
			else
			{
				UpdateHelper.OnUpdate -= showAction;
			}
		}
		ret += " " + bShow;
		return ret;
	}

	static readonly Dictionary<string, Action> showTileBoundsFuntions = new Dictionary<string, Action>()
	{
		{"rect", ShowTileBoundsRect_OnUpdate},
		{"poly", ShowTileBoundsPoly_OnUpdate},
	};

	/// <summary>
	/// Per-frame drawer that casts each building tile to TileSprite and draws its bounding polygon.
	/// </summary>
	static void ShowTileBoundsPoly_OnUpdate()
	{
		TileLayerBuildings layerBuildings = Render.Getlayer_Buildings();

		foreach(ITileSprite tileBuilding in layerBuildings.AllTiles)
		{
			TileSprite tw = tileBuilding as TileSprite;
			tw.DebugDraw_BoundPoly();
		}
	}

	/// <summary>
	/// Per-frame drawer that casts each building tile to TileBuilding and calls its DebugDraw.
	/// </summary>
	static void ShowTileBoundsRect_OnUpdate()
	{
		TileLayerBuildings layerBuildings = Render.Getlayer_Buildings();
		foreach(ITileBuilding tileBuilding in layerBuildings.AllTiles)
		{
			TileBuilding trs = tileBuilding as TileBuilding;
			trs.DebugDraw();
		}
	}

	[Macro]
	public static void HighlightBuildings(bool bHighlight)
	{
		TileLayerBuildings layerBuildings = Render.Getlayer_Buildings();
		foreach(ITileBuilding tileBuilding in layerBuildings.AllTiles)
		{
			// Passes the flag to each building's ShowSelfRadius, so false turns the highlight off
			// again.
			tileBuilding.ShowSelfRadius(bHighlight);
		}
	}

	[Macro]
	public static void SkipDialogs(bool param)
	{
		// Persists 1 or 0 under DbgSkipDialogs; the value stays until it is set again or
		// ClearPrefs runs.
		PlayerPrefs.SetInt("DbgSkipDialogs", param ? 1 : 0);
	}

	[Macro]
	public static void SloMo(float param)
	{
		// Sets Unity's global time scale: 1 is normal speed, 0.5 is half speed and 0 pauses
		// time-based updates.
		Time.timeScale = param;
	}

	[Macro]
	public static void Restart()
	{
		LoadLevelTracker.instance.ReloadCurrentLevel();
	}

	private static void ClearQuests()
	{
		// Iterates over a copy, so the loop is unaffected if Destroy changes the source
		// collection.
		foreach(IQuest quest in new List<IQuest>(DataCore.questCore.quests.GetMiniQuests()))
		{
			quest.Destroy();
		}
	}

	private static void ClearGarbage()
	{
		// Removes non-quest service tiles marked as garbage, first from DataCore, then from the
		// render layer, then by destroying their GameObjects.
		TileLayerBuildings layerBuildings = Render.Getlayer_Buildings();

		// select to list - modifing collection in foreach
		List<ITileBuilding> dustTiles = layerBuildings.FindTiles<ITileBuilding>
			(
				(t) => t.BuildType == BuildingTypeEnum.SERVICE && !t.IsQuestBuilding && t.IsGarbage
			)
			.ToList();

		foreach(ITileBuilding dust in dustTiles)
		{
			DataCore.Instance.RemoveTile(dust);
			layerBuildings.RemoveTile(dust);
			GameObject.Destroy(dust.Transform.gameObject);
		}
	}

	private static void ClearFlowers()
	{
		// Same removal sequence as ClearGarbage, applied to non-quest service tiles marked as
		// flowers.
		TileLayerBuildings layerBuildings = Render.Getlayer_Buildings();



		// select to list - modifing collection in foreach
		List<ITileBuilding> flowerTiles = layerBuildings.FindTiles<ITileBuilding>
			(
				(t) => t.BuildType == BuildingTypeEnum.SERVICE && !t.IsQuestBuilding && t.IsFlower
			)
			.ToList();

		foreach(ITileBuilding flower in flowerTiles)
		{
			DataCore.Instance.RemoveTile(flower);
			layerBuildings.RemoveTile(flower);
			GameObject.Destroy(flower.Transform.gameObject);
		}
	}

	private static void ClearBuildings()
	{
		// Removes every non-null building tile that is not a quest building, which includes
		// garbage and flowers.
		TileLayerBuildings layerBuildings = Render.Getlayer_Buildings();

		// select to list - modifing collection in foreach
		List<ITileBuilding> buildingTiles = layerBuildings.FindTiles<ITileBuilding>
			(
			t => t != null && !t.IsQuestBuilding
			)
			.ToList();

		foreach(ITileBuilding flower in buildingTiles)
		{
			DataCore.Instance.RemoveTile(flower);
			layerBuildings.RemoveTile(flower);
			GameObject.Destroy(flower.Transform.gameObject);
		}
	}

	private static void ClearQuestBuildings()
	{
		// Removes only the quest buildings, the complement of ClearBuildings.
		TileLayerBuildings layerBuildings = Render.Getlayer_Buildings();

		// select to list - modifing collection in foreach
		List<ITileBuilding> buildingTiles = layerBuildings.FindTiles<ITileBuilding>
			(
			t => t != null && t.IsQuestBuilding
			)
			.ToList();

		foreach(ITileBuilding flower in buildingTiles)
		{
			DataCore.Instance.RemoveTile(flower);
			layerBuildings.RemoveTile(flower);
			GameObject.Destroy(flower.Transform.gameObject);
		}
	}

	private static void ClearRoads()
	{
		// Removes road tiles from the ground layer using the same three-step sequence as the
		// building clears.
		TileLayerGround layerGround = Render.Getlayer_Ground();

		foreach(ITileSprite roadTile in layerGround.AllTiles)
		{
			if(roadTile.IsRoad)
			{
				DataCore.Instance.RemoveTile(roadTile);
				layerGround.RemoveTile(roadTile);
				GameObject.Destroy(roadTile.Transform.gameObject);
			}
		}
	}

	/// <summary>
	/// Maps each lowercased word accepted by Clear to its removal routine.
	/// </summary>
	private static readonly Dictionary<string, Action> clearFuntions = new Dictionary<string, Action>()
	{
		{"quests", ClearQuests},
		{"garbage", ClearGarbage},
		{"flowers", ClearFlowers},
		{"buildings", ClearBuildings},
		{"questbuildings", ClearQuestBuildings},
		{"roads", ClearRoads},
	};
	[Macro(Description="Quests | Garbage | Flowers | Buildings | QuestBuildings | Roads")]
	public static string Clear(string what)
	{
		string ret = "No luck.";

		// Matching is exact after trimming and lowercasing, so " Roads " runs ClearRoads and
		// returns "OK."; any other word returns "No luck.".
		var param = what.Trim().ToLower();
		foreach(var pair in clearFuntions)
		{
			if(param == pair.Key)
			{
				pair.Value();
				ret = "OK.";
				break;
			}
		}

		return ret;
	}

	[Macro(Description="click | collectflowers| collectgarbage | business | makeproduct | makeproducts \n anyhappiness | maxhappiness | useproduct | upgradehouse \n ecoBeauty | ecoProgress | ecoPerfect | ecoCleanup | ecoDisaster | watchVideoAd")]
	public static string AddQuest(string what)
	{
		// Passes the name straight to Debug_StartMiniQuest with the value 99999 and reports its
		// boolean result.
		bool bOk = DataCore.questCore.Debug_StartMiniQuest(what, 99999);

		return bOk ? "OK." : "No luck.";
	}

	[Macro(Description="click | collectflowers| collectgarbage | business | makeproduct \n anyhappiness | maxhappiness | useproduct | upgradehouse \n ecoBeauty | ecoProgress | ecoPerfect | ecoCleanup | ecoDisaster | watchVideoAd")]
	public static string RemoveQuest(string what)
	{
		// The name is first resolved to a task type; NONE means the name is unknown, so no removal
		// is attempted.
		TaskData.eTaskType type = DataCore.questCore.Debug_GetMiniQuestType(what);
		if(type == TaskData.eTaskType.NONE)
		{
			return "No luck - miniquest not found";
		}

		bool bOk = DataCore.questCore.Debug_RemoveMiniQuest(type);
		return bOk ? "OK." : "No miniquests of type " + type;
	}

	[Macro]
	public static string GenProdMiniQuest()
	{
		// Generates a "makeproducts" miniquest and reports its timer, money reward, per-task
		// target counts and generated name.
		var data = DataCore.questCore.Debug_GenerateMiniQuest("makeproducts", 1);

		return string.Format("timer={0} profit={1} products={2} miniquest={3}",
		              data.questData.timer,
		              data.questData.earnGameMoney,
		              data.taskDatas.GetDestCountsString<TaskData>(),
		              data.miniQuestName);
	}

    [Macro]
    public static void DeepLinkPromo(string promo_id)
    {
        // Passes the promo id to the deep-link handler with a null second argument.
        DeepLinkAction.ActivateDeepLink(promo_id, null);
    }
}
