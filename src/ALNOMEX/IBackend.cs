// A connection to the game's server: sends a batch of commands and hands back the server's reply.
using System;

namespace ALNOMEX
{
	public interface IBackend
	{
		// Sends without waiting; onResult gets the reply (or the client's own error) once, before the call completes.
		IAsyncResult InvokeAsync(CommandsPack commands, Action<BackEndResult> onResult, bool commandTypeAsync);

		// Sends and waits for the reply.
		BackEndResult Invoke(CommandsPack commands);

		string SessionIdentifier { get; set; }

		string UserIdentifier { get; set; }
	}
}
