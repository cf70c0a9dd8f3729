/*
 * A debug panel showing the type name of the active game state and DataCore's current mode. It
 * refreshes at the base class's rate, draws on a translucent box and flips a green marker with
 * each refresh.
 */
using UnityEngine;
using System.Text;

class Stat_Custom : Stat_Base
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
    public Stat_Custom()
    {
        height = 170;
        width = 260;
    }

    private void Awake()
    {
        this.Enabled = false;

        textStyle.alignment = TextAnchor.LowerLeft;
        textStyle.border = new RectOffset(1, 1, 1, 1);
        textStyle.fontSize = 12;
        // If the "cour" resource does not load as a Font, the cast yields null and the style keeps
        // its default font.
        textStyle.font = CGResourceLoader.Load("cour") as Font;
        textStyle.normal.textColor = Color.white;

        guiSkin = CGResourceLoader.Load("DebugGuiSkin") as GUISkin;
    }

    private void OnGUI()
    {
        GUI.skin = guiSkin;

        // GUI.color is global, so it is restored to opaque after the 60% box to keep the label and
        // marker fully visible.
        GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.6f);
        GUI.Box(statRect, string.Empty);
        GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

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
        // A null state prints "[null]" instead of throwing on GetType.
        sb.AppendFormat("GameState    :{0}\n", 
            GameState.active == null? "[null]" : GameState.active.GetType().Name);
        sb.AppendFormat("mode         :{0}\n", DataCore.Instance.currentMode);
        countersString = sb.ToString();

        bRefreshFlag = !bRefreshFlag;
    }
    #endregion
}
