/*
 * Sends application log and error events to a Seq server through Serilog and echoes each one to a
 * console logger. The constructor builds a single Serilog pipeline that either buffers events to
 * disk or posts them one per batch. Its HTTP posts pass through TimeoutDelegatingHandler, so a
 * slow or unreachable server becomes a 503 response instead of an exception. Each writing method
 * truncates oversized text, asks LogPropertyValuesBuilder for a message template and values,
 * writes to Seq, and then calls the matching console method. Error methods push a Stack property
 * into the Serilog log context for the write, and the many convenience overloads funnel into a few
 * LogMetaData-based ones.
 */
using System.Collections;
using System.Diagnostics;
using System.Net;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.Logging.Shared;
using TELTATRO.Common.SeqLogging.Configuration;
using Serilog;
using Serilog.Context;
using Serilog.Core.Enrichers;
using Serilog.Events;
using Serilog.Exceptions;

namespace TELTATRO.Common.SeqLogging;

/// <summary>
/// The attribute carries no message, so every reference to this class compiles with a warning.
/// </summary>
[Obsolete]
public class SeqEventLogger : IEventLogger
{
    /// <summary>
    /// Built once in the constructor and shared by every method. It is protected so derived classes
    /// write through the same Seq sink and enrichers.
    /// </summary>
    protected readonly ILogger Logger;
    private readonly ISeqConfiguration _seqConfiguration;
    private readonly ConsoleEventLogger _consoleLogger;
    /// <summary>
    /// Substituted for the tenant code whenever a caller passes null to an overload that builds its
    /// own LogMetaData.
    /// </summary>
    private const string UNKNOWN_TENANT_CODE = "UNKNOWN";
    private const int DEFAULT_EVENT_BODY_LIMIT_BYTES = 262144; // 256KB to accommodate larger telemetry
    /// <summary>
    /// Number of seconds TimeoutDelegatingHandler lets one HTTP post to Seq run before turning it
    /// into a 503 response.
    /// </summary>
    private const int DEFAULT_SEQ_TIMEOUT_SECONDS = 7; // Short timeout to prevent blocking workers
    
    /// <summary>
    /// Convenience constructor that keeps the 7-second post timeout. With the defaults, events are
    /// buffered and sent every 3 seconds in batches of up to 1000.
    /// </summary>
    public SeqEventLogger(ISeqConfiguration seqConfiguration, int bufferPeriodSeconds = 3, int eventBodyLimitBytes = DEFAULT_EVENT_BODY_LIMIT_BYTES)
        : this(seqConfiguration, bufferPeriodSeconds, eventBodyLimitBytes, DEFAULT_SEQ_TIMEOUT_SECONDS)
    {
    }
    
