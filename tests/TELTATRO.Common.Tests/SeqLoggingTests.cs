/*
 * Exercises the Seq loggers against a local LogListener that records the HTTP requests it
 * receives, and checks the JSON events posted to /api/events/raw. Each test builds its loggers
 * with bufferPeriodSeconds set to 0 inside ConsoleCapture.Run, so the console echo is captured.
 * Afterwards, the Events helper polls the listener until the expected number of newline-delimited
 * events has arrived and parses each line. Further tests check that logging to a port with no
 * listener neither throws nor stalls. The LogTruncator helpers are also covered: length limits,
 * object serialization and exception-chain text.
 */
using System.Diagnostics;
using System.Text.Json;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SeqLogging;
using TELTATRO.Common.SeqLogging.Configuration;

namespace TELTATRO.Common.Tests;

/// <summary>
/// Shares the ConsoleCapture collection with the other console-capturing classes, so xUnit does not
/// run them in parallel while standard output is redirected.
/// </summary>
[Collection(ConsoleCapture.Name)]
public class SeqLoggingTests
{
    /// <summary>
    /// Tenant, correlation ID and a single tag reused by every test; the assertions look for these
    /// values in each emitted event.
    /// </summary>
    private static readonly LogMetaData MetaData = LogMetaData.Create("TENANT-1", "corr-1", new[] { "orders" });

    [Fact]
    public void SeqErrorLoggerSendsTracesAndErrorsWithTheirMetadata()
    {
        using var server = new LogListener();
        // Logging runs inside ConsoleCapture.Run so the console echo stays out of test output; the
        // events themselves are read from the listener afterwards.
        ConsoleCapture.Run(() =>
        {
            var logger = new SeqErrorLogger(Configuration(server.Url), bufferPeriodSeconds: 0);
            // The message holds a Password= pair so the test can check that its value is masked in
            // the sent event.
            logger.AddToSystemLog("Connecting with Password=s3cret", MetaData);
            logger.AddToErrorLog(new InvalidOperationException("Save failed"), MetaData);
            logger.AddWarningToErrorLog("Stock is low", new Dictionary<string, string> { ["Password"] = "s3cret" }, MetaData);
        });

        // Waits for all three events; the trace is the only one without an @l level property,
        // while the error and warning carry @l values of Error and Warning.
        var events = Events(server, 3);
        var trace = events.Single(e => !e.TryGetProperty("@l", out _));
        Assert.Equal("Example", trace.GetProperty("AppNamespacePrefix").GetString());
        // The configured RunEnvironment of "production" is expected as the single letter P.
        Assert.Equal("P", trace.GetProperty("RunEnvironment").GetString());
        // The single tag "orders" is expected wrapped in braces.
        Assert.Equal("{orders}", trace.GetProperty("Tags").GetString());
        Assert.Equal("corr-1", trace.GetProperty("CorrelationID").GetString());
        Assert.Equal("TENANT-1", trace.GetProperty("TenantCode").GetString());
        // Only the value after Password= is replaced; the rest of the message is kept.
        Assert.Equal("Connecting with Password=[REDACTED]", trace.GetProperty("Message").GetString());
        var error = events.Single(e => e.TryGetProperty("@l", out var level) && level.GetString() == "Error");
        Assert.Equal("Save failed", error.GetProperty("Message").GetString());
        Assert.Equal("TENANT-1", error.GetProperty("TenantCode").GetString());
        // @x holds the exception's text form, which starts with the full type name followed by the
        // message.
        Assert.StartsWith("System.InvalidOperationException: Save failed", error.GetProperty("@x").GetString());
        var warning = events.Single(e => e.TryGetProperty("@l", out var level) && level.GetString() == "Warning");
        // The dictionary is serialized to JSON, with the Password entry's value masked.
        Assert.Equal("{\"Password\":\"[REDACTED]\"}", warning.GetProperty("AssociatedObject").GetString());
    }

    [Fact]
    public void ErrorsWithDebuggingInfoCarryItAndTheDataTextApart()
    {
        using var server = new LogListener();
        var configuration = Configuration(server.Url);
        // The message carries a Password= pair, and the Data entry checks how exception data is
        // rendered as text.
        var serviceException = new GeneralServiceException("Payment failed for Password=s3cret", new ServiceErrorResponse { DebugMessage = "Card declined" });
        serviceException.Data["OrderId"] = 42;
        // The dictionary's token entry must come out masked in the event's Data text.
        var friendlyException = new SimpleFriendlyException("Try again", "Reload", "Friendly failure", null, new Dictionary<string, object> { ["token"] = "s3cret" });
        ConsoleCapture.Run(() =>
        {
            // Each call passes a distinct extra-debugging string, which the assertions use to pick
            // the matching event out of the three.
            new SeqErrorLogger(configuration, bufferPeriodSeconds: 0).AddToErrorLog(serviceException, "Gateway 7", MetaData);
            new SeqEventLogger(configuration, bufferPeriodSeconds: 0).AddToErrorLog(friendlyException, "Retry 3", MetaData);
            new SeqErrorLogger(configuration, bufferPeriodSeconds: 0).AddToErrorLog(new SimpleMessageServiceException("Refund failed for Token=abc", new ServiceErrorResponse()), "Gateway 8", MetaData);
        });

        var events = Events(server, 3);
        var service = events.Single(e => e.GetProperty("ExtraDebuggingInfo").GetString() == "Gateway 7");
        Assert.Equal("Payment failed for Password=[REDACTED]", service.GetProperty("Message").GetString());
        // Token= values are masked the same way as Password= ones.
        Assert.Equal("Refund failed for Token=[REDACTED]", events.Single(e => e.GetProperty("ExtraDebuggingInfo").GetString() == "Gateway 8").GetProperty("Message").GetString());
        // Exception data is flattened to "key: value" text, here OrderId: 42.
        Assert.Equal("OrderId: 42", service.GetProperty("Data").GetString());
        // Events logged this way are expected to carry no AssociatedObject property at all.
        Assert.False(service.TryGetProperty("AssociatedObject", out _));
        var friendly = events.Single(e => e.GetProperty("ExtraDebuggingInfo").GetString() == "Retry 3");
        Assert.Equal("Try again", friendly.GetProperty("FriendlyMessage").GetString());
        Assert.Equal("token: [REDACTED]", friendly.GetProperty("Data").GetString());
    }

