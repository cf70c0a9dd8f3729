/// <summary>
/// Base for save patches: subclasses set the version range and the IsVersioned flag, and Process
/// applies the change.
/// </summary>
public abstract class AbstractSavePatch
{
	public BinarySaveFormat VersionFrom
	{
		get;
		protected set;
	}
	
	public BinarySaveFormat VersionTo
	{
		get;
		protected set;
	}
	
	public bool IsVersioned
	{
		get;
		protected set;
	}
	
	public AbstractSavePatch(bool bVersioned)
	{
		IsVersioned = bVersioned;
	}

	public abstract void Process();
}
