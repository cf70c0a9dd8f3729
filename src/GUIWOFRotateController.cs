/*
 * Animates a ten-sector wheel and its pointer. Each assignment to wheelMode snapshots the angle
 * and time and sets the new segment's duration. Update evaluates SetAngle from the elapsed time
 * and calls SwitchMode when a timed segment ends, stepping from acceleration through rotation,
 * stop preparation, deceleration and a pull-back to STOPPED. StartWheelRotate starts a spin;
 * StopWheelRotating supplies the target sector that the stop phases aim at. The pointer swings
 * separately on a spring.
 */
using System;
using UnityEngine;

public class GUIWOFRotateController : MonoBehaviour
{
    public enum eWheelMode
    {
        IDLE,
        ACCELERATION,
        ROTATE,
        PREPARE2STOP,
        DECELERATION,
        PRESTOP_RETURN,
        STOPPED,
        RESET
    }

    #region public listeners

    public delegate void changeModeDelegate(eWheelMode mode);

    /// <summary>
    /// Raised by SwitchMode with the resulting mode; direct setter use, as in Reset, raises
    /// nothing.
    /// </summary>
    public event changeModeDelegate OnChangeMode;

    #endregion

    public GameObject rotateObject;
    public GameObject wheelPointer;

    /// <summary>
    /// Wheel rotation in degrees. It keeps growing during a spin and is reduced modulo 360 only on
    /// entering PREPARE2STOP or RESET.
    /// </summary>
    float mAngle;
    float mSegStartAngle;
    /// <summary>
    /// Together with mSegStartAngle and mSegDuration this describes the current segment; a duration
    /// of 0 means the mode lasts until changed from outside.
    /// </summary>
    float mSegStartTime;
    float mSegDuration;
    float mBobkaAngle;

    #region Wheel settings

    /// <summary>
    /// Also used as the full-turn modulus: at 360 degrees per second one turn takes one second.
    /// </summary>
    const float MAX_ROT_SPEED = 360f;
    const float ACCELERATION_TIME = 1f;
    const float DECELERATION_TIME = 1.5f;
    public const int SECTORS_COUNT = 10;
    /// <summary>
    /// 10 sectors of 36 degrees make the full circle.
    /// </summary>
    public const int SECTOR_ANGLE = 36;
    /// <summary>
    /// Within a sector, angles in the band above 12 and up to 22 are where the pointer is pushed
    /// back and where a stop is pulled back.
    /// </summary>
    const float BOBKA_START_ANGLE = 12f;
    const float BOBKA_FINISH_ANGLE = 22f;

    #endregion

    float mBobkaSpringValue;
    float mBobkaSpringTime;
    float mLastAngle;
    /// <summary>
    /// Extra degrees spread linearly over deceleration, chosen per target sector.
    /// </summary>
    float mDecelerationAlphaRest;
    float mPrestopFromAlpha;
    float mPrestopToAlpha;

    /// <summary>
    /// Set by StopWheelRotating and read on entering PREPARE2STOP, DECELERATION and STOPPED.
    /// </summary>
    int targetSector;

    eWheelMode _wheelMode;

