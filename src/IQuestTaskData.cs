/// <summary>
/// Task description that is saveable in binary form: name, task type, destination id, required
/// count, level, skip cost, image with a building-image flag, and localized name and description.
/// </summary>
public interface IQuestTaskData : IStateLoadable, IStateWritable
{
    string name { get; }
    TaskData.eTaskType type { get; }
    string destID { get; }
    int count { get; }
    int level { get; }
    int costSkip { get; }
    string image { get; }
    bool isImageBuilding { get; }
    string localizedName { get; }
    string localizedDescription { get; }
}
