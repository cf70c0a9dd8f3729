/*
 * Plays a LayerData clip on a tk2dSprite without being a component, so its owner must call Update
 * each frame. Update turns elapsed time into a frame index and, for moved clips, slides the sprite
 * along the clip's path. Reaching frame 0 arms the clip delay and can restart the path. Pause,
 * Play and Resume flip the paused flag that Update checks first.
 */
using UnityEngine;

// Modified tk2dAnimatedSprite for animation caching purposes
public class tkModAnimatedSprite
{

    #region Variables

    // sprite of display
    public tk2dSprite sprite;

    // current layerdata
    public LayerData currentClip;

    public bool paused;

    private float clipTime = 0f;
    private float clipDelayTime = 0f;

    private int currFrame = -1;
    private int previousFrame = -1;

    /* Transform blah vars */

    private int currPoint;

    private float moveTime;
    private float movePercent;
    private float moveDuration;
    private float moveDelay;
    /// <summary>
    /// Index 0 is the start of the current path segment, 1 is its end, and 2 is the eased position
    /// written to the sprite. The array is allocated only for moved clips.
    /// </summary>
    private Vector2[] vector2s;
    private bool rotated;
    private bool resetMoveAnimOnFirstFrame;
    private int sizeDelta;

    private float deltaTime;

    private EasingFunction ease;
    // cases accordingly to spec for sprite moving mechanics
    private delegate float EasingFunction(float start, float end, float value);

    #endregion Variables
    #region Init

    // constructor
    public tkModAnimatedSprite(tk2dSprite Sprite, LayerData CurrentClip)
    {
        sprite = Sprite;
        currentClip = CurrentClip;

        // A negative fps means the path restarts whenever frame 0 is shown. The sign is removed by
        // writing back into the clip itself.
        if (currentClip.fps < 0)
        {
            resetMoveAnimOnFirstFrame = true;
            currentClip.fps = -currentClip.fps;
        }

        if (currentClip.isMoved)
        {
            ease = new EasingFunction(linear);

            vector2s = new Vector2[3];
            StartMoving();
        }
    }

    #endregion Init
    #region State Manipulation

    // stop anim
    public void Stop() { paused = true; }

    public bool isPlaying()
    {
        return !paused;
    }

    // play the clip
    public void Play()
    {
        paused = false;
        clipTime = 0.0f;
        // Resetting previousFrame forces SetFrame to redraw, and to re-arm the delay, even if that
        // frame is already shown.
        previousFrame = -1;
        MakeVisible();
    }

    // pause
    public void Pause()
    {
        paused = true;

        // With no idle frame, the sprite shows frame 0 and is then hidden; otherwise the idle
        // frame stays on screen. Either way, a moved clip returns to the start of its path.
        if (currentClip.idleFrame == -1)
        {
            currFrame = 0;
            SetFrame();
            // disable drawing
            sprite.mTransform.gameObject.SetActive(false);
        }
        else
        {
            currFrame = currentClip.idleFrame;
            SetFrame();
        }

        if (currentClip.isMoved)
        {
            StartMoving();
        }
    }

    // resume from pause
    public void Resume()
    {
        paused = false;

        MakeVisible();
    }

    public void Rotate(bool Rotated, int SizeDelta)
    {
        if (currentClip.isMoved)
        {
            rotated = Rotated;
            sizeDelta = SizeDelta;

            InitMoveVectors();
        }
    }

    private void MakeVisible()
    {
        if (currentClip.idleFrame == -1)
        {
            sprite.mTransform.gameObject.SetActive(true);
        }
    }
    #endregion State Manilulation
    #region Update

