/*
 * Estimates how long until a task's pending building work finishes, by scanning the building
 * tiles.
 */
using System.Linq;

public static class QuestTaskExtensions
{
	public static float CheckForStartedReturnTimeLeft(this IQuestTask task)
	{
		var layer = Render.Getlayer_Buildings();
		if (layer == null) 
			return -1;
		// Matches tiles that are building, upgrading or producing the task's target, according to
		// the task type. The shortest wait wins; -1 means no layer or no match.
		var waits = from tile in layer.AllTiles.Cast<ITileBuilding>()
                        where (task.type == TaskData.eTaskType.build && tile.Name == task.destID && tile.IsConstructing)
			|| (task.type == TaskData.eTaskType.upgradeBuild && tile.Name == task.destID && tile.IsUpgrading)
			|| (task.type == TaskData.eTaskType.product && tile.IsProdutionInProgress && tile.ActiveProduct.Name == task.destID)
			select (float?)tile.WaitTime;

		var waitTime = waits.Min();
		return waitTime != null
				? (float)waitTime.Value
				: -1;
	}
}
