using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TELTATRO.Common.Tests;

/// <summary>
/// A log server for tests on a loopback port picked at run time: it keeps every request it gets
/// and answers with the status it is given (201 by default) and {}.
/// </summary>
public sealed class LogListener : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly int _statusCode;

    public LogListener(int statusCode = 201)
    {
        _statusCode = statusCode;
        Url = $"http://127.0.0.1:{FreePort()}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public string Url { get; }

    public ConcurrentQueue<(string Path, Dictionary<string, string> Headers, string Body)> Requests { get; } = new();

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Waits up to ten seconds until the requests hold what the condition asks for.
    /// </summary>
    public void WaitUntil(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(50);
        }
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                var headers = context.Request.Headers.AllKeys.ToDictionary(key => key!, key => context.Request.Headers[key]!, StringComparer.OrdinalIgnoreCase);
                Requests.Enqueue((context.Request.Url!.AbsolutePath, headers, await reader.ReadToEndAsync()));
            }
            context.Response.StatusCode = _statusCode;
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{}"));
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Stop();
    }
}

