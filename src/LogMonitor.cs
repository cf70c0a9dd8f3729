/*
 * Captures error-level log messages, unhandled exceptions and explicit error reports, stores each
 * one as a serialized form file in persistent storage, and uploads the files to a report service
 * in the background. Init hooks Unity's log event and the AppDomain's unhandled-exception event,
 * then starts the SendPendingReports coroutine. Every report path ends in PendRequestForSave,
 * which builds a WWWForm with build, user, log and device data (sometimes the save file),
 * serializes it with getBytes and writes it under a hash-based name. The coroutine restores each
 * file with readFromBytes, posts it to UrlSendLog and deletes it only after a send that returns no
 * error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using UnityEngine;
using System.Collections;

public static class LogMonitor
{
    // The report service's address is a setting (GAME_REPORTS_URL, e.g. the server stand-in), as the game server's is.
    private static readonly string REPORTS_SETTING = Environment.GetEnvironmentVariable("GAME_REPORTS_URL");
    /// <summary>
    /// When GAME_REPORTS_URL is set, debug and release builds both use it; only the fallback host
    /// differs between them.
    /// </summary>
    private static readonly string GAMESERVER_URL_RELEASE = GameUris.CompleteScheme(REPORTS_SETTING ?? "reports.example", GameUris.Schemes.ValidOrDefault);
    internal static string UrlSendLog { get { return GameServerUrl + "/service/receiveExceptions.php"; } }
    /// <summary>
    /// This is read on each access, so the debug or release choice is made when a report is sent,
    /// not when it is saved.
    /// </summary>
    private static string GameServerUrl { get { return UnityEngine.Debug.isDebugBuild ? GAMESERVER_URL_DEBUG : GAMESERVER_URL_RELEASE; } }
    private static readonly string GAMESERVER_URL_DEBUG = GameUris.CompleteScheme(REPORTS_SETTING ?? "test-reports.example", GameUris.Schemes.ValidOrDefault);

    private static readonly string pendingReportFilePrefix = "logMonitor_";
    private static readonly string pendingReportFileMask = "logMonitor_*.bin";
    private static readonly byte[] WWWFormFence = Encoding.ASCII.GetBytes("WWWForm");
    private static readonly byte[] WWWFieldFence = Encoding.ASCII.GetBytes("WWWField");
    /// <summary>
    /// Each thread has its own counter, so the re-entry guard in ReportError only blocks nested
    /// calls on the same thread.
    /// </summary>
    [ThreadStatic]
    private static int mReportCount = 0;
    private static bool mInitialized = false;
    /// <summary>
    /// This is process-wide and holds the hash of the last save file attached to any report.
    /// BuildWWWForm uses it to avoid attaching identical save content to consecutive reports.
    /// </summary>
    private static string mLastSaveFileMD5 = null;

    public static void Init()
    {
        // mInitialized is set only after init returns without throwing, so a failed attempt leaves
        // the flag false and can be run again.
        Action action = () =>
        {
            if (mInitialized)
                return;
            
            init();
            mInitialized = true;

            ALNOMEX.Log.Trace("LogMonitor initialized.");
        };

        try
        {
            action();
        }
        catch
        {
            // If the first attempt throws, the same action is handed to Timer.Delay with 0.1
            // seconds, so initialization gets another try later instead of failing Init.
            Timer.Delay(0.1f, action);
        }
        
    }

    private static void init()
    {
        // Subscriptions here are undone by shutdown. ReportError is also handed to ExceptionLogger
        // so its errors take the same ReportError path.
        Application.logMessageReceived += LogCallback;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        CoroutineHelper.StartCoroutineWrapper(SendPendingReports());
        ALNOMEX.ExceptionLogger.Initialize(ReportError);
    }

    private static void shutdown()
    {
        Application.logMessageReceived -= LogCallback;
        AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
    }

    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Exception ex = e.ExceptionObject as Exception;
        // ExceptionObject need not be an Exception. In that case a stack trace of the current
        // handler is captured so the report still carries a stack.
        if (ex == null)
        {
            StackTrace trace = new StackTrace(true);
            string errorText = "UnhandledException: " + (e.ExceptionObject != null ? e.ExceptionObject.ToString() : "null");
            LogCallback(errorText, trace.ToString(), LogType.Exception);
        }
        else
            LogCallback("UnhandledException: " + ex.Message, ex.StackTrace, LogType.Exception);
    }

    static void LogCallback(string condition, string stackTrace, LogType type)
    {
        try
        {
            // Errors, exceptions and asserts are saved with the save file attached. Warnings are
            // saved only in debug builds and never carry the save file. All other types are
            // ignored.
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                PendRequestForSave(condition, stackTrace, type);
                
                ALNOMEX.StartupLogger.Log("{0}:\n{1}", condition, stackTrace);
            }
            else if (type == LogType.Warning && UnityEngine.Debug.isDebugBuild)
            {
                PendRequestForSave(condition, stackTrace, type, false);
            }
        }
        catch (Exception ex)
        {
            ALNOMEX.Log.Write("LogCallback", "Can`t schedule error log for send to server.\nReason: {0}\nStack:{1}", ex.Message, ex.StackTrace);
            ALNOMEX.StartupLogger.Log("{0}:\n{1}", ex.Message, ex.StackTrace);
        }
    }

    private static string MD5(string text)
    {
        byte[] source = Encoding.UTF8.GetBytes(text ?? string.Empty);
        return MD5(source);
    }

    /// <summary>
    /// Returns the 16-byte digest as 32 lowercase hex characters, two per byte from the "x2"
    /// format.
    /// </summary>
    private static string MD5(byte[] data)
    {
        System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
        byte[] result = md5Hash.ComputeHash(data);
        StringBuilder sb = new StringBuilder(16);
        foreach (byte b in result)
            sb.Append(b.ToString("x2"));
        return sb.ToString();
    }

    private static void FillSystemInfo(WWWForm form)
    {
        form.AddField("info.deviceId", GameInfo.DeviceId);
        form.AddField("info.deviceModel", SystemInfo.deviceModel);
        form.AddField("info.deviceName", SystemInfo.deviceName);
        form.AddField("info.deviceType", SystemInfo.deviceType.ToString());
        form.AddField("info.graphicsDeviceName", SystemInfo.graphicsDeviceName);
        form.AddField("info.graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
        form.AddField("info.graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
        form.AddField("info.graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString());
        form.AddField("info.graphicsShaderLevel", SystemInfo.graphicsShaderLevel.ToString());
        form.AddField("info.maxTextureSize", SystemInfo.maxTextureSize.ToString());
        form.AddField("info.npotSupport", SystemInfo.npotSupport.ToString());
        form.AddField("info.operatingSystem", SystemInfo.operatingSystem);
        form.AddField("info.processorCount", SystemInfo.processorCount);
        form.AddField("info.processorType", SystemInfo.processorType);
        form.AddField("info.supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount.ToString());
        form.AddField("info.supports3DTextures", SystemInfo.supports3DTextures.ToString());
        form.AddField("info.systemMemorySize", SystemInfo.systemMemorySize.ToString());
    }

    public static void ReportError(Exception exception, bool sendSaveFile = true)
    {
        // A nested call on this thread, for example one raised while Log.Error or
        // PendRequestForSave runs, returns at once so reporting cannot recurse. The finally block
        // restores the count even when saving throws.
        if (mReportCount > 0)
            return;
        
        try
        {
            mReportCount++;

            ALNOMEX.Log.Error(exception.Message);
            // Reports made through ReportError are tagged LogType.Log, which separates them on the
            // server from messages caught by LogCallback.
            PendRequestForSave(exception.Message, exception.StackTrace, LogType.Log, sendSaveFile);
        }
        finally
        {
            mReportCount--;
        }
    }

    public static void ReportError(string text, bool sendSaveFile = true, StackTrace trace = null)
    {
        if (mReportCount > 0)
            return;
        
        try
        {
            mReportCount++;

            ALNOMEX.Log.Error(text);

            // Skipping one frame starts the trace at the caller of ReportError rather than at this
            // method.
            if (trace == null)
                trace = new StackTrace(1, true);

            PendRequestForSave(text, trace.ToString(), LogType.Log, sendSaveFile);
        }
        finally
        {
            mReportCount--;
        }
    }

    private static void PendRequestForSave(string condition, string stackTrace, LogType type, bool sendSaveFile = true)
    {
        // The file name comes from the message plus stack. Identical reports therefore map to the
        // same file, and a duplicate is dropped while the earlier one is still waiting to be sent.
        // For example, a hash "3f2a…" gives persistentDataPath/logMonitor_3f2a….bin.
        string hash = MD5(condition + stackTrace);
        Console.WriteLine("PendRequestForSave: {0}\n\t[{1}]", condition, hash);

        string fileName = pendingReportFilePrefix + hash + ".bin";
        fileName = Path.Combine(Application.persistentDataPath, fileName);
        if (File.Exists(fileName))
            return;

        WWWForm form = BuildWWWForm(condition, stackTrace, type, sendSaveFile);
        byte[] data = getBytes(form);
        File.WriteAllBytes(fileName, data);            
    }

    private static WWWForm BuildWWWForm(string condition, string stackTrace, LogType type, bool sendSaveFile = true)
    {
        // The save file is attached only when the caller asks for it and a local save exists.
        sendSaveFile = sendSaveFile && LocalSaveFile.Info.isExists;

        string userId = GameInfo.UserId;
        if (userId.IsNullOrEmpty())
            userId = "Undefined";

        ALNOMEX.Log.Trace("UserID = " + userId);

        WWWForm form = new WWWForm();
        form.AddField("VersionApk", GameInfo.AppBuildVersion.ToString());
        form.AddField("VersionData", GameInfo.AppContentVersion.ToString());
        form.AddField("uid", userId);
        form.AddField("TDS", Utilities.GetTimeStamp());
        form.AddField("Msg", condition ?? String.Empty);
        form.AddField("Stack", stackTrace ?? String.Empty);
        // Attaches the text that ALNOMEX.Log returns for GetLog(true).
        form.AddField("Log", ALNOMEX.Log.GetLog(true) ?? String.Empty);
        form.AddField("InternetReachability", Application.internetReachability.ToString());
        form.AddField("LogType", type.ToString());            
        form.AddField("Platform", Application.platform.ToString());
        form.AddField("UnityVersion", Application.unityVersion);
        FillSystemInfo(form);

        if (sendSaveFile)
        {
            byte[] content = LocalSaveFile.Info.GetSaveFileContent();
            if (!content.IsNullOrEmpty())
            {
                string hash = MD5(content);
                // The content is attached only if it differs from the last attached content. An
                // unchanged save is sent once, and later reports skip it until it changes.
                if (mLastSaveFileMD5 != hash)
                {
                    form.AddBinaryData("SF", content);
                    mLastSaveFileMD5 = hash;
                }
            }
        }
        return form;
    }

    /// <summary>
    /// Returns null when no save file exists or when reading it throws.
    /// </summary>
    private static byte[] GetSaveData()
    {
        if (!LocalSaveFile.Info.isExists)
            return null;
        try
        {
            return LocalSaveFile.Info.GetSaveFileContent();
        }
        catch
        {
            //- unknown error
        }

        return null;
    }

    /// <summary>
    /// The layout is the "WWWForm" fence, an Int32 body length, then the body bytes. After that
    /// come the "WWWField" fence, an Int32 header count, and for each header another fence followed
    /// by key and value as length-prefixed UTF-8 strings. readFromBytes reads these back in exactly
    /// this order.
    /// </summary>
    private static byte[] getBytes(WWWForm form)
    {
        MemoryStream stream = new MemoryStream();             
        BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

        byte[] data = form.data;
        writer.WriteFence(WWWFormFence);
        writer.Write(data.Length);
        writer.Write(data);
        
        var headers = form.headers;            
        writer.WriteFence(WWWFieldFence);
        writer.Write(headers.Count);
        foreach (var key in headers.Keys)
        {
            writer.WriteFence(WWWFieldFence);
            object value = headers[key];
            writer.Write(key.ToString());
            writer.Write(value.ToString());
        }

        writer.Flush();            
        // The stream is rewound so the whole written buffer can be copied out.
        stream.Position = 0;

        byte[] result = new byte[stream.Length];
        stream.Read(result, 0, result.Length);
        return result;
    }

    /// <summary>
    /// The URL is not stored in the file. It is supplied here, so pending files always go to the
    /// current UrlSendLog.
    /// </summary>
    private static WWW readFromBytes(byte[] data, string url)
    {
        try
        {
            MemoryStream stream = new MemoryStream(data, false);
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            reader.ReadFence(WWWFormFence);
            int dataLength = reader.ReadInt32();
            byte[] bytes = reader.ReadBytes(dataLength);

            reader.ReadFence(WWWFieldFence);
            int headersCount = reader.ReadInt32();
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // The loop runs exactly the stored number of times. A corrupt or truncated file makes
            // a read or Dictionary.Add throw, and that is handled below.
            for (int i = 0; i != headersCount; i++)
            {
                reader.ReadFence(WWWFieldFence);
                string key = reader.ReadString();
                string value = reader.ReadString();
                headers.Add(key, value);
            }

            return new WWW(url, bytes, headers);            
        }
        catch (Exception ex)
        {
            // Debug.LogException goes through Application.logMessageReceived, so LogCallback will
            // also pend a report about this restore failure.
            UnityEngine.Debug.LogException(ex);
        }

        return null;
    }
    
    /// <summary>
    /// The loop runs for the life of the coroutine. Every 3 seconds while the network is reachable,
    /// it walks all pending files one at a time.
    /// </summary>
    private static IEnumerator SendPendingReports()
    {
        while (true)
        {
            yield return new WaitForSeconds(3f);
            
            if (Application.internetReachability == NetworkReachability.NotReachable)
                continue;
            
            string[] pendingFiles = GetPendingFiles();
            if (pendingFiles.IsNullOrEmpty())
                continue;
            
            for (int i = 0; i < pendingFiles.Length; i++)
            {
                byte[] data = null;
                try
                {
                    data = File.ReadAllBytes(pendingFiles[i]);
                }
                catch
                {
                    Console.WriteLine("SendPendingReports: can't read data.");
                    //- skip file cause exception!
                }

                // A file that cannot be read is deleted rather than retried on every pass.
                if (data == null)
                {
                    File.Delete(pendingFiles[i]);
                    continue;
                }

                WWW www = readFromBytes(data, UrlSendLog);
                if (www == null)
                {
                    Console.WriteLine("SendPendingReports: WWW object not restored.");
                    File.Delete(pendingFiles[i]);
                    continue;
                }
                
                // Waits for the request to finish before checking its result and moving to the
                // next file.
                yield return www;
                
                // The file is deleted only on success. A failed send leaves it in place so it is
                // retried on a later pass.
                if (www.error.IsNullOrEmpty())
                    File.Delete(pendingFiles[i]);
                else
                    Console.WriteLine("SendPendingReports, something wrong: " + www.error);
            }
        }
    }
    
    public static string[] GetPendingFiles()
    {
        return Directory.GetFiles(Application.persistentDataPath, pendingReportFileMask);
    }

    /// <summary>
    /// A null delegate is a no-op. An exception from the delegate is reported with the save file
    /// attached and is not rethrown, so the caller keeps running.
    /// </summary>
    public static void FireSafe(this Action d)
    {
        if (d == null)
            return;

        try
        {
            d();
        }
        catch (Exception ex)
        {
            ReportError(ex);
        }
    }

    public static void FireSafe<T1>(this Action<T1> d, T1 a1)
    {
        if (d == null)
            return;

        try
        {
            d(a1);
        }
        catch (Exception ex)
        {
            ReportError(ex);
        }
    }

    public static void FireSafe<T1, T2>(this Action<T1, T2> d, T1 a1, T2 a2)
    {
        if (d == null)
            return;
        
        try
        {
            d(a1, a2);
        }
        catch (Exception ex)
        {
            ReportError(ex);
        }
    }
}
