/// <summary>
/// Target for writing a save: file info, format, a call that takes the data bytes, and a Commit
/// step.
/// </summary>
public interface IStateWriteContext
{
    ISaveFileInfo info { get; }
    BinarySaveFormat format { get; }

    void SetupData(byte[] data);
    void Commit();
}
