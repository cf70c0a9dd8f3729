/// <summary>
/// Returns the string id entry for a string value while writing a save.
/// </summary>
public interface IStateWriteStringMap
{
    IStateStringId GetStringId(string value);
}
