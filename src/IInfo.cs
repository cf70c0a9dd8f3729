// Something that writes its state into an IInfoStorage node and reads it back from one.
public interface IInfo
{
	void Store(IInfoStorage storage);
	void Restore(IInfoStorage storage);
}
