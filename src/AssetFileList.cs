/*
 * A list of asset file entries with name lookup, merging, two ways of preloading, and a versioned
 * binary format. Names are compared after optional extension stripping and case folding. MergeWith
 * plans all replacements and additions against the current indices before applying any. PreloadAll
 * runs entries one after another and turns each entry's progress into list-wide progress, while
 * PreloadAll2 steps all of them together once per frame. Save writes a header with a version and
 * two reserved ints, then a fence, a count and each entry. SaveTo, ReadFrom and LoadHeader wrap
 * this data with GenericFileChecked using one shared constant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;

public class AssetFileList : List<AssetFileInfo>
{
    private bool bHasErrors = false;
    private bool isPreloaded = false;

    public AssetFileList() { }

    /// <summary>
    /// The copies are new entries with no bundles or preload state, and the source's flags and
    /// event handlers are not carried over.
    /// </summary>
    public AssetFileList(AssetFileList rhs)
    {
        foreach (var file in rhs)
        {
            Add(new AssetFileInfo(file.FileName, file.FilePath, file.FileVersion, file.IsLocal));
        }
    }

    public bool HasErrors
    {
        get { return bHasErrors; }
    }

    public bool IsPreloaded
    {
        get { return isPreloaded; }
    }

    public event Action<float/*total*/,float/*current*/> OnProgress;

    private void RaiseEvent_OnProgress(float total, float current)
    {
        if (OnProgress != null)
            OnProgress(total, current);
    }

    /// <summary>
    /// Returns the first matching index, or -1 when none matches.
    /// </summary>
    public int IndexOf(string fileName, bool bStripExtensions = true, bool bCaseSensetive = false)
    {
        for (int i = 0; i < Count; i++)
        {
            if (CompareFileNames(this[i].FileName, fileName, bStripExtensions, bCaseSensetive))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Returns an empty array when nothing matches.
    /// </summary>
    public int[] IndicesOfAll(string fileName, bool bStripExtensions = true, bool bCaseSensetive = false)
    {
        List<int> indices = new List<int>();
        for (int i = 0; i < Count; i++)
        {
            if (CompareFileNames(this[i].FileName, fileName, bStripExtensions, bCaseSensetive))
                indices.Add(i);
        }

        return indices.ToArray();
    }
    public int VersionMax()
    {
        // An empty list returns int.MinValue, and SaveTo would write that as the header version.
        int result = int.MinValue;
        foreach (AssetFileInfo item in this)
        {
            if (item.FileVersion > result)
            {
                result = item.FileVersion;
            }
        }
        return result;
    }
    /// <summary>
    /// With both options at their defaults, "t_Ui.png" and "t_ui.bundle" compare equal. ToLower
    /// uses the current culture.
    /// </summary>
    bool CompareFileNames(string leftFileName, string rightFileName, bool bStripExtensions = true, bool bCaseSensetive = false)
    {
        if (bStripExtensions)
        {
            leftFileName = Path.GetFileNameWithoutExtension(leftFileName);
            rightFileName = Path.GetFileNameWithoutExtension(rightFileName);
        }

        if (!bCaseSensetive)
        {
            leftFileName = leftFileName.ToLower();
            rightFileName = rightFileName.ToLower();
        }

        return leftFileName == rightFileName;
    }

    /// <summary>
    /// One planned change, holding an index into Other as the source and an index into this list as
    /// the destination (-1 for additions).
    /// </summary>
    private class MergeOperationSet
    {
        public MergeOperationSet(MergeOperation operation, int srcIndex, int destIndex)
        {
            this.operation = operation;
            this.destIndex = destIndex;
            this.srcIndex = srcIndex;
        }

        MergeOperation operation;
        int destIndex;
        int srcIndex;

        public MergeOperation Operation
        {
            get { return operation; }
        }

        public int DestIndex
        {
            get { return destIndex; }
        }

        public int SrcIndex
        {
            get { return srcIndex; }
        }
    }

    enum MergeOperation
    {
        Replace,
        Add,
        Delete,
        KeepBoth
    }

    public AssetFileList MergeWith(AssetFileList Other, bool bStripExtensions = true)
    {
        // All operations are planned before the list changes, so stored indices still point at the
        // right entries. Replacements keep their position, and additions go to the end.
        List<MergeOperationSet> mergeOperations = new List<MergeOperationSet>();

        // replace files via compare names
        for (int i = 0; i < this.Count; i++)
        {
            for (int j = 0; j < Other.Count; j++)
            {
                AssetFileInfo AssetFile = this[i];
                AssetFileInfo otherAssetFile = Other[j];

                // A same-named entry is replaced only by a strictly higher version. For example,
                // this list at v2 and Other at v3 gives a Replace, but equal or lower versions are
                // not taken.
                if (CompareFileNames(AssetFile.FileName, otherAssetFile.FileName, true/*bStripExtensions*/, false/*bCaseSensetive*/) &&
                    AssetFile.FileVersion < otherAssetFile.FileVersion)
                {
                    mergeOperations.Add(new MergeOperationSet(MergeOperation.Replace, j, i));
                    break;
                }
            }
        }

        // add new Other list files because they are not contains in this list
        for (int j = 0; j < Other.Count; j++)
        {
            // Stays true only when no entry in this list shares the name, and in that case the
            // Other entry is appended.
            bool bFileContains = true;
            for (int i = 0; i < this.Count; i++)
            {
                AssetFileInfo AssetFile = this[i];
                AssetFileInfo otherAssetFile = Other[j];

                if (CompareFileNames(AssetFile.FileName, otherAssetFile.FileName, true/*bStripExtensions*/, false/*bCaseSensetive*/))
                {
                    bFileContains = false;
                    break;
                }
            }

            if (bFileContains)
            {
                mergeOperations.Add(new MergeOperationSet(MergeOperation.Add, j, -1));
            }
        }

        StringBuilder logBuilder = new StringBuilder();
        logBuilder.AppendLine(" AssetFileList::MergeWith()");
        logBuilder.AppendLine(" -- Merge files list -- ");

        foreach (MergeOperationSet mOp in mergeOperations)
        {
            switch (mOp.Operation)
            {
                case MergeOperation.Add:
                    logBuilder.AppendFormat("  [Added]: {0} \n", Other[mOp.SrcIndex].FileNameFull);
                    this.Add(Other[mOp.SrcIndex]);
                    break;
                case MergeOperation.Replace:
                    logBuilder.AppendFormat("  [Replaced]: {0} -> {1}\n", this[mOp.DestIndex].FileNameFull, Other[mOp.SrcIndex].FileNameFull);
                    AssetFileInfo fileToUnload = this[mOp.DestIndex];
                    // The old bundle is unloaded together with its objects, and the slot then
                    // holds the same instance Other holds, not a copy.
                    fileToUnload.Unload(true);
                    this[mOp.DestIndex] = Other[mOp.SrcIndex];
                    break;
                case MergeOperation.KeepBoth:
                    logBuilder.AppendFormat("  [KeepBoth]: {0} \n", Other[mOp.SrcIndex].FileNameFull);
                    this.Add(Other[mOp.SrcIndex]);
                    break;
            }
        }

        logBuilder.AppendLine(" -- end -- ");

        return this;
    }

    struct ProgressContext
    {
        public float filesTotal;
        public float filesComplete;
    }

    /// <summary>
    /// Shared by PreloadAll and fi_OnProgress, so each file's progress can be placed within the
    /// whole list.
    /// </summary>
    ProgressContext progressCtx = new ProgressContext();

    public IEnumerator PreloadAll()
    {
        progressCtx.filesTotal = Count;
        progressCtx.filesComplete = 0;

        for (int i = 0; i < Count; i++)
        {
            var fi = this[i];
            fi.OnProgress += fi_OnProgress;

            // Each file starts only after the previous one has finished.
            yield return CoroutineHelper.StartCoroutineWrapper(fi.Preload());

            fi.OnProgress -= fi_OnProgress;

            progressCtx.filesComplete++;
            // Errors accumulate across calls, so once set, the flag is never cleared here.
            bHasErrors = bHasErrors || (fi.LoadingError != null);
        }

        // This is set even when some files failed, so callers check HasErrors separately.
        isPreloaded = true;
    }

    private void fi_OnProgress(float total, float current)
    {
        // Each file spans total units (1.1 from AssetFileInfo). For example, with 4 files, 1 done
        // and current 0.55, the report is 1.65 of 4.4, or 37.5%.
        RaiseEvent_OnProgress(progressCtx.filesTotal * total, progressCtx.filesComplete * total + current);
    }

    /// <summary>
    /// Advances every file's Preload enumerator once per frame instead of waiting for each in turn.
    /// No progress handlers are attached, so no progress is reported.
    /// </summary>
    public IEnumerator PreloadAll2()
    {
        List<IEnumerator> pr = new List<IEnumerator>();
        for (int i = 0; i < Count; i++)
        {
            AssetFileInfo fi = this[i];
            pr.Add(fi.Preload());
        }

        yield return new WaitForEndOfFrame();

        while (pr.Count > 0)
        {
            for (int j = 0; j < pr.Count; j++)
            {
                IEnumerator prItem = pr[j];

                if (!prItem.MoveNext())
                {
                    // Removing inside the forward loop shifts later items down, so the item after
                    // a finished one is not stepped until the next pass.
                    pr.Remove(prItem);
                }
            }

            yield return new WaitForEndOfFrame();
        }

        // Recomputed from all entries, unlike PreloadAll, which keeps earlier errors.
        bHasErrors = false;

        for (int i = 0; i < Count; i++)
        {
            AssetFileInfo fi = this[i];

            bHasErrors = bHasErrors || (fi.LoadingError != null);
        }

        isPreloaded = true;
    }

    public bool Save(BinaryWriter Writer, int version)
    {
        FileHeader Header = new FileHeader();
        Header.version = version;
        Header.Save(Writer);
        // The fence follows the header, and FromReader reads the same order: header, fence, count,
        // entries.
        UnityExtension.WriteFence(Writer);

        Writer.Write(this.Count);
        for (int i = 0; i < Count; i++)
        {
            this[i].Save(Writer);
        }

        return true;
    }
    public static AssetFileList FromReader(BinaryReader Reader)
    {
        AssetFileList result = new AssetFileList();

        // The header is read only to advance the stream, and its version is discarded here.
        FileHeader.FromReader(Reader);
        UnityExtension.ReadFence(Reader);

        int count = Reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            AssetFileInfo AssetFile = AssetFileInfo.FromReader(Reader);
            result.Add(AssetFile);
        }
        return result;
    }

    public bool SaveTo(string FileName, int version)
    {
        using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
        {
            Save(writer, version);
            // The same constant must be passed by ReadFrom and LoadHeader for the file to read
            // back.
            GenericFileChecked.SaveTo(FileName, writer, 12345u);
        }

        return true;
    }

    private class FileHeader
    {
        public int version;
        public int reserved0, reserved1;

        public bool Save(BinaryWriter Writer)
        {
            Writer.Write(version);
            Writer.Write(reserved0);
            Writer.Write(reserved1);

            return true;
        }

        public static FileHeader FromReader(BinaryReader Reader)
        {
            FileHeader result = new FileHeader();
            result.version = Reader.ReadInt32();
            result.reserved0 = Reader.ReadInt32();
            result.reserved1 = Reader.ReadInt32();

            return result;
        }
    }
    public static AssetFileList ReadFrom(string FileName, bool canThrow = true)
    {
        AssetFileList result = null;
        // Returns null when GenericFileChecked provides no reader.
        using (BinaryReader reader = GenericFileChecked.ReadFrom(FileName, canThrow, 12345u))
        {
            if (reader != null)
            {
                result = AssetFileList.FromReader(reader);
            }
        }
        return result;
    }
    static FileHeader LoadHeader(string FileName)
    {
        FileHeader result = null;
        using (BinaryReader reader = GenericFileChecked.ReadFrom(FileName, false, 12345u))
        {
            if (reader != null)
            {
                result = FileHeader.FromReader(reader);
            }
        }
        return result;
    }
    /// <summary>
    /// Returns 0 when the header can't be read, which AssetBundleManagerObsolete treats as no saved
    /// list.
    /// </summary>
    public static int GetHeaderVersion(string FileName)
    {
        FileHeader header = LoadHeader(FileName);
        if (header != null)
        {
            return header.version;
        }
        return 0;
    }
}
