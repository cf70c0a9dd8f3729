/*
 * Settings for one sprite layer: frame names, an animation flag, fps, delay, idle frame and wrap
 * mode (loop or ping-pong), x and y offsets, flips, and a movement path with its own flag.
 */
using System.Collections.Generic;

public struct LayerData
{
    public enum WrapMode
    {
        LOOP,
        PING_PONG
    }

    public List<string> frames;
    public bool isAnimated;
    public float offsetX;
    public float offsetY;
    public bool flipX;
    public bool flipY;
    public float fps;
    public float delay;
    public int idleFrame;
    public WrapMode wrapMode;
    public MovePointData[] path;
    public bool isMoved;
}
