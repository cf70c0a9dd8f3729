// Stands in for the game's server: listens on 127.0.0.1, reads each POSTed batch
// {"time":..,"sid":..,"uid":..,"async":true,"commands":[{"Id":7,"Name":"user.profile","Data":{..}}]} and answers
// {"result":[{"id":7,"code":0,"status":"OK","message":"","data":{..}}]}, or {"error":{"code":..,"status":"ERROR","message":..}}
// when the whole batch fails (unreadable body, unknown session). The commands themselves are in Commands.cs.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
	public class CommandError : Exception
	{
		public readonly int Code;

		public CommandError(int code, string message)
			: base(message)
		{
			Code = code;
		}
	}

	public partial class StandInServer : IDisposable
	{
		public const int COMMAND_NOT_DEFINED = 2;
		public const int NOT_AUTHORIZED = 101;

		readonly HttpListener listener = new HttpListener();
		readonly string stateFolder;
		readonly JsonObject serverData;
		readonly string dataFolder;
		readonly ServerState state;
		readonly object gate = new object();
		readonly Random random = new Random();

		public StandInServer(int port, string stateFolder, string dataFile)
		{
			Url = "http://127.0.0.1:" + port + "/";
			this.stateFolder = stateFolder;
			serverData = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
			dataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
			state = ServerState.Load(stateFolder);
			listener.Prefixes.Add(Url);
		}

		public string Url { get; private set; }

		public void Start()
		{
			listener.Start();
			Task.Run(Listen);
		}

		public void Dispose()
		{
			if (listener.IsListening)
			{
				listener.Stop();
			}
			listener.Close();
		}

		async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			// Each reply closes its connection: the listener resets a kept-alive connection after 15 s idle, and a request
			// that the client sent on it as the reset came (the stand-in held up by a loaded machine) failed.
			context.Response.KeepAlive = false;
			// The news pictures (img/NAME): the files beside the data file; the art is missing, they are blank. The content
			// bundles (bundles/NAME): each its folder as a zip archive.
			string path = context.Request.Url.AbsolutePath;
			bool bundle = path.StartsWith("/bundles/", StringComparison.Ordinal);
			if (bundle || path.StartsWith("/img/", StringComparison.Ordinal))
			{
				string picture = Path.Combine(dataFolder, Path.GetFileName(path));
				byte[] file = bundle ? BundleFile(Path.GetFileName(path)) : File.Exists(picture) ? File.ReadAllBytes(picture) : null;
				context.Response.StatusCode = file != null ? 200 : 404;
				if (file != null)
				{
					context.Response.ContentType = bundle ? "application/octet-stream" : "image/png";
					context.Response.OutputStream.Write(file, 0, file.Length);
				}
				context.Response.Close();
				if (bundle) Console.WriteLine(path + " " + context.Response.StatusCode);
				return;
			}
			// The trackers' calls (the URLs of the settings' "tracking" list that point here) are kept in the state folder.
			if (context.Request.Url.AbsolutePath.StartsWith("/track/", StringComparison.Ordinal))
			{
				lock (gate)
				{
					File.AppendAllText(Path.Combine(stateFolder, "tracking.log"), context.Request.Url.PathAndQuery + " " + body + "\n");
				}
				Console.WriteLine("tracked " + context.Request.Url.PathAndQuery);
				context.Response.Close();
				return;
			}
			// The game's error reports (LogMonitor, GAME_REPORTS_URL pointed here) are kept in the state folder.
			if (context.Request.Url.AbsolutePath.EndsWith("/service/receiveExceptions.php", StringComparison.Ordinal))
			{
				lock (gate)
				{
					File.AppendAllText(Path.Combine(stateFolder, "reports.log"), body + "\n");
				}
				context.Response.Close();
				return;
			}
			JsonObject reply;
			lock (gate)
			{
				reply = Answer(body);
				state.Save(stateFolder);
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		JsonObject Answer(string body)
		{
			JsonObject request;
			try
			{
				request = JsonNode.Parse(body) as JsonObject;
			}
			catch (Exception)
			{
				request = null;
			}
			JsonArray commands = request == null ? null : request["commands"] as JsonArray;
			if (commands == null)
			{
				return Failed(COMMAND_NOT_DEFINED, "The request is not a command batch.");
			}
			string sid = Text(request, "sid");
			User user = state.UserOfSession(sid);
			if (sid != null && user == null)
			{
				return Failed(NOT_AUTHORIZED, "Session " + sid + " is not known.");
			}
			if (user == null && Text(request, "uid") != null)
			{
				state.users.TryGetValue(Text(request, "uid"), out user);
			}
			var results = new JsonArray();
			foreach (JsonNode item in commands)
			{
				results.Add(Run(item as JsonObject, user));
			}
			return new JsonObject { ["result"] = results };
		}

		JsonObject Run(JsonObject command, User user)
		{
			long id = command != null && command["Id"] != null ? command["Id"].GetValue<long>() : 0;
			string name = command == null ? null : Text(command, "Name");
			var result = new JsonObject { ["id"] = id };
			try
			{
				JsonNode data = command == null ? null : command["Data"];
				JsonObject answer = Execute(name, data == null ? null : data.DeepClone(), user);
				result["code"] = 0;
				result["status"] = "OK";
				result["message"] = "";
				result["data"] = answer ?? new JsonObject();
				if (user != null)
				{
					result["counters"] = Counters(user);
				}
			}
			catch (CommandError e)
			{
				result["code"] = e.Code;
				result["status"] = "ERROR";
				result["message"] = e.Message;
			}
			// One line a command, as a server's access log.
			Console.WriteLine(name + " uid=" + (user == null ? "-" : user.uid) + " " + result["status"]);
			return result;
		}

		static JsonObject Failed(int code, string message)
		{
			return new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["status"] = "ERROR", ["message"] = message } };
		}

		static string Text(JsonNode node, string key)
		{
			var value = node is JsonObject ? node[key] as JsonValue : null;
			if (value == null)
			{
				return null;
			}
			string text;
			return value.TryGetValue(out text) ? text : value.ToJsonString();
		}

		static int Number(JsonNode node, string key, int fallback = 0)
		{
			var value = node is JsonObject ? node[key] as JsonValue : null;
			int number;
			double real;
			string text;
			if (value == null)
			{
				return fallback;
			}
			if (value.TryGetValue(out number))
			{
				return number;
			}
			if (value.TryGetValue(out real))
			{
				return (int)real;
			}
			return value.TryGetValue(out text) && int.TryParse(text, out number) ? number : fallback;
		}
	}
}
