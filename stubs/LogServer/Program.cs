// Stand-in for a log server's ingestion endpoints, which these machines lack: Seq's
// POST /api/events/raw, the newline-delimited CLEF that Serilog.Sinks.Seq sends, and Loki's
// POST /loki/api/v1/push, its JSON push body. It prints each event or line it receives on standard
// output and answers as the server would.
// Usage: dotnet run --project stubs/LogServer -- [url]   (default http://127.0.0.1:5341)
using System.Net;
using System.Text;
using System.Text.Json;

var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5341";
var listener = new HttpListener();
listener.Prefixes.Add(url.TrimEnd('/') + "/");
listener.Start();
Console.WriteLine($"Log server stand-in listening on {url}");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    string body;
    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
    {
        body = await reader.ReadToEndAsync();
    }

    var status = 404;
    var answer = "";
    if (request.HttpMethod == "POST" && request.Url!.AbsolutePath == "/api/events/raw")
    {
        foreach (var line in body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            Console.WriteLine($"[seq] {line}");
        }
        status = 201;
        answer = "{}";
    }
    else if (request.HttpMethod == "POST" && request.Url!.AbsolutePath == "/loki/api/v1/push")
    {
        try
        {
            foreach (var stream in JsonDocument.Parse(body).RootElement.GetProperty("streams").EnumerateArray())
            {
                var labels = string.Join(", ", stream.GetProperty("stream").EnumerateObject().Select(label => $"{label.Name}={label.Value.GetString()}"));
                Console.WriteLine($"[loki] stream {{{labels}}}");
                foreach (var value in stream.GetProperty("values").EnumerateArray())
                {
                    Console.WriteLine($"[loki]   {value[0].GetString()} {value[1].GetString()}");
                }
            }
            status = 204;
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            Console.WriteLine($"[loki] bad push body: {ex.Message}");
            status = 400;
        }
    }
    else
    {
        Console.WriteLine($"[log server] {request.HttpMethod} {request.Url!.AbsolutePath}: not an ingestion endpoint");
    }

    var bytes = Encoding.UTF8.GetBytes(answer);
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    await context.Response.OutputStream.WriteAsync(bytes);
    context.Response.Close();
}