    // Update animation
    public void Update()
    {
        if (paused)
            return;

        deltaTime = Time.deltaTime;

        // While the clip delay runs down, the frame clock stands still.
        if (clipDelayTime > 0)
        {
            clipDelayTime -= deltaTime;
        }
        else
        {
            clipTime += deltaTime * currentClip.fps;
        }

        // check for loop etc.
        if (currentClip.wrapMode == LayerData.WrapMode.LOOP)
        {
            currFrame = (int)(clipTime) % (currentClip.frames.Count);
            SetFrame();
        }
        else if (currentClip.wrapMode == LayerData.WrapMode.PING_PONG)
        {
            // Ping-pong runs over 2n - 2 steps: with 4 frames, steps 0 to 5 map to frames 0, 1, 2,
            // 3, 2, 1. It needs at least two frames, because one frame makes the divisor zero.
            currFrame = (int)clipTime % ((currentClip.frames.Count) + (currentClip.frames.Count - 2));

            if (currFrame > (currentClip.frames.Count - 1))
                currFrame = (currentClip.frames.Count - 2) - (currFrame - currentClip.frames.Count);

            SetFrame();
        }

        // move routine
        if (currentClip.isMoved)
        {
            // While a segment delay is running, Update returns early and skips the position write.
            if (moveDelay > 0)
            {
                moveDelay -= deltaTime;
                return;
            }

            moveTime += deltaTime;

            movePercent = moveTime / moveDuration;

            if (movePercent >= 1f)
            {
                vector2s[2] = vector2s[1];

                // Past the last segment the path wraps to point 0, and SetMovePoint places the
                // sprite there at once.
                if (currPoint > currentClip.path.Length - 2)
                {
                    currPoint = 0;
                    SetMovePoint();
                    return;
                }
                else
                {
                    currPoint++;
                    SetMovePoint();
                }
            }
            else
            {
                vector2s[2].x = ease(vector2s[0].x, vector2s[1].x, movePercent);
                vector2s[2].y = ease(vector2s[0].y, vector2s[1].y, movePercent);
            }
            sprite.mTransform.localPosition = new Vector3(vector2s[2].x, vector2s[2].y, sprite.mTransform.localPosition.z);
        }
    }
    #endregion Update
    #region Privates

    /// <summary>
    /// The sprite is switched only when the frame changes. Entering frame 0 starts the clip delay
    /// and, for clips built with negative fps, restarts the path.
    /// </summary>
    private void SetFrame()
    {
        if (previousFrame != currFrame)
        {
            if (currFrame == 0)
            {
                clipDelayTime = currentClip.delay;

                if (resetMoveAnimOnFirstFrame && currentClip.isMoved)
                {
                    StartMoving();
                }
            }
            Render.SwitchSprite(sprite, currentClip.frames[currFrame]);
            previousFrame = currFrame;
        }
    }

    private void StartMoving()
    {
        currPoint = 0;
        SetMovePoint();
    }

    private void InitMoveVectors()
    {
        // The final point has no next point, so the previous segment's vectors are kept.
        if (currPoint == currentClip.path.Length - 1)
            return;

        if (rotated)
        {
            // Path values are scaled by a constant factor. Rotated paths negate x and shift it by
            // sizeDelta times a second constant.
            vector2s[0] = new Vector2((-currentClip.path[currPoint].x * 0.003125f + 0.120312504f * sizeDelta), currentClip.path[currPoint].y * 0.003125f);
            vector2s[1] = new Vector2((-currentClip.path[currPoint + 1].x * 0.003125f + 0.120312504f * sizeDelta), currentClip.path[currPoint + 1].y * 0.003125f);
        }
        else
        {
            vector2s[0] = new Vector2(currentClip.path[currPoint].x * 0.003125f, currentClip.path[currPoint].y * 0.003125f);
            vector2s[1] = new Vector2(currentClip.path[currPoint + 1].x * 0.003125f, currentClip.path[currPoint + 1].y * 0.003125f);
        }
    }

    private void SetMovePoint()
    {
        InitMoveVectors();

        moveDuration = currentClip.path[currPoint].duration;
        moveDelay = currentClip.path[currPoint].delay;

        moveTime = 0f;
        movePercent = 0f;

        // At the last point, time and duration are both 1. After that point's delay, the next
        // Update completes the segment at once and wraps, so the last delay acts as a pause at the
        // end of the path.
        if (currPoint == 0)
        {
            sprite.mTransform.localPosition = new Vector3(vector2s[0].x, vector2s[0].y, sprite.mTransform.localPosition.z);
        }
        else if (currPoint == currentClip.path.Length - 1)
        {
            moveTime = moveDuration = 1;
        }

        // A non-positive duration is handled the same way: the segment completes on the first
        // Update after its delay.
        if (moveDuration <= 0)
            moveTime = moveDuration = 1;
    }
    #endregion Privates
    #region Linear

    private float linear(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, value);
    }
    #endregion Linear
}
