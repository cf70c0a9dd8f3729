/// <summary>
/// Which save is picked: the local one or the cloud one.
/// </summary>
public enum SaveChoose
{
	Local, 
	Cloud
}
