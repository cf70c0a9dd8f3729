// Makes the server client that waits for replies in a coroutine of the engine's frame loop, so results are
// handed over on the game's thread. For testing the network: DebugDelay holds each call back that many seconds,
// DebugAlwaysError fails each call with NET_COMM_ERROR without sending it.
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace ALNOMEX
{
	public class BackendProviderUnityEngine : IBackendProvider
	{
		public static int DebugDelay;
		public static bool DebugAlwaysError;

		class Call : IAsyncResult
		{
			readonly ManualResetEvent done = new ManualResetEvent(false);

			public bool IsCompleted { get; private set; }
			public WaitHandle AsyncWaitHandle { get { return done; } }
			public object AsyncState { get { return null; } }
			public bool CompletedSynchronously { get { return false; } }

			public void Complete()
			{
				IsCompleted = true;
				done.Set();
			}
		}

		class EngineBackEnd : BackEnd
		{
			public EngineBackEnd(string url, int timeout)
				: base(url, timeout)
			{
			}

			public override IAsyncResult InvokeAsync(CommandsPack commands, Action<BackEndResult> onResult, bool commandTypeAsync)
			{
				if (commands == null)
				{
					throw new ArgumentNullException("commands");
				}
				var call = new Call();
				CoroutineHelper.StartCoroutineWrapper(Send(CreateRequest(commands, commandTypeAsync), onResult, call));
				return call;
			}

			IEnumerator Send(string body, Action<BackEndResult> onResult, Call call)
			{
				if (DebugDelay > 0)
				{
					yield return new WaitForSecondsRealtime(DebugDelay);
				}
				BackEndResult result;
				if (DebugAlwaysError)
				{
					result = new BackEndResult(CommandStatus.ERROR, CommandCode.NET_COMM_ERROR, "DebugAlwaysError is set");
				}
				else
				{
					var clock = Stopwatch.StartNew();
					using (WWW www = Post(body))
					{
						while (!www.isDone && clock.ElapsedMilliseconds <= Timeout)
						{
							yield return null;
						}
						result = www.isDone ? ReadReply(www) : TimeoutResult();
					}
				}
				try
				{
					onResult.Fire(result);
				}
				finally
				{
					call.Complete();
				}
			}
		}

		public IBackend Create(string url, int timeout)
		{
			return new EngineBackEnd(url, timeout);
		}
	}
}
