/// <summary>
/// A mapped string entry: numeric id, its value and its string id.
/// </summary>
public interface IStateStringId
{
    int id { get; }
    string value { get; }
    string stringId { get; }
}
