// The game's server client: posts a batch of commands as JSON to the server address through the engine's WWW
// and reads the reply. The request body is
// {"time":"<local time>","sid":"<session>","uid":"<user>","async":true,"commands":[{"Id":7,"Name":"...","Data":{...}}]}
// (sid, uid and async only when set); the reply is described in BackEndResult.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

namespace ALNOMEX
{
	public class BackEnd : IBackend
	{
		readonly string url;
		readonly int timeout;

		public BackEnd(string url, int timeout)
		{
			if (string.IsNullOrEmpty(url))
			{
				throw new ArgumentNullException("url");
			}
			this.url = url;
			this.timeout = timeout;
		}

		public string SessionIdentifier { get; set; }

		public string UserIdentifier { get; set; }

		protected int Timeout { get { return timeout; } }

		// Sends on a worker thread; onResult runs there too.
		public virtual IAsyncResult InvokeAsync(CommandsPack commands, Action<BackEndResult> onResult, bool commandTypeAsync)
		{
			if (commands == null)
			{
				throw new ArgumentNullException("commands");
			}
			string body = CreateRequest(commands, commandTypeAsync);
			return System.Threading.Tasks.Task.Run(() => onResult.Fire(Send(body)));
		}

		public BackEndResult Invoke(CommandsPack commands)
		{
			if (commands == null)
			{
				throw new ArgumentNullException("commands");
			}
			return Send(CreateRequest(commands, false));
		}

		BackEndResult Send(string body)
		{
			var clock = Stopwatch.StartNew();
			using (WWW www = Post(body))
			{
				while (!www.isDone)
				{
					if (clock.ElapsedMilliseconds > timeout)
					{
						return TimeoutResult();
					}
					Thread.Sleep(1);
				}
				return ReadReply(www);
			}
		}

		public string CreateRequest(CommandsPack commands, bool commandTypeAsync)
		{
			var request = new JsonObject();
			request["time"] = DateTime.Now.ToString("o", NumberFormatInfo.InvariantInfo);
			if (!string.IsNullOrEmpty(SessionIdentifier))
			{
				request["sid"] = SessionIdentifier;
			}
			if (!string.IsNullOrEmpty(UserIdentifier))
			{
				request["uid"] = UserIdentifier;
			}
			if (commandTypeAsync)
			{
				request["async"] = true;
			}
			request["commands"] = commands;
			return request.ToString();
		}

		protected WWW Post(string body)
		{
			var headers = new Dictionary<string, string> { { "Content-Type", "application/json; charset=utf-8" } };
			return new WWW(url, Encoding.UTF8.GetBytes(body), headers);
		}

		protected BackEndResult TimeoutResult()
		{
			return new BackEndResult(CommandStatus.ERROR, CommandCode.NET_COMM_ERROR, "No reply from " + url + " in " + timeout + " ms");
		}

		// A reply object is taken as it is, even with an HTTP error status; anything else is a communication error.
		protected static BackEndResult ReadReply(WWW www)
		{
			string text = www.text;
			IDictionary reply = null;
			if (!string.IsNullOrEmpty(text))
			{
				try
				{
					reply = JsonObject.Parse(text) as IDictionary;
				}
				catch (FormatException)
				{
				}
			}
			if (reply != null && (reply.Contains("result") || reply.Contains("error")))
			{
				return new BackEndResult(reply);
			}
			string error = !string.IsNullOrEmpty(www.error) ? www.error : "Not a server reply: " + text;
			return new BackEndResult(CommandStatus.ERROR, CommandCode.NET_COMM_ERROR, error);
		}
	}
}
