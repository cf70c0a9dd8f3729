/// <summary>
/// Save file in local storage.
/// </summary>
public class LocalSaveFile : SaveFileInfo
{
	/// <summary>
	/// The default save pair has primary "Save" and backup "BackSave", both resolved by
	/// SaveFileInfo to .dat files in the save directory.
	/// </summary>
	public static readonly ISaveFileInfo Info =
		new LocalSaveFile("Save", "BackSave");

	private string mName;
	private string mBakSave;

	/// <summary>
	/// Custom saves get no backup name, so GetPathToBackupSaveFile returns null and no backup is
	/// kept.
	/// </summary>
	public LocalSaveFile(string name)
		: this(name, null)
	{

	}

	private LocalSaveFile(string name, string bak)
	{
		mName = name;
		mBakSave = bak;
	}

	protected override string GetSaveFileNameWithoutExtension()
	{
		return mName;
	}

	protected override string GetBackupSaveFile()
	{
		return mBakSave;
	}
}
