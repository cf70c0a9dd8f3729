/*
 * Reports game loading progress to a backend from a single coroutine started by Init. The
 * coroutine first sends a start command carrying device and system details until a response holds
 * a game_start_id, and waits 5 seconds after being offline, after a request error or when the id
 * is missing. Until Done is called, it sends the latest text given to Log as a loading step tied
 * to that id. Log overwrites rather than queues, so only the newest message between sends
 * survives. After Done it sends a "Success" step and then a finish command, each repeated until
 * the request reports no error.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace ALNOMEX
{
	internal class StartupLogger
	{
		/// <summary>
		/// Set only by Done; the step loop reads it once per pass, so a message still pending when
		/// it turns true is not sent.
		/// </summary>
		private static bool mDone;

		private static IEnumerator getSession()
		{
			long startId = 0L;
			// Zero means no session yet, so a response whose id is 0 also keeps the start loop
			// retrying.
			while (startId == 0L)
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					yield return new WaitForSeconds(5f);
				}
				else
				{
					long startCommandId;
					WWW request = StartupLogger.createStartRequest(out startCommandId);
					yield return request;
					if (!request.error.IsNullOrEmpty())
					{
						yield return new WaitForSeconds(5f);
					}
					else
					{
						// The transport error was already checked, so an exception here comes from
						// parsing, a fatal backend error, a missing command id or a non-SUCCESS
						// code.
						CommandResult startResult = StartupLogger.extractCommandResult(request, startCommandId);
						JsonObject startData = startResult.data;
						object game_start_id_key = "game_start_id";
						if (startData == null || !startData.Contains(game_start_id_key))
						{
							yield return new WaitForSeconds(5f);
						}
						else
						{
							startId = (long)startData[game_start_id_key];
						}
					}
				}
			}
			while (!StartupLogger.mDone)
			{
				if (StartupLogger.mLog.IsNullOrEmpty())
				{
					yield return new WaitForEndOfFrame();
				}
				else if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					yield return new WaitForEndOfFrame();
				}
				else
				{
					// The message is taken and cleared before sending, so a Log call made while
					// the request is in flight is kept as the next step.
					string log = StartupLogger.mLog;
					StartupLogger.mLog = null;
					long logCmdId;
					WWW logRequest = StartupLogger.createRequest("systemCommands.gameLoading.step", new { startId = startId, log = log }, out logCmdId);
					yield return logRequest;
					if (!logRequest.error.IsNullOrEmpty())
					{
						// A failed message is put back only if no newer one arrived meanwhile, so
						// a newer message is not replaced by an older one.
						if (StartupLogger.mLog == null)
						{
							StartupLogger.mLog = log;
						}
					}
				}
			}
			while (true)
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}
				// The step loops wait only while offline; after a request error they retry on the
				// next pass without a delay.
				string log = "Success";
				long logCmdId;
				WWW logRequest = StartupLogger.createRequest("systemCommands.gameLoading.step", new { startId = startId, log = log }, out logCmdId);
				yield return logRequest;
				if (!logRequest.error.IsNullOrEmpty())
				{
					continue;
				}
				break;
			}
			while (true)
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}
				long finishCmdId;
				WWW finish = StartupLogger.createRequest("systemCommands.gameLoading.finish", new { startId = startId }, out finishCmdId);
				yield return finish;
				if (!finish.error.IsNullOrEmpty())
				{
					continue;
				}
				// The result is discarded; the call is made so that a backend failure or
				// non-SUCCESS code raises instead of passing silently.
				StartupLogger.extractCommandResult(finish, finishCmdId);
				break;
			}
		}

		/// <summary>
		/// Turns a finished request into the command result whose id matches, throwing on a null
		/// request, a transport error, an empty body, a null parse, a fatal backend error, a
		/// missing id or a non-SUCCESS code.
		/// </summary>
		private static CommandResult extractCommandResult(WWW www, long id)
		{
			if (www == null)
			{
				throw new ArgumentNullException("www");
			}
			if (!www.error.IsNullOrEmpty())
			{
				throw new ArgumentException(www.error, "www");
			}
			string text = www.text;
			if (text.IsNullOrEmpty())
			{
				throw new ArgumentException("JSON data not available", "www");
			}
			System.Collections.IDictionary dictionary = (System.Collections.IDictionary)Json.Deserialize(text);
			if (dictionary == null)
			{
				throw new ArgumentException("Parser return null for JSON:\n" + text, "www");
			}
			BackEndResult backEndResult = new BackEndResult(dictionary);
			if (backEndResult.fatalError != null)
			{
				throw new InvalidOperationException(backEndResult.fatalError.ToString());
			}
			CommandResult resultById = backEndResult.result.GetResultById(id);
			if (resultById == null)
			{
				throw new ArgumentException("id");
			}
			if (resultById.Code != CommandCode.SUCCESS)
			{
				throw new InvalidOperationException(resultById.ToString());
			}
			return resultById;
		}

		/// <summary>
		/// Wraps one command in a pack with a local timestamp and posts it as UTF-8 JSON; the
		/// command id is handed back so the caller can find its result in the response.
		/// </summary>
		private static WWW createRequest(string name, object data, out long id)
		{
			Command command = new Command(name, data);
			id = command.Id;
			CommandsPack pack = new CommandsPack(new Command[]
			{
				command
			});
			JsonObject jsonObject = new JsonObject();
			// The "o" format is the round-trip form, so local time is sent with its UTC offset.
			jsonObject["time"] = DateTime.Now.ToString("o", NumberFormatInfo.InvariantInfo);
			jsonObject["commands"] = pack;
			return new WWW(GameInfo.Api2Url, Encoding.UTF8.GetBytes(jsonObject.ToString()));
		}

		/// <summary>
		/// Reachability is reduced to three labels; NotReachable and any other value give "none".
		/// </summary>
		private static string GetInternetState()
		{
			switch (Application.internetReachability)
			{
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				return "mobile";
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				return "local";
			default:
				return "none";
			}
		}

		private static WWW createStartRequest(out long id)
		{
			// The version is cut to three components, for example major.minor.build.
			var data = new { deviceId = DeviceId.id, deviceModel = SystemInfo.deviceModel, graphicsDeviceName = SystemInfo.graphicsDeviceName, graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor, graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion, operatingSystem = SystemInfo.operatingSystem, platform = Application.platform.ToString(), unityVersion = Application.unityVersion, graphicsMemorySize = SystemInfo.graphicsMemorySize, graphicsShaderLevel = SystemInfo.graphicsShaderLevel, maxTextureSize = SystemInfo.maxTextureSize, npotSupport = SystemInfo.npotSupport != NPOTSupport.None, processorCount = SystemInfo.processorCount, processorType = SystemInfo.processorType, supportedRenderTargetCount = SystemInfo.supportedRenderTargetCount, supports3DTextures = SystemInfo.supports3DTextures, systemMemorySize = SystemInfo.systemMemorySize, version = GeneratedVersion.VERSION.ToString(3), internetState = StartupLogger.GetInternetState() };
			return StartupLogger.createRequest("systemCommands.gameLoading.start", data, out id);
		}

		[Conditional("UNUSED")]
		private static void trace(string text, params object[] a)
		{
			ALNOMEX.Log.Trace("### StartupLogger:\t" + text, a);
		}

		/// <summary>
		/// Each call starts another independent session coroutine.
		/// </summary>
		public static void Init()
		{
			CoroutineHelper.StartCoroutineWrapper(StartupLogger.getSession());
		}

		/// <summary>
		/// Formats at once with string.Format and replaces any message not yet sent.
		/// </summary>
		public static void Log(string text, params object[] a)
		{
			StartupLogger.mLog = string.Format(text, a);
		}

		public static void Done()
		{
			StartupLogger.mDone = true;
		}

		/// <summary>
		/// Null or empty means nothing is waiting to be sent.
		/// </summary>
		private static string mLog = null;
	}
}
