// Needs (besides the foundation): src/ALNOMEX/Command.cs, CommandsPack.cs, CommandResult.cs, CommandsResult.cs,
// BackEndResult.cs, CommandCode.cs, CommandStatus.cs, BackEnd.cs, BackendProviderUnityEngine.cs, Digest.cs, src/GameUris.cs,
// the engine stand-in's WWW, and the game server stand-in (tests/Game.Tests.csproj:
// <ProjectReference Include="../../stubs/Server/Server.csproj" />). The game's own client talks to the stand-in:
// the one .ci/run started when GAME_SERVER_URL is set (reached through the game's setting, GameUris), else one
// started here on a free port with a fresh state folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ALNOMEX;
using GameServer;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GameServerStandInTests : IDisposable
{
	/// <summary>
	/// A folder unique to each test instance keeps users and saves apart between tests; Dispose
	/// deletes it.
	/// </summary>
	readonly string stateFolder = Path.Combine(Path.GetTempPath(), "stand-in-test-" + Guid.NewGuid().ToString("N"));
	readonly StandInServer own;
	readonly string url;

	public GameServerStandInTests()
	{
		EngineLoop.Reset();
		// When the variable is set, the test uses the server URL held in the game's settings and
		// starts none, so own stays null.
		if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") != null)
		{
			url = GameUris.API2_RELEASE;
			return;
		}
		// A local server on a free port, with its own state folder and the data file placed next
		// to the test binaries.
		own = new StandInServer(FreePort(), stateFolder, DataFile);
		own.Start();
		// Commands are posted to the server's "call" path.
		url = own.Url + "call";
	}

	public void Dispose()
	{
		// own is null when an outside server is used, so there is nothing to stop.
		own?.Dispose();
		if (Directory.Exists(stateFolder)) Directory.Delete(stateFolder, true);
	}

	static string DataFile { get { return Path.Combine(AppContext.BaseDirectory, "data", "server-data.json"); } }

	static int FreePort()
	{
		// Port 0 lets the system choose a free port; the listener is stopped again so the server
		// can bind to that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	/// <summary>
	/// Sends one command and fails the test on a fatal error or a non-OK status, putting the
	/// command name and result in the message; otherwise returns the command's data.
	/// </summary>
	static JsonObject Call(BackEnd backend, string name, object data)
	{
		var command = new Command(name, data);
		BackEndResult reply = backend.Invoke(new CommandsPack(command));
		Assert.Null(reply.fatalError);
		CommandResult result = reply.result.GetResultById(command.Id);
		Assert.True(result.Status == CommandStatus.OK, name + ": " + result);
		return result.data;
	}

	// What the game's session controller does: user.create, then session.start proving the user with token + uid.
	static BackEnd NewUserInSession(string url)
	{
		var backend = new BackEnd(url, 15000);
		// A new device id on each call makes the server create a new user every time.
		JsonObject created = Call(backend, "user.create", new { v = "1.0", p = "Linux", d = "device-" + Guid.NewGuid().ToString("N") });
		string uid = created.GetString("uid"), token = created.GetString("token");
		// order carries the token followed by the uid, and the sid in the reply becomes the
		// session for later calls.
		JsonObject session = Call(backend, "session.start", new { uid = uid, d = "device", lang = "English", order = token + uid });
		backend.SessionIdentifier = session.GetString("sid");
		backend.UserIdentifier = uid;
		return backend;
	}

	[Fact]
	public void ANewUserIsCreatedAndASessionStarts()
	{
		BackEnd backend = NewUserInSession(url);

		Assert.False(string.IsNullOrEmpty(backend.SessionIdentifier));
		JsonObject profile = Call(backend, "user.profile", new { inventory_need = new { } });
		Assert.Equal(backend.UserIdentifier, profile.GetString("uid"));
		Assert.NotNull(profile.GetArray("systemBonuses"));

		// A client with no session, trying to start one with a wrong token.
		var stranger = new BackEnd(url, 15000);
		var wrongToken = new Command("session.start", new { uid = backend.UserIdentifier, order = "not-the-token" + backend.UserIdentifier });
		CommandResult refused = stranger.Invoke(new CommandsPack(wrongToken)).result.GetResultById(wrongToken.Id);
		Assert.Equal(CommandStatus.ERROR, refused.Status);
		// The refusal comes back for the single command, with status ERROR and code 454, and not
		// as a fatal error.
		Assert.Equal(454, (int)refused.Code);

		// An unknown session id fails the whole pack with a fatal NOT_AUTHORIZED error.
		BackEndResult lost = new BackEnd(url, 15000) { SessionIdentifier = "no-such-session" }.Invoke(new CommandsPack(new Command("user.profile", null)));
		Assert.True(lost.fatalError.Code == CommandCode.NOT_AUTHORIZED);
	}

	[Fact]
	public void AStoredSaveIsReportedAndHandedBack()
	{
		BackEnd backend = NewUserInSession(url);
		var local = new { level = 4, exp = 120, money = 900, rubies = 7, pays_count = 0, sessions_count = 1 };
		// Before anything is stored, the server asks for the local save to be uploaded.
		Assert.Equal("STORE_LOCAL", Call(backend, "game.save.checkLocalStatus", local).GetString("status"));

		string content = Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5 });
		// The hash is the MD5 of the Base64 text, the same text sent as save_content.
		JsonObject stored = Call(backend, "game.save.store", new
		{
			level = 4, exp = 120, money = 900, rubies = 7, pays_count = 0, sessions_count = 1, save_version = 3,
			save_content = content, hash = Digest.MD5(content),
		});
		Assert.Equal(1, stored.GetInt("sessions_count"));

		// Once the same figures are stored, there is nothing to do.
		Assert.Equal("NONE", Call(backend, "game.save.checkLocalStatus", local).GetString("status"));
		// All figures at -1 stand for no local save, so the server offers the stored one in
		// save_last.
		JsonObject noLocal = Call(backend, "game.save.checkLocalStatus", new { level = -1, exp = -1, money = -1, rubies = -1, pays_count = -1, sessions_count = -1 });
		Assert.Equal("LOAD_SAVED", noLocal.GetString("status"));
		JsonObject last = noLocal.GetObject("save_last");
		Assert.Equal(content, last.GetString("save_content"));
		Assert.Equal(Digest.MD5(content), last.GetString("hash"));
		// The money the profile reports is the 900 from the stored save.
		Assert.Equal(900, Call(backend, "user.profile", null).GetInt("money"));
	}

	[Fact]
	public void AnUnknownCommandReachesTheClientsErrorPath()
	{
		BackEnd session = NewUserInSession(url);
		// This client goes through the engine's WWW, so its reply only arrives while frames are
		// run.
		IBackend backend = new BackendProviderUnityEngine().Create(url, 15000);
		backend.SessionIdentifier = session.SessionIdentifier;
		var unknown = new Command("no.such.command", new { x = 1 });
		var known = new Command("news.get", "en");
		BackEndResult got = null;

		IAsyncResult call = backend.InvokeAsync(new CommandsPack(unknown, known), r => got = r, true);
		// At most 3000 frames with 5 ms sleeps, about 15 seconds, the same as the client's
		// timeout.
		for (int i = 0; i < 3000 && !call.IsCompleted; i++) { EngineLoop.Frame(); Thread.Sleep(5); }

		Assert.True(call.IsCompleted);
		// An unknown command does not fail the pack: its error is carried in its own result.
		Assert.Null(got.fatalError);
		CommandResult failed = got.result.GetResultById(unknown.Id);
		Assert.Equal(CommandStatus.ERROR, failed.Status);
		Assert.True(failed.Code == CommandCode.COMMAND_NOT_DEFINED);
		Assert.Contains("no.such.command", failed.Message);
		Assert.Null(failed.data);
		// The known command sent in the same pack still succeeds.
		Assert.Equal(CommandStatus.OK, got.result.GetResultById(known.Id).Status);
		Assert.NotNull(got.result.GetResultById(known.Id).data.GetArray("news"));
	}
}
