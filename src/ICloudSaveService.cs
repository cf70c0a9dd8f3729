/// <summary>
/// Cloud save access: raw save bytes and metadata can be read and written, and save conflicts are
/// handed to the resolver it supplies.
/// </summary>
public interface ICloudSaveService
{
	ISaveConflictResolver GetConflictResolver();
	ISaveInfo GetCurrentSaveInfo();

	void SetSaveMetadata( SaveMetadata meta );
	byte[] GetSaveData();
	void SetSaveData(byte[] data, SaveMetadata info);
}
