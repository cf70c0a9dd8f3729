/// <summary>
/// Looks up a saved string entry either by numeric id or by its string id.
/// </summary>
public interface IStateLoadStringMap
{
    IStateStringId GetStringId(int id);
    IStateStringId GetStringId(string stringId);
}
