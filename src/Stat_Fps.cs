/*
 * Shows a frame-rate readout in a fixed box at the top-left and colours it red, yellow or green.
 * Update counts frames and recomputes the rate over each window of 11 frames. Awake sets enabled
 * directly instead of using Enabled, so this panel never joins the shared right-edge stack.
 */
using UnityEngine;

class Stat_Fps : Stat_Base
{
    #region public methods
    #endregion

    #region private data

    private float frames = 0.0f;
    private float fps = 0.0f;
    private float prevTime = 0.0f;

    private GUIStyle textStyle = new GUIStyle();
    #endregion

    #region MonoBehaviour
    public Stat_Fps()
    {
    }

    void Awake()
    {
        width = 100;
        height = 20;

        // A fixed rect, since this panel is not laid out by the registry.
        statRect = new Rect(10, 10, 60, 20);

        enabled = false;

        textStyle.alignment = TextAnchor.MiddleCenter;
        textStyle.border = new RectOffset(1, 1, 1, 1);
        textStyle.fontSize = 12;
        textStyle.normal.textColor = Color.green;
    }

    void OnGUI()
    {
        GUI.Box(statRect, string.Empty);
        GUI.Label(statRect, "FPS: " + ((int)fps).ToString(), textStyle);
    }    

    void Update()
    {
        frames++;

        // Frames is incremented first, so a window closes on its 11th frame; the first window only
        // records a start time because prevTime is still zero.
        if (frames > 10)
        {
            if (prevTime != 0)
            {
                float delta = Time.realtimeSinceStartup - prevTime;

                // For example, 11 frames over 0.5 s gives 22 fps, which falls in the yellow band.
                fps = frames / delta;

                if (fps < 10)
                {
                    textStyle.normal.textColor = Color.red;
                }
                else if (fps < 30)
                {
                    textStyle.normal.textColor = Color.yellow;
                }
                else
                {
                    textStyle.normal.textColor = Color.green;
                }
            }

            frames = 0;
            prevTime = Time.realtimeSinceStartup;
        }
    }
    #endregion 

    #region private metods
    #endregion
}
