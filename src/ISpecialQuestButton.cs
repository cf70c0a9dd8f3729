/// <summary>
/// Button for a special quest that refreshes its state, shows a task's progress, checks whether a
/// quest is its own, and shows its target.
/// </summary>
public interface ISpecialQuestButton
{
	void UpdateState();
	void ShowProgress(IQuestTask task);
	bool IsSelfQuest(IQuest quest);
	void ShowTarget();
}