    /// <summary>
    /// SeqUrl and APIKey are read only here, so later changes to them have no effect. The
    /// configuration object is still passed to the property builder on every call, and its
    /// AppNamespacePrefix is read each time stack frames are collected.
    /// </summary>
    public SeqEventLogger(ISeqConfiguration seqConfiguration, int bufferPeriodSeconds, int eventBodyLimitBytes, int seqTimeoutSeconds)
    {
        _seqConfiguration = seqConfiguration;
        // The final step of each method that writes to Seq is a call to this console logger with
        // the same arguments.
        _consoleLogger = new ConsoleEventLogger(false);
        
        // Create timeout-aware HTTP handler to prevent blocking
        var httpHandler = new HttpClientHandler();
        // A fresh HttpClientHandler sits inside the timeout handler, and the pair is handed to the
        // Seq sink as its message handler. The limit therefore applies to each post the sink
        // makes, not to the logging calls in this class.
        var timeoutHandler = new TimeoutDelegatingHandler(TimeSpan.FromSeconds(seqTimeoutSeconds))
        {
            InnerHandler = httpHandler
        };
        
        // When BufferPeriodSeconds is 0 or less then we simply send to Seq without any buffering
        if (bufferPeriodSeconds > 0)
        {
            // A positive period gives the sink a buffer file under the machine-wide application
            // data folder. Events queue on disk and are posted in batches of up to 1000 every
            // bufferPeriodSeconds.
            var loggerConfiguration = new LoggerConfiguration()
                .WriteTo.Seq(
                    seqConfiguration.SeqUrl,
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    controlLevelSwitch: null,
                    bufferBaseFilename: Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "SeqBuffer"), // C:\ProgramData - I know this is horrible to hard coded in the folder but don't want to worry about environment variables and configuration for testing.
                    bufferSizeLimitBytes: null,
                    batchPostingLimit: 1000,
                    period: TimeSpan.FromSeconds(bufferPeriodSeconds),
                    eventBodyLimitBytes: eventBodyLimitBytes,
                    retainedInvalidPayloadsLimitBytes: null,
                    apiKey: seqConfiguration.APIKey,
                    messageHandler: timeoutHandler, // This sets the Http post timeout
                    queueSizeLimit: 100000) // I'm not sure why Microsoft have made it so hard to remove this limit, but 100000 is much larger than our backlog should ever be in production.  
                .Enrich.WithExceptionDetails() // https://www.nuget.org/packages/Serilog.Exceptions - I've come across a number of NetBase exceptions that include a full object for additional context (e.g. Incomplete Recognizer Definitions).  This ensures that those custom properties are logged correctly, otherwise we only get the exception message.
                .Enrich.FromLogContext();

            Logger = loggerConfiguration.CreateLogger();
        }
        else
        {
            // Without a buffer file, events wait in memory (capped at 100000 queued) and each post
            // carries a single event.
            var loggerConfiguration = new LoggerConfiguration()
                .WriteTo.Seq(
                    seqConfiguration.SeqUrl,
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    batchPostingLimit: 1,
                    eventBodyLimitBytes: eventBodyLimitBytes,
                    apiKey: seqConfiguration.APIKey,
                    messageHandler: timeoutHandler, // This sets the Http post timeout
                    queueSizeLimit: 100000) // I'm not sure why Microsoft have made it so hard to remove this limit, but 100000 is much larger than our backlog should ever be in production.  
                .Enrich.WithExceptionDetails()
                .Enrich.FromLogContext();
            
            Logger = loggerConfiguration.CreateLogger();
        }
        
