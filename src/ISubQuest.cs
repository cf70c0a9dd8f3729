/// <summary>
/// Quest that also reports a count through SubDatasCount.
/// </summary>
public interface ISubQuest : IQuest
{
    int SubDatasCount { get; }
}
