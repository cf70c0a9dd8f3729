// Makes the plain server client (BackEnd): waits for replies on the calling thread or on a worker thread.
namespace ALNOMEX
{
	public class BackendProvider : IBackendProvider
	{
		public IBackend Create(string url, int timeout)
		{
			return new BackEnd(url, timeout);
		}
	}
}
