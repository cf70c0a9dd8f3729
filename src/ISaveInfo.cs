/// <summary>
/// Pairs a save's info with its metadata.
/// </summary>
public interface ISaveInfo
{
	SaveInfo info { get; }

	SaveMetadata metadata { get; }
}
