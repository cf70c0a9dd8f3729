/*
 * Keeps a list of asset files, saved as upt.dat under the persistent data path, and turns it into
 * loaded Unity assets for the game. The single instance is created on first access to Instance.
 * The constructor reads the saved list only when its header version is newer than the default
 * content version, and otherwise starts empty. AssetsPreloadRoutine first preloads a filtered
 * update list, if one has been set, and merges it into the current list and saves it when it has
 * no errors. It then preloads the current list and raises OnPreloadAssetsFinished.
 * AssetsLoadRoutine expects bundles filled in by that preload to publish sprite collections, and
 * LoadAsset serves single assets from bundles or falls back to Resources.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;



[Obsolete]
public class AssetBundleManager
{
    /// <summary>
    /// Picks one of two files that share a name. LoadAsset uses whatever this returns, and null
    /// means no asset.
    /// </summary>
    public delegate AssetFileInfo   OnResolveFilesDelegate(AssetFileInfo fileA,
                                                           AssetFileInfo fileB);

    /// <summary>
    /// Raised by AssetsLoadRoutine for each texture bundle whose main asset carries a
    /// tk2dSpriteCollectionData, keyed by the short file name.
    /// </summary>
    public event Action<string, tk2dSpriteCollectionData>   OnSpriteCollectionAdd;
    void RaiseEvent_OnSpriteCollectionAdd(string url, tk2dSpriteCollectionData data)
    {
        if( OnSpriteCollectionAdd != null) OnSpriteCollectionAdd(url, data);
    }

    public event Action     OnPreloadAssetsFinished;
    void RaiseEvent_OnPreloadAssetsFinished()
    {
        if( OnPreloadAssetsFinished != null) OnPreloadAssetsFinished();
    }

    public event Action     OnLoadingAssetsFinished;
    void RaiseEvent_OnLoadingAssetsFinished()
    {
        if( OnLoadingAssetsFinished != null) OnLoadingAssetsFinished();
    }

    /// <summary>
    /// Total is always 1, and current runs on a 0–1 scale split into stages: download 0–0.3, update
    /// preload 0.3–0.6, current preload 0.6–1.
    /// </summary>
    public event Action<float, float>           OnProgress;
    void RaiseEvent_OnProgress(float total, float current)
    {
        if( OnProgress != null ) OnProgress(total, current);
    }

    public event OnResolveFilesDelegate             OnResolveFiles;
    /// <summary>
    /// With no handler the result is null, so LoadAsset returns null for an ambiguous name. With
    /// several handlers, the last handler's return value wins.
    /// </summary>
    AssetFileInfo RaiseEvent_ResolveFiles(AssetFileInfo fileA, AssetFileInfo fileB)
    {
        if( OnResolveFiles != null ) return OnResolveFiles(fileA, fileB);

        return null;
    }



    /// <summary>
    /// The constructor, GetUpdateFilesVersion and AssetsPreloadRoutine all combine this name with
    /// Application.persistentDataPath.
    /// </summary>
    const string                                SaveFile_AssetFilesCurrent              =   "upt.dat";
    static AssetBundleManager   instance;
    AssetFileList                               AssetFilesCurrent;
    /// <summary>
    /// Stays null until the update-list handler runs, and AssetsPreloadRoutine skips the update
    /// stage while it is null.
    /// </summary>
    AssetFileList                               updateFiles;



    public AssetBundleManager()
    {
        AssetFileList   savedCopy   = null;
        string          savePath    = Path.Combine(Application.persistentDataPath, SaveFile_AssetFilesCurrent );

        // A saved list whose header version is at or below the built-in content version is
        // ignored, so the manager starts empty. A failed read falls through to the empty case too.
        if( File.Exists(savePath) && GetUpdateFilesVersion() > GameInfo.AppContentVersionDefault )
        {
            savedCopy       = AssetFileList.ReadFrom(savePath, false);
        }

        if( savedCopy != null )
        {
            AssetFilesCurrent   = new AssetFileList(savedCopy);
            Log.Trace("AssetBundleManager::AssetFilesCurrent loaded");
        }
        else
        {
            AssetFilesCurrent   = new AssetFileList();
            Log.Warning("AssetBundleManager::AssetFilesCurrent empty");
        }

    }

    /// <summary>
    /// Returns the larger of the saved header version and defValue; for example, header 5 with
    /// defValue 3 gives 5.
    /// </summary>
    public static  int          GetAssetFilesVersion(int defValue)
    {
        return  Mathf.Max(GetUpdateFilesVersion(), defValue);
    }

    static int          GetUpdateFilesVersion()
    {
        var     savePath    = Path.Combine(Application.persistentDataPath, SaveFile_AssetFilesCurrent);
        return  AssetFileList.GetHeaderVersion(savePath);
    }

    /// <summary>
    /// There is no lock, so two threads could each create an instance on first access.
    /// </summary>
    static void         InitInstance()
    {
        if( instance == null )
            instance = new AssetBundleManager();
    }

    public static AssetBundleManager  Instance
    {
        get
        {
            InitInstance();
            return instance;
        }
    }

    public bool IsPreloaded { get { return AssetFilesCurrent.IsPreloaded; } }

    void DownloadManager_OnUpdateFilesListReceived(AssetFileList updateFiles)
    {
        using( var  ctx = Log.Enter(string.Empty) )
        {
            ctx.Append("-- DownloadManager_OnUpdateFilesListReceived -- \n");

            // Replaces any earlier update list with one that holds only the entries passing
            // IsFileAcceptable.
            this.updateFiles    = new AssetFileList();

            foreach( var assetFile in updateFiles )
            {
                if( !IsFileAcceptable(assetFile) )
                    continue;

                this.updateFiles.Add(assetFile);
                ctx.AppendFormat("[UpdateFile]: {0}\n", assetFile.FileNameFull);
            }

            ctx.Append("-- end -- \n");
        }
    }

    bool IsFileAcceptable(AssetFileInfo assetFile)
    {
        bool          bRejected       = false;
        bRejected                     = bRejected || (tk2dSystem.CurrentPlatform == "1x" && assetFile.FileName.Contains("@2x"));
        bRejected                     = bRejected || (tk2dSystem.CurrentPlatform == "2x" && assetFile.FileName.Contains("@1x"));

        return !bRejected;
    }

    public IEnumerator  AssetsPreloadRoutine(bool bRequestUpdates = true)
    {
        if( updateFiles != null )
        {
            // The handler is attached only for this preload, so later preloads of this list don't
            // move the overall bar.
            updateFiles.OnProgress  += updateFiles_OnProgress;
            yield return                CoroutineHelper.StartCoroutineWrapper( updateFiles.PreloadAll() );
            // On errors nothing is merged or saved, but the current list is still preloaded below.
            if( !updateFiles.HasErrors )
            {
                AssetFilesCurrent.MergeWith(updateFiles, true);
                // The header becomes the update list's highest version, and the next constructor
                // accepts the file only if that version exceeds the default content version.
                AssetFilesCurrent.SaveTo(Path.Combine(Application.persistentDataPath, SaveFile_AssetFilesCurrent), updateFiles.VersionMax());

                Log.Trace("Update files loaded and merged. Update files count = " + updateFiles.Count);
            }

            updateFiles.OnProgress  -= updateFiles_OnProgress;
        }

        Log.Trace("AssetsPreloadRoutine: AssetFilesCurrent begin preload.");
        AssetFilesCurrent.OnProgress  += AssetFilesCurrent_OnProgress;
        yield return                    CoroutineHelper.StartCoroutineWrapper(AssetFilesCurrent.PreloadAll());
        AssetFilesCurrent.OnProgress  -= AssetFilesCurrent_OnProgress;
        Log.Trace("AssetsPreloadRoutine: AssetFilesCurrent end preload.");

        Log.Trace("AssetsPreloadRoutine: RaiseEvent_OnPreloadAssetsFinished");
        // Fires even when the update files had errors.
        RaiseEvent_OnPreloadAssetsFinished();
        Log.Trace("AssetsPreloadRoutine done.");
    }

    void downloadManager_OnProgress(float total, float current)
    {
        // Five of ten done gives 0.15.
        RaiseEvent_OnProgress(1f, (current / total) * 0.3f);
    }

    void updateFiles_OnProgress(float total, float current)
    {
        // Five of ten done gives 0.45.
        RaiseEvent_OnProgress(1f, 0.30f + (current / total) * 0.3f);
    }

    void AssetFilesCurrent_OnProgress(float total, float current)
    {
        // Reaches about 1 when current equals total.
        RaiseEvent_OnProgress(1f, 0.60f + (current / total) * 0.39999998f);
    }

    public IEnumerator  AssetsLoadRoutine()
    {
        var     fileIndicesToLoad   = new List<int>();

        // Indices are gathered first so that the loading pass visits only files for this
        // resolution.
        for( int i=0; i<AssetFilesCurrent.Count; ++i )
        {
            if( !IsFileAcceptable(AssetFilesCurrent[i]) )
            {
                continue;
            }

            fileIndicesToLoad.Add(i);
        }

        // Looked up once and assigned to every sprite collection material whose shader name
        // contains "BlendVertex".
        var newShader = Shader.Find("tk2d/BlendVertexColor");
        for( int i=0; i<fileIndicesToLoad.Count; ++i  )
        {
            var     assetFile   = AssetFilesCurrent[ fileIndicesToLoad[i] ];

            if( assetFile.FileType == AssetFileInfo.FileTypeEnum.Texture )
            {
                if( assetFile.Bundle == null )
                {
                    Log.Error("Bundle is null for asset file {0}({1}) IsPreloaded:{2} IsLocal:{3}",
                              assetFile.FileName,
                              assetFile.FileNameFull,
                              assetFile.IsPreloaded,
                              assetFile.IsLocal);
                    // This continue skips the yield, so a missing bundle costs no frame.
                    continue;
                }
                var     asset       = assetFile.Bundle.mainAsset;
                var     assetInst   = asset as GameObject;
                tk2dSpriteCollectionData        scData      = assetInst != null ? assetInst.GetComponent<tk2dSpriteCollectionData>() : null;

                if(scData)
                {
                    foreach (var m in scData.materials)
                    {
                        if(m.shader.name.Contains("BlendVertex"))
                        {
                            m.shader = newShader;
                        }
                    }
                    RaiseEvent_OnSpriteCollectionAdd(assetFile.FileName, scData);
                }
            }

            // Yields once per accepted file, texture or not, to spread the work across frames.
            yield return 1;
        }

        RaiseEvent_OnLoadingAssetsFinished();
    }

    public TextAsset    LoadTextAsset(string fileName)
    {
        return LoadAsset<TextAsset>(fileName);
    }

    public T            LoadAsset<T>(string fileName) where T : UnityEngine.Object
    {
        T       retVal      = null;
        // The number of matches picks the path: none falls back to Resources, one loads from its
        // bundle, and more go through OnResolveFiles.
        var     idx         = AssetFilesCurrent.IndicesOfAll(fileName, true, false);

        if( idx.Length == 0 )
        {
            var     pureName    = StripFilenameToOldScoolFilename(fileName);
            // If the loaded object is not a T, the cast throws InvalidCastException.
            retVal              = (T)Resources.Load(pureName);
        }
        else if( idx.Length == 1 )
        {
            var     bundle      = AssetFilesCurrent[ idx[0] ].Bundle;

            if( bundle == null )
            {
                Log.Error("AssetBundle is null: " + fileName);
                return null;
            }

            var     mainAsset   = bundle.mainAsset;

            if( mainAsset == null )
            {
                // Falls back to an asset named "main_asset" inside the bundle.
                mainAsset = bundle.LoadAsset("main_asset");
            }

            if( mainAsset == null )
            {
                Log.Error("MainAsset is null: " + fileName);
            }

            retVal                      = (T)mainAsset;
        }
        else
        {
            // Only the first two matches are passed on, even when more exist.
            var     newestFile  = RaiseEvent_ResolveFiles(AssetFilesCurrent[ idx[0] ],
                                                         AssetFilesCurrent[ idx[1] ]);
            if(newestFile != null)
                retVal          = (T)newestFile.Bundle.mainAsset;
        }

        return retVal;
    }

    /// <summary>
    /// Removes the directory and extension, then everything up to and including the first
    /// underscore. For example, "a/12_b_c.txt" gives "b_c", while a name without an underscore
    /// keeps its whole base.
    /// </summary>
    string  StripFilenameToOldScoolFilename(string fileName)
    {
        string  pureName    = Path.GetFileNameWithoutExtension(fileName);
        int     offsetIdx   = pureName.IndexOf("_");

        if(offsetIdx != -1)
        {
            pureName    = pureName.Substring(offsetIdx+1);
        }

        return pureName;
    }
}
