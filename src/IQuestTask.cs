/// <summary>
/// Live quest task that adds the owning quest, a special-behaviour object, progress, a completion
/// flag and a skip action to its task data.
/// </summary>
public interface IQuestTask : IQuestTaskData, IStateLoadable, IStateWritable
{
    IQuest quest { get; }
    IQuestTaskSpecial special { get; }

    int progress { get; }
    bool isComplete { get; }

    void Skip();
}
