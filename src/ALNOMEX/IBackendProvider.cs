// Makes the connection to the game's server at an address, with a timeout in milliseconds.
namespace ALNOMEX
{
	public interface IBackendProvider
	{
		IBackend Create(string url, int timeout);
	}
}
