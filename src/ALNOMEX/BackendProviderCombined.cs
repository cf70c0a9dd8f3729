// Joins two server clients: calls that do not wait go through the first, calls that wait through the second.
// The session and user ids are kept on both.
using System;

namespace ALNOMEX
{
	public class BackendProviderCombined : IBackendProvider
	{
		/// <summary>
		/// Pairs one backend from each provider. Every call goes to exactly one of them, while the
		/// identifiers are written to both.
		/// </summary>
		class Combined : IBackend
		{
			readonly IBackend forAsync;
			readonly IBackend forSync;

			public Combined(IBackend forAsync, IBackend forSync)
			{
				this.forAsync = forAsync;
				this.forSync = forSync;
			}

			public IAsyncResult InvokeAsync(CommandsPack commands, Action<BackEndResult> onResult, bool commandTypeAsync)
			{
				return forAsync.InvokeAsync(commands, onResult, commandTypeAsync);
			}

			public BackEndResult Invoke(CommandsPack commands)
			{
				return forSync.Invoke(commands);
			}

			/// <summary>
			/// Reads come from the async backend only. The setter writes the same value to both, so
			/// they agree as long as the value is set through this wrapper.
			/// </summary>
			public string SessionIdentifier
			{
				get { return forAsync.SessionIdentifier; }
				set { forAsync.SessionIdentifier = value; forSync.SessionIdentifier = value; }
			}

			public string UserIdentifier
			{
				get { return forAsync.UserIdentifier; }
				set { forAsync.UserIdentifier = value; forSync.UserIdentifier = value; }
			}
		}

		readonly IBackendProvider forAsync;
		readonly IBackendProvider forSync;

		public BackendProviderCombined(IBackendProvider forAsync, IBackendProvider forSync)
		{
			if (forAsync == null)
			{
				throw new ArgumentNullException("forAsync");
			}
			if (forSync == null)
			{
				throw new ArgumentNullException("forSync");
			}
			this.forAsync = forAsync;
			this.forSync = forSync;
		}

		/// <summary>
		/// Both backends are built from the same url and timeout.
		/// </summary>
		public IBackend Create(string url, int timeout)
		{
			return new Combined(forAsync.Create(url, timeout), forSync.Create(url, timeout));
		}
	}
}
