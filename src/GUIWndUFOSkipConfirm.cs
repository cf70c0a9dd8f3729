/*
 * Offers to finish a UFO quest for rubies. SetData prices only the tasks that still lack products,
 * adding their costSkip values, and doubles the sum when BreakdownEnabled is off. For example,
 * costs of 4 and 6 with only the first task short give 4, or 8 when doubled. Buy skips every task
 * once the rubies have been taken, then tries to complete the quest.
 */
using UnityEngine;

public class GUIWndUFOSkipConfirm : GUIWindow
{
    public tk2dTextMesh lblDescriptionSkip;
    public tk2dTextMesh lblSkipPrice;
    public tk2dTextMesh lblLoad;
    public GameObject ruby;

    private IQuest _quest = null;
    private int skipRubyPrice = 0;

    public void SetData(IQuest quest)
    {
        _quest = quest;

        foreach (IQuestTask task in _quest.tasks)
        {
            if (!dataCore.productStorage.ContainsKey(task.destID) || dataCore.productStorage[task.destID] < task.count)
                skipRubyPrice += task.costSkip;
        }
        if (!UserProfile.BreakdownEnabled)
            skipRubyPrice *= 2;
        lblSkipPrice.text = skipRubyPrice.ToString();
        alignObjectGroups();
    }

    private void Buy()
    {
        // Nothing happens unless the rubies are actually deducted.
        if (DataCore.UseRubies(skipRubyPrice))
        {
            foreach (IQuestTask task in _quest.tasks)
            {
                task.Skip();
                Analytics.QuestSkipTask(_quest, task);
            }
            WindowsController.Instance.CloseAllWindows();
            UFOUtility.TryCompleteUFOQuest(_quest);
        }
    }
}
