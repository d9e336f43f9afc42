/*
 * Runs the logger chosen by the first argument against a fixed set of sample entries, so each
 * logging backend can be tried from the command line. The optional second argument is a file path
 * for the file logger or a server URL for Seq and Loki. Every kind except command goes through
 * WriteSamples, which writes the same traces, object event, warning and errors through
 * IEventLogger and then disposes the logger if it is disposable.
 */
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.GrafanaLoki;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.SeqLogging;
using TELTATRO.Common.SeqLogging.Configuration;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.Common.SimpleLogging.DebugLogger;
using TELTATRO.Common.SimpleLogging.File;
using TELTATRO.Common.SimpleLogging.WASM;
using TELTATRO.Common.WindowsEventViewerLogging;

// Usage: dotnet run --project example -- console|command|debug|file|wasm|eventlog|seq|loki [file path or url]
var kind = args.Length > 0 ? args[0] : "console";
var target = args.Length > 1 ? args[1] : null;

switch (kind)
{
    case "console":
        WriteSamples(new ConsoleErrorLogger());
        break;
    case "command":
        // The command logger is run on its own: it logs one Order command, then prints a
        // connection string with its password hidden.
        var commandLogger = new ConsoleCommandLogger();
        await commandLogger.LogCommand(new Order("ORD-1", 2));
        Console.WriteLine(commandLogger.FilterConnectionString("Server=db;Database=shop;User Id=app;Password=s3cret;"));
        break;
    case "debug":
        WriteSamples(new DebugErrorLogger());
        break;
    case "file":
        var path = target ?? Path.Combine("logs", "example.log");
        WriteSamples(new FileEventLogger(path, 10_000_000));
        Console.WriteLine($"Wrote the entries to {Path.GetFullPath(path)}");
        break;
    case "wasm":
        WriteSamples(new WebAssemblyErrorLogger());
        break;
    case "eventlog":
        WriteSamples(new ServiceCollection().AddEventLogLogging("ExampleSource", "Example", "production"));
        break;
    case "seq":
        var seqConfiguration = new SeqConfiguration { SeqUrl = target ?? "http://127.0.0.1:5341", AppNamespacePrefix = "Example", RunEnvironment = "development" };
        // The buffer period is zero, and the pause below gives the two Seq loggers time to send
        // their entries before the process ends.
        WriteSamples(new SeqErrorLogger(seqConfiguration, bufferPeriodSeconds: 0));
        WriteSamples(new SeqEventLogger(seqConfiguration, bufferPeriodSeconds: 0));
        Console.WriteLine("Waiting for the Seq sink to send the entries...");
        Thread.Sleep(TimeSpan.FromSeconds(3));
        break;
    case "loki":
        WriteSamples(new ServiceCollection().AddLokiLogging(target ?? "http://localhost:3100", "Example", "staging"));
        break;
    default:
        // An unknown kind prints the usage to standard error and exits with code 1; every handled
        // kind falls through to exit code 0.
        Console.Error.WriteLine("Usage: dotnet run --project example -- console|command|debug|file|wasm|eventlog|seq|loki [file path or url]");
        return 1;
}
return 0;

static void WriteSamples(IEventLogger logger)
{
    // Each call makes a new correlation ID, so in the seq case the error logger's entries and the
    // event logger's entries carry different IDs.
    var metaData = LogMetaData.Create("TENANT-1", Guid.NewGuid().ToString(), new[] { "example", "orders" });
    var order = new Order("ORD-1", 2);

    logger.AddToSystemLog("Example started", metaData);
    logger.AddToSystemLog(new ObjectEventLog { AssociatedObject = order, LogMessage = "Order created", CorrelationID = metaData.CorrelationID, TenantCode = metaData.TenantCode, Tags = metaData.Tags });
    // Warnings exist only on IErrorLogger, so a logger that is only an IEventLogger skips this
    // entry.
    if (logger is IErrorLogger errorLogger)
    {
        errorLogger.AddWarningToErrorLog("Stock is low", order, metaData);
    }
    logger.AddToErrorLog(new InvalidOperationException("Order could not be saved", new TimeoutException("The database timed out")), metaData);
    // Because the argument's static type is GeneralServiceException, the compiler picks the
    // service-exception overload, which takes the error response into account.
    logger.AddToErrorLog(new GeneralServiceException("Payment service failed", new ServiceErrorResponse { DebugMessage = "Card declined", Request = "POST /payments", RequestParameters = order }), metaData);
    logger.AddToSystemLog("Connecting with Server=db;User Id=app;Password=s3cret;", metaData);
    (logger as IDisposable)?.Dispose();
}

/// <summary>
/// The object that the sample entries carry.
/// </summary>
internal record Order(string OrderNumber, int Quantity);
