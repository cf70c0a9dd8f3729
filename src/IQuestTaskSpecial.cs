/// <summary>
/// Extra task behaviour: show the destination, report whether the task can advance or is in
/// progress, and give a localized description.
/// </summary>
public interface IQuestTaskSpecial
{
    void ShowDestination();
    bool CanAdvance();
    bool IsInProgress();

    string localizedDescription { get; }
}
