
public class SavePatchBuildingIds : AbstractSavePatch
{
	/// <summary>
	/// Unversioned, so it runs on every load; the UNDEFINED versions are never compared.
	/// </summary>
	public SavePatchBuildingIds() : 
		base(false)
	{
		// e.g. first version to apply to
		VersionFrom = BinarySaveFormat.UNDEFINED;
		VersionTo   = BinarySaveFormat.UNDEFINED;
	}

	public override void Process()
	{
		DataCore.questCore.SanityCheck();
	}
}
