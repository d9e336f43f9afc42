/*
 * Checks WindowsEventLogLogger through the console lines it prints with an [EventLog] prefix, each
 * holding one JSON entry after the first ": ". The tests parse those entries to verify the level,
 * app prefix, one-letter environment, comma-joined tags, masking, and the exception and
 * service-error fields. Further tests cover the cut applied to long messages, the rejection of an
 * empty source, and the AddEventLogLogging service registration.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.WindowsEventViewerLogging;
using TELTATRO.Common.WindowsEventViewerLogging.Configuration;

namespace TELTATRO.Common.Tests;

[Collection(ConsoleCapture.Name)]
public class WindowsEventLogTests
{
    /// <summary>
    /// Shared configuration; "production" is expected to appear in entries as env "P".
    /// </summary>
    private static readonly EventLogConfiguration Configuration = new EventLogConfiguration { Source = "TestSource", AppNamespacePrefix = "App", RunEnvironment = "production" };

    [Fact]
    public void EachCallWritesOneJsonEntryToTheEventLog()
    {
        var metaData = LogMetaData.Create("TENANT-1", "corr-1", new[] { "orders", "retry" });
        var output = ConsoleCapture.Run(() =>
        {
            using var logger = new WindowsEventLogLogger(Configuration);
            // The outer message carries a password pair and the exception has an inner one, so
            // masking and the innerException field are both checked on one entry.
            logger.AddToErrorLog(new InvalidOperationException("Login failed for Password=s3cret", new TimeoutException("Timed out")), metaData);
            logger.AddToErrorLog(new GeneralServiceException("Payment failed", new ServiceErrorResponse { DebugMessage = "Card declined" }), metaData);
            logger.AddToErrorLog(new TimeoutException("Timed out"), "Could not save", "Try again", "corr-2");
        });

        var entries = EventLogEntries(output);
        Assert.Equal(3, entries.Count);
        var error = entries[0];
        Assert.Equal("error", error.GetProperty("level").GetString());
        Assert.Equal("App", error.GetProperty("app").GetString());
        Assert.Equal("Login failed for Password=[REDACTED]", error.GetProperty("msg").GetString());
        Assert.Equal("P", error.GetProperty("env").GetString());
        // Tags are joined with commas here, unlike the braces in the Seq events.
        Assert.Equal("orders,retry", error.GetProperty("tags").GetString());
        Assert.Equal("corr-1", error.GetProperty("correlationId").GetString());
        Assert.Equal("TENANT-1", error.GetProperty("tenantCode").GetString());
        Assert.Equal("InvalidOperationException", error.GetProperty("exceptionType").GetString());
        Assert.Equal("Timed out", error.GetProperty("innerException").GetString());
        // The service error is stored as JSON text inside the entry, so its content is matched as
        // an escaped substring.
        Assert.Contains("\"DebugMessage\":\"Card declined\"", entries[1].GetProperty("serviceError").GetString());
        Assert.Equal("Timed out", entries[2].GetProperty("innerException").GetString());
        Assert.Contains("ERROR: Login failed for Password=[REDACTED]", output);
    }

    [Fact]
    public void AMessageOverTheEventLogSizeIsCut()
    {
        // 40,000 characters exceed the entry size, so the message is cut and ends with a marker.
        var output = ConsoleCapture.Run(() => new WindowsEventLogLogger(Configuration).AddToSystemLog(new string('x', 40_000), LogMetaData.None));

        var line = output.Split(Environment.NewLine).Single(l => l.StartsWith("[EventLog]"));
        // The message is everything after the first ": " on the [EventLog] line.
        var message = line.Substring(line.IndexOf(": ") + 2);
        // 31,804 is the length expected after the cut, marker included.
        Assert.Equal(31_804, message.Length);
        Assert.EndsWith("... [TRUNCATED]", message);
    }

    [Fact]
    public void AnEmptySourceIsRefused()
    {
        // A default configuration leaves Source unset, and the constructor rejects it.
        Assert.Throws<ArgumentException>(() => new WindowsEventLogLogger(new EventLogConfiguration()));
    }

    [Fact]
    public void AddEventLogLoggingRegistersTheConfigurationAndTheLogger()
    {
        var services = new ServiceCollection();
        IErrorLogger logger = null!;

        // The extension returns the logger it registers, and Assert.Same below checks that the
        // container hands back that same instance.
        ConsoleCapture.Run(() => logger = services.AddEventLogLogging("TestSource", "App", "staging"));

        var provider = services.BuildServiceProvider();
        // "staging" is expected to map to the single letter S.
        Assert.Equal("S", provider.GetRequiredService<IEventLogConfiguration>().GetRunEnvironmentLogValue());
        Assert.Same(logger, provider.GetRequiredService<IErrorLogger>());
    }

    /// <summary>
    /// Parses the text after the first ": " on each [EventLog] console line as JSON; all other
    /// console lines are ignored.
    /// </summary>
    private static List<JsonElement> EventLogEntries(string output)
    {
        return output.Split(Environment.NewLine)
            .Where(line => line.StartsWith("[EventLog]"))
            .Select(line => JsonDocument.Parse(line.Substring(line.IndexOf(": ") + 2)).RootElement)
            .ToList();
    }
}