        // Written directly to standard output, so the target server and settings are visible even
        // when Seq cannot be reached.
        Console.WriteLine($"Sending logs to Seq server: '{_seqConfiguration.SeqUrl}' with namespace prefix '{_seqConfiguration.AppNamespacePrefix}'.  Buffering logs for {bufferPeriodSeconds} seconds before sending to Seq (timeout: {seqTimeoutSeconds}s)");
    }

    /// <summary>
    /// The associated object's runtime type becomes the Serilog source context, and the current
    /// call stack, filtered to the application's modules, is attached as the Stack property.
    /// </summary>
    public void AddToSystemLog(ObjectEventLog objectEventLog)
    {
        if (objectEventLog == null)
            throw new ArgumentNullException(nameof(ObjectEventLog));
           
        if (objectEventLog.AssociatedObject == null)
            throw new ArgumentNullException(nameof(objectEventLog.AssociatedObject));

        // The truncation below overwrites LogMessage on the caller's object, so the caller and the
        // console echo also see the shortened text.
        var stackFrames = GetStackFrames();
        
        // The Seq stack message enricher doesn't allow the push of an empty list + does roll up with duplicate messages
        var stackEnricher = new PropertyEnricher("Stack", stackFrames);
        
        // Truncate large content before logging
        objectEventLog.LogMessage = LogTruncator.Truncate(objectEventLog.LogMessage, LogTruncator.DefaultMaxFieldLength);
        
        // The Stack property applies only to events written inside this block and is removed when
        // the block exits.
        using (LogContext.Push(stackEnricher))
        {
            var type = objectEventLog.AssociatedObject.GetType();
            // ForContext(type) sets the SourceContext property to the type's full name, so Seq can
            // filter events by the associated object's class.
            var contextLogger = Logger.ForContext(type);

            var msgProperties = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, objectEventLog);
            contextLogger.Information(msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToSystemLog(objectEventLog);
    }

    /// <summary>
    /// Same flow as the object overload, but without a source context or Stack property. The
    /// message on the passed object is again truncated in place.
    /// </summary>
    public void AddToSystemLog(TraceEventLog traceEventLog)
    {
        if (traceEventLog == null)
            throw new ArgumentNullException(nameof(traceEventLog));
        
        // Truncate large content before logging
        traceEventLog.LogMessage = LogTruncator.Truncate(traceEventLog.LogMessage, LogTruncator.DefaultMaxFieldLength);
        
        var msgProperties = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceEventLog);
        Logger.Information(msgProperties.MessageTemplate, msgProperties.PropertyValues);
        
        _consoleLogger.AddToSystemLog(traceEventLog);
    }

    /// <summary>
    /// Only the local copy of traceMessage is truncated, and the console echo receives that
    /// truncated copy.
    /// </summary>
    public void AddToSystemLog(string traceMessage, IEnumerable<string>? tags = null)
    {
        // Truncate large content before logging
        traceMessage = LogTruncator.Truncate(traceMessage, LogTruncator.DefaultMaxFieldLength);
        
        var msgProperties = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceMessage, tags);
        Logger.Information(msgProperties.MessageTemplate, msgProperties.PropertyValues);
        
        _consoleLogger.AddToSystemLog(traceMessage, tags);
    }

    public void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string>? tags = null)
    {
        // Truncate large content before logging
        traceMessage = LogTruncator.Truncate(traceMessage, LogTruncator.DefaultMaxFieldLength);
        
        var msgProperties = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceMessage, correlationID, tags);
        Logger.Information(msgProperties.MessageTemplate, msgProperties.PropertyValues);
        
        _consoleLogger.AddToSystemLog(traceMessage, correlationID, tags);
    }

    public void AddToSystemLog(string traceMessage, string correlationID, string tenantCode, IEnumerable<string>? tags = null)
    {
        // Truncate large content before logging
        traceMessage = LogTruncator.Truncate(traceMessage, LogTruncator.DefaultMaxFieldLength);
        
        var msgProperties = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceMessage, correlationID, tenantCode, tags);
        Logger.Information(msgProperties.MessageTemplate, msgProperties.PropertyValues);
        
        _consoleLogger.AddToSystemLog(traceMessage, correlationID, tenantCode, tags);
    }

    /// <summary>
    /// Tenant, correlation ID and tags arrive already packed in LogMetaData, the same form that the
    /// error overloads converge on.
    /// </summary>
    public void AddToSystemLog(string traceMessage, LogMetaData logMetaData)
    {
        // Truncate large content before logging
        traceMessage = LogTruncator.Truncate(traceMessage, LogTruncator.DefaultMaxFieldLength);
        
        var msgProperties = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceMessage, logMetaData);
        Logger.Information(msgProperties.MessageTemplate, msgProperties.PropertyValues);
        
        _consoleLogger.AddToSystemLog(traceMessage, logMetaData);
    }

    /// <summary>
    /// The description is wrapped in a SimpleFriendlyException that is never thrown and routed to
    /// the SimpleFriendlyException overload. Because the wrapper was never thrown its StackTrace is
    /// empty, so the Stack property falls back to the current call stack.
    /// </summary>
    public void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // Truncate large content before logging
        friendlyErrorDescription = LogTruncator.Truncate(friendlyErrorDescription, LogTruncator.DefaultMaxFieldLength);
        var ex = new SimpleFriendlyException(friendlyErrorDescription, suggestedAction, friendlyErrorDescription, null, null);
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    public void AddToErrorLog(Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // Truncate large content before logging
        friendlyErrorDescription = LogTruncator.Truncate(friendlyErrorDescription, LogTruncator.DefaultMaxFieldLength);
        // The caught exception becomes the wrapper's inner exception. The overload called next
        // hands that inner exception to Serilog in place of the wrapper, so Seq records the
        // original type and stack trace.
        var friendlyEx = new SimpleFriendlyException(friendlyErrorDescription, suggestedAction, friendlyErrorDescription, ex, null);
        
        AddToErrorLog(friendlyEx, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    public void AddToErrorLog(Exception ex, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // Six arguments select the overload above, with a null description and a null suggested
        // action.
        AddToErrorLog(ex, null, null, correlationID, tenantCode, tags);
    }
    
    public void AddToErrorLog(Exception ex, object associatedObject, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // The six-argument form is skipped because it has no object parameter. The call lands on
        // the Exception, object, LogMetaData overload, which throws when associatedObject is null.
        AddToErrorLog(ex, associatedObject, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    public void AddToErrorLog(GeneralServiceException ex, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // The compile-time type GeneralServiceException selects the GeneralServiceException plus
        // LogMetaData overload below.
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }
    
    /// <summary>
    /// Generic error path. Stack comes from the exception's own trace when it has one, otherwise
    /// from the current frames, and the exception itself is written at Error level.
    /// </summary>
    public void AddToErrorLog(Exception ex, LogMetaData logMetaData)
    {
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var msgProperties = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, logMetaData);
            Logger.Error(ex, msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToErrorLog(ex, logMetaData);
    }

    public void AddToErrorLog(GeneralServiceException ex, LogMetaData logMetaData)
    {
        // ServiceErrorResponse goes in as the second argument, and that property's declared type
        // decides which three-argument overload receives it.
        AddToErrorLog(ex, ex.ServiceErrorResponse, logMetaData);
    }
    
    public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData)
    {
        // Same forwarding as the GeneralServiceException variant; the declared type of
        // ServiceErrorResponse picks the target overload.
        AddToErrorLog(ex, ex.ServiceErrorResponse, logMetaData);
    }

    /// <summary>
    /// Follows the generic path, but sets the source context from the associated object's type and
    /// passes the exception itself, not its inner exception, to Serilog.
    /// </summary>
    public void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData)
    {
        if (associatedObject == null)
            throw new ArgumentNullException(nameof(ObjectEventLog));
           
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var type = associatedObject.GetType();
            var contextLogger = Logger.ForContext(type);

            // The sink receives a TruncatedLogObject built with the serialized-object limit instead
            // of the live object, while the console echo below still gets the original.
            var truncatedObject = TruncateAssociatedObject(associatedObject);
            var msgProperties = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, truncatedObject, logMetaData);
            contextLogger.Error(ex, msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToErrorLog(ex, associatedObject, logMetaData);
    }
    
    /// <summary>
    /// The exception's Data dictionary is flattened to text, capped in length, and passed to the
    /// property builder along with the exception.
    /// </summary>
    public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData)
    {
        // Add context data to error logs, but only in a handled manner so it can't explode things
        var context = SerializeLogData(ex.Data);
        
        // Truncate context as well since it can contain large data
        context = LogTruncator.Truncate(context, LogTruncator.DefaultMaxFieldLength);
        
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var msgProperties = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, context, logMetaData);
            // When the friendly wrapper has an inner exception, Seq records the original error's
            // type and stack, while the message template still comes from the wrapper.
            Logger.Error(ex.InnerException ?? ex, msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToErrorLog(ex, logMetaData);
    }

    /// <summary>
    /// An exception created with new but never thrown has a null StackTrace. For it, this method
    /// attaches the filtered frames of the current call instead.
    /// </summary>
    protected PropertyEnricher GetStackPropertyEnricher(Exception ex)
    {
        // The stack in the exception can be null, so we need to check for that and return the stack frames if it is
        PropertyEnricher stackEnricher;
        if (string.IsNullOrEmpty(ex.StackTrace))
        {
            var stackFrames = GetStackFrames();
            stackEnricher = new PropertyEnricher("Stack", stackFrames);
        }
        else
        {
            // Truncate stack trace to prevent oversized logs
            var truncatedStackTrace = LogTruncator.TruncateStackTrace(ex.StackTrace, LogTruncator.DefaultMaxStackTraceLength);
            // In this branch the Stack value is a string, while the other branch stores a sequence
            // of method/module pairs. The shape of Stack in Seq therefore depends on which branch
            // ran.
            stackEnricher = new PropertyEnricher("Stack", truncatedStackTrace);
        }
        return stackEnricher;
    }

    /// <summary>
    /// Returns null when the runtime provides no frames or a step throws; otherwise it returns a
    /// sequence of method and module names.
    /// </summary>
    protected IEnumerable<object> GetStackFrames()
    {
        IEnumerable<object> stackFrames = null;
        try
        {
            var trace = new StackTrace();
            var frames = trace.GetFrames();

            // I don't know why a stack trace can be null, but given that I've had it be several times...
            if (frames != null)
            {
                // Frames are kept when their module file name starts with AppNamespacePrefix and
                // their method is not named Advise; then the first remaining frame is skipped and
                // at most 50 are kept. With prefix "TELTATRO", a frame in
                // "TELTATRO.Common.SeqLogging.dll" passes and one in "System.Private.CoreLib.dll"
                // does not. These LINQ steps are deferred, so they run when the sequence is
                // enumerated, after this try block.
                stackFrames = frames
                    .Select(f => new
                    {
                        method = f.GetMethod().Name,
                        module = f.GetMethod().Module.Name
                    })
                    .Where(f => f.module.StartsWith(_seqConfiguration.AppNamespacePrefix))
                    .Where(f => f.method != "Advise") // Don't include the error logging methods in the stack trace
                    .Skip(1)
                    .Take(50);
            }
        }
        catch (Exception ex)
        {
            // A failure here is reported through the same Seq logger instead of being rethrown,
            // and the method then returns null.
            Logger.Error(ex, "AddToSystemLog Error");
        }

        return stackFrames;
    }

    /// <summary>
    /// extraDebuggingInfo has its own truncation helper. The truncated text feeds both the property
    /// values and the console echo.
    /// </summary>
    public void AddToErrorLog(Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo, LogTruncator.DefaultMaxFieldLength);
        
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var msgProperties = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, extraDebuggingInfo, logMetaData);
            Logger.Error(ex.InnerException ?? ex, msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Combines the associated-object and debugging-info paths. Unlike the overload without
    /// debugging info, this one logs the inner exception when present and sets no source context.
    /// </summary>
    public void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        if (associatedObject == null)
            throw new ArgumentNullException(nameof(associatedObject));
           
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo, LogTruncator.DefaultMaxFieldLength);
        
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var truncatedObject = TruncateAssociatedObject(associatedObject);
            var msgProperties = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, truncatedObject, extraDebuggingInfo, logMetaData);
            Logger.Error(ex.InnerException ?? ex, msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToErrorLog(ex, associatedObject, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Data is attached as a separate Data property, redacted by LogRedactor, rather than passed to
    /// the builder; the debugging info still goes through the builder.
    /// </summary>
    public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo, LogTruncator.DefaultMaxFieldLength);
        var context = SerializeLogData(ex.Data);
        context = LogTruncator.Truncate(context, LogTruncator.DefaultMaxFieldLength);
        
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var msgProperties = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, extraDebuggingInfo, logMetaData);
            // Redaction runs on text that is already truncated. ForContext returns a new logger,
            // so the Data property attaches only to this one event.
            Logger.ForContext("Data", LogRedactor.Redact(context)).Error(ex.InnerException ?? ex, msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Same steps as the GeneralServiceException variant above; the compile-time exception type
    /// chooses this overload.
    /// </summary>
    public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo, LogTruncator.DefaultMaxFieldLength);
        var context = SerializeLogData(ex.Data);
        context = LogTruncator.Truncate(context, LogTruncator.DefaultMaxFieldLength);
        
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var msgProperties = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, extraDebuggingInfo, logMetaData);
            Logger.ForContext("Data", LogRedactor.Redact(context)).Error(ex.InnerException ?? ex, msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Same steps again, for SimpleMessageServiceException.
    /// </summary>
    public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo, LogTruncator.DefaultMaxFieldLength);
        var context = SerializeLogData(ex.Data);
        context = LogTruncator.Truncate(context, LogTruncator.DefaultMaxFieldLength);
        
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var msgProperties = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, extraDebuggingInfo, logMetaData);
            Logger.ForContext("Data", LogRedactor.Redact(context)).Error(ex.InnerException ?? ex, msgProperties.MessageTemplate, msgProperties.PropertyValues);
        }
        
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// A null dictionary returns an empty string, and an empty dictionary also yields an empty
    /// string through string.Join.
    /// </summary>
    private string SerializeLogData(IDictionary logData)
    {
        if (logData == null)
            return "";
        
        try
        {
            // Convert the dictionary to a string representation
            return string.Join(Environment.NewLine, logData.Cast<DictionaryEntry>().Select(kv => $"{kv.Key}: {kv.Value}"));
        }
        catch
        {
            // Reached only if the DictionaryEntry cast throws. This retry casts items to
            // KeyValuePair<string, object>; if that fails too, the keys are enumerated and each
            // value is fetched by indexer. An exception from that last attempt propagates to the
            // caller.
            try
            {
                // Alternative method: Convert to string list explicitly
                return string.Join(Environment.NewLine, logData.Cast<object>().Select(item => (KeyValuePair<string, object>)item).Select(kv => $"{kv.Key}: {kv.Value}"));
            }
            catch
            {
                // Last resort: Iterate over the keys
                return string.Join(Environment.NewLine, logData.Keys.Cast<object>().Select(key => $"{key}: {logData[key]}"));
            }
        }
    }


    /// <summary>
    /// The object is replaced by its short type name plus JSON capped at
    /// DefaultMaxSerializedObjectLength. If serialization throws, the original object is returned
    /// and logged as is.
    /// </summary>
    private object TruncateAssociatedObject(object associatedObject)
    {
        if (associatedObject == null) return null;
        
        try
        {
            var truncatedJson = LogTruncator.SafeSerializeObject(associatedObject, LogTruncator.DefaultMaxSerializedObjectLength);
            return new TruncatedLogObject(associatedObject.GetType().Name, truncatedJson);
        }
        catch
        {
            // If serialization fails, return the original object
            return associatedObject;
        }
    }
}

