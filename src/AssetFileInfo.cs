/*
 * Describes one asset bundle file: its name, location, version, whether it ships with the app, a
 * type taken from its name prefix, and the loaded bundle or load error. Constructors set the
 * fields, then derive the type and the path. Preload fetches the bundle through WWW and reports
 * progress. Save and FromReader write and read the fenced binary record that AssetFileList stores
 * for each entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public partial class AssetFileInfo
{
    public enum FileTypeEnum
    {
        Unknown,
        Texture,
        Config,
        Localization
    }

    /// <summary>
    /// Prefixes are matched case-sensitively, and a name matching none stays Unknown. For example,
    /// "t_ui.bundle" is Texture, but "T_ui.bundle" is Unknown.
    /// </summary>
    static readonly Dictionary<string, FileTypeEnum> prefixToFileType = new Dictionary<string, FileTypeEnum> {
        {"t_", FileTypeEnum.Texture},
        {"c_", FileTypeEnum.Config},
        {"l_", FileTypeEnum.Localization}
    };

	/// <summary>
	/// This form always treats the file as local, so its path always comes from LocalPathForAsset.
	/// </summary>
	public AssetFileInfo( string fileName, int fileVersion )
	{
		this.fileName = fileName;
		this.fileVersion = fileVersion;
		this.isLocal = true;
		this.isPreloaded = false;

		SyncFileType();
		SyncFilePath();
	}

	public AssetFileInfo(string fileName, int fileVersion, bool isLocal)
    {
        this.fileName = fileName;
        this.fileVersion = fileVersion;
        this.isLocal = isLocal;
        this.isPreloaded = false;

        SyncFileType();
        SyncFilePath();
    }

    public AssetFileInfo(string fileName, string filePath, int fileVersion, bool isLocal)
    {
        this.fileName = fileName;
        this.fileVersion = fileVersion;
        this.isLocal = isLocal;
        this.isPreloaded = false;

        // For local files SyncFilePath overwrites this value, so only remote entries keep the path
        // passed in.
        this.filePath = filePath;

        SyncFileType();
        SyncFilePath();
    }

    private string fileName;
    private string filePath;
    private int fileVersion;
    private bool isLocal;
    private FileTypeEnum fileType;

    private AssetBundle bundleRef;
    private bool isPreloaded;

    private object loadingError;

    public string FileName
    {
        get { return fileName; }
    }

    public string FilePath
    {
        get { return filePath; }
    }

    public int FileVersion
    {
        get { return fileVersion; }
    }

    public bool IsLocal
    {
        get { return isLocal; }
    }

    public bool IsPreloaded
    {
        get { return isPreloaded; }
    }

    public FileTypeEnum FileType
    {
        get { return fileType; }
    }

    public AssetBundle Bundle
    {
        get { return bundleRef; }
    }

    public string FileNameFull
    {
        get { return Path.Combine(filePath, fileName); }
    }

    public object LoadingError
    {
        get { return loadingError; }
    }

    public event Action<float/*total*/, float/*current*/> OnProgress;

    private void RaiseEvent_OnProgress(float total, float current)
    {
        if (OnProgress != null)
            OnProgress(total, current);
    }

    private void SyncFileType()
    {
        foreach (var ftp in prefixToFileType)
        {
            if (fileName.StartsWith(ftp.Key))
            {
                fileType = ftp.Value;
                break;
            }
        }
    }

    private void SyncFilePath()
    {
        // Local files always get the platform folder. Remote files keep a supplied path and fall
        // back to RemotePathForAsset only when none was given.
        if (string.IsNullOrEmpty(filePath) || isLocal)
        {
            if (isLocal)
            {
                filePath = LocalPathForAsset();
            }
            else
            {
                filePath = RemotePathForAsset();
            }
        }
    }

    public IEnumerator Preload()
    {
        if (!isPreloaded)
        {
            WWW www = null;
            Uri fileUri = new Uri(FileNameFull);
            if (IsLocal || GameInfo.NetworkInfo.LastCheckResult != GameInfo.NetworkInfo.ServerCheckResult.Success)
            {
                www = new WWW(fileUri.ToString());
            }
            else
            {
                www = WWW.LoadFromCacheOrDownload(fileUri.ToString(), fileVersion);
            }

            while (!www.isDone)
            {
                // Progress is reported against a total of 1.1, so the download itself reaches at
                // most 1.0 of 1.1 (about 91%). The final call below supplies the rest.
                RaiseEvent_OnProgress(1.1f, www.progress);
                yield return 1;
            }

            loadingError = www.error;
            // A failed load leaves isPreloaded false, so a later Preload call tries again.
            isPreloaded = (loadingError == null);

            if (loadingError == null)
            {
                bundleRef = www.assetBundle;
            }
        }

        // This is raised even when the file was already preloaded, so listeners always see
        // completion.
        RaiseEvent_OnProgress(1.1f, 1.1f);
    }

    public void Load()
    {
        // Needs a successful Preload first, because bundleRef is null until then and again after
        // Unload.
        bundleRef.LoadAllAssets();
    }

    public void Unload(bool unloadAllObjects)
    {
        if (bundleRef != null)
        {
            // Passing true also destroys objects already loaded from the bundle. Clearing the
            // reference makes Bundle return null afterwards.
            bundleRef.Unload(unloadAllObjects);
            bundleRef = null;
        }
    }

    string LocalPathForAsset()
    {
        string bundleUrl = fileName;

        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            bundleUrl = "../StreamingAssets/";
        }

        else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            bundleUrl = "file://" + Application.dataPath + "/StreamingAssets/";
        }

        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            bundleUrl = Application.dataPath + "/Raw/";
        }

        else if (Application.platform == RuntimePlatform.Android)
        {
            bundleUrl = "jar:file://" + Application.dataPath + "!/assets/";
        }

        else
        {
            bundleUrl = "../StreamingAssets/";
        }


        return bundleUrl;
    }

    public bool Save(BinaryWriter writer)
    {
        UnityExtension.WriteFence(writer);
        writer.Write(fileName);
        // Local entries store an empty path because their path is recomputed when they are read
        // back.
        writer.Write(isLocal ? string.Empty : filePath);
        writer.Write(fileVersion);
        writer.Write(isLocal);
        writer.Write((int)fileType);
        return true;
    }

    public static AssetFileInfo FromReader(BinaryReader Reader)
    {
        UnityExtension.ReadFence(Reader);
        string fileName = Reader.ReadString();
        string filePath = Reader.ReadString();
        int fileVersion = Reader.ReadInt32();
        bool isLocal = Reader.ReadBoolean();
        // Read only to advance the stream; the constructor derives the type from the name again.
        FileTypeEnum fileType = (FileTypeEnum)Reader.ReadInt32();

        return new AssetFileInfo(fileName, filePath, fileVersion, isLocal);
    }
}
