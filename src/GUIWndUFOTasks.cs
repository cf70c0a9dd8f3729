/*
 * Lists a UFO quest's title, description, XP reward and up to three tasks while its products are
 * still being gathered. LoadBay opens the ruby skip confirmation. ShowDialogAgain closes the
 * window, replays the opening dialogue and then reopens the matching bay window. WindowIsActive
 * closes the window once the quest is complete, for example when a skip bought on top of it has
 * finished the quest.
 */
using System;
using UnityEngine;

public class GUIWndUFOTasks : GUIWindow
{
    public tk2dTextMesh lblTitle;
    public tk2dTextMesh lblDescription;
    public tk2dTextMesh lblXPReward;
    public GUIUFOTask[] UFOTasks;
    public GameObject btnShowDialogue;
    public Transform characterTransform;

    private IQuest _quest = null;
    private int _skipCost;

    public void SetData(IQuest quest)
    {
        _quest = quest;
        _skipCost = 0;
        lblTitle.text = quest.localizedName;
        lblDescription.text = quest.localizedDescription;
        lblXPReward.text = quest.earnExp.ToString();
        btnShowDialogue.SetActive(quest.HasDialog());

        for (int i = 0; i < 3; ++i)
        {
            if (i < quest.tasks.Count)
            {
                UFOTasks[i].gameObject.SetActive(true);
                // Totals the skip cost of every shown task, whether or not its products are
                // already in stock.
                _skipCost += quest.tasks[i].costSkip;
                UFOTasks[i].SetData(quest.tasks[i]);
            }
            else
            {
                UFOTasks[i].gameObject.SetActive(false);
            }
        }

        if (_quest.characterImage != null)
        {
            CharacterData.BuildCharacterAbout(characterTransform.gameObject, _quest.characterImage,
                                          CharacterData.charPresentType.CHARACTER_QUEST);
        }
        else Debug.LogError("not found character image for quest:" + quest.name);
    }

    public override void WindowIsActive()
    {
        base.WindowIsActive();
        if (_quest.IsComplete())
            CloseSelf();
    }

    private void LoadBay()
    {
        WindowsController.EnqueueWindow(Prefabs.WndUFOSkipConfirm, _quest);
    }

    private void ShowDialogAgain()
    {
        // The dialogue is started from the close handler, so it appears only after this window is
        // gone. When it ends, UFOUtility picks the load or tasks window again.
        OnWindowClosed += delegate { GUIWndDialog.ShowOver(_quest.dialogStart, _quest.name, 0, null, () => UFOUtility.ShowUFOBayWin(_quest)); };
        CloseSelf();
    }
}
