/*
 * A debug panel that counts GameObjects and tiles. At the base class's update rate it counts every
 * loaded GameObject and how many are active, then all tiles and active tiles for each render
 * layer. It writes the counts into a text block drawn in the panel, and a green marker flips with
 * each refresh.
 */
using UnityEngine;
using System.Text;

class Stat_Counters : Stat_Base
{
    #region public methods
    #endregion

    #region private data
    private GUISkin guiSkin;
    private GUIStyle textStyle = new GUIStyle();

    private string countersString = string.Empty;
    private bool bRefreshFlag;
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// The size is set here so the Enabled setter called in Awake lays out the panel with it.
    /// </summary>
    public Stat_Counters()
    {
        height = 200;
        width = 220;
    }

    private void Awake()
    {
        this.Enabled = false;

        textStyle.alignment = TextAnchor.LowerLeft;
        textStyle.border = new RectOffset(1, 1, 1, 1);
        textStyle.fontSize = 12;
        textStyle.normal.textColor = Color.white;

        guiSkin = CGResourceLoader.Load("DebugGuiSkin") as GUISkin;
    }

    private void OnGUI()
    {
        GUI.skin = guiSkin;
        GUI.Box(statRect, string.Empty);

        if (bRefreshFlag)
        {
            Color old = GUI.color;
            GUI.color = Color.green;
            GUI.Box(refreshRect, "R");
            GUI.color = old;
        }

        GUI.Label(statRect, countersString, textStyle);
    }

    private void Update()
    {
        if (TestUpdate())
        {
            CollectCounters();
        }
    }
#endregion 

    #region private metods
    private void CollectCounters()
    {
        StringBuilder sb = new StringBuilder();

        // FindObjectsOfTypeAll also returns inactive objects, which is why active ones are counted
        // separately.
        Object[] goArray = Resources.FindObjectsOfTypeAll(typeof(GameObject));

        int activeCount = 0;
        for (int i = 0; i < goArray.Length; i++)
        {
            if ((goArray[i] as GameObject).activeInHierarchy)
            {
                activeCount ++;
            }
        }

        // Counts are right-aligned in 3 columns, so values up to 999 line up.
        sb.AppendFormat(" GameObjects :{0,3}\n Active      :{1,3}\n", goArray.Length, activeCount);

        sb.AppendLine("--tiles count--");

        TileLayer[] layers = Render.GetLayers();

        for (int i = 0; i < layers.Length; i++)
        {
            int allCnt = 0;
            int activeTilesCount = 0;

            // AllTiles is enumerated in full on each refresh, so the cost grows with the number of
            // tiles.
            foreach (ITileSprite tile in layers[i].AllTiles)
            {
                allCnt++;
                if (tile.Transform.gameObject.activeInHierarchy)
                {
                    activeTilesCount ++;
                }
            }

            // Layer names are left-aligned in 10 columns; for example, a layer with 120 tiles, 45
            // of them active, prints its name, "120" and "(A) 45".
            sb.AppendFormat(" {0,-10}:{1,3}; (A){2,3}{3}", layers[i].FriendlyName, allCnt, activeTilesCount, System.Environment.NewLine);
        }
        sb.AppendLine("---------------");

        countersString = sb.ToString();

        bRefreshFlag = !bRefreshFlag;
    }
    #endregion
}
