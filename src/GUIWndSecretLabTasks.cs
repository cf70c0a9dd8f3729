/*
 * Lists up to three tasks of one lab quest, with its title, description and character.
 * ShowTasksWindow first plays the quest's opening dialogue once, then calls itself again to
 * enqueue WndLabTasks, and the caller's onComplete runs when that window closes. Each task row is
 * a GUISecretLabTask. The window closes itself when it becomes active again with the quest
 * complete.
 */
using UnityEngine;
using System;

public class GUIWndSecretLabTasks : GUIWindow
{
	private const string COMMON_QUEST_NAME_LOC_KEY = "quest_sl_common_name";
	private const string COMMON_QUEST_DESCR_LOC_KEY = "quest_sl_common_description";
	/// <summary>
	/// Same key GUISecretLabTask uses for descriptions starting with "task_".
	/// </summary>
	public const string COMMON_TASK_DESCR_LOC_KEY = "task_sl_common_description";

	public tk2dTextMesh lblTitle;
	public tk2dTextMesh lblDescription;
	public GUISecretLabTask[] LabTasks;
	public GameObject btnShowDialogue;
	public Transform characterTransform;
	
	IQuest _quest;
	
	public static void ShowTasksWindow (IQuest quest, Action onComplete = null)
	{
		if (!(quest.preDialogueViewed) && 
			QuestExtensions.HasDialog(quest))
		{
			// The flag is set before the dialogue opens, so the recursive call after it closes
			// takes the enqueue branch.
			quest.preDialogueViewed = true;
			GUIWndDialog.ShowOver(
				quest.dialogStart, quest.name, 0,
				null,
				()=>ShowTasksWindow(quest, onComplete));
		}
		else
			WindowsController.EnqueueWindow(Prefabs.WndLabTasks, quest, true, window=>onComplete.Fire());
	}
	
	public void SetData (IQuest quest)
	{
		_quest = quest;
		
        // Names and descriptions still starting with "quest_" are replaced by the shared lab text.
        if (quest.localizedName.StartsWith("quest_"))
            lblTitle.text = Localize.Text(COMMON_QUEST_NAME_LOC_KEY);
        else
		    lblTitle.text = quest.localizedName;

        if (quest.localizedDescription.StartsWith("quest_"))
            lblDescription.text = Localize.Text(COMMON_QUEST_DESCR_LOC_KEY);
        else
            lblDescription.text = quest.localizedDescription;
		
		btnShowDialogue.SetActive(QuestExtensions.HasDialog(quest));
		
		// Three slots are fixed: LabTasks needs at least three entries, unused slots are hidden,
		// and tasks past the third are not shown.
		for (int i = 0; i < 3; i++)
		{
			if(i < quest.tasks.Count)
			{
				LabTasks[i].gameObject.SetActive(true);
				LabTasks[i].SetData(quest.tasks[i]);
			}
			else
			{
				LabTasks[i].gameObject.SetActive(false);
			}
		}
		
		if (_quest.characterImage != null)
		{
			CharacterData.BuildCharacterAbout(characterTransform.gameObject, _quest.characterImage, CharacterData.charPresentType.CHARACTER_QUEST);
		}
		else 
		{
			Debug.LogError("not found character image for quest:" + quest.name);
		}
	}

	public override void WindowIsActive()
	{
		base.WindowIsActive();

		if (_quest.IsComplete())
		{
			CloseSelf();
		}
	}

	void ShowDialogAgain()
	{
		// The handler queues the dialogue for after this window closes, and the dialogue's own
		// close reopens the task list, so the order is close, dialogue, then the tasks again.
		this.OnWindowClosed +=
			(a) =>GUIWndDialog.ShowOver(_quest.dialogStart, _quest.name, 0,
		                            null,
		                            ()=>{
			WindowsController.EnqueueWindow(Prefabs.WndLabTasks, _quest);
		});
		CloseSelf();
	}
}
