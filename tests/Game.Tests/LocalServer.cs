// Test helper (needs nothing from src/): an HTTP listener on 127.0.0.1 that plays the game's server: it keeps
// the last request body and answers with what Answer makes of the request's JSON.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

public sealed class LocalServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();

    public string Url { get; }
    public volatile string LastRequest;
    public Func<JsonElement, string> Answer = request => "{\"result\":[]}";

    public LocalServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/api/call/";
        listener.Prefixes.Add(Url);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                LastRequest = body;
                byte[] reply = Encoding.UTF8.GetBytes(Answer(JsonDocument.Parse(body).RootElement));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
        catch (Exception) { }   // the listener was closed
    }

    // The reply of a server to which every command succeeds: each result's data echoes its command's name.
    public static string EchoAll(JsonElement request)
    {
        var results = new StringBuilder();
        foreach (JsonElement command in request.GetProperty("commands").EnumerateArray())
            results.Append(results.Length > 0 ? "," : "").Append("{\"id\":" + command.GetProperty("Id").GetInt64()
                + ",\"code\":0,\"status\":\"OK\",\"data\":{\"echo\":\"" + command.GetProperty("Name").GetString() + "\"}}");
        return "{\"result\":[" + results + "]}";
    }

    public void Dispose() => listener.Close();
}
