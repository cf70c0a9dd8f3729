/*
 * Extension methods that decide whether quest data may start and how an active quest is shown.
 * CanRun runs an ordered chain of checks and returns false at the first one that fails. The checks
 * cover: already active or complete, level, a cap on active quests, date window, holiday, friends,
 * root quest, UFO and secret lab rules, social availability and specific quest names. The display
 * helpers send a quest to the mini, UFO, secret lab or standard task window and show a pre-dialog
 * once. Other helpers forward state changes to the quest scroll in the main UI when it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class QuestExtensions
{
	public static bool IsComplete(this IQuest quest)
	{
		// A task counts as done if it is flagged or its progress reaches its count, with a count
		// of 0 treated as 1; GetIncompleteTasks checks only the flag.
		return quest.tasks.All(t => t.isComplete || t.progress >= Mathf.Max(1, t.count));
	}

	public static IEnumerable<IQuestTask> GetIncompleteTasks(this IQuest quest)
	{
		return quest.tasks.Where(task => !task.isComplete);
	}

	public static bool IsCancelable(this IQuest quest)
	{
		return quest.cancelable != null;
	}

	public static bool CanBeRegen(this IQuest quest)
	{
		if (quest.cancelable == null)
		{
			return false;
		}
		// A cancelable quest can be regenerated once it is canceled and its regeneration wait has
		// run out.
		return quest.cancelable.Canceled && quest.cancelable.SecondsLeftToRegen <= 0;
	}

	const string QUEST_NAME_SOCIAL1 = "l6q8_vk";
	const string QUEST_NAME_SOCIAL2 = "social2vkgames";
	const string QUEST_NAME_SOCIAL3 = "l6q8";
	public static bool CanRun(this QuestData data, QuestManager manager)
	{
		var qm = manager;
		QuestCollection qc = manager.quests;

		if (qc.IsExists(data.name))
			return false;

		if (manager.completeQuests.Contains(data.name))
			return false;

		if (data.level > DataCore.Instance.level)
			return false;

		// At 51 active quests no new quest may start.
		if (qc.Count >= 51)
			return false;

		// Secret lab quests return here, so the levelEnd, date, holiday, friends, root, social and
		// name checks below don't apply to them.
		if (data.isSecretLabQuest)
			return IsCanRunSecretLabQuest(qm, data);

		if (data.levelEnd < DataCore.Instance.level)
			return false;

		var t = DateTime.UtcNow;
		if (t < data.dateStart || t >= data.dateEnd)
			return false;

		if (data.isHoliday && !HolidayEvent.isFreeCurrency)
			return false;

		if (manager.IsFriendsQuest(data.name))
			return false;

		if (!data.isUFOQuest)
		{
			// A root that is not a known quest is ignored; a known root must be complete.
			if (!string.IsNullOrEmpty(data.root) && manager.questDatas.ContainsKey(data.root) && !manager.completeQuests.Contains(data.root))
				return false;
		}
		else
		{
			if (!IsCanRunUFOQuest(qm, data))
				return false;
		}

		if (!CanRunSocial(data))
			return false;

		if (DataCore.Instance.gemsOFF && Tutorials.GemsTutorial.IsTutorQuest(data.name))
			return false;

		// This quest also needs a valid profile with WOFSpinsDone still false.
		if (data.name == "l5q7")
		{
			if (!UserProfile.IsValid || UserProfile.WOFSpinsDone)
				return false;
		}

		return true;
	}

	private static bool IsCanRunUFOQuest(QuestManager qm, QuestData q)
	{
		var rootName = q.root;

		var isRootActive = !string.IsNullOrEmpty(rootName);
		var isAlterRootActive = !string.IsNullOrEmpty(q.alternateRoot);

		// A UFO quest with neither root nor alternate root only needs the level. Otherwise a
		// completed root, a completed alternate root or any completed UFO child unlocks it.
		if (!isRootActive && !isAlterRootActive && q.level <= DataCore.Instance.level)
			return true;

		if (isRootActive && qm.questDatas.ContainsKey(rootName) && qm.completeQuests.Contains(rootName))
			return true;

		if (isAlterRootActive && qm.questDatas.ContainsKey(q.alternateRoot) && qm.completeQuests.Contains(q.alternateRoot))
			return true;

		var children = qm.GetQuestChildren(q.name);

		if (children != null)
		{
			for (int i = 0; i < children.Count; i++)
			{
				var ch = children[i];
				if (ch.isUFOQuest && qm.completeQuests.Contains(ch.name))
				{
					return true;
				}
			}
		}

		return false;
	}

	private static bool IsCanRunSecretLabQuest(QuestManager qm, QuestData q)
	{
		// A complete root unlocks the quest, as does any complete quest named in connected; a null
		// or empty connected array leaves only the root check.
		if (qm.completeQuests.Contains(q.root))
			return true;

		if (q.connected != null && q.connected.Length > 0)
		{
			for (int i = 0; i < q.connected.Length; i++)
			{
				if (qm.completeQuests.Contains(q.connected[i]))
				{
					return true;
				}
			}
		}

		return false;
	}

	private static bool CanRunSocial(QuestData data)
	{
		var isVkInstalled = SocialPlugins.Vkontakte.instaledFromCatalog;
		var vkProvider = Core.SocialManager.GetProvider<VkontakteProvider>();
		
		// The first and third names exclude each other. The first needs the VK app installed from
		// the catalog or the provider available, the third needs neither, and the second needs
		// only the catalog install.
		switch (data.name)
		{
			case QUEST_NAME_SOCIAL1:
				return isVkInstalled || vkProvider.IsAvailable;
			case QUEST_NAME_SOCIAL2:
				return isVkInstalled;
			case QUEST_NAME_SOCIAL3:
				return !isVkInstalled && !vkProvider.IsAvailable;
			default:
				return true;
		}
	}
	
	public static string ResolveDestId(string id)
	{
		if (!Render.IsInitialized)
		{
			return id;
		}
		// Returns the Name of the first building tile whose CheckId accepts the id; before the
		// renderer is set up, or with no match, the id comes back unchanged.
		var fb = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(x => x.CheckId(id));
		if (fb != null)
		{
			return fb.Name;
		}
		return id;
	}
	
	public static string GetDestCountsString<T>(this IList<T> tasks) where T : IQuestTaskData
	{
		// Two tasks give a string such as "a:5,b:3", with ids resolved to building names.
		return string.Join(",", new List<String> (tasks.Select(t => ResolveDestId(t.destID) + ":" + t.count)).ToArray ());
	}
	public static string GetProductStorageVsDestCountsString<T>(this IList<T> tasks) where T : IQuestTaskData
	{
		var storage = DataCore.Instance.productStorage;
		// Each entry reads name:stored/needed, such as "a:2/5"; the storage lookup uses the raw
		// destID, not the resolved name.
		return string.Join(",", new List<String> (tasks.Select(t => ResolveDestId(t.destID) + ":" + storage[t.destID] + "/" + t.count)).ToArray ());
	}
	
	public static bool HasDialog(this IQuest quest)
	{
		return quest.dialogStart != null && DataCore.Instance.dialogData.ContainsKey(quest.dialogStart);
	}
		
	public static void ShowDialog(this IQuest quest)
	{
		if (quest.isMiniQuest)
		{
			if (quest.tasks[0].type == TaskData.eTaskType.miniQuestClickToComplete)
			{
				DataCore.questCore.ShowedClickToCompleteWindow();
				// Click-to-complete mini quests first notify the quest core, then queue the auto
				// tasks window.
				WindowsController.EnqueueWindow(Prefabs.GUIWndAutoQuestTasksLight, quest, true);
			}
			else
			{
				WindowsController.EnqueueWindow(Prefabs.WndTasksLight, quest, true);
			}
			return;
		}
		
		if (quest.isUFOQuest)
		{
			// A UFO quest in the DEFAULT state opens the bay window; any other state opens the UFO
			// view.
			if (quest.state == QuestManager.eState.DEFAULT)
			{
				UFOUtility.ShowUFOBayWin(quest);
			}
			else
			{
				UFOUtility.ShowUFO();	
			}
			return;
		}
		
		if (!quest.preDialogueViewed && HasDialog(quest))
		{
	        var data = DataCore.Instance.dialogData[quest.dialogStart];
	        
	        // The flag is set before the dialog opens, so the pre-dialog shows once per quest.
	        quest.preDialogueViewed = true;
	        
			string questName = quest.name;
			
			if (quest.name == "l1q1")
			{
				// For the first quest, the variant string switches both the dialog and the name it
				// is shown under, and the variant is stored.
				var abType = "b";
				if (abType != null && abType.ToLower().Equals("b"))
				{
					questName = "l1q100";
					data = DataCore.Instance.dialogData["l100q1_DialogStart"];
					
					DataVault.SetValue("ABTest1stDialog", abType);
				}
			}
			if (quest.name == "l5q7")
			{
				SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.QuestRepairPredialog);
			}
			
	        GUIWndDialog.Show(data, questName);
		}
		
		if (quest.tasks.Count > 0 && quest.tasks[0].type == TaskData.eTaskType.joinToSocialGroup)
		{
			SceneControl.Instance.CheckVKSubscribes();
		}
		// Every quest that is neither mini nor UFO ends by queuing the tasks window, after any
		// pre-dialog.
		WindowsController.EnqueueWindow(Prefabs.WndTasks, quest, false);
	}
	
	public static void ShowTasksWindow(this IQuest quest)
	{
		// Runs only in NORMAL mode for visible quests. Secret lab quests get their own window;
		// others open the dialog only if they are not complete and the completion attempt returns
		// false.
		if (DataCore.Instance.currentMode == DataCore.eModes.NORMAL && quest.visible)
		{
			if (quest.isSecretLabQuest)
			{
				Debug.LogError("state="+quest.state);
				GUIWndSecretLabTasks.ShowTasksWindow(quest);
			}
			else if (!quest.IsComplete() && !quest.TryComplete())
				quest.ShowDialog();
		}
	}
	
	public static void UpdateQuestStateGUI(this IQuest quest)
	{
        // Invisible quests never reach the scroll; HintQuest and RemoveUI skip this check.
        if (!quest.visible)
			return;
            
		UIController uiController = SceneControl.Instance.mainUIController;
		if (uiController != null && uiController.guiQuestsScroll != null)
			uiController.guiQuestsScroll.UpdateQuestInfo(quest);
	}
	
	public static void HintQuest(this IQuest quest)
	{
		UIController uiController = SceneControl.Instance.mainUIController;
		if (uiController != null && uiController.guiQuestsScroll != null)
			uiController.guiQuestsScroll.HintQuest(quest);
	}
	
	public static void RemoveUI(this IQuest quest)
	{
		UIController uiController = SceneControl.Instance.mainUIController;
		if (uiController != null && uiController.guiQuestsScroll != null)
			uiController.guiQuestsScroll.RemoveQuestInfo(quest);
	}
}
