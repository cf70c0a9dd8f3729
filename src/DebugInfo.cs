/*
 * Debug overlay component: in debug builds it samples frame times each frame, and OnGUI stacks up
 * to three boxed text panels (FPS, general game info, object counters) down the right screen edge,
 * each shown when its DebugMenu-tagged bool property is true. Static helpers report account and
 * log-monitor details, throw test exceptions and flip a balloon flag. While WasteFreeSpace is
 * true, Update appends about 1 MiB per frame to numbered waste files in persistent storage;
 * CleanWastedSpace stops that and deletes them. Every panel is built in one shared list that is
 * cleared after it is drawn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class DebugInfo : MonoBehaviour
{
    private GUIStyle labelStyle = new GUIStyle();
    /// <summary>
    /// Read once when the component is created, so later screen-size changes don't move the first
    /// panel; e.g. 108 on a 1080-pixel-high screen.
    /// </summary>
    private float topOffset = Screen.height * 0.1f;
    private float panelWidth = 200;
    /// <summary>
    /// Asks for 31 frame-time samples; see the FPSTool constructor for how the count is adjusted.
    /// </summary>
    private FPSTool fpsTool = new FPSTool(31);
    /// <summary>
    /// Reused by every panel in OnGUI and cleared after each draw, so no new list is made per GUI
    /// call.
    /// </summary>
    private List<string> infos = new List<string>();


    [DebugMenu("Debug Info")]
    public static string[] Info(string unused)
    {
        var lines = new List<string>();
        lines.Add("UserId: " + GameInfo.UserId);
        lines.Add("IsPayer: " + DataCore.isPayer);
        lines.Add("DeviceId: " + GameInfo.DeviceId);
        lines.Add("LogMonUrl:" + LogMonitor.UrlSendLog);
        lines.Add("LogMonPending:" + LogMonitor.GetPendingFiles().Length);
        lines.Add("WasteFilesSize: " + WasteFilesSize);
        lines.Add("NWaste: " + nWaste);
        lines.Add("DevicePushId: " + CloudMessaging.registrationId);
        lines.Add("FromVKCatalog: "+SocialPlugins.Vkontakte.instaledFromCatalog);
        return lines.ToArray();
    }

    bool WasteFreeSpace {get;set;}
    public void CleanWastedSpace(){
        // Clearing the flag first means Update appends nothing on later frames, so the deleted
        // files are not recreated.
        WasteFreeSpace = false;
        foreach(var file in System.IO.Directory.GetFiles(Application.persistentDataPath, "waste*")){
            System.IO.File.Delete(file);
        }
    }

    public void SheduleExpirationLocalNotif(){
        // Shows in ten seconds and expires ten seconds after showing.
        var notif = new LocalNotification(123,"Text with expiration.");
        notif.Title = "Auto expire in 10 secs.";
        notif.When = System.DateTime.Now.AddSeconds(10);
        notif.ExpirationTime = notif.When.AddSeconds(10);
        notif.Shedule();
    }

    [DebugMenu("Debug Info")]
    public void SheduleEmojiNotif(){
        // The body uses the raw emoji string and the title the processed one; it expires 60
        // seconds after showing.
        var notif = new LocalNotification(123,EmojiUtil.GetAllEmoji() + ".");
        notif.Title = EmojiUtil.Process(EmojiUtil.GetAllEmoji() + ".");
        notif.When = System.DateTime.Now.AddSeconds(10);
        notif.ExpirationTime = notif.When.AddSeconds(60);
        notif.Shedule();
    }

    [DebugMenu("Debug Info")]
    private bool FPS
    {
        get      { return mFPS; }
        set{
            mFPS = value;
            // -1 selects the platform's default frame rate; turning the flag off leaves the rate
            // as it is.
            if(value)
                Application.targetFrameRate = -1;
        }
    }
    private bool mFPS;

    [DebugMenu("Debug Info")]
    private bool GeneralInfo { get; set; }

    [DebugMenu("Debug Info")]
    private bool Counters { get; set; }

    /// <summary>
    /// Sums the byte lengths of all waste* files; any IO error is returned as its message text
    /// instead of a size, and the setter discards values.
    /// </summary>
    private static string WasteFilesSize
    {
        get {
            try {
                long waste = 0;
                foreach(var file in System.IO.Directory.GetFiles(Application.persistentDataPath, "waste*")){
                    var fs = new System.IO.FileInfo(file);
                    waste += fs.Length;
                }
                return waste.ToString();
            } catch (System.Exception e){
                return e.Message;
            }
        }
        set { }
    }

    /// <summary>
    /// Base path of the filler files, built on the first Waste call; nWaste is appended to it,
    /// giving waste0, waste1 and so on.
    /// </summary>
    private static string mWaisteSpaceFile = null;


    void Awake()
    {
        labelStyle.fontSize = 10;
        labelStyle.normal.textColor = Color.green;
    }

    public static void MakeUnityException()
    {
        throw new UnityException("Debug error. Its normal.");
    }

    public static void MakeException()
    {
        throw new System.Exception("Debug error. Its normal.");
    }



    /// <summary>
    /// Lists pending log files by bare name, e.g. a path ending logs/123.txt becomes 123.
    /// </summary>
    public static string[] GetPendingFiles(string unused)
    {
        var ret = new List<string>(LogMonitor.GetPendingFiles());
        return ret.ConvertAll(System.IO.Path.GetFileNameWithoutExtension).ToArray();
    }

    public static void ToggleBaloonUpdate()
    {
        TileBuilding.enableBaloonUpdate = !TileBuilding.enableBaloonUpdate;
    }

    void Update()
    {
        // Release builds never sample, so the FPS panel there shows 0 for every value.
        if (!Debug.isDebugBuild)
            return;

        fpsTool.Update(Time.unscaledDeltaTime);

        // 256 appends of 4096 characters each, about 1 MiB per frame while the flag is on.
        if (WasteFreeSpace)
            for (int i = 0; i != 256; ++i)
                Waste();
    }

    static int nWaste = 0;
    static void Waste()
    {
        try {
            if (string.IsNullOrEmpty(mWaisteSpaceFile))
                mWaisteSpaceFile = System.IO.Path.Combine(Application.persistentDataPath, "waste");
            System.IO.File.AppendAllText(mWaisteSpaceFile + nWaste, new string('W', 4096));
        } catch {
            // A failed write moves the counter to the next file name, so later writes go to a
            // fresh file rather than retrying the same one.
            ++nWaste;
        }
    }

    void GetFpsInfos(ref List<string> infos)
    {
        // The N format gives a grouped number with decimals, e.g. 59.94.
        infos.Add("FPS: " + fpsTool.value.ToString("N"));
        infos.Add("MIN: " + fpsTool.min.ToString("N"));
        infos.Add("MAX: " + fpsTool.max.ToString("N"));
    }

    void GetGeneralInfos(ref List<string> infos)
    {
        infos.Add("Content version:" + GameInfo.AppContentVersion);
        if (Render.Instance != null)
        {
            var layers = Render.GetLayers();
            for (int i = 0; i < layers.Length; i++)
            {
                // The layer index is cast to DataCore.Layer so its enum name labels the line.
                infos.Add("Layer " + (DataCore.Layer)i + " tiles : " + layers[i].TilesCount);
            }
        }
        //resources
        infos.Add("Meshes: " + Resources.FindObjectsOfTypeAll(typeof(Mesh)).Length);
        // FindObjectsOfTypeAll also counts assets and inactive objects, so these totals can exceed
        // the scene counts in the Counters panel.
        infos.Add("Materials: " + Resources.FindObjectsOfTypeAll(typeof(Material)).Length);
        infos.Add("GameObjects: " + Resources.FindObjectsOfTypeAll(typeof(GameObject)).Length);
        infos.Add("Components: " + Resources.FindObjectsOfTypeAll(typeof(Component)).Length);
        infos.Add("CollectionDropPercent: " + DataCore.Instance.CollectionDropPercent());
        // Building life is added only when the active window carries a GUIWndProcessing component.
        if(WindowsController.Instance.activeWindow != null && DataCore.Instance != null)
        {
            var buildingInfo = WindowsController.Instance.activeWindow.GetComponent<GUIWndProcessing>();
            if(buildingInfo != null)
                infos.Add("BuildingLife " + buildingInfo.Tile.BuildingLife);
        }
        if (DataCore.Instance.Contract != null)
        {
            // SecondsLeft is truncated to whole seconds and shown as HH:MM:SS.
            infos.Add("Contract time: " + Utilities.timeFromInt((int)(DataCore.Instance.Contract.SecondsLeft), Utilities.TimeFormat.HH_MM_SS));
        }
        else
        {
            infos.Add("No contract");
        }
    }

    void GetCountersInfos(ref List<string> infos)
    {
        //All gameobjects
        var all = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        int active = 0;
        for (int i = 0; i < all.Length; i++)
            if ((all[i] as GameObject).activeInHierarchy)
                active++;
        // {0,3} right-aligns the number in three characters to keep the column steady.
        infos.Add(string.Format("GameObjects: {0,3}", all.Length));                
        infos.Add(string.Format("Active: {0,3}", active));

        //For layers
        var layers = Render.GetLayers();
        for(int i=0; i<layers.Length; ++i)
            infos.Add(string.Format("{0,-10}: {1,3}", layers[i].FriendlyName, layers[i].TilesCount));
    }

    void OnGUI()
    {
        // Each drawn block returns its height plus a gap, pushing the next block down; hidden
        // blocks take no space.
        float curTopOffset = topOffset;

        //FPS
        if (FPS)
        {
            GetFpsInfos(ref infos);
            curTopOffset += DrawInfoBlock(curTopOffset, infos);
            infos.Clear();
        }

        if (GeneralInfo)
        {
            GetGeneralInfos(ref infos);
            curTopOffset += DrawInfoBlock(curTopOffset, infos);
            infos.Clear();
        }

        if (Counters)
        {
            GetCountersInfos(ref infos);
            curTopOffset += DrawInfoBlock(curTopOffset, infos);
            infos.Clear();
        }
    }

    class FPSTool
    {
        private float[] samples;
        private int sampleIndex;
        private List<float> mSamplesSorted;
        private int mVersion;
        private int mSortedVersion;

        /// <summary>
        /// The count is forced odd so the median is a single middle element, and at least 5; e.g.
        /// 31 stays 31, 3 becomes 5, 6 becomes 7.
        /// </summary>
        public FPSTool(int sampleCount = 31)
        {
            //make sample count odd
            sampleCount = Mathf.Max(sampleCount, 3) | 1;
            if (sampleCount < 5)
            {
                sampleCount = 5; //we need, at least, 2 bonus elements for the percentiles
            }

            samples = new float[sampleCount];
            mSamplesSorted = new List<float>(sampleCount);
            // Pre-filled with zeros so index lookups work before any sample arrives.
            mSamplesSorted.AddRange(samples);
        }

        /// <summary>
        /// Samples are frame durations, so the middle of the sorted list gives the median FPS, the
        /// last (longest frame) the minimum and the first (shortest) the maximum.
        /// </summary>
        public float value { get { return Invert(getSorted()[samples.Length >> 1]); } }

        public float min { get { return Invert(getSorted()[samples.Length - 1]); } }

        /// <summary>
        /// Until every slot holds a real sample, the smallest entry is a leftover zero, which
        /// Invert turns into 0.
        /// </summary>
        public float max { get { return Invert(getSorted()[0]); } }


        // copies the values, sorts the values
        private List<float> getSorted()
        {
            // Resorts only when Update has added a sample since the last sort, so value, min and
            // max read in one GUI pass share one sort.
            if (mVersion != mSortedVersion)
            {
                mSortedVersion = mVersion;
                // reset the sorted values
                mSamplesSorted.Clear();
                mSamplesSorted.AddRange(samples);
                mSamplesSorted.Sort();
            }

            return mSamplesSorted; // sorted values
        }

        public void Update(float deltaTime)
        {
            mVersion++;

            samples[sampleIndex] = deltaTime;			// store the value
            // Ring buffer: once all slots are full, the oldest sample is overwritten.
            sampleIndex = (sampleIndex + 1) % samples.Length;	// increment our index
        }

        private float Invert(float t)
        {
            // Zero or negative durations give 0 rather than dividing by zero.
            return t > 0 ? 1 / t : 0;
        }
    }


    private float DrawInfoBlock(float currentTopOffset, List<string> infos)
    {
        Rect outerRect = OuterRect(currentTopOffset, infos.Count);
        GUI.Box(outerRect, string.Empty);
        Rect innerRect = InnerRect(outerRect);
        GUILayout.BeginArea(innerRect);
        foreach (string s in infos)
            GUILayout.Label(s, labelStyle);
        GUILayout.EndArea();
        return GetOffset(outerRect);
    }

    private Rect OuterRect(float topOffset, int labelsCount)
    {
        // Right-aligned to the screen edge; the height is 11 per line plus 6, e.g. 3 FPS lines
        // give 39.
        return new Rect(Screen.width - panelWidth,
            topOffset,
            panelWidth,
            labelsCount * 11f + 6 //6 - block offset
        );
    }

    //inner rect padding from outer in 3 points
    private Rect InnerRect(Rect outerRect)
    {
        return new Rect(outerRect.x + 3f,
            outerRect.y + 3f,
            outerRect.width - 6f,
            outerRect.height - 6f
        );
    }

    private float GetOffset(Rect outerRect)
    {
        // Adds a 5-point gap, so a 39-high block moves the next one down by 44.
        return outerRect.height + 5f;
    }
}
