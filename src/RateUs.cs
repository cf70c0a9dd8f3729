/*
 * Keeps one static flag that decides whether ShowWindow queues the rate prompt. Rating or
 * cancelling clears the flag, and it is written to the generic config before save and read back
 * after load.
 */
using UnityEngine;

public class RateUs : ScriptableObject
{
    static bool showRateUs = true;

    public static void ShowWindow()
    {
        if (showRateUs)
        {
            Core.TaskManager.AddToQueue(ScriptableObject.CreateInstance<RateUsTask>(), TaskManager.Priority.HIGH);
        }
    }

    public static void ProcessRate()
    {
        Core.OpenURL(GameInfo.MARKET_GAME_URL, 0.3f);
        // Cleared after the store link opens, so later ShowWindow calls queue nothing.
        showRateUs = false;
    }

    public static void SwitchRateUsOn(bool isOn)
    {
        showRateUs = isOn;
    }
	
    public static void ProcessCancel()
    {
        showRateUs = false;
    }

    public static void OnPreSave()
    {
        SceneControl.Instance.genericConfig["showRateUs"] = showRateUs;
    }

    public static void OnPostLoad()
    {
        showRateUs = SceneControl.Instance.genericConfig["showRateUs", true];
    }
}
