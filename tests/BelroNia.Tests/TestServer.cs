/*
 * Runs a loopback HTTP listener on a free port. Its responses come from a path-to-bytes table that
 * tests fill before or during a run, and it logs every request's method, path and body. A
 * background loop accepts requests one at a time until Dispose closes the listener.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace BelroNia.Tests;

// a loopback HTTP server that the tests fill with answers and that records what it was sent
public sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, byte[]> _routes = new();

    public TestServer()
    {
        // Binding to port 0 lets the OS pick a free port, which is read and released so
        // HttpListener can claim it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = serve();
    }

    public string Url { get; }
    public ConcurrentQueue<(string Method, string Path, string Body)> Requests { get; } = new();

    /// <summary>
    /// Replaces any earlier body, so a test can change an answer part way through a run.
    /// </summary>
    public void Set(string path, byte[] body) => _routes[path] = body;

    public void SetJson(string path, object value) =>
        Set(path, JsonSerializer.SerializeToUtf8Bytes(value, new JsonSerializerOptions(JsonSerializerDefaults.Web)));

    // serves a file under /files and returns its entry for the servers' file lists
    public object File(string path, string content)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        Set("/files/" + path, bytes);
        // size is the UTF-8 byte count, for example 3 for "abc", and sha1 is the lowercase hex of
        // those same bytes.
        return new { path, size = bytes.Length, sha1 = Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant(), url = $"{Url}/files/{path}" };
    }

    public IEnumerable<string> Posted(string path) =>
        Requests.Where(r => r.Method == "POST" && r.Path == path).Select(r => r.Body);

    private async Task serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch
            {
                // GetContextAsync fails once Dispose closes the listener, which ends the loop.
                return;
            }

            using var reader = new StreamReader(context.Request.InputStream);
            var path = context.Request.Url!.AbsolutePath;
            // Recorded before the reply is written, so Posted already sees a request by the time
            // its sender gets an answer.
            Requests.Enqueue((context.Request.HttpMethod, path, await reader.ReadToEndAsync()));

            var found = _routes.TryGetValue(path, out var body);
            // A POST is acknowledged with 200 even without a route; other methods get 404 unless a
            // body is set for the path.
            context.Response.StatusCode = context.Request.HttpMethod == "POST" || found ? 200 : 404;
            if (found)
                await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
