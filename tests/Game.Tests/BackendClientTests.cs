// Needs (besides the foundation): src/ALNOMEX/Command.cs, CommandsPack.cs, CommandResult.cs, CommandsResult.cs,
// BackEndResult.cs, CommandCode.cs, CommandStatus.cs, BackEnd.cs, BackendProviderUnityEngine.cs (all new),
// and the engine stand-in's WWW. LocalServer.cs (beside this file) plays the server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using ALNOMEX;
using UnityEngine;
using Xunit;

/// <summary>
/// In the "Engine" collection because the tests drive the shared EngineLoop. xUnit builds a new
/// instance for each test, so each one gets its own LocalServer, which Dispose shuts down.
/// </summary>
[Collection("Engine")]
public class BackendClientTests : IDisposable
{
    readonly LocalServer server = new LocalServer();
    string url => server.Url;
    string lastRequest => server.LastRequest;
    /// <summary>
    /// A set-only property, so a test can swap the server's reply function with a plain assignment.
    /// </summary>
    Func<JsonElement, string> answer { set => server.Answer = value; }

    public BackendClientTests() => EngineLoop.Reset();

    public void Dispose() => server.Dispose();

    static string EchoAll(JsonElement request) => LocalServer.EchoAll(request);

    [Fact]
    public void CommandBatchReadBackAsTheServerReadsItKeepsNamesIdsAndData()
    {
        answer = EchoAll;
        // Anonymous objects are used as command data. The request must carry their property names
        // unchanged, as the checks on "inventory_need" and "friendUid" below show.
        var first = new Command("user.profile", new { inventory_need = new Dictionary<string, int> { ["wood"] = 3 } });
        var second = new Command("friends.helpFix.help", new { friendUid = "42", fix = true });
        var backend = new BackEnd(url, 15000) { SessionIdentifier = "sid-1", UserIdentifier = "7" };

        BackEndResult result = backend.Invoke(new CommandsPack(first, second));

        JsonElement request = JsonDocument.Parse(lastRequest).RootElement;
        Assert.Equal("sid-1", request.GetProperty("sid").GetString());
        Assert.Equal("7", request.GetProperty("uid").GetString());
        JsonElement[] commands = new List<JsonElement>(request.GetProperty("commands").EnumerateArray()).ToArray();
        Assert.Equal(2, commands.Length);
        // The command fields go out as "Id", "Name" and "Data", while the batch itself uses
        // lower-case "sid", "uid" and "commands".
        Assert.Equal(first.Id, commands[0].GetProperty("Id").GetInt64());
        Assert.Equal("user.profile", commands[0].GetProperty("Name").GetString());
        Assert.Equal(3, commands[0].GetProperty("Data").GetProperty("inventory_need").GetProperty("wood").GetInt32());
        Assert.Equal(second.Id, commands[1].GetProperty("Id").GetInt64());
        Assert.Equal("42", commands[1].GetProperty("Data").GetProperty("friendUid").GetString());
        Assert.True(commands[1].GetProperty("Data").GetProperty("fix").GetBoolean());
        // Ids grow in creation order, so a command made later always has the larger id.
        Assert.True(second.Id > first.Id);

        Assert.Null(result.fatalError);
        // EchoAll answers each command with its own name under "echo". The reply is matched to the
        // command by id through GetResultById.
        Assert.Equal("friends.helpFix.help", result.result.GetResultById(second.Id).data.GetString("echo"));
    }

    [Fact]
    public void ErrorCodesOfTheReplyReachTheResult()
    {
        var backend = new BackEnd(url, 15000);

        // An error at the top of the reply, outside "result", becomes fatalError. Code 101 is read
        // as CommandCode.NOT_AUTHORIZED.
        answer = request => "{\"error\":{\"code\":101,\"status\":\"ERROR\",\"message\":\"session expired\"}}";
        BackEndResult fatal = backend.Invoke(new CommandsPack(new Command("news.get", null)));
        Assert.True(fatal.fatalError.Code == CommandCode.NOT_AUTHORIZED);
        Assert.Equal("session expired", fatal.fatalError.Message);

        var command = new Command("promos.deepLinking.get", new { promo_id = "p1" });
        // An error inside one command's result stays with that command and does not become a fatal
        // error. Code 310 is read as CLN_NF, and the status and message are kept.
        answer = request => "{\"result\":[{\"id\":" + command.Id + ",\"code\":310,\"status\":\"ERROR\",\"message\":\"no such promo\"}]}";
        CommandResult failed = backend.Invoke(new CommandsPack(command)).result.GetResultById(command.Id);
        Assert.Equal(CommandStatus.ERROR, failed.Status);
        Assert.True(failed.Code == CommandCode.CLN_NF);
        Assert.Equal("no such promo", failed.Message);

        // Port 1 on the loopback address is expected to have no listener. The failed connection is
        // reported as NET_COMM_ERROR in fatalError, not as an exception.
        BackEndResult unreachable = new BackEnd("http://127.0.0.1:1/", 5000).Invoke(new CommandsPack(new Command("news.get", null)));
        Assert.True(unreachable.fatalError.Code == CommandCode.NET_COMM_ERROR);
    }

    [Fact]
    public void TheEngineClientHandsTheReplyOverInTheFrameLoop()
    {
        answer = EchoAll;
        IBackend backend = new BackendProviderUnityEngine().Create(url, 15000);
        BackEndResult got = null;
        var command = new Command("bank.info", null);
        IAsyncResult call = backend.InvokeAsync(new CommandsPack(command), r => got = r, true);
        // The reply reaches the callback only during EngineLoop.Frame. The loop runs frames with a
        // 5 ms sleep between them and gives up after 3000 frames, that is at least 15 s, so a
        // missing reply fails the assertion below instead of hanging.
        for (int i = 0; i < 3000 && !call.IsCompleted; i++) { EngineLoop.Frame(); Thread.Sleep(5); }

        Assert.True(call.IsCompleted);
        Assert.Equal("bank.info", got.result.GetResultById(command.Id).data.GetString("echo"));
        // The true passed to InvokeAsync shows up in the request as "async": true.
        Assert.True(JsonDocument.Parse(lastRequest).RootElement.GetProperty("async").GetBoolean());
    }
}
