/*
 * Shows the daily bonus icon in one of three states: a ready marker when a bonus can be claimed, a
 * countdown until the next one, or nothing. UpdateState picks the state. When the network is
 * reachable it asks for the user profile, and otherwise it uses the locally known next-bonus time.
 * Update ticks the countdown each frame and calls UpdateState again once that time is reached.
 * Other code refreshes the icon through UpdateIconState, which does nothing while no instance is
 * set.
 */
using System;
using UnityEngine;

public class GUIDailyBonusIcon : MonoBehaviour
{
    public GameObject goTimer;
    public tk2dTextMesh lblTimer;
    public static GUIDailyBonusIcon instance = null;
    public tk2dSprite iconReady;

    /// <summary>
    /// Only read while timerActive is true; a missing next-bonus time is stored as
    /// DateTime.MinValue, which keeps the timer off.
    /// </summary>
    private DateTime NextDBTime = DateTime.Now;
    private bool timerActive = false;
    /// <summary>
    /// Last whole-second value written to the label, so the text is rebuilt at most once per
    /// second; -1 forces the first write.
    /// </summary>
    private int mLastTime = -1;

    private void Awake()
    {
        goTimer.SetActive(false);
        iconReady.gameObject.SetActive(false);

        GUIDailyBonusIcon.instance = this;
    }

    public static void UpdateIconState(bool canShowDB = true)
    {
        if (GUIDailyBonusIcon.instance)
        {
            GUIDailyBonusIcon.instance.UpdateState(canShowDB);
        }
    }

    public void UpdateState(bool canShowDB)
    {
        if (canShowDB)
        {
            if(Application.internetReachability != NetworkReachability.NotReachable)
            {
                ALNOMEX.IAsyncCallback<UserProfile> cb = UserProfile.Request((UserProfile profile) =>
                {
                    // Any pending bonus in the profile shows the ready marker, and the countdown
                    // is then stopped.
                    if (profile.dailyBonuses.Count > 0)
                    {
                        iconReady.gameObject.SetActive(true);
                        goTimer.SetActive(false);
                        timerActive = false;
                    }
                    else
                    {
                        iconReady.gameObject.SetActive(false);
                        NextDBTime = DailyBonusLoader.GetTimeToNextBonus() ?? DateTime.MinValue;
                        timerActive = NextDBTime > DateTime.Now;
                        goTimer.SetActive(timerActive);
                    }
                }, () =>
                {
                    // Same local rule as the offline branch below.
                    NextDBTime = DailyBonusLoader.GetTimeToNextBonus() ?? DateTime.MinValue;
                    timerActive = NextDBTime > DateTime.Now;
                    goTimer.SetActive(timerActive);

                    iconReady.gameObject.SetActive(!timerActive && (NextDBTime > DateTime.MinValue));
                }, false);
            }
            else
            {
                NextDBTime = DailyBonusLoader.GetTimeToNextBonus() ?? DateTime.MinValue;
                timerActive = NextDBTime > DateTime.Now;
                goTimer.SetActive(timerActive);

                // For example, a next time of 10:00 with the clock at 10:05 gives timer off and
                // ready shown; a null time becomes MinValue and hides both.
                iconReady.gameObject.SetActive(!timerActive && (NextDBTime > DateTime.MinValue));
            }
        }
        else
        {
            goTimer.SetActive(false);
            iconReady.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (timerActive)
        {
            // The cast truncates toward zero, so 90.7 seconds left shows as 90.
            int newTimeStamp = (int)(NextDBTime - DateTime.Now).TotalSeconds;

            if (newTimeStamp != mLastTime)
            {
                mLastTime = newTimeStamp;
                Utilities.setText(lblTimer, Utilities.timeFromInt(newTimeStamp, Utilities.TimeFormat.HH_MM_SS));
            }
            
            if (NextDBTime <= DateTime.Now)
            {
                UpdateState(true);
            }
        }
    }
}
