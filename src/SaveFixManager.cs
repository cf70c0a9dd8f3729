using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Text;
using ALNOMEX;

public class SaveFixManager
{
	/// <summary>
	/// Per-user record for one pass: the uid taken from the file name plus the set of bug kinds
	/// reported while that user's save was loaded.
	/// </summary>
	private class SaveInfo
	{
		public string userId;
        /// <summary>
        /// A set, so reporting the same bug kind twice for one user still counts once.
        /// </summary>
        public HashSet<Bugs> bugs = new HashSet<Bugs>();

	    /// <summary>
	    /// A user's save is rewritten only when at least one bug was reported during its load.
	    /// </summary>
	    public bool needSave
        {
            get
            {
                return bugs.Count > 0;
            }
        }

		public string fileName
		{
			get
			{
				return string.Format("{0}.save", userId);
			}
		}

		/// <summary>
		/// Input is read from In/&lt;uid&gt;.save and output is written to Out/&lt;uid&gt;.save, so
		/// the downloaded originals stay untouched.
		/// </summary>
		public string fileNameIn
		{
			get
			{
				return Path.Combine(SaveFixManager.inPath, string.Format("{0}.save", userId));
			}
		}

		public string fileNameOut
		{
			get
			{
				return Path.Combine(SaveFixManager.outPath, string.Format("{0}.save", userId));
			}
		}

		/// <summary>
		/// Returns null when the downloaded file is absent.
		/// </summary>
		public IStateLoadContext CreateLoadContext()
		{
            ISaveFileInfo saveFile = new StateLoadContext.CloudSaveFile(fileNameIn);
            if (!saveFile.isExists)
                return null;
            
            return new StateLoadContext(saveFile);
		}

		/// <summary>
		/// Serializes whatever scene state is currently loaded, so it must be called while this
		/// user's save is the one in the scene, before the index advances.
		/// </summary>
		public void Save()
		{
			IStateWriteContext stateWriteContext = new StateWriteContext(new LocalSaveFile(string.Empty));
			SceneControl.Instance.SaveState(stateWriteContext);

			var bytes = stateWriteContext.info.GetSaveFileContent();

			File.WriteAllText(fileNameOut, SaveFileEncoder.Encode(bytes));
		}

	    public void AddBug(Bugs bug)
	    {
	        bugs.Add(bug);
	    }

		/// <summary>
		/// For example, a path ending in In/12345.save yields uid "12345".
		/// </summary>
		public static SaveFixManager.SaveInfo FromFileName(string filename)
		{
			return new SaveFixManager.SaveInfo
			{
				userId = Path.GetFileNameWithoutExtension(filename)
			};
		}
	}

    /// <summary>
    /// Kinds of inconsistency that can be reported during a load; reporting any of them marks that
    /// save for rewriting.
    /// </summary>
    public enum Bugs
    {
        BaloonInvalidState,
        ActiveProductNull,
		ActiveBreakdownNull,
		HappinessProductuionIsIdle,
		InvalidQuestBuildLevel,
		QuestMissing,
		InvalidQuestBuildState,
	    InvalidConsumable
    }

    static readonly string SERVER_URL = GameInfo.API2_RELEASE;

    /// <summary>
    /// Position in saveInfos; -1 before the first save and after the pass ends.
    /// </summary>
    static int currentIndex;
    /// <summary>
    /// Non-null only while a pass is running, which is what isInProgress checks.
    /// </summary>
    static List<SaveInfo> saveInfos;
    /// <summary>
    /// Set by "All At Once" so that the upload runs after the last save has been processed.
    /// </summary>
    static bool uploadPended = false;

    static string managerPath
    {
        get { return Path.Combine(UnityEngine.Application.persistentDataPath, "SaveFix"); }
    }

    static string inPath
    {
        get { return Path.Combine(managerPath, "In"); }
    }

    static string outPath
    {
        get { return Path.Combine(managerPath, "Out"); }
    }