    [Fact]
    public void WithNoServerLoggingNeitherThrowsNorBlocksAndStillEchoes()
    {
        // The whole run, including the 2.5-second sleep, must finish within 5 seconds, so failed
        // sends may not hold up the calling thread for long.
        var stopwatch = Stopwatch.StartNew();
        var output = ConsoleCapture.Run(() =>
        {
            // The URL points at a port from LogListener.FreePort, with nothing bound to it in this
            // test.
            var logger = new SeqErrorLogger(Configuration($"http://127.0.0.1:{LogListener.FreePort()}"), bufferPeriodSeconds: 0);
            logger.AddToSystemLog("Nobody listens", MetaData);
            logger.AddToErrorLog(new InvalidOperationException("Save failed"), MetaData);
            // Leaves time for failed sends to surface before another call, checking that the
            // logger still accepts entries afterwards.
            Thread.Sleep(2_500);
            logger.AddWarningToErrorLog("Still here", MetaData);
        });

        Assert.InRange(stopwatch.Elapsed, TimeSpan.Zero, TimeSpan.FromSeconds(5));
        // Even with no server, every entry is still echoed to the console.
        Assert.Contains("Nobody listens", output);
        Assert.Contains("ERROR: Save failed.", output);
        Assert.Contains("WARNING: Still here", output);
    }

    [Fact]
    public void LogTruncatorCutsLongValuesToTheirLimit()
    {
        // With no limit given, the value is cut to 50,000 characters, and that length includes the
        // trailing marker recording the original length of 60,000.
        var cut = LogTruncator.Truncate(new string('x', 60_000));

        Assert.Equal(50_000, cut.Length);
        Assert.EndsWith("... [TRUNCATED - original length: 60000]", cut);
        // A value exactly at the limit is returned unchanged.
        Assert.Equal("short", LogTruncator.Truncate("short", 5));
        // When the limit of 10 is shorter than the marker, the result is the marker alone, longer
        // than the limit itself.
        Assert.Equal("... [TRUNCATED - original length: 20]", LogTruncator.Truncate(new string('x', 20), 10));
        Assert.Null(LogTruncator.Truncate(null));
    }

    [Fact]
    public void LogTruncatorSerializesObjectsAndExceptionChainsSafely()
    {
        // Builds a chain of 40 nested dictionaries, deep enough that SafeSerializeObject returns a
        // failure string instead of throwing.
        var deep = new Dictionary<string, object>();
        var node = deep;
        for (var i = 0; i < 40; i++)
        {
            var child = new Dictionary<string, object>();
            node["child"] = child;
            node = child;
        }

        Assert.Equal("{\"OrderNumber\":\"ORD-1\",\"Quantity\":2}", LogTruncator.SafeSerializeObject(new Order("ORD-1", 2)));
        Assert.Null(LogTruncator.SafeSerializeObject(null));
        Assert.StartsWith("[Serialization failed: ", LogTruncator.SafeSerializeObject(deep));
        // Exception chains are rendered as "[TypeName] message" pairs joined by -->, outermost
        // first.
        Assert.Equal("[InvalidOperationException] Outer --> [TimeoutException] Inner",
            LogTruncator.TruncateExceptionMessage(new InvalidOperationException("Outer", new TimeoutException("Inner"))));
        // The two cases bracket a limit: 199,999 characters alongside null pass, while two
        // 100,000-character strings totalling 200,000 fail.
        Assert.True(LogTruncator.IsContentLikelySafe(new string('x', 199_999), null));
        Assert.False(LogTruncator.IsContentLikelySafe(new string('x', 100_000), new string('x', 100_000)));
    }

    /// <summary>
    /// Builds the configuration shared by the tests; only the URL varies between them.
    /// </summary>
    private static SeqConfiguration Configuration(string url)
    {
        return new SeqConfiguration { SeqUrl = url, AppNamespacePrefix = "Example", RunEnvironment = "production" };
    }

    /// <summary>
    /// Parses every line of every body sent to /api/events/raw into its own JSON element, since one
    /// request may carry several newline-separated events.
    /// </summary>
    private static List<JsonElement> Events(LogListener server, int count)
    {
        List<JsonElement> Received() => server.Requests
            .Where(request => request.Path == "/api/events/raw")
            .SelectMany(request => request.Body.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            .Select(line => JsonDocument.Parse(line).RootElement)
            .ToList();

        // Blocks until at least count events have arrived, then reads them again to return them;
        // more than count may come back if extra events were sent.
        server.WaitUntil(() => Received().Count >= count);
        return Received();
    }
}