    public eWheelMode wheelMode
    {
        get { return _wheelMode; }
        // Assigning the current mode again restarts its segment, because angle and start time are
        // snapshotted on every set.
        private set
        {
            mSegStartAngle = mAngle;
            switch (value)
            {
                case eWheelMode.IDLE:
                    mAngle = 0;
                    mSegStartAngle = 0;
                    mSegDuration = 0;
                    _wheelMode = eWheelMode.IDLE;
                    break;
                case eWheelMode.ACCELERATION:
                    mSegDuration = ACCELERATION_TIME;
                    _wheelMode = eWheelMode.ACCELERATION;
                    break;
                case eWheelMode.ROTATE:
                    _wheelMode = eWheelMode.ROTATE;
                    mSegDuration = 0f;
                    break;
                case eWheelMode.PREPARE2STOP:
                {
                    // Стрелка должна остановиться на красной полоске. Красная полоска повернута так:

                    // 270

                    // 0 (360)

                    //  90


                    mAngle = mAngle % MAX_ROT_SPEED; // current angle, shifted to be between 0 and 360

                    const float prestopAngle = 270f;
                    // This is the forward distance that brings the angle to 90 - 36·target modulo
                    // 360. For example, target 3 at angle 100 gives 810 - 108 - 100 = 602, reduced
                    // to 242, so 0.672 s at full speed, ending at 342.
                    float angleToTarget = 360 - targetSector * SECTOR_ANGLE + 360 - mAngle + MAX_ROT_SPEED - prestopAngle;

                    if (angleToTarget < 0) // angle to target could be negative, in such cases it's incorrect and we need mod only negative value, else we can get like -840 % 360 = -120, but not 240 what is expected
                    {
                        float floor = Mathf.Floor(-angleToTarget / (MAX_ROT_SPEED));
                        angleToTarget += MAX_ROT_SPEED * (1 + floor);
                    }

                    angleToTarget %= MAX_ROT_SPEED;
                    mSegDuration = angleToTarget / MAX_ROT_SPEED;
                    _wheelMode = eWheelMode.PREPARE2STOP;

                    break;
                }
                case eWheelMode.DECELERATION:
                    mSegDuration = DECELERATION_TIME;
                    // Integer (3·target) mod 10 divided by 10, so target 4 gives 0.2. The eased
                    // value scales factor, which is capped at 36, so the rest is at most 22
                    // degrees.
                    float magic = (3 * targetSector % SECTORS_COUNT) / 10f; // 3/10, 6/10, 9/10 - best values for using spring function: millage <= 0.15 and millage >= 0.84
                    float factor = Mathf.Min(SECTOR_ANGLE, 1 + EaseFuncs.Get(EaseFuncs.EaseTypes.InOutCubic)(magic) * (SECTOR_ANGLE - 2)); // normalizing factor to prevent low speed
                    mDecelerationAlphaRest = -14f + factor;
                    _wheelMode = eWheelMode.DECELERATION;
                    break;
                case eWheelMode.PRESTOP_RETURN:
                    // A stop inside the 12..22 band is pulled back by 1.5 times its depth. For
                    // example, alpha 20 moves back 12 degrees over max(0.1, 12·0.4) = 4.8 s.
                    float alpha = mAngle % SECTOR_ANGLE;
                    if (alpha > BOBKA_START_ANGLE && alpha <= BOBKA_FINISH_ANGLE)
                    {
                        mPrestopFromAlpha = mAngle;
                        mPrestopToAlpha = mAngle - (alpha - BOBKA_START_ANGLE) * DECELERATION_TIME;
                        mSegDuration = Mathf.Max(0.1f, (mPrestopFromAlpha - mPrestopToAlpha) * 0.4f);
                        _wheelMode = eWheelMode.PRESTOP_RETURN;
                    }
                    else
                    {
                        // This nested set runs the STOPPED logic within the same assignment.
                        wheelMode = eWheelMode.STOPPED;
                    }
                    break;
                case eWheelMode.STOPPED:
                {
                    // высчитываем сектор, куда остановилась рулетка
                    int finalSector = (int) ((MAX_ROT_SPEED - (mAngle - BOBKA_START_ANGLE - 6)%MAX_ROT_SPEED)/SECTOR_ANGLE);
                    if (finalSector != targetSector)
                    {
                        ALNOMEX.Log.Error("[WOF] Bad stop sector. Expected {0}. Stopped {1}.", targetSector, finalSector);
                    }
                    
                    float angleMid = (360 - targetSector*SECTOR_ANGLE);
                    // Shifts by whole turns into angleMid ± 180. For example, target 3 (mid 252)
                    // with angle 972 becomes 252.
                    while (mAngle < angleMid - 180)
                    {
                        mAngle += MAX_ROT_SPEED;
                    }
                    while (mAngle > angleMid + 180)
                    {
                        mAngle -= MAX_ROT_SPEED;
                    }

                    mSegStartAngle = mAngle; // приводим значение угла к плавно выбранному диапазону, чтобы избежать скачка на величину 360
                    _wheelMode = eWheelMode.STOPPED;
                    mSegDuration = 0f;
                    break;
                }
                case eWheelMode.RESET:
                    // Moving into -180..180 makes the return to 0 take the short way; within 10
                    // degrees the wheel goes straight to IDLE.
                    mAngle = mAngle % MAX_ROT_SPEED; // current angle, shifted to be between 0 and 360
                    if (mAngle > 180f)
                    {
                        mAngle = mAngle - MAX_ROT_SPEED; // between -180 and 180
                    }
                    if (Mathf.Abs(mAngle) < 10f)
                    {
                        wheelMode = eWheelMode.IDLE;
                    }
                    else
                    {
                        _wheelMode = eWheelMode.RESET;
                        // SetAngle lerps with raw t, and Mathf.Lerp clamps t to 1, so the wheel
                        // reaches 0 after 1 s and sits there until the 2 s segment ends.
                        mSegDuration = 2f;
                        mSegStartAngle = mAngle;
                    }
                    break;
                default:
                    break;
            }

            // Every segment, including an IDLE or STOPPED reached through a nested set, starts
            // timing from this frame's Time.time.
            mSegStartTime = Time.time;
        }
    }

