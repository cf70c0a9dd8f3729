/*
 * Keeps one shared list of asset bundle files. On creation it restores a saved list from
 * persistent data, but only when that file's header version exceeds the built-in content version;
 * otherwise it starts empty. AssetsPreloadRoutine first preloads any accepted update files, then
 * merges and saves them. It then preloads the current list, maps each stage's progress onto one 0
 * to 1 scale, and raises the preload-finished event. AssetsLoadRoutine must run after that,
 * because it reads the loaded bundles to fix shaders and announce sprite collections. LoadAsset
 * looks names up in the same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using ALNOMEX;

using UnityEngine;

[Obsolete]
public class AssetBundleManagerObsolete
{    
    /// <summary>
    /// This working list is read by the preload, load and lookup code, and update files are merged
    /// into it in place.
    /// </summary>
    AssetFileList AssetFilesCurrent;
    /// <summary>
    /// Null until DownloadManager_OnUpdateFilesListReceived runs, and it holds only files that pass
    /// IsFileAcceptable.
    /// </summary>
    AssetFileList updateFiles;

    /// <summary>
    /// File name under Application.persistentDataPath. It is read by the constructor and
    /// GetUpdateFilesVersion, and written after a successful update merge.
    /// </summary>
    const string SaveFile_AssetFilesCurrent = "upt.dat";

    public AssetBundleManagerObsolete()
    {
        AssetFileList savedCopy = null;

		string fileName = Path.Combine(Application.persistentDataPath, SaveFile_AssetFilesCurrent); 
		if ( File.Exists(fileName) )
		{
			// A saved list is used only if it is newer than the built-in content version. An equal
			// or older header, or an unreadable one (reported as 0), leaves the list empty.
			if ( GetUpdateFilesVersion() > GameInfo.AppContentVersionDefault )
			{
				// With canThrow false, a missing reader yields a null list, which falls through to
				// the empty branch below.
				savedCopy = AssetFileList.ReadFrom(fileName,false);
			}
		}
        
        if (savedCopy != null)
        {
            // The copy rebuilds each entry from its name, path, version and locality, so the
            // copies start unloaded and recompute their type from the name prefix.
            AssetFilesCurrent = new AssetFileList(savedCopy);
            Log.Trace("AssetBundleManager::AssetFilesCurrent loaded");
        }
        else
        {
            AssetFilesCurrent = new AssetFileList();
            Log.Warning("AssetBundleManager::AssetFilesCurrent empty");
        }
    }

    /// <summary>
    /// Returns the larger of the saved header version and defValue. For example, header 5 with
    /// defValue 3 gives 5, and no file (0) with defValue 3 gives 3.
    /// </summary>
    public static int GetAssetFilesVersion(int defValue)
    {
        return Mathf.Max(GetUpdateFilesVersion(), defValue);
    }
    private static int GetUpdateFilesVersion()
    {
		string fileName = Path.Combine(Application.persistentDataPath, SaveFile_AssetFilesCurrent);
		return AssetFileList.GetHeaderVersion(fileName); 
    }

    public event Action<string, tk2dSpriteCollectionData> OnSpriteCollectionAdd;
	public event Action OnPreloadAssetsFinished;
	public event Action OnLoadingAssetsFinished;
	public event Action<float/*total*/, float/*current*/> OnProgress;

    /// <summary>
    /// Consulted by LoadAsset when a name matches two or more bundles; the handler picks one of the
    /// first two matches.
    /// </summary>
    public event OnResolveFilesDelegate OnResolveFiles;

	private void RaiseEvent_OnSpriteCollectionAdd(string url, tk2dSpriteCollectionData data) 
	{
		if (OnSpriteCollectionAdd != null)
			OnSpriteCollectionAdd(url, data);
	}

	private void RaiseEvent_OnPreloadAssetsFinished() 
	{
		if (OnPreloadAssetsFinished != null)
			OnPreloadAssetsFinished();
	}

	private void RaiseEvent_OnLoadingAssetsFinished() 
	{
		if (OnLoadingAssetsFinished != null)
			OnLoadingAssetsFinished();
	}

    private void RaiseEvent_OnProgress(float total, float current)
    {
        if (OnProgress != null)
            OnProgress(total, current);
    }

    public delegate AssetFileInfo OnResolveFilesDelegate(AssetFileInfo fileA, AssetFileInfo fileB);

    private AssetFileInfo RaiseEvent_ResolveFiles(AssetFileInfo fileA, AssetFileInfo fileB)
    {
        if (OnResolveFiles != null)
            return OnResolveFiles(fileA, fileB);

        // With no handler the conflict resolves to null, and LoadAsset then returns default.
        return null;
    }

    private static void InitInstance()
    {
        // The first access to Instance runs the constructor, including its disk read.
        if (instance == null)
            instance = new AssetBundleManagerObsolete();
    }
    private static AssetBundleManagerObsolete instance = null;
    public static AssetBundleManagerObsolete Instance
    {
        get
        {
            InitInstance();
            return instance;
        }
    }
    public bool IsPreloaded
    {
        // True only after AssetFilesCurrent.PreloadAll has finished.
        get { return AssetFilesCurrent.IsPreloaded; }
    }

    private void DownloadManager_OnUpdateFilesListReceived(AssetFileList updateFiles)
    {
        using (var logContext = Log.Enter(string.Empty))
        {
            logContext.Append("-- DownloadManager_OnUpdateFilesListReceived -- \n");

            // Each received list replaces any earlier update files rather than adding to them.
            this.updateFiles = new AssetFileList();
            foreach (var file in updateFiles)
            {
                if (IsFileAcceptable(file))
                {
                    this.updateFiles.Add(file);
                    logContext.AppendFormat("[UpdateFile]: {0}\n", file.FileNameFull);
                }
            }

            logContext.Append("-- end -- \n");
        }
    }

    private bool IsFileAcceptable(AssetFileInfo assetFile)
    {
        bool bRejected = false;
        // On platform "1x", names containing "@2x" are rejected, and the next line does the
        // reverse for "2x". Any other platform accepts every file.
        bRejected = bRejected || (tk2dSystem.CurrentPlatform == "1x" && assetFile.FileName.Contains("@2x"));
        bRejected = bRejected || (tk2dSystem.CurrentPlatform == "2x" && assetFile.FileName.Contains("@1x"));

        return !bRejected;
    }
    public IEnumerator AssetsPreloadRoutine(bool bRequestUpdates = true)
    {
        if (updateFiles != null)
        {
            updateFiles.OnProgress += updateFiles_OnProgress;
            yield return CoroutineHelper.StartCoroutineWrapper(updateFiles.PreloadAll());
            // A single failed update file skips both merge and save, so the current list and the
            // saved file stay as they were.
            if (!updateFiles.HasErrors)
            {
                AssetFilesCurrent.MergeWith(updateFiles, true);
                // The highest version among the update files becomes the header version, which the
                // next constructor compares against AppContentVersionDefault.
                AssetFilesCurrent.SaveTo(Path.Combine(Application.persistentDataPath, SaveFile_AssetFilesCurrent), updateFiles.VersionMax());
                Log.Trace("Update files loaded and merged. Update files count = " + updateFiles.Count.ToString());
            }
            updateFiles.OnProgress -= updateFiles_OnProgress;
        }

        Log.Trace("AssetsPreloadRoutine: AssetFilesCurrent begin preload.");
        AssetFilesCurrent.OnProgress += AssetFilesCurrent_OnProgress;
        // Merged entries are the same objects that were just preloaded from updateFiles, so their
        // Preload skips the download and only reports completion.
        yield return CoroutineHelper.StartCoroutineWrapper(AssetFilesCurrent.PreloadAll());
        AssetFilesCurrent.OnProgress -= AssetFilesCurrent_OnProgress;
        Log.Trace("AssetsPreloadRoutine: AssetFilesCurrent end preload.");

        Log.Trace("AssetsPreloadRoutine: RaiseEvent_OnPreloadAssetsFinished");

        RaiseEvent_OnPreloadAssetsFinished();
        Log.Trace("AssetsPreloadRoutine done.");
    }

    /// <summary>
    /// The progress bands are: download 0 to 0.3, update files 0.3 to 0.6, and current files 0.6 to
    /// about 1.0. For example, half the update files done gives 0.3 + 0.5 × 0.3 = 0.45.
    /// </summary>
    private void downloadManager_OnProgress(float total, float current)
    {
        RaiseEvent_OnProgress(1.0f, (current / total) * 0.3f);
    }

    private void updateFiles_OnProgress(float total, float current)
    {
        RaiseEvent_OnProgress(1.0f, 0.3f + (current / total) * 0.3f);
    }

    private void AssetFilesCurrent_OnProgress(float total, float current)
    {
        // The band width 0.39999998 makes a finished pass report about 1.0.
        RaiseEvent_OnProgress(1.0f, 0.6f + (current / total) * 0.39999998f);
    }
    public IEnumerator AssetsLoadRoutine()
    {
        // Indices are collected first so the loop below only visits files for the current
        // resolution.
        List<int> fileIndicesToLoad = new List<int>();
        for (int i = 0; i < AssetFilesCurrent.Count; i++)
        {
            if (IsFileAcceptable(AssetFilesCurrent[i]))
            {
                fileIndicesToLoad.Add(i);
            }
        }

        // Looked up once and assigned to every sprite collection material whose shader name
        // contains "BlendVertex".
        Shader newShader = Shader.Find("tk2d/BlendVertexColor");

        for (int i = 0, ie = fileIndicesToLoad.Count; i < ie; i++)
        {
            AssetFileInfo assetFile = AssetFilesCurrent[fileIndicesToLoad[i]];

            if (assetFile.FileType == AssetFileInfo.FileTypeEnum.Texture)
            {
                // A texture entry without a bundle is logged and skipped, and the continue also
                // skips that iteration's frame yield.
                if (assetFile.Bundle == null)
                {
                    Log.Error("Bundle is null for asset file {0}({1}) IsPreloaded:{2} IsLocal:{3}", assetFile.FileName, assetFile.FileNameFull, assetFile.IsPreloaded, assetFile.IsLocal);
                    continue;
                }

                UnityEngine.Object bundleObject = assetFile.Bundle.mainAsset;
                GameObject bundleObjectGo = bundleObject as GameObject;

                // Only main assets that are GameObjects carrying tk2dSpriteCollectionData are
                // announced; other texture bundles are passed over.
                tk2dSpriteCollectionData spriteCollection = bundleObjectGo != null ? bundleObjectGo.GetComponent<tk2dSpriteCollectionData>() : null;
                if (spriteCollection)
                {
                    foreach (Material material in spriteCollection.materials)
                    {
                        if (material.shader.name.Contains("BlendVertex"))
                        {
                            material.shader = newShader;
                        }
                    }

                    RaiseEvent_OnSpriteCollectionAdd(assetFile.FileName, spriteCollection);
                }
            }

            // Yields one frame per accepted file, textures or not, which spreads the work across
            // frames.
            yield return 1;
        }

        RaiseEvent_OnLoadingAssetsFinished();
    }


    public TextAsset LoadTextAsset(string fileName)
    {
        return LoadAsset<TextAsset>(fileName);
    }

    public T LoadAsset<T>(string fileName) where T : UnityEngine.Object
    {
        T result = default(T);
        // Extensions are stripped and case is ignored, so "t_Ui.png" matches an entry named
        // "t_ui.bundle".
        int[] indices = AssetFilesCurrent.IndicesOfAll(fileName, true, false);

        if (indices.Length == 0)
        {
            // When no bundle has the name, the stripped name goes to CGResourceLoader instead.
            string strippedFilename = StripFilenameToOldScoolFilename(fileName);
            result = (T)CGResourceLoader.Load(strippedFilename);
        }
        else if (indices.Length == 1)
        {
            AssetBundle bundle = AssetFilesCurrent[indices[0]].Bundle;
            if (bundle == null)
            {
                Log.Error("AssetBundle is null: " + fileName);
                return default(T);
            }
            UnityEngine.Object mainAsset = bundle.mainAsset;
            if (mainAsset == null)
            {
                mainAsset = bundle.LoadAsset("main_asset"); // fail safe mainAsset is not working on old unity versions
            }
            if (mainAsset == null)
            {
                Log.Error("MainAsset is null: " + fileName);
            }

            // A main asset of a type other than T makes this cast throw InvalidCastException,
            // while null passes through as null.
            result = (T)mainAsset;
        }
        else
        {
            // Only the first two matches go to the resolver; any further ones are ignored.
            AssetFileInfo afi = RaiseEvent_ResolveFiles(AssetFilesCurrent[indices[0]], AssetFilesCurrent[indices[1]]);

            if (afi != null)
                result = (T)afi.Bundle.mainAsset;
        }
        return result;
    }

    /// <summary>
    /// Drops the folder and extension, then everything up to and including the first underscore.
    /// For example, "data/t_ui_icons.png" becomes "ui_icons", and a name without an underscore is
    /// kept whole.
    /// </summary>
    string StripFilenameToOldScoolFilename(string fileName)
    {
        string lFilename = Path.GetFileNameWithoutExtension(fileName);

        int firstUnderscore = lFilename.IndexOf("_");
        if (firstUnderscore != -1)
        {
            lFilename = lFilename.Substring(firstUnderscore + 1);
        }

        return lFilename;

    }
}
