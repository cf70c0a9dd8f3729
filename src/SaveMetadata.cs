/// <summary>
/// Plain save metadata: pay count, session count, version, and an inactual value.
/// </summary>
public struct SaveMetadata
{
	public int countPays;
	public int countSessions;
	public int version;
	public int inactual;
}
