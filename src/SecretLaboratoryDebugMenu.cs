
/// <summary>
/// Debug menu action: for each quest whose first task is a SecretLabProduct task, tops up storage
/// to each task's count. For example, stock 2 against count 5 adds 3.
/// </summary>
static class SecretLaboratoryDebugMenu
{
	[DebugMenuAttribute("Mechanics/SecretLab", "add products")]
	public static void AddProducts()
	{
		
		QuestManager quests = DataCore.questCore;
		Inventory<string> productStorage = DataCore.Instance.productStorage;
		
		foreach(IQuest quest in quests.quests)
		{
			if ((quest.tasks.Count > 0) 
				&& (quest.tasks[0].type == TaskData.eTaskType.SecretLabProduct))
			{
				foreach(IQuestTask task in quest.tasks)
				{
					if (!productStorage.ContainsKey(task.destID) ||
					    productStorage[task.destID] < task.count)
						productStorage.Add(task.destID, 
						                   task.count - productStorage[task.destID]);
				}
			}
		}
	}
}
