/*
 * Base for debug overlay panels stacked down the right edge of the screen. Enabling a panel adds
 * it to a shared static registry below the heights of those already there. Disabling removes it
 * and re-lays out the rest from the top. TestUpdate lets subclasses refresh at most about
 * UpdatesPerSecond times a second.
 */
using UnityEngine;
using System.Collections.Generic;

abstract class Stat_Base : MonoBehaviour
{
    #region public methods

    protected Stat_Base()
    {
    }

    public float UpdatesPerSecond
    {
        get				{ return updatePerSecond; }
        set				{ this.updatePerSecond = value; }
    }

    protected bool TestUpdate()
    {
        // With 2 updates per second this is true once more than 0.5 s have passed; a rate of 0 or
        // less never passes.
        bool res = (Time.realtimeSinceStartup - updateTimePrev) * updatePerSecond > 1;
        if (res)
        {
            updateTimePrev = Time.realtimeSinceStartup;
        }

        return res;
    }

    public bool Enabled
    {
        get { return this.enabled; }
        set
        {
            this.enabled = value;
            if (this.enabled)
            {
                float shiftY = 0;
                // The new panel sits below the total height of all panels already registered.
                for (int i = 0; i < registry.Count; i++)
                {
                    shiftY += registry[i].height;
                }

                registry.Add(this);
                CalcRects(shiftY);
            }
            else
            {
                registry.Remove(this);

                float shiftY = 0;
                for (int i = 0; i < registry.Count; i++)
                {
                    // Rects are recomputed from the top so the gap left by the removed panel
                    // closes.
                    registry[i].CalcRects(shiftY);
                    shiftY += registry[i].height;
                }
            }
        }
    }
    
    protected virtual void CalcRects(float baseTop)
    {
        // The panel keeps a 2 px margin from the right and top; the refresh marker is an 18 px
        // square in its top-right corner.
        statRect = new Rect(Screen.width - width - 2, baseTop + 2, width, height);
        refreshRect = new Rect(Screen.width - 20, baseTop + 2, 18, 18);
    }
    #endregion

    #region private data
    protected static List<Stat_Base> registry = new List<Stat_Base>();

    private float updateTimePrev = 0;
    private float updatePerSecond = 1;
    #endregion

    #region protected data
    protected Rect statRect;
    protected Rect refreshRect;

    protected float height;
    protected float width;
    #endregion
}