// Helper class to represent truncated objects in logs
internal class TruncatedLogObject
{
    /// <summary>
    /// Type.Name of the replaced object, without its namespace.
    /// </summary>
    public string OriginalType { get; }
    public string TruncatedContent { get; }
    
    public TruncatedLogObject(string originalType, string truncatedContent)
    {
        OriginalType = originalType;
        TruncatedContent = truncatedContent;
    }
    
    /// <summary>
    /// Makes the capped JSON the object's text form wherever it is rendered as a string.
    /// </summary>
    public override string ToString() => TruncatedContent;
}

// Custom HTTP handler to apply timeout to Seq requests
internal class TimeoutDelegatingHandler : DelegatingHandler
{
    /// <summary>
    /// Applied to every request separately, not to a whole batch run.
    /// </summary>
    private readonly TimeSpan _timeout;
    
    public TimeoutDelegatingHandler(TimeSpan timeout)
    {
        _timeout = timeout;
    }
    
    /// <summary>
    /// The caller's token is linked to a timer, so either one can cancel the post. Each failure
    /// comes back as a 503 response rather than an exception.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Disposing the linked source when the method returns also stops its timer.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(_timeout);
        
        // A cancellation the caller did not request is treated as the timeout: with 7 seconds, a
        // post still pending after 7 seconds returns 503 "Seq request timed out". If the caller's
        // own token was cancelled, the filter fails and the exception falls through to the last
        // catch, which also returns a 503.
        try
        {
            return await base.SendAsync(request, cts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Timeout occurred - convert to a failed HTTP response so Serilog can retry or fail gracefully
            return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
            {
                ReasonPhrase = "Seq request timed out",
                Content = new StringContent($"Seq request timed out after {_timeout.TotalSeconds} seconds.\n\n{ex}")
            };
        }
        catch (HttpRequestException ex)
        {
            // Network error (DNS, connection refused, etc.) - convert to failed response
            return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
            {
                ReasonPhrase = "Seq server unavailable",
                Content = new StringContent($"Seq server unavailable: {ex}")
            };
        }
        catch (Exception ex)
        {
            // Any other exception - convert to failed response instead of propagating
            return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
            {
                ReasonPhrase = "Seq request failed",
                Content = new StringContent($"Seq request failed: {ex}")
            };
        }
    }
}
