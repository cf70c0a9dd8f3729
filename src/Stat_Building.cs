/*
 * A debug panel that shows details of a building chosen by touch. While pick mode is on, a touch
 * that ends on a building selects it and turns pick mode off. A toggle in the panel turns picking
 * back on. The text is rebuilt at the base class's update rate, and a green marker flips on each
 * rebuild.
 */
using UnityEngine;
using System.Text;
using System.Linq;

class Stat_Building : Stat_Base
{
    #region public methods
    #endregion

    #region private data
    private GUISkin guiSkin;
    private GUIStyle textStyle = new GUIStyle();

    private string dataString = string.Empty;

    private bool bRefreshFlag;
    /// <summary>
    /// Starts on, so the first finished touch on a building selects it.
    /// </summary>
    private bool pickMode = true;
    private Rect pickBtnRect;

    private TileBuilding tileBuilding = null;
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// The size is set here so that the Enabled setter called in Awake lays out the panel with real
    /// dimensions.
    /// </summary>
    public Stat_Building()
    {
        height = 200;
        width = 320;
    }

    private void Awake()
    {
        // Going through Enabled removes the panel from the shared stack and restacks any others.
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

        // The marker flips on each data refresh, so its blinking shows that updates are running.
        if (bRefreshFlag)
        {
            Color old = GUI.color;
            GUI.color = Color.green;
            GUI.Box(refreshRect, "R");
            GUI.color = old;
        }

        GUI.Label(statRect, dataString, textStyle);

        pickMode = GUI.Toggle(pickBtnRect, pickMode, "Pick building");
    }

    private void Update()
    {
        if (TestUpdate())
        {
            CollectData();
        }

        // Only the first touch is checked, and only once it has ended.
        if(pickMode && iPhoneToMouse.touchCount > 0)
        {
            if (iPhoneToMouse.GetTouch(0).phase == iPhoneTouchPhase.Ended)
            {
                // Selection keeps pick mode on when nothing is hit, so the user can try again.
                tileBuilding = (TileBuilding)Render.Getlayer_Buildings().TouchedTile();
                if (tileBuilding != null)
                {
                    pickMode = false;
                }
            }
        }
    }
    #endregion 

    #region private metods

    private void CollectData()
    {
        StringBuilder sb = new StringBuilder();

        if (tileBuilding == null)
        {
            sb.Append("[none selected]\n[select smth] \n\n");
        }
        else{
            sb.AppendFormat("name: {0}\n", tileBuilding.Name);
            sb.AppendFormat("guid: {0}\n", tileBuilding.id);            
            sb.AppendFormat("type: {0}\n", tileBuilding.BuildType);
            sb.AppendFormat("level:{0}\n", tileBuilding.Level);
            sb.AppendFormat("state:{0}\n", tileBuilding.BuildState);
            sb.AppendFormat("isRes:{0}\n", tileBuilding.IsResearching);
            // "pos" is the tile's own position, while "pos2" converts its transform's world
            // position to map coordinates for comparison.
            sb.AppendFormat("pos  :x:{0}, y:{1}\n", ((int)tileBuilding.Position.x), ((int)tileBuilding.Position.y));
            Vector2 pp = AqGameMap.WorldToGameMap(tileBuilding.Transform.position);
            sb.AppendFormat("pos2 :x:{0}, y:{1}\n", ((int)pp.x), ((int)pp.y));
        }
        
        dataString = sb.ToString();

        bRefreshFlag = !bRefreshFlag;
    }

    /// <summary>
    /// Extends the base layout with a full-width toggle 20 px high, inset 5 px, whose top sits 25
    /// px above the panel's bottom.
    /// </summary>
    protected override void CalcRects(float baseTop)
    {
        statRect = new Rect(Screen.width - width - 2, baseTop + 2, width, height);
        refreshRect = new Rect(Screen.width - 20, baseTop + 2, 18, 18);
        pickBtnRect = new Rect(statRect.xMin + 5, statRect.yMax - 25, statRect.width-10, 20);
    }

    #endregion
}