    static string uidsFileName
    {
        get { return Path.Combine(managerPath, "uids.txt"); }
    }

    static SaveInfo currentSave
    {
        get
        {
            // Null both at index -1 and past the end, which LoadNext uses to detect the start and
            // the end of the list.
            return saveInfos != null && currentIndex >= 0 && currentIndex < saveInfos.Count ? saveInfos[currentIndex] : null;
        }
    }

    public static bool isInProgress
    {
        get { return saveInfos != null; }
    }

    [DebugMenu("Saves")]
    public static string[] SaveFix(string selected)
    {
        // "All At Once" downloads synchronously, then starts the fix pass with the upload deferred
        // until the pass finishes.
        switch (selected)
        {
            case "Download":
                Download();
                break;
            case "Fix":
                Fix();
                break;
            case "Upload":
                Upload();
                break;
            case "All At Once":
                Download();
                Fix(true);
                break;
        }

        // The option labels are returned on every call, whatever was selected.
        return new[] { "Download", "Fix", "Upload", "All At Once" };
    }

    /// <summary>
    /// Calls to this method are compiled only into builds that define UNITY_EDITOR.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void ReportBug(Bugs bug)
    {
        if (!isInProgress)
            return;

        currentSave.AddBug(bug);
    }

	/// <summary>
	/// Advances the pass by one save, then reloads the level with the next user's context set.
	/// </summary>
	public static bool LoadNext(bool currentFailed=false)
	{
        if (!isInProgress)
            return false;

        // A failed entry is removed instead of being stepped over, so the following save slides
        // into currentIndex without an increment.
        if (currentFailed)
        {
            saveInfos.RemoveAt(currentIndex);
        }
        else
        {
            // Must run before ClearState, because Save reads the live scene state.
            if (currentSave != null && currentSave.needSave)
                currentSave.Save();
            
            currentIndex++;
        }

        ClearState();

        // With three files and Fix starting at index -1, the calls land on indices 0, 1 and 2, and
        // the fourth call reaches this else branch.
        if (currentSave != null)
        {
            SceneControl.SetLoadOnceContext(currentSave.CreateLoadContext());
        }
        else
        {
            // Stats must be written before saveInfos is cleared, since they are built from it.
            SaveStats();
            saveInfos = null;
            currentIndex = -1;
            SceneControl.SetLoadOnceContextEmpty();

            if (uploadPended)
                Upload();
        }
		// The reload also runs at the end of the pass, but with an empty load-once context.
		LoadLevelTracker.instance.ReloadCurrentLevel();

		return true;
	}

    static void Download()
    {
        LoadSavesInternal(false);
    }

    static void Fix(bool uploadOnFinish=false)
    {
        if(isInProgress)
            return;

        // Set before LoadNext so a pass over zero files can still trigger the deferred upload at
        // once.
        uploadPended = uploadOnFinish;

        Directory.CreateDirectory(inPath);
        Directory.CreateDirectory(outPath);

        var fileNames = Directory.GetFiles(inPath, "*.save");
		saveInfos = new List<SaveInfo>(fileNames.Length);
        foreach (var filename in fileNames)
            saveInfos.Add(SaveInfo.FromFileName(filename));

        // LoadNext increments first, so starting at -1 makes the first file load at index 0.
        currentIndex = -1;
        LoadNext();
    }

    static void Upload()
    {
        uploadPended = false;

        if(!Directory.Exists(outPath))
            return;

        Directory.CreateDirectory(outPath);
        var fileNames = Directory.GetFiles(outPath, "*.save");
        if (fileNames.Length == 0)
            return;
        
        // A single client with a 30000 timeout is shared by every file.
        var backend = new BackEnd(SERVER_URL, 30000);

        foreach (var fileName in fileNames)
        {
            var uid = Path.GetFileNameWithoutExtension(fileName);
            var saveDataText = File.ReadAllText(fileName);
            // The MD5 of the exact text being sent goes along with the save data.
            var hash = Digest.MD5(saveDataText);

            var cmd = new Command("systemCommands.saves.update", new { uid, hash, savedata = saveDataText });
            var result = backend.Invoke(new CommandsPack(cmd));
            var r = result.result;
            // A failure is logged for that uid only, and the loop moves on to the next file.
            if (r == null || r[0] == null || result.fatalError != null)
            {
                Log.Error("Upload FAILED for uid=" + uid);
            }
            else
            {
                GC.KeepAlive(r);
            }
        }
    }

