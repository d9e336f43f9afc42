/*
 * Checks the plain-output loggers (console, debug, file and WebAssembly) by capturing what each
 * writes and matching fragments of it. Console and WebAssembly output is gathered with
 * ConsoleCapture.Run. Debug output is collected through a TraceListener registered around a single
 * call, and file output by reading the log with shared access while the logger may still hold the
 * file open. Assertions cover masking of Password= and ApiKey values, the tenant and correlation
 * suffix, and JSON rendering of associated objects by type name. They also cover connection-string
 * password hiding and rollover by file size.
 */
using System.Diagnostics;
using Serilog.Events;
using Serilog.Parsing;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.Common.SimpleLogging.DebugLogger;
using TELTATRO.Common.SimpleLogging.File;
using TELTATRO.Common.SimpleLogging.WASM;

namespace TELTATRO.Common.Tests;

/// <summary>
/// Sample payload whose JSON form appears in many expected outputs; the Seq tests in this namespace
/// use it as well.
/// </summary>
public record Order(string OrderNumber, int Quantity);

[Collection(ConsoleCapture.Name)]
public class SimpleLoggingTests
{
    /// <summary>
    /// The same tenant, correlation ID and "orders" tag the expected strings below search for.
    /// </summary>
    private static readonly LogMetaData MetaData = LogMetaData.Create("TENANT-1", "corr-1", new[] { "orders" });

    [Fact]
    public void ConsoleErrorLoggerPrintsErrorsAndWarningsWithSecretsMasked()
    {
        var output = ConsoleCapture.Run(() =>
        {
            var logger = new ConsoleErrorLogger();
            // The password pair sits in the inner exception's message, so masking must also reach
            // inner messages joined with ---->.
            logger.AddToErrorLog(new InvalidOperationException("Save failed", new TimeoutException("Password=s3cret")), MetaData);
            logger.AddWarningToErrorLog("Retry with ApiKey: abc123", new Order("ORD-1", 2), MetaData);
        });

        Assert.Contains("ERROR: Save failed ----> Password=[REDACTED]", output);
        Assert.Contains("Tenant:TENANT-1 CorrelationID:corr-1", output);
        Assert.Contains("WARNING: Retry with ApiKey: [REDACTED]", output);
        Assert.Contains("Associated Object[Order]: {\"OrderNumber\":\"ORD-1\",\"Quantity\":2}", output);
        // The raw key value must appear nowhere in the output, not just in the warning line.
        Assert.DoesNotContain("abc123", output);
    }

    [Fact]
    public void ConsoleEventLoggerPrintsTracesEventsAndServiceErrors()
    {
        var output = ConsoleCapture.Run(() =>
        {
            var logger = new ConsoleEventLogger();
            logger.AddToSystemLog("Example started", MetaData);
            // Logged without metadata, so no tenant suffix is asserted for this entry.
            logger.AddToSystemLog(new ObjectEventLog { AssociatedObject = new Order("ORD-1", 2) });
            logger.AddToErrorLog(new GeneralServiceException("Payment failed", new ServiceErrorResponse { DebugMessage = "Card declined", Request = "POST /payments" }), MetaData);
        });

        Assert.Contains("Example started [\"orders\"] Tenant:TENANT-1 CorrelationID:corr-1", output);
        Assert.Contains("EVENT Order, parameters={\"OrderNumber\":\"ORD-1\",\"Quantity\":2}", output);
        Assert.Contains("ERROR: Payment failed.", output);
        // The ServiceErrorResponse debug message is printed as an ERROR line of its own, next to
        // the exception message.
        Assert.Contains("ERROR: Card declined.", output);
        Assert.Contains("Request:POST /payments", output);
    }

    [Fact]
    public void CommandLoggerPrintsTheCommandByTypeNameAsJson()
    {
        // LogCommand returns a task; Wait keeps the write inside the console capture.
        var output = ConsoleCapture.Run(() => new ConsoleCommandLogger().LogCommand(new Order("ORD-1", 2)).Wait());

        Assert.Contains("COMMAND Order, parameters={\"OrderNumber\":\"ORD-1\",\"Quantity\":2}", output);
    }

    /// <summary>
    /// Covers the Password and Pwd keys, an empty password left untouched, and a string with no
    /// password key; a six-character value becomes ten asterisks.
    /// </summary>
    [Theory]
    [InlineData("Server=db;Password=s3cret;User Id=app", "Server=db;Password=**********;User Id=app")]
    [InlineData("Server=db;Pwd=s3cret", "Server=db;Pwd=**********")]
    [InlineData("Server=db;Password=;User Id=app", "Server=db;Password=;User Id=app")]
    [InlineData("Server=db;Integrated Security=true", "Server=db;Integrated Security=true")]
    public void FilterConnectionStringHidesThePassword(string connectionString, string expected)
    {
        Assert.Equal(expected, new ConsoleCommandLogger().FilterConnectionString(connectionString));
    }

