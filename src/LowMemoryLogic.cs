/*
 * Detects loading that did not finish on low-memory devices by using a marker file. StartLoading
 * creates the file and StopLoading deletes it. If StartLoading finds the file left from an earlier
 * run, it removes it and shows a localized warning toast.
 */
using System;
using System.IO;
using UnityEngine;

public static class LowMemoryLogic
{
    /// <summary>
    /// systemMemorySize is in megabytes, so devices with 1024 MB or less count as low-memory.
    /// </summary>
    public static readonly bool isLowMemoryEnvironment = SystemInfo.systemMemorySize <= LowMemoryLimit;
    private const int LowMemoryLimit = 1024;//- 1024Mb
    private const string LowMemoryWarningFlag = "low_memory_warning";

    private static string lowMemoryFlagFile { get { return Path.Combine(Application.persistentDataPath, "lowmem"); } }
        
    public static void StartLoading()
    {
        if (!isLowMemoryEnvironment)
            return;
        
        bool toast = false;
        try
        {
            string flagFile = lowMemoryFlagFile;
            // A leftover file means the last StartLoading was not followed by StopLoading. The
            // file is deleted and not recreated, so this loading is not tracked.
            if (File.Exists(flagFile))
            {
                toast = true;
                File.Delete(flagFile);
            }
            else 
            {
                File.WriteAllText(lowMemoryFlagFile, String.Empty);
            }
        }
        catch 
        {
            //- nop
        }
        
        if (toast)
            ShowToast();
    }

    private static void ShowToast()
    {
        string toastText = Localize.Text(LowMemoryWarningFlag, null);
        Toast.Show(toastText);
    }

    /// <summary>
    /// This runs on every device and deletes the marker if it is present.
    /// </summary>
    public static void StopLoading()
    {
        string flagFile = lowMemoryFlagFile;
        if (File.Exists(flagFile))
            File.Delete(flagFile);            
    }
}