    static void LoadSavesInternal(bool doRun)
    {
        if (!File.Exists(uidsFileName))
            return;
        // Uids may be separated by commas or newlines; they are trimmed and duplicates dropped, so
        // "a, b\nb" gives a and b.
        var uids = File.ReadAllText(uidsFileName).Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList().ConvertAll(x => x.Trim()).Distinct().ToList();
        Directory.CreateDirectory(inPath);

        var backEnd = new BackEnd(SERVER_URL, 30000);
        foreach (var uid in uids)
        {
            var saveDataCommand = new Command("systemCommands.saves.getByUser", new { uid});
            var result = backEnd.Invoke(new CommandsPack(saveDataCommand));
            var commandsResult = result.result;
            // Users with no result or no save content are skipped silently, so no input file is
            // written for them.
            if (commandsResult == null || commandsResult[0] == null)
                continue;

            // The save text sits at data.save_last.save_content in the first command result.
            var loadData = JsonObject.FromObject(commandsResult[0], false);
	        loadData = loadData.GetObject("data");
            if (loadData == null) continue;
	        loadData = loadData.GetObject("save_last");
	        if (loadData == null) continue;
	        var content = loadData.GetString("save_content");

            if (string.IsNullOrEmpty(content)) continue;

			if(!string.IsNullOrEmpty(content))
			{
				File.WriteAllText(Path.Combine(inPath, uid + ".save"), content);
			}
        }
    }

	/// <summary>
	/// Resets user, profile, tutorial and session state so nothing carries over from the previous
	/// user into the next load.
	/// </summary>
	private static void ClearState()
	{
		GameInfo.ClearUser();
		UserProfile.DiscardAll();
		Tutorial.Clear();
		GameInfo.ComixViewed = false;
	    NetworkService.ResetSessionIdentifier();
	}

	private static void SaveStats()
	{
		var sb = new StringBuilder();
		sb.AppendFormat("Loaded: \t{0}\r\n", saveInfos.Count);
		var resavedCount = saveInfos.Count(s => s.needSave);
		// Integer percentage: 3 resaved out of 8 gives 37, and an empty list gives 0.
		sb.AppendFormat("Resaved: \t{0} ({1}%)\r\n", resavedCount, saveInfos.Count == 0 ? 0 : 100 * resavedCount / saveInfos.Count);
		sb.AppendFormat("Resaved uids: \t{0}\r\n", string.Join(",", saveInfos.Where(s => s.needSave).Select(s => s.userId).ToArray()));
        sb.Append("Bugs:\r\n");

	    var bugUids = GetBugUids();
	    foreach (var pair in bugUids)
	    {
            sb.AppendFormat("\t{0}: {1}\r\n", pair.Key, string.Join(",", pair.Value.ToArray()));
	    }

		File.WriteAllText(Path.Combine(managerPath, "stats.txt"), sb.ToString());
	}

    static Dictionary<Bugs, HashSet<string>> GetBugUids()
    {
        var result = new Dictionary<Bugs, HashSet<string>>();
        // Every bug kind is pre-seeded, so stats list all kinds even when no user had them.
        foreach (Bugs bug in System.Enum.GetValues(typeof(Bugs)))
        {
            result[bug] = new HashSet<string>();
        }

        foreach (var it in saveInfos)
        {
            foreach (var bug in it.bugs)
            {
                HashSet<string> set;
                if (!result.TryGetValue(bug, out set))
                    result[bug] = set = new HashSet<string>();

                set.Add(it.userId);
            }
        }
        return result;
    }
}
