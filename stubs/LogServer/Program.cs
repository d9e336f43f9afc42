// Stand-in for a log server's ingestion endpoints, which these machines lack: Seq's
// POST /api/events/raw, the newline-delimited CLEF that Serilog.Sinks.Seq sends. It prints each
// event it receives as one line on standard output and answers as the server would.
// Usage: dotnet run --project stubs/LogServer -- [url]   (default http://127.0.0.1:5341)
using System.Net;
using System.Text;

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