    [Fact]
    public void ConsoleLoggerWritesPlainTextOrThroughSerilogsSinks()
    {
        // A Serilog Warning event with one scalar property, so the two rendering paths can be
        // compared on the same input.
        var logEvent = new LogEvent(DateTimeOffset.Now, LogEventLevel.Warning, null,
            new MessageTemplateParser().Parse("Disk {Name} is full"), new[] { new LogEventProperty("Name", new ScalarValue("C")) });

        var plain = ConsoleCapture.Run(() => new ConsoleLogger().Write(logEvent));
        var throughSerilog = ConsoleCapture.Run(() => new ConsoleLogger(true).Write(logEvent));

        // Without the flag, the rendered message has the string property quoted and nothing else
        // on the line.
        Assert.Equal("Disk \"C\" is full" + Environment.NewLine, plain);
        // With true, the output comes through a Serilog sink whose format adds the WRN level
        // abbreviation and leaves the property unquoted.
        Assert.Contains("WRN] Disk C is full", throughSerilog);
    }

    [Fact]
    public void DebugErrorLoggerWritesToTheDebugOutput()
    {
        // The logger's output is expected through Trace listeners; the listener is removed in
        // finally so a failing call does not leave it registered for other tests.
        var listener = new CapturingListener();
        Trace.Listeners.Add(listener);
        try
        {
            new DebugErrorLogger().AddToErrorLog("Import failed", "at Importer.Run()", new Order("ORD-1", 2), MetaData);
        }
        finally
        {
            Trace.Listeners.Remove(listener);
        }

        Assert.Contains("[ERROR] Import failed", listener.Text);
        Assert.Contains("Tenant:TENANT-1 CorrelationID:corr-1 Tags:[orders]", listener.Text);
        Assert.Contains("StackTrace: at Importer.Run()", listener.Text);
        Assert.Contains("Associated Object[Order]: {\"OrderNumber\":\"ORD-1\",\"Quantity\":2}", listener.Text);
    }

    [Fact]
    public void FileEventLoggerWritesEntriesToItsFile()
    {
        // A unique temporary file name keeps concurrent or repeated runs from reading each other's
        // logs.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");

        var logger = new FileEventLogger(path, null);
        logger.AddToSystemLog("Example started", MetaData);
        logger.AddToErrorLog(new InvalidOperationException("Save failed", new TimeoutException("Timed out")), MetaData);

        // The logger is never disposed here, so the file is read through ReadShared with write
        // sharing allowed.
        var text = ReadShared(path);
        Assert.Contains("[INF] Example started [\"orders\"] Tenant:TENANT-1 CorrelationID:corr-1", text);
        // The inner message is joined with ----> in the summary line, and the full exception text
        // follows it.
        Assert.Contains("[ERR] ERROR: Save failed ----> Timed out.", text);
        Assert.Contains("System.InvalidOperationException: Save failed", text);
    }

    [Fact]
    public void FileEventLoggerRollsOverAtItsSizeLimitAndKeepsItsFileCount()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        // A size limit of 1,000 and a file count of 3; fifty entries force several rollovers.
        var logger = new FileEventLogger(Path.Combine(folder, "app.log"), 1_000, 3);
        for (var i = 0; i < 50; i++)
        {
            logger.AddToSystemLog($"Entry {i}", MetaData);
        }

        var files = Directory.GetFiles(folder);
        Assert.Equal(3, files.Length);
        // Every kept file holds between 1 and 2,000 bytes, which allows the last entry to push a
        // file past the 1,000 limit before it rolls.
        Assert.All(files, file => Assert.InRange(new FileInfo(file).Length, 1, 2_000));
        // The newest entry must survive in one of the three kept files.
        Assert.Contains(files, file => ReadShared(file).Contains("Entry 49"));
    }

    [Fact]
    public void WebAssemblyErrorLoggerWritesToTheBrowserConsole()
    {
        var output = ConsoleCapture.Run(() =>
        {
            var logger = new WebAssemblyErrorLogger();
            logger.AddToSystemLog(new TraceEventLog { LogMessage = "Page loaded", Tags = new[] { "ui" } });
            logger.AddToErrorLog("Render failed", "at Page.Render()", new Order("ORD-1", 2), MetaData);
        });

        // Output is expected in Serilog-style form, with the level abbreviation before the closing
        // bracket.
        Assert.Contains("INF] Page loaded [\"ui\"]", output);
        Assert.Contains("ERR] ERROR: Render failed.", output);
        Assert.Contains("StackTrace:at Page.Render()", output);
        Assert.Contains("Associated Object[Order]: {\"OrderNumber\":\"ORD-1\",\"Quantity\":2}", output);
    }

    private static string ReadShared(string path)
    {
        // ReadWrite sharing lets the file be opened while the logger still holds it for writing.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }

    /// <summary>
    /// Appends everything written to it into one string for substring checks.
    /// </summary>
    private class CapturingListener : TraceListener
    {
        public string Text = "";

        public override void Write(string? message) => Text += message;

        public override void WriteLine(string? message) => Text += message + Environment.NewLine;
    }
}