    public void Reset()
    {
        wheelMode = eWheelMode.RESET;
    }

    /// <summary>
    /// Works only from IDLE, STOPPED or RESET; passing through IDLE zeroes the angle, so a wheel in
    /// the middle of a reset snaps to 0. Calls during a spin are ignored.
    /// </summary>
    public void StartWheelRotate()
    {
        if (wheelMode == GUIWOFRotateController.eWheelMode.STOPPED || wheelMode == GUIWOFRotateController.eWheelMode.RESET)
        {
            wheelMode = eWheelMode.IDLE;
        }

        if (wheelMode == GUIWOFRotateController.eWheelMode.IDLE)
        {
            SwitchMode();
        }
    }

    /// <summary>
    /// During ACCELERATION this switches twice in one call, cutting straight to ROTATE and then
    /// PREPARE2STOP and raising OnChangeMode for both. In other modes only the target is stored.
    /// </summary>
    public void StopWheelRotating(int target)
    {
        targetSector = target;

        if (wheelMode == GUIWOFRotateController.eWheelMode.ACCELERATION)
        {
            SwitchMode();
        }

        if (wheelMode == GUIWOFRotateController.eWheelMode.ROTATE)
        {
            SwitchMode();
        }
    }

    void Update()
    {
        float time = Time.time - mSegStartTime;

        if (wheelMode == eWheelMode.DECELERATION)
        {
            float alpha = time/mSegDuration;
            // Warps time for deceleration. The warped value reaches the 1.5 s duration only when
            // the atan argument reaches tan(1) ≈ 1.557, at about 2.48 durations of real time (≈3.7
            // s).
            time = Mathf.Atan(alpha - 0.15f*alpha*alpha)*mSegDuration;
        }

        if (mSegDuration > 0 && time >= mSegDuration)
        {
            // Evaluating exactly at the duration makes the next segment start from this segment's
            // end value instead of an overshot time.
            SetAngle(wheelMode, mSegStartAngle, mSegDuration);
            SwitchMode();
        }
        else
        {
            SetAngle(wheelMode, mSegStartAngle, time);
        }

        // поворачиваем рулетку и бобульку
        rotateObject.transform.rotation = Quaternion.Euler(0f, 0f, mAngle);

        float angle = mAngle % SECTOR_ANGLE;

        // A jump of 10 degrees or more in one frame kicks the pointer to between -24.5 and -35
        // degrees and restarts its spring.
        if (wheelMode != eWheelMode.STOPPED && Math.Abs(mLastAngle - mAngle) >= 10) // если началась какая-то анимация рулетки, отскакиваем
        {
            mBobkaAngle = -35f * (0.7f + 0.3f * UnityEngine.Random.value);
            ResetBobkaSpring();
        }
        else
        {
            // Otherwise the last kick decays through the spring ease, which is fed 2.5 times the
            // time since that kick.
            mBobkaAngle = mBobkaSpringValue * (1 - EaseFuncs.Get(EaseFuncs.EaseTypes.Spring)((Time.time - mBobkaSpringTime) * 2.5f));

            // Inside the 12..22 band the pointer is pushed to -(angle - 12)·3.5, reaching -35 at
            // 22, whenever that is further back than its current angle.
            float nextSegAngle = -(angle - BOBKA_START_ANGLE) * 3.5f;
            if (angle > BOBKA_START_ANGLE && angle <= BOBKA_FINISH_ANGLE && nextSegAngle < mBobkaAngle)
            {
                mBobkaAngle = nextSegAngle;
                ResetBobkaSpring();
            }
        }
        mLastAngle = mAngle;
        wheelPointer.transform.rotation = Quaternion.Euler(0, 0, mBobkaAngle);
    }

