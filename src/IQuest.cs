/// <summary>
/// Runtime quest that combines IQuestData with binary load and save. It adds live state: owning
/// manager, kind flags, current timer, visibility, state, whether the pre-dialogue was viewed, an
/// arrow target building, a parent quest, its task collection and cancel support. It offers calls
/// to reset state, attempt completion, destroy and show the completion window.
/// </summary>
public interface IQuest : IQuestData, IStateLoadable, IStateWritable
{
    #region IQuest

    QuestManager manager { get; }
    bool isMiniQuest { get; }
    bool isUFOQuest { get; }
    bool isSecretLabQuest { get; }
    int curTimer { get; }
    bool visible { get; set; }
    QuestManager.eState state { get; set; }
    bool preDialogueViewed { get; set; }
    ITileBuilding ArrowTarget { get; set; }
    IQuest parent { get; }
    QuestTaskCollection tasks { get; }
    ICancelableQuest cancelable { get; }

    void ResetState();
    bool TryComplete();
    void Destroy();
    void ShowCompleteWindow();

    #endregion
}
