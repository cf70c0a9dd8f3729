/*
 * Fills one day entry of a reward list. Init writes the day caption and the optional reward count,
 * then hides or grays parts by state. Upcoming days hide both marks and gray their sprites, past
 * days hide only the today marker, and the current day hides only the check mark.
 */
using UnityEngine;

public class GUIDailyBonusDayReward : MonoBehaviour
{
	public tk2dTextMesh lblReward;
    public tk2dTextMesh lblDay;
    public tk2dBaseSprite iconCheck;
    public tk2dBaseSprite iconToday;
    public tk2dBaseSprite iconReward;
    public tk2dBaseSprite[] grayscaledItems;
    public tk2dTextMesh[] grayscaledTextItems;

    public enum eState
    {
        UNCOMPLETE,//не пройдено и не сегодня
        COMPLETE_TODAY,//так сказать текущий день
        COMPLETE//пройдено
    }
    
    /// <summary>
    /// lblReward and iconCheck may be left unassigned. iconToday must be set for every state except
    /// COMPLETE_TODAY.
    /// </summary>
    public void Init(eState state, int day, int reward)
    {
        Utilities.setText(lblDay, Localize.Text("DAY") + " " + day);
        if (lblReward != null) {
			Utilities.setText( lblReward, string.Empty + reward );
		}

        switch (state)
        {
            case eState.UNCOMPLETE:
                if(iconCheck != null)
                    iconCheck.gameObject.SetActive(false);
                iconToday.gameObject.SetActive(false);
                foreach (var item in grayscaledItems)
                {
                    item.blackAndWhite = true;
                }
                break;
            case eState.COMPLETE:
                iconToday.gameObject.SetActive(false);
                break;
            case eState.COMPLETE_TODAY:
                if (iconCheck != null)
                    iconCheck.gameObject.SetActive(false);
                break;
        }
    }
}
