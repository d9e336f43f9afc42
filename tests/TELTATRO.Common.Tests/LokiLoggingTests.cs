/*
 * Tests LokiLogger against a LogListener on a free loopback port. The tests cover the labels and
 * fields of the pushed streams, redaction, the auth and tenant headers, delivery on Dispose and on
 * a full batch, the console report of a failed push, and the AddLokiLogging registration. Logger
 * calls run inside ConsoleCapture.Run, which keeps their console output out of the test output,
 * and Streams decodes the captured push bodies for the assertions.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.GrafanaLoki;
using TELTATRO.Common.GrafanaLoki.Configuration;
using TELTATRO.Common.Logging;

namespace TELTATRO.Common.Tests;

/// <summary>
/// Joins the collection that runs console-swapping tests one at a time, because Console.SetOut
/// affects the whole process.
/// </summary>
[Collection(ConsoleCapture.Name)]
public class LokiLoggingTests
{
    private static readonly LogMetaData MetaData = LogMetaData.Create("TENANT-1", "corr-1", new[] { "orders", "retry" });

    [Fact]
    public void EntriesArriveInStreamsLabelledByAppEnvLevelAndTags()
    {
        using var server = new LogListener();
        LokiLogger logger = null!;
        ConsoleCapture.Run(() =>
        {
            // A one-second batch period lets the entries arrive while the test waits, with no
            // Dispose needed before the assertions.
            logger = new LokiLogger(new LokiConfiguration { LokiURL = server.Url, AppNamespacePrefix = "App", RunEnvironment = "production", BatchPeriodSeconds = 1 });
            logger.AddToSystemLog("Connecting with Password=s3cret", MetaData);
            logger.AddToErrorLog(new InvalidOperationException("Save failed", new TimeoutException("Timed out")), MetaData);
            logger.AddToErrorLog(new TimeoutException("Timed out again"), "Could not save", "Try again", "corr-2", tags: new[] { "orders", "retry" });
        });

        // Waits at most ten seconds; if fewer than three lines have arrived by then, the
        // assertions below fail instead of hanging.
        server.WaitUntil(() => Streams(server).SelectMany(s => s.Lines).Count() >= 3);
        var streams = Streams(server);
        var info = streams.Single(s => s.Labels["level"] == "info");
        // The test expects RunEnvironment production to become env P, and the tags to be joined
        // with commas into one label.
        Assert.Equal(new Dictionary<string, string> { ["app"] = "App", ["env"] = "P", ["level"] = "info", ["tags"] = "orders,retry" }, info.Labels);
        Assert.Equal("Connecting with Password=[REDACTED]", info.Lines.Single().GetProperty("msg").GetString());
        Assert.Equal("corr-1", info.Lines.Single().GetProperty("correlationId").GetString());
        Assert.Equal("TENANT-1", info.Lines.Single().GetProperty("tenantCode").GetString());
        var errors = streams.Single(s => s.Labels["level"] == "error").Lines;
        var error = errors.Single(line => line.GetProperty("msg").GetString() == "Save failed");
        Assert.Equal("InvalidOperationException", error.GetProperty("exceptionType").GetString());
        Assert.Equal("Timed out", error.GetProperty("innerException").GetString());
        // The friendly overload sends its description as msg and the exception's own message as
        // innerException.
        Assert.Equal("Timed out again", errors.Single(line => line.GetProperty("msg").GetString() == "Could not save").GetProperty("innerException").GetString());
        ConsoleCapture.Run(logger.Dispose);
    }

    [Fact]
    public void CredentialsAndTenantGoOutAsHeaders()
    {
        using var server = new LogListener();
        ConsoleCapture.Run(() =>
        {
            using var logger = new LokiLogger(new LokiConfiguration { LokiURL = server.Url, AppNamespacePrefix = "App", Username = "ann", Password = "s3cret", TenantId = "team-a" });
            logger.AddToSystemLog("Hello", MetaData);
        });

        // Reads the requests without waiting, because the test relies on Dispose inside Run having
        // already sent the one push.
        var headers = server.Requests.Single().Headers;
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("ann:s3cret")), headers["Authorization"]);
        Assert.Equal("team-a", headers["X-Scope-OrgID"]);
    }

    [Fact]
    public void DisposeDeliversWhatIsStillQueued()
    {
        using var server = new LogListener();
        ConsoleCapture.Run(() =>
        {
            // A sixty-second period keeps the timer from firing, so only Dispose can deliver the
            // two entries.
            var logger = new LokiLogger(new LokiConfiguration { LokiURL = server.Url, AppNamespacePrefix = "App", BatchPeriodSeconds = 60 });
            logger.AddToSystemLog("First", MetaData);
            logger.AddWarningToErrorLog("Second", MetaData);
            logger.Dispose();
        });

        var lines = Streams(server).SelectMany(s => s.Lines).Select(line => line.GetProperty("msg").GetString());
        // The lines are sorted because they come grouped by stream, not in call order.
        Assert.Equal(new[] { "First", "Second" }, lines.Order());
    }

    [Fact]
    public void AnErrorStatusFromLokiIsReported()
    {
        using var server = new LogListener(400);
        var output = ConsoleCapture.Run(() =>
        {
            using var logger = new LokiLogger(new LokiConfiguration { LokiURL = server.Url, AppNamespacePrefix = "App", BatchPeriodSeconds = 60 });
            logger.AddToSystemLog("Hello", MetaData);
        });

        // A 400 answer does not throw; the logger reports it on the console, which Run captures.
        Assert.Contains("[LokiHttpClient] Failed to send logs: 400 Bad Request", output);
    }

    [Fact]
    public void AFullBatchIsSentBeforeTheTimerFires()
    {
        using var server = new LogListener();
        ConsoleCapture.Run(() =>
        {
            // With BatchPostingLimit 2, the second entry fills a batch, which is sent without
            // Dispose or the timer.
            var logger = new LokiLogger(new LokiConfiguration { LokiURL = server.Url, AppNamespacePrefix = "App", BatchPeriodSeconds = 60, BatchPostingLimit = 2 });
            logger.AddToSystemLog("First", MetaData);
            logger.AddToSystemLog("Second", MetaData);
        });

        server.WaitUntil(() => Streams(server).SelectMany(s => s.Lines).Count() == 2);
        Assert.Equal(2, Streams(server).SelectMany(s => s.Lines).Count());
    }

    [Fact]
    public void AddLokiLoggingRegistersTheLoggerAndItsConfiguration()
    {
        var services = new ServiceCollection();
        IErrorLogger logger = null!;

        // The returned logger must be the same instance that the provider hands out as
        // IErrorLogger.
        ConsoleCapture.Run(() => logger = services.AddLokiLogging("http://127.0.0.1:3100", "App", "staging"));

        var provider = services.BuildServiceProvider();
        Assert.Same(logger, provider.GetRequiredService<IErrorLogger>());
        Assert.Equal("http://127.0.0.1:3100", provider.GetRequiredService<ILokiConfiguration>().LokiURL);
        ConsoleCapture.Run(((IDisposable)logger).Dispose);
    }

    private static List<(Dictionary<string, string> Labels, List<JsonElement> Lines)> Streams(LogListener server)
    {
        // Each push body holds streams of labels and values. The second element of each value is a
        // log line that is itself JSON, so it is parsed again.
        return server.Requests
            .Where(request => request.Path == "/loki/api/v1/push")
            .SelectMany(request => JsonDocument.Parse(request.Body).RootElement.GetProperty("streams").EnumerateArray())
            .Select(stream => (
                stream.GetProperty("stream").EnumerateObject().ToDictionary(label => label.Name, label => label.Value.GetString()!),
                stream.GetProperty("values").EnumerateArray().Select(value => JsonDocument.Parse(value[1].GetString()!).RootElement).ToList()))
            .ToList();
    }
}
