/*
 * Keeps a progress bar in step with the player's XP. Every 2 seconds, once data is current, quest
 * data exists, labels may update and no window is busy, Refresh compares xp plus level with the
 * last seen sum. When the sum differs, it tweens the bar over 0.5 s to the share of the current
 * level's XP already earned.
 */
using UnityEngine;
using System.Collections;

public class XpControl : MonoBehaviour
{
    public AqProgress progressComponent;

    const float updateXpRepeatRate = 2.0f;
    int mLastHash = -1;

    private void RefreshData(float percentNewVal)
    {
        float percentBefore = progressComponent.Percent;

        if (percentBefore == percentNewVal)
        {
            return;
        }

        Hashtable parameters = iTween.Hash(
                "from", percentBefore,
                "to", percentNewVal,
                "time", 0.5f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onupdate", "OnItweenUpdate");
        // iTween drives the value and calls OnItweenUpdate by name each step, which writes it to
        // the bar.
        iTween.ValueTo(gameObject, parameters);
    }

    private void OnItweenUpdate(System.Single value)
    {
        progressComponent.Percent = value;
    }

    void Awake()
    {
        InvokeRepeating("UpdateXP", updateXpRepeatRate, updateXpRepeatRate);
    }

    void UpdateXP()
    {
        if (!DataCore.AllDataIsActual)
            return;

        if (DataCore.Instance.questManager == null)
            return;

        if (!Render.Instance.labelsUpdateEnabled)
            return;

        if (WindowsController.Instance != null && !WindowsController.Instance.isWindowsControllerFree())
            return;

        Refresh();
    }

    int GetHash()
    {
        return DataCore.Instance.xp + DataCore.Instance.level;
    }

    public void Refresh()
    {
        // Because the sum is stored before the bar updates, repeated calls with unchanged xp and
        // level do nothing.
        if (mLastHash == GetHash())
            return;
        mLastHash = GetHash();

        float xpForCompleteCurrentLevel = DataCore.Instance.questManager.gameProgress.xpForCompleteCurrentLevel;
        float xpEarnedOnCurrentLevel = DataCore.Instance.questManager.gameProgress.xpEarnedOnCurrentLevel;
        // Percent runs 0..100; for example, 30 of 120 XP gives 25.
        RefreshData(100.0f * (xpEarnedOnCurrentLevel / xpForCompleteCurrentLevel));
    }
}
