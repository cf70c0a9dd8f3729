/*
 * Connects the local save file to a cloud save layer. CloudSaveService reads and writes the save
 * bytes and a small metadata dictionary through the injected ISaveFileInfo. SaveConflictResolver
 * turns a theirs/mine conflict into a queued choice window, whose callback maps the player's pick
 * back to one of the two ISaveInfo objects. Both classes are singletons, built through static
 * Instance fields with private constructors. Writing new save data also resets several caches and
 * reloads the current level, so play continues from the loaded state.
 */
using System;
using System.Collections.Generic;
using ALNOMEX;

internal class SaveConflictResolver : ISaveConflictResolver
{
    public static ISaveConflictResolver Instance = new SaveConflictResolver();

    private SaveConflictResolver()
    {
    }

    /// <summary>
    /// When mine is null, the local side is shown as SaveInfo.Default in the social-load window.
    /// That window is enqueued only if it is not already open or queued, so repeated calls don't
    /// stack it. The conflict window has no such check.
    /// </summary>
    public void Resolve(ISaveInfo theirs, ISaveInfo mine, Action<ISaveInfo, bool> onChoose, string description = null, string cloudDescription = null, string userName = null)
    {
        Action<SaveChoose, bool> action = (SaveChoose choose, bool rewrite) =>
        {
            // Cloud maps to theirs and any other choice maps to mine, which is null on the
            // no-local-save path. The rewrite flag is passed through unchanged.
            onChoose.Fire(choose == SaveChoose.Cloud ? theirs : mine, rewrite);
        };
        if (mine != null)
        {
            SaveChooseProcess param = new SaveChooseProcess(theirs.info, mine.info, action, description, cloudDescription, userName);
            WindowsController.EnqueueWindow(Prefabs.WndSaveConflict, param, true, null, null);
        }
        else
        {
            SaveChooseProcess param = new SaveChooseProcess(theirs.info, SaveInfo.Default, action, description, cloudDescription, userName);
            if (!WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.wndSocialLoad))
            {
                WindowsController.EnqueueWindow(Prefabs.wndSocialLoad, param, true, null, null);
            }
        }
    }
}

internal class CloudSaveService : ICloudSaveService
{
    class SaveInfoImpl : ISaveInfo
    {
        CloudSaveService mService;

        public SaveInfoImpl(CloudSaveService css)
        {
            mService = css;
        }

        public SaveInfo info
        {
            get
            {
                // Until DataCore reports all data actual, the default info is returned instead of
                // a partly loaded state.
                return DataCore.AllDataIsActual ? DataCore.Instance.saveInfo : SaveInfo.Default;
            }
        }

        public SaveMetadata metadata
        {
            get
            {
                // Metadata is rebuilt from the file on every access; it is not cached.
                return mService.GetMetadata();
            }
        }
    }

    public static readonly ICloudSaveService Instance = new CloudSaveService(LocalSaveFile.Info, SaveConflictResolver.Instance);
    ISaveFileInfo mInfo;
    ISaveConflictResolver mResolver;

    private CloudSaveService(ISaveFileInfo info, ISaveConflictResolver resolver)
    {
        mInfo = info;
        mResolver = resolver;
    }

    public ISaveConflictResolver GetConflictResolver()
    {
        return mResolver;
    }

    public ISaveInfo GetCurrentSaveInfo()
    {
        return new SaveInfoImpl(this);
    }

    public void SetSaveMetadata(SaveMetadata meta)
    {
        // Commit must follow, or the new metadata stays only in memory.
        SaveMetadata(meta);
        mInfo.Commit();
    }

    private void SaveMetadata(SaveMetadata meta)
    {
        mInfo.metadata["pays"] = meta.countPays;
        mInfo.metadata["sessions"] = meta.countSessions;
        mInfo.metadata["version"] = meta.version;
        // Dropping inactual undoes the mark that GameInfo.ChangeUser sets, so the save counts as
        // actual again.
        mInfo.metadata.Remove("inactual");
    }

    protected SaveMetadata GetMetadata()
    {
        return new SaveMetadata
        {
            countPays = mInfo.metadata.GetIntValue("pays"),
            countSessions = mInfo.metadata.GetIntValue("sessions"),
            version = mInfo.metadata.GetIntValue("version"),
            inactual = mInfo.metadata.GetIntValue("inactual")
        };
    }

    public byte[] GetSaveData()
    {
        return mInfo.GetSaveFileContent();
    }

    public void SetSaveData(byte[] data, SaveMetadata meta)
    {
        // Notifications are cleared before the content changes. The caches are reset only after
        // data and metadata are committed, so the level reload reads the new save.
        LocalNotification.UnsheduleAll();

        mInfo.SetSaveFileContent(data);
        SetSaveMetadata(meta);

        PlayerPrefs.Clear();
        UserProfile.DiscardAll();
        GameFriendsManager.InvalidateAll();
        ServerCounters.Clear();
        LoadLevelTracker.instance.ReloadCurrentLevel();
    }
}