    void ResetBobkaSpring()
    {
        mBobkaSpringValue = mBobkaAngle;
        mBobkaSpringTime = Time.time;
    }

    void TryPlaySound(float angleBefore, float volume)
    {
        // Clicks when the wheel moved at least a full sector this frame or crossed the 12-degree
        // mark within a sector; volume 0..1 maps to 0.3..1.
        if (mAngle - angleBefore >= SECTOR_ANGLE ||
            (Mathf.Repeat(angleBefore, SECTOR_ANGLE) < BOBKA_START_ANGLE && Mathf.Repeat(mAngle, SECTOR_ANGLE) > BOBKA_START_ANGLE))
        {
            AudioManager.PlaySound(AudioManager.SoundID.WHEEL_SHOT, 0.3f + 0.7f * volume);
        }
    }

    void SetAngle(eWheelMode mode, float startAngle, float t)
    {
        float angleBefore = mAngle;
        switch (mode)
        {
            case eWheelMode.IDLE:
                mAngle = startAngle;
                break;
            case eWheelMode.ACCELERATION:
                // Uniform acceleration to 360 degrees per second over 1 s covers 180 degrees and
                // hands ROTATE its speed.
                mAngle = startAngle + MAX_ROT_SPEED*t*t/2;
                TryPlaySound(angleBefore, t/ACCELERATION_TIME);
                break;
            case eWheelMode.ROTATE:
                mAngle = startAngle + MAX_ROT_SPEED*t;
                TryPlaySound(angleBefore, 1f);
                break;
            case eWheelMode.PREPARE2STOP:
                mAngle = startAngle + MAX_ROT_SPEED*t;
                TryPlaySound(angleBefore, 1f);
                break;
            case eWheelMode.DECELERATION:
                // Over the full 1.5 s this adds 540 - 270 + rest = 270 + rest degrees, so from
                // PREPARE2STOP's end at 90 - 36·target the wheel lands at rest - 36·target modulo
                // 360.
                mAngle = startAngle + MAX_ROT_SPEED*t - MAX_ROT_SPEED/DECELERATION_TIME*t*t/2 
                    + mDecelerationAlphaRest*t / mSegDuration;
                TryPlaySound(angleBefore, 1f - t/DECELERATION_TIME);
                break;
            case eWheelMode.PRESTOP_RETURN:
                mAngle = Mathf.Lerp(mPrestopFromAlpha, mPrestopToAlpha, Mathf.Clamp(EaseFuncs.Get(EaseFuncs.EaseTypes.InOutQuad)(t/mSegDuration), 0, 1));
                break;
            case eWheelMode.STOPPED:
                break;
            case eWheelMode.RESET:
                mAngle = Mathf.Lerp(mSegStartAngle, 0f, t);
                break;
            default:
                break;
        }
    }

    void SwitchMode()
    {
        // Each call advances one step, then notifies listeners with the resulting mode. That mode
        // can be later than the next step when the setter redirects, as when DECELERATION ends
        // outside the band and yields STOPPED.
        switch (wheelMode)
        {
            case eWheelMode.IDLE:
            {
                wheelMode = eWheelMode.ACCELERATION;
                break;
            }
            case eWheelMode.ACCELERATION:
            {
                wheelMode = eWheelMode.ROTATE;
                break;
            }
            case eWheelMode.ROTATE:
            {
                wheelMode = eWheelMode.PREPARE2STOP;
                break;
            }
            case eWheelMode.PREPARE2STOP:
            {
                wheelMode = eWheelMode.DECELERATION;
                break;
            }
            case eWheelMode.DECELERATION:
            {
                wheelMode = eWheelMode.PRESTOP_RETURN;
                break;
            }
            case eWheelMode.PRESTOP_RETURN:
            {
                wheelMode = eWheelMode.STOPPED;
                break;
            }
            case eWheelMode.RESET:
            {
                wheelMode = eWheelMode.IDLE;
                break;
            }
            default:
                break;
        }

        if (OnChangeMode != null)
        {
            OnChangeMode(wheelMode);
        }
    }
}
