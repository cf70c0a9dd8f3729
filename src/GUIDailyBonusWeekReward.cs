/*
 * Styles one weekly reward slot by state: UNCOMPLETE greys the background and reward icon and
 * hides the check, and WILL_COMPLETE_NEXT_WEEK greys only the background and hides the check.
 */
using UnityEngine;

public class GUIDailyBonusWeekReward : MonoBehaviour
{
    public enum eState { UNCOMPLETE = 0, COMPLETE, WILL_COMPLETE_NEXT_WEEK };
    public tk2dBaseSprite background;
    public tk2dBaseSprite iconReward;
    public tk2dBaseSprite iconCheck;

    public void SetState(eState state)
    {
        switch (state)
        {
            case eState.COMPLETE:
                // Nothing is reset here, so a slot greyed earlier stays grey if later set to
                // COMPLETE.
                break;
            case eState.UNCOMPLETE:
                this.background.blackAndWhite = true;
                this.iconReward.blackAndWhite = true;
                this.iconCheck.gameObject.SetActive(false);
                break;
            case eState.WILL_COMPLETE_NEXT_WEEK:
                this.background.blackAndWhite = true;
                this.iconCheck.gameObject.SetActive(false);
                break;
        }
    }
}
