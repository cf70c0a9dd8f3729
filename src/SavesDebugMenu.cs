/*
 * Debug menu actions for save files in the persistent data directory. They start a new game, write
 * a custom save named after the current level and time, list, load and delete custom saves, load
 * exported cloud saves, and keep a PlayerPrefs flag. Load actions install a one-time load context
 * and reload the current level. Actions that return a list take the chosen file name and return
 * the refreshed listing.
 */
using System;
using System.IO;
using UnityEngine;

static class SavesDebugMenu
{
	private const string RegularFileName = "Save.dat";
	private const string BackupFileName = "BackSave.dat";

	private const string CustomSaveFilename_Prefix = "cs_";
	private const string CustomSaveFilename_Postfix = ".dat";

	private const string PatchSaveFileTimeKey = "PatchSaveFileTime";

	/// <summary>
	/// Wipes the user and profile state and resets ComixViewed before reloading, so the level
	/// restarts from cleared state.
	/// </summary>
	public static void ClearState()
	{
		GameInfo.ClearUser();
		UserProfile.DiscardAll();
		GameInfo.ComixViewed = false;
		LoadLevelTracker.instance.ReloadCurrentLevel();
	}

	[DebugMenu("Saves", "New", false)]
	public static void StartNewGame()
	{
		new NewGameService().StartNewFromComix(null);
	}

	[DebugMenu("Saves", "Save", false)]
	public static void CustomSave()
	{
		string fileNameForCustomSave = GetFileNameForCustomSave(DataCore.Instance.level);
		var context = StateWriteContext.MakeContextForCustomSave(fileNameForCustomSave);
		SceneControl.Instance.SaveState(context);
		context.Commit();
	}

	public static string[] GetSaveFiles(string prefix = null, string extension = null)
	{
		// The defaults match custom saves: prefix cs_ and .dat give the pattern cs_*.dat. The
		// cloud list passes an empty prefix and .save, giving *.save.
		string searchPattern = (prefix ?? CustomSaveFilename_Prefix) + "*" + (extension ?? CustomSaveFilename_Postfix);
		var files = Directory.GetFiles(Application.persistentDataPath, searchPattern);
		for (int i = 0; i < files.Length; i++)
		{
			files[i] = Path.GetFileName(files[i]);
		}
		return files;
	}

	[DebugMenu("Saves", "Load", false)]
	public static string[] CustomLoad(string item)
	{
		if (!string.IsNullOrEmpty(item))
		{
			// item is a bare file name and GetExternalSave strips its extension. A file without a
			// valid CRC32 gives a null context.
			SceneControl.SetLoadOnceContext(StateLoadContext.GetExternalSave(item));
			LoadLevelTracker.instance.ReloadCurrentLevel();
		}
		return GetSaveFiles(null, null);
	}

	[DebugMenu("Saves", "CloudLoad", false)]
	public static string[] CustomLoadCloudSave(string item)
	{
		if (!string.IsNullOrEmpty(item))
		{
			SceneControl.SetLoadOnceContext(StateLoadContext.GetExternalCloudSave(item));
			LoadLevelTracker.instance.ReloadCurrentLevel();
		}
		return GetSaveFiles(string.Empty, ".save");
	}

	public static string[] CustomDelete(string item)
	{
		if (!string.IsNullOrEmpty(item))
			File.Delete(Path.Combine(Application.persistentDataPath, item));
		return GetSaveFiles(null, null);
	}

	public static bool PatchSaveFileTime
	{
		get { return PlayerPrefs.GetInt(PatchSaveFileTimeKey, 0) == 0 ? false : true; }
		set
		{
			PlayerPrefs.SetInt(PatchSaveFileTimeKey, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Deletes only the default Save.dat and BackSave.dat; the metadata file and custom saves are
	/// kept.
	/// </summary>
	public static void DeleteAll()
	{
		string file = Path.Combine(Application.persistentDataPath, RegularFileName);
		if (File.Exists(file))
			File.Delete(file);

		file = Path.Combine(Application.persistentDataPath, BackupFileName);
		if (File.Exists(file))
			File.Delete(file);
	}

	public static string GetFileNameForCustomSave(int Level)
	{
		var invalidChars = System.IO.Path.GetInvalidFileNameChars();

		// Characters the platform forbids in file names become '_'. Level 7, for example, yields a
		// name starting cs_l7_, followed by the cleaned local time and .dat.
		var timestamp = DateTime.Now.ToString();
		for(var i = 0; i < invalidChars.Length; i++)
		{
			timestamp = timestamp.Replace(invalidChars[i], '_');
		}
		
		return CustomSaveFilename_Prefix 
			+ "l" + Level.ToString()
			+ "_" + timestamp
			+ CustomSaveFilename_Postfix;
	}
}
