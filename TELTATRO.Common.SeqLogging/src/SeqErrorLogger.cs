using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http; // Needed for HttpClientHandler
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.Logging.Shared;
using Serilog;
using Serilog.Context;
using TELTATRO.Common.SeqLogging.Configuration;
using System.Diagnostics;
using System.Collections;
using Serilog.Core.Enrichers;
using Serilog.Exceptions;
using Serilog.Exceptions.Core;

namespace TELTATRO.Common.SeqLogging;

/// <summary>
/// Writes each entry to Seq through a single Serilog logger and then echoes it to a
/// ConsoleErrorLogger. Every public method follows that order.
/// </summary>
public class SeqErrorLogger : IErrorLogger, IEventLogger //It means that someone later on may be able to remove this NET logger and replace with another
{
    private readonly ISeqConfiguration _seqConfiguration;

    /// <summary>
    /// Only a null tenant code is replaced with this value; an empty string is passed through
    /// unchanged.
    /// </summary>
    private const string UNKNOWN_TENANT_CODE = "UNKNOWN";
    /// <summary>
    /// 256 * 1024 = 262,144 bytes.
    /// </summary>
    private const int DEFAULT_EVENT_BODY_LIMIT_BYTES = 256 * 1024; // 256 kb, which is seq's limit
    private const int DEFAULT_SEQ_TIMEOUT_SECONDS = 7;

    /// <summary>
    /// Initializes a new instance of the <see cref="SeqErrorLogger"/> class.
    /// </summary>
    /// <param name="seqConfiguration">The seq configuration.</param>
    /// <param name="bufferPeriodSeconds">
    /// The number of seconds to buffer, just in case we lose connectivity to
    /// Seq for a little while (default 3 seconds); this doesn't protect
    /// against outages that last longer than that.  Set to 0 to disable the
    /// Seq buffering local file system resource and to write directly to Seq
    /// </param>
    /// <param name="eventBodyLimitBytes">
    /// The maximum event body size to write to Seq; events exceeding this size
    /// will not be sent, and an "event too large" error should appear in the
    /// Serilog debug output (default 256kb, which is Seq's maximum size)
    /// </param>
    public SeqErrorLogger(ISeqConfiguration seqConfiguration,
        int bufferPeriodSeconds = 3/*seconds*/,
        int eventBodyLimitBytes = DEFAULT_EVENT_BODY_LIMIT_BYTES)
        : this(seqConfiguration, bufferPeriodSeconds, eventBodyLimitBytes, DEFAULT_SEQ_TIMEOUT_SECONDS)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SeqErrorLogger"/> class.
    /// </summary>
    /// <param name="seqConfiguration">The seq configuration.</param>
    /// <param name="bufferPeriodSeconds">
    /// The number of seconds to buffer before sending to Seq.  Set to 0 to
    /// disable the Seq buffering local file system resource and to write directly to Seq
    /// </param>
    /// <param name="eventBodyLimitBytes">
    /// The maximum event body size to write to Seq when buffering.
    /// </param>
    /// <param name="seqTimeoutSeconds">
    /// The HTTP timeout in seconds for Seq requests.
    /// This prevents logging from hanging or blocking the application thread.
    /// </param>
    public SeqErrorLogger(ISeqConfiguration seqConfiguration,
        int bufferPeriodSeconds,
        int eventBodyLimitBytes,
        int seqTimeoutSeconds)
    {
        _seqConfiguration = seqConfiguration;
        _consoleLogger = new ConsoleErrorLogger(false);
        
        // Configure HTTP timeout handling for Seq requests
        // This prevents logging from hanging or blocking the application thread
        var seqClientHandler = new HttpClientHandler();
        // Every Seq request goes through this handler, wrapped around the plain HttpClientHandler.
        // The InnerHandler must be set here, before the sink sends anything.
        var timeoutHandler = new TimeoutDelegatingHandler(TimeSpan.FromSeconds(seqTimeoutSeconds))
        {
            InnerHandler = seqClientHandler
        };
        
        // Any positive period selects the file-buffered path. Zero or a negative value posts
        // events without the local buffer.
        if (bufferPeriodSeconds > 0)
        {
            // Events are first written under ProgramData\SeqBuffer and then shipped every period,
            // with at most 1,000 events per post. A backlog of 5,000 events therefore needs at
            // least 5 posts.
            _logger = new LoggerConfiguration()
                .WriteTo.Seq(
                    serverUrl: seqConfiguration.SeqUrl,                  // Where your Seq server lives
                    apiKey: seqConfiguration.APIKey,
                    eventBodyLimitBytes: eventBodyLimitBytes,           // How large we will allow a single event body
                    bufferBaseFilename: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SeqBuffer"), // Use the shared folder (ProgramData) so both IIS and console apps can access the buffer files
                    batchPostingLimit: 1000,                           // If we get backlogged, send no more than this cnt of log events
                    queueSizeLimit: 100_000,
                    period: TimeSpan.FromSeconds(bufferPeriodSeconds), // How long Seq will buffer before it sends the batch of events.
                    messageHandler: timeoutHandler)                    // HTTP handler with timeout to prevent hanging
                .Enrich.WithExceptionDetails()
                .Enrich.FromLogContext()
                .CreateLogger();
        }
        else
        {
            // This path always uses the default 256 KB body limit and ignores the
            // eventBodyLimitBytes argument. With batchPostingLimit 1, every post carries a single
            // event, and the period is left at the sink's default.
            _logger = new LoggerConfiguration()
                .WriteTo.Seq(
                    serverUrl: seqConfiguration.SeqUrl, // Where your Seq server lives
                    apiKey: seqConfiguration.APIKey,
                    eventBodyLimitBytes: DEFAULT_EVENT_BODY_LIMIT_BYTES, // how large we will allow a single event body
                    batchPostingLimit: 1,
                    queueSizeLimit: 100_000,
                    messageHandler: timeoutHandler) // HTTP handler with timeout to prevent hanging
                .Enrich.WithExceptionDetails()
                .Enrich.FromLogContext()
                .CreateLogger();
        }
        // This prints the Seq URL and namespace prefix, but not the API key.
        Console.WriteLine($"Sending logs to Seq server: '{_seqConfiguration.SeqUrl}' with namespace prefix '{_seqConfiguration.AppNamespacePrefix}'.  Buffering logs for {bufferPeriodSeconds} seconds before sending to Seq (timeout: {seqTimeoutSeconds}s)");
    }

    #region Writing to Seq

    private readonly Serilog.Core.Logger _logger;

    /// <summary>
    /// Adds the warning to error log.
    /// </summary>
    /// <param name="warningMessage">The warning message.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddWarningToErrorLog(string warningMessage, LogMetaData logMetaData) //CorrelationID + TenantCode
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate warning message
        warningMessage = LogTruncator.Truncate(warningMessage);

        // Tags are materialized once so that the emptiness test and the logged value come from the
        // same enumeration. Null or empty tags select the template without {@Tags}, so no empty
        // Tags property is sent.
        var tags = logMetaData.Tags?.ToArray();
        if (tags == null || !tags.Any())
        {
            _logger.Warning("[ {@AppNamespacePrefix} ] {@WarningMessage} {@CorrelationID} {@TenantCode}",
                _seqConfiguration.AppNamespacePrefix,
                LogRedactor.Redact(warningMessage),
                logMetaData.CorrelationID,
                logMetaData.TenantCode);
        }
        else
        {
            _logger.Warning("[ {@AppNamespacePrefix} ] {@Tags} {@WarningMessage} {@CorrelationID} {@TenantCode}",
                _seqConfiguration.AppNamespacePrefix,
                tags,
                LogRedactor.Redact(warningMessage),
                logMetaData.CorrelationID,
                logMetaData.TenantCode);
        }
        // Each entry reaches the console only after the Seq call returns, and the console logger
        // gets the same arguments.
        _consoleLogger.AddWarningToErrorLog(warningMessage, logMetaData);
    }

    /// <summary>
    /// Adds the warning to error log.
    /// </summary>
    /// <param name="warningMessage">The warning message.</param>
    /// <param name="associatedObject">The associated object.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddWarningToErrorLog(string warningMessage, object associatedObject, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate warning message
        warningMessage = LogTruncator.Truncate(warningMessage);

        var tags = logMetaData.Tags?.ToArray();
        var objectType = associatedObject.GetType();
        var contextLogger = _logger.ForContext(objectType);

        // Safely serialize, truncate and redact associated object
        var serializedObject = LogRedactor.Redact(LogTruncator.SafeSerializeObject(associatedObject));

        if (tags == null || !tags.Any())
        {
            contextLogger.Warning("[ {@AppNamespacePrefix} ] {@WarningMessage} {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject}",
                _seqConfiguration.AppNamespacePrefix,
                LogRedactor.Redact(warningMessage),
                logMetaData.CorrelationID,
                logMetaData.TenantCode,
                objectType.Name,
                serializedObject);
        }
        else
        {
            contextLogger.Warning("[ {@AppNamespacePrefix} ] {@Tags} {@WarningMessage} {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject}",
                _seqConfiguration.AppNamespacePrefix,
                tags,
                LogRedactor.Redact(warningMessage),
                logMetaData.CorrelationID,
                logMetaData.TenantCode,
                objectType.Name,
                serializedObject);
        }
        _consoleLogger.AddWarningToErrorLog(warningMessage, associatedObject, logMetaData);
    }

    /// <summary>
    /// Adds to system log.
    /// </summary>
    /// <param name="objectEventLog">The object event log.</param>
    /// <exception cref="System.ArgumentNullException">ObjectEventLog</exception>
    /// <exception cref="System.ArgumentNullException">AssociatedObject</exception>
    public void AddToSystemLog(ObjectEventLog objectEventLog)
    {
        // Both checks run before anything is truncated, so invalid input leaves the object
        // unchanged.
        if (objectEventLog == null)
        {
            throw new ArgumentNullException("ObjectEventLog");
        }
        if (objectEventLog.AssociatedObject == null)
        {
            throw new ArgumentNullException("AssociatedObject");
        }

        // Truncate log message
        objectEventLog.LogMessage = LogTruncator.Truncate(objectEventLog.LogMessage);
        
        // The stack is captured at the logging call. It can be null when capturing fails, and then
        // "Stack" carries a null value.
        IEnumerable<object> stackFrames = GetStackFrames();
        var stackEnricher = new PropertyEnricher("Stack", stackFrames);

        // The pushed property is attached, through Enrich.FromLogContext, only to events written
        // inside this using. Disposing it removes "Stack" again, so later events don't inherit it.
        using (LogContext.Push(stackEnricher))
        {
            var objectType = objectEventLog.AssociatedObject.GetType();
            var contextLogger = _logger.ForContext(objectType);

            var pnValues =
                LogPropertyValuesBuilder.GetPropertiesValues(
                    _seqConfiguration,
                    objectEventLog);

            // The builder returns a template and its property values together. Serilog binds the
            // values to the holes by position, so their count and order must match.
            contextLogger.Information(pnValues.MessageTemplate, pnValues.PropertyValues);
        }

        _consoleLogger.AddToSystemLog(objectEventLog);
    }

    /// <summary>
    /// Adds to system log.
    /// </summary>
    /// <param name="traceEventLog">The trace event log.</param>
    /// <exception cref="System.ArgumentNullException">traceEventLog</exception>
    public void AddToSystemLog(TraceEventLog traceEventLog)
    {
        if (traceEventLog == null)
        {
            throw new ArgumentNullException("traceEventLog");
        }

        // Truncate log message
        traceEventLog.LogMessage = LogTruncator.Truncate(traceEventLog.LogMessage);

        var pnValues = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceEventLog);

        _logger.Information(pnValues.MessageTemplate, pnValues.PropertyValues);
        _consoleLogger.AddToSystemLog(traceEventLog);
    }

    /// <summary>
    /// Adds to system log.
    /// </summary>
    /// <param name="traceMessage">The trace message.</param>
    /// <param name="tags">The tags.</param>
    public void AddToSystemLog(string traceMessage, IEnumerable<string> tags = null)
    {
        // Truncate log message
        traceMessage = LogTruncator.Truncate(traceMessage);

        var pnValues = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceMessage, tags: tags);
        _logger.Information(pnValues.MessageTemplate, pnValues.PropertyValues);
        _consoleLogger.AddToSystemLog(traceMessage, tags);
    }

    /// <summary>
    /// Adds to system log.
    /// </summary>
    /// <param name="traceMessage">The trace message.</param>
    /// <param name="correlationID">The correlation identifier.</param>
    /// <param name="tags">The tags.</param>
    public void AddToSystemLog(string traceMessage,
                               string correlationID,
                               IEnumerable<string> tags = null) //CorrelationID
    {
        // Truncate log message
        traceMessage = LogTruncator.Truncate(traceMessage);

        var pnValues = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceMessage, correlationID, tags: tags);
        _logger.Information(pnValues.MessageTemplate, pnValues.PropertyValues);
        _consoleLogger.AddToSystemLog(traceMessage, correlationID, tags);
    }

    /// <summary>
    /// Adds to system log.
    /// </summary>
    /// <param name="traceMessage">The trace message.</param>
    /// <param name="correlationID">The correlation identifier.</param>
    /// <param name="tenantCode">The tenant code.</param>
    /// <param name="tags">The tags.</param>
    public void AddToSystemLog(string traceMessage,
                               string correlationID,
                               string tenantCode,
                               IEnumerable<string> tags = null) //CorrelationID + TenantCode
    {
        // Truncate log message
        traceMessage = LogTruncator.Truncate(traceMessage);

        var pnValues = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration,
                                                           traceMessage,
                                                           correlationID,
                                                           tenantCode,
                                                           tags: tags);
        _logger.Information(pnValues.MessageTemplate, pnValues.PropertyValues);
        _consoleLogger.AddToSystemLog(traceMessage, correlationID, tenantCode, tags);
    }

    /// <summary>
    /// Adds to system log.
    /// </summary>
    /// <param name="traceMessage">The trace message.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToSystemLog(string traceMessage,
                               LogMetaData logMetaData) //CorrelationID + TenantCode
	{
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate log message
        traceMessage = LogTruncator.Truncate(traceMessage);

        var pnValues = LogPropertyValuesBuilder.GetPropertiesValues(_seqConfiguration, traceMessage, logMetaData);
        _logger.Information(pnValues.MessageTemplate, pnValues.PropertyValues);
        _consoleLogger.AddToSystemLog(traceMessage, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="friendlyErrorDescription">The friendly error description.</param>
    /// <param name="suggestedAction">The suggested action.</param>
    /// <param name="correlationID">The correlation identifier.</param>
    /// <param name="tenantCode">The tenant code.</param>
    /// <param name="tags">The tags.</param>
    public void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string> tags = null)
    {
        // Truncate friendly error description
        friendlyErrorDescription = LogTruncator.Truncate(friendlyErrorDescription);
        
        var ex = new SimpleFriendlyException(friendlyErrorDescription, suggestedAction, friendlyErrorDescription);
        // Because ex is statically a SimpleFriendlyException, this binds to the
        // SimpleFriendlyException overload, which also serializes ex.Data. The wrapper is created
        // here and never thrown, so its StackTrace is empty and the "Stack" property falls back to
        // the current call frames.
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="friendlyErrorDescription">The friendly error description.</param>
    /// <param name="suggestedAction">The suggested action.</param>
    /// <param name="correlationID">The correlation identifier.</param>
    /// <param name="tenantCode">The tenant code.</param>
    /// <param name="tags">The tags.</param>
    public void AddToErrorLog(Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string> tags = null)
    {
        // Truncate friendly error description
        friendlyErrorDescription = LogTruncator.Truncate(friendlyErrorDescription);
        
        // Passing ex as the inner exception lets the downstream overload record the real error
        // through "ex.InnerException ?? ex". Meanwhile the description and suggested action still
        // travel in the template properties.
        var friendlyEx = new SimpleFriendlyException(friendlyErrorDescription, suggestedAction, friendlyErrorDescription
            /*use the friendly description as the internal*/, ex);
        AddToErrorLog(friendlyEx, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="correlationID">The correlation identifier.</param>
    /// <param name="tenantCode">The tenant code.</param>
    /// <param name="tags">The tags.</param>
    public void AddToErrorLog(Exception ex, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
    {
        // With two nulls and six arguments this binds to the friendly-description overload, so
        // every plain exception is wrapped in a SimpleFriendlyException whose description and
        // suggested action are null. The original exception survives as the wrapper's
        // InnerException and is what gets recorded as the event's exception.
        AddToErrorLog(ex, null, null, correlationID, tenantCode, tags);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="associatedObject">The associated object.</param>
    /// <param name="correlationID">The correlation identifier.</param>
    /// <param name="tenantCode">The tenant code.</param>
    /// <param name="tags">The tags.</param>
    public void AddToErrorLog(Exception ex, object associatedObject, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
    {
        // This binds to the associated-object overload, which throws when associatedObject is
        // null.
        AddToErrorLog(ex, associatedObject, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="correlationID">The correlation identifier.</param>
    /// <param name="tenantCode">The tenant code.</param>
    /// <param name="tags">The tags.</param>
    public void AddToErrorLog(GeneralServiceException ex, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
    {
        // This binds to the GeneralServiceException overload, which forwards
        // ex.ServiceErrorResponse along with the metadata.
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(Exception ex, LogMetaData logMetaData) //CorrelationID + TenantCode
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // The stack enricher must be pushed before the event is written so the "Stack" property
        // lands on it.
        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            //the idea is that this is an error log message of a service that calls another service that throws an exception
            //  service 1    (logs the message) --- calls---  service 2

            var pnValues = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, logMetaData);
            
            // Unlike the overloads for wrapped exceptions, this one records ex itself as the
            // event's exception.
            _logger.Error(ex, pnValues.MessageTemplate, pnValues.PropertyValues);
        }
        _consoleLogger.AddToErrorLog(ex, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(GeneralServiceException ex, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // A null ex throws NullReferenceException here, after the metadata check has passed.
        AddToErrorLog(ex, ex.ServiceErrorResponse, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        AddToErrorLog(ex, ex.ServiceErrorResponse, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="associatedObject">The associated object.</param>
    /// <param name="logMetaData">The log meta data.</param>
    /// <exception cref="System.ArgumentNullException">ObjectEventLog</exception>
    public void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        if (associatedObject == null)
        {
            throw new ArgumentNullException("ObjectEventLog");
        }

        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var objectType = associatedObject.GetType();
            var contextLogger = _logger.ForContext(objectType);
            
            // Safely truncate the associated object to prevent oversized log messages
            var truncatedObject = TruncateAssociatedObject(associatedObject);
            
            var pnValues =
                LogPropertyValuesBuilder.GetErrorPropertiesValues(
                    _seqConfiguration,
                    ex,
                    truncatedObject,
                    logMetaData);

            contextLogger.Error(ex, pnValues.MessageTemplate, pnValues.PropertyValues);
        }
        _consoleLogger.AddToErrorLog(ex, associatedObject, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData) //CorrelationID + TenantCode
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate serialized log data
        string serializedLogData = LogTruncator.Truncate(LogRedactor.Redact(SerializeLogData(ex.Data)));

        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            //the idea is that this is an error log message of a service that calls another service that throws an exception
            //  service 1    (logs the message) --- calls---  service 2

            var pnValues = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex, serializedLogData, logMetaData);
            
            // The inner exception is recorded when there is one, so the exception details in Seq
            // show the underlying error rather than the wrapper. The wrapper's own text reaches
            // Seq only through the template properties.
            _logger.Error(ex.InnerException ?? ex, pnValues.MessageTemplate, pnValues.PropertyValues);
        }
        _consoleLogger.AddToErrorLog(ex, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="extraDebuggingInfo">The extra debugging information.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate extra debugging info
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo);

        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var pnValues = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex,
                                                                     extraDebuggingInfo, logMetaData);

            _logger.Error(ex.InnerException ?? ex, pnValues.MessageTemplate, pnValues.PropertyValues);
        }
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="associatedObject">The associated object.</param>
    /// <param name="extraDebuggingInfo">The extra debugging information.</param>
    /// <param name="logMetaData">The log meta data.</param>
    /// <exception cref="System.ArgumentNullException">associatedObject</exception>
    public void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        if (associatedObject == null)
        {
            throw new ArgumentNullException("associatedObject");
        }

        // Truncate extra debugging info
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo);

        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            // Safely truncate the associated object to prevent oversized log messages
            var truncatedObject = TruncateAssociatedObject(associatedObject);
            
            var pnValues = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex,
                                                                     truncatedObject, extraDebuggingInfo, logMetaData);

            _logger.Error(ex.InnerException ?? ex, pnValues.MessageTemplate, pnValues.PropertyValues);
        }
        _consoleLogger.AddToErrorLog(ex, associatedObject, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="extraDebuggingInfo">The extra debugging information.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate extra debugging info
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo);

        // Truncate serialized log data
        string serializedLogData = LogTruncator.Truncate(LogRedactor.Redact(SerializeLogData(ex.Data)));

        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var pnValues = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex,
                                                                     extraDebuggingInfo, logMetaData);

            _logger.ForContext("Data", serializedLogData).Error(ex.InnerException ?? ex, pnValues.MessageTemplate, pnValues.PropertyValues);
        }
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="extraDebuggingInfo">The extra debugging information.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate extra debugging info
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo);

        // Truncate serialized log data
        string serializedLogData = LogTruncator.Truncate(LogRedactor.Redact(SerializeLogData(ex.Data)));

        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            var pnValues = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex,
                                                                     extraDebuggingInfo, logMetaData);
            _logger.ForContext("Data", serializedLogData).Error(ex.InnerException ?? ex, pnValues.MessageTemplate, pnValues.PropertyValues);
        }
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="extraDebuggingInfo">The extra debugging information.</param>
    /// <param name="logMetaData">The log meta data.</param>
    /// <exception cref="System.ArgumentNullException">logMetaData</exception>
    public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate extra debugging info
        extraDebuggingInfo = LogTruncator.TruncateExtraDebuggingInfo(extraDebuggingInfo);

        // Truncate serialized log data
        string serializedLogData = LogTruncator.Truncate(LogRedactor.Redact(SerializeLogData(ex.Data)));

        using (LogContext.Push(GetStackPropertyEnricher(ex)))
        {
            //the idea is that this is an error log message of a service that calls another service that throws an exception
            //  service 1    (logs the message) --- calls---  service 2
            var pnValues = LogPropertyValuesBuilder.GetErrorPropertiesValues(_seqConfiguration, ex,
                                                                     extraDebuggingInfo, logMetaData);
            _logger.ForContext("Data", serializedLogData).Error(ex.InnerException ?? ex, pnValues.MessageTemplate, pnValues.PropertyValues);
        }
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="simpleErrorMessage">The simple error message.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(string simpleErrorMessage, LogMetaData logMetaData) //CorrelationID + TenantCode
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate simple error message
        simpleErrorMessage = LogTruncator.Truncate(simpleErrorMessage);

        // Tags are materialized once for both the emptiness test and the logged value.
        var tags = logMetaData.Tags?.ToArray();
        if (tags == null || !tags.Any())
        {
            _logger.Error("[ {@AppNamespacePrefix} ] {@SimpleErrorMessage} {@CorrelationID} {@TenantCode}",
                _seqConfiguration.AppNamespacePrefix,
                LogRedactor.Redact(simpleErrorMessage),
                logMetaData.CorrelationID,
                logMetaData.TenantCode);
        }
        else
        {
            _logger.Error("[ {@AppNamespacePrefix} ] {@Tags} {@SimpleErrorMessage} {@CorrelationID} {@TenantCode}",
                _seqConfiguration.AppNamespacePrefix,
                tags,
                LogRedactor.Redact(simpleErrorMessage),
                logMetaData.CorrelationID,
                logMetaData.TenantCode);
        }
        _consoleLogger.AddToErrorLog(simpleErrorMessage, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="simpleErrorMessage">The simple error message.</param>
    /// <param name="stackTrace">The stack trace.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(string simpleErrorMessage, string stackTrace, LogMetaData logMetaData) //CorrelationID + TenantCode
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate simple error message
        simpleErrorMessage = LogTruncator.Truncate(simpleErrorMessage);
        
        // Truncate stack trace
        stackTrace = LogTruncator.TruncateStackTrace(stackTrace);

        var tags = logMetaData.Tags?.ToArray();
        // ForContext attaches this property to the single event written below, unlike
        // LogContext.Push. Passing false keeps the stack text unstructured.
        var stackEnricher = new PropertyEnricher("Stack", stackTrace, false);
        if (tags == null || !tags.Any())
        {
            _logger.ForContext(stackEnricher)
                   .Error("[ {@AppNamespacePrefix} ] {@SimpleErrorMessage} {@CorrelationID} {@TenantCode}",
                          _seqConfiguration.AppNamespacePrefix,
                          LogRedactor.Redact(simpleErrorMessage),
                          logMetaData.CorrelationID,
                          logMetaData.TenantCode);
        }
        else
        {
            _logger.ForContext(stackEnricher)
                   .Error("[ {@AppNamespacePrefix} ] {@Tags} {@SimpleErrorMessage} {@CorrelationID} {@TenantCode}",
                          _seqConfiguration.AppNamespacePrefix,
                          tags,
                          LogRedactor.Redact(simpleErrorMessage),
                          logMetaData.CorrelationID,
                          logMetaData.TenantCode);
        }
        _consoleLogger.AddToErrorLog(simpleErrorMessage, stackTrace, logMetaData);
    }

    /// <summary>
    /// Adds to error log.
    /// </summary>
    /// <param name="simpleErrorMessage">The simple error message.</param>
    /// <param name="stackTrace">The stack trace.</param>
    /// <param name="associatedObject">The associated object.</param>
    /// <param name="logMetaData">The log meta data.</param>
    public void AddToErrorLog(string simpleErrorMessage, string stackTrace, object associatedObject, LogMetaData logMetaData) //CorrelationID + TenantCode
    {
        ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

        // Truncate simple error message
        simpleErrorMessage = LogTruncator.Truncate(simpleErrorMessage);
        
        // Truncate stack trace
        stackTrace = LogTruncator.TruncateStackTrace(stackTrace);

        var tags = logMetaData.Tags?.ToArray();
        // A null associatedObject still produces an event, with a null type name.
        var serializedObject = LogTruncator.SafeSerializeObject(associatedObject, LogTruncator.DefaultMaxSerializedObjectLength);
        var objectType = associatedObject?.GetType();
        var stackEnricher = new PropertyEnricher("Stack", stackTrace, false);
        // An empty tag list uses the template without {@Tags}.
        if (tags == null || !tags.Any())
        {
            _logger.ForContext(stackEnricher)
                   .Error("[ {@AppNamespacePrefix} ] {@SimpleErrorMessage} {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject}",
                          _seqConfiguration.AppNamespacePrefix,
                          LogRedactor.Redact(simpleErrorMessage),
                          logMetaData.CorrelationID,
                          logMetaData.TenantCode,
                          objectType?.Name,
                          LogRedactor.Redact(serializedObject));
        }
        else
        {
            _logger.ForContext(stackEnricher)
                   .Error("[ {@AppNamespacePrefix} ] {@Tags} {@SimpleErrorMessage} {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject}",
                          _seqConfiguration.AppNamespacePrefix,
                          tags,
                          LogRedactor.Redact(simpleErrorMessage),
                          logMetaData.CorrelationID,
                          logMetaData.TenantCode,
                          objectType?.Name,
                          LogRedactor.Redact(serializedObject));
        }
        _consoleLogger.AddToErrorLog(simpleErrorMessage, stackTrace, associatedObject, logMetaData);
    }
    #endregion Writing to Seq

    #region Helpers

    /// <summary>
    /// Serializes the log data.
    /// </summary>
    /// <param name="logData">The log data.</param>
    /// <returns></returns>
    private string SerializeLogData(IDictionary logData)
    {
        if (logData == null)
        {
            return ""; 
        }
        try
        {
            // Exception.Data enumerates as DictionaryEntry, so it is formatted here with one "Key:
            // Value" per line. For example, an entry OrderId=42 becomes "OrderId: 42".
            return string.Join(Environment.NewLine,
                logData.Cast<DictionaryEntry>()
                       .Select(kv => $"{kv.Key}: {kv.Value}"));
        }
        catch
        {
            try
            {
                // This fallback covers dictionaries whose plain enumeration yields
                // KeyValuePair<string, object>. Unboxing needs that exact type, so
                // KeyValuePair<string, string> items fail here as well.
                return string.Join(Environment.NewLine,
                    logData.Cast<object>()
                           .Select(item => (KeyValuePair<string, object>)item)
                           .Select(kv => $"{kv.Key}: {kv.Value}"));
            }
            catch
            {
                // Indexing by key works for any IDictionary. This last attempt has no catch, so an
                // exception thrown here reaches the caller of the logging method.
                return string.Join(Environment.NewLine,
                    logData.Keys.Cast<object>()
                           .Select(key => $"{key}: {logData[key]}"));
            }
        }
    }

    /// <summary>
    /// Gets the stack property enricher.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <returns></returns>
    private PropertyEnricher GetStackPropertyEnricher(Exception ex)
    {
        // An exception that was created but never thrown has no StackTrace. In that case the
        // frames at the point of logging are used instead. A null ex throws NullReferenceException
        // here.
        if (string.IsNullOrEmpty(ex.StackTrace))
        {
            //the idea is that this is an error log message of a service that calls another service that throws an exception
            //  service 1    (logs the message) --- calls---  service 2
            IEnumerable<object> stackFrames = GetStackFrames();
            return new PropertyEnricher("Stack", stackFrames, false);
        }
        else
        {
            // Truncate stack trace to prevent oversized log messages
            string truncatedStackTrace = LogTruncator.TruncateStackTrace(ex.StackTrace);
            // Passing false keeps the truncated trace as a plain string value instead of
            // destructuring it.
            return new PropertyEnricher("Stack", truncatedStackTrace, false);
        }
    }

    /// <summary>
    /// Gets a recursive method stack.
    /// </summary>
    /// <returns>IEnumerable of method and module names.</returns>
    private IEnumerable<object> GetStackFrames()
    {
        IEnumerable<object> stackFrames = null;
        try
        {
            var stackTrace = new StackTrace();
            var stack = stackTrace.GetFrames();
            if (stack != null)
            {
                // This query is deferred. The Select and Where run when the enricher turns the
                // sequence into a log property, which happens during the logging call and not
                // inside this try. Frames are kept only when the module file name starts with
                // AppNamespacePrefix, and "Advise" frames are always dropped. Skip(1) removes the
                // first kept frame, which is this method itself when this library's module carries
                // the prefix. Take(50) caps the result at 50 entries.
                stackFrames = stack
                    .Select(f => new {method = f.GetMethod().Name, module = f.GetMethod().Module.Name})
                    .Where(f => f.module.StartsWith(_seqConfiguration.AppNamespacePrefix) && f.method != "Advise").Skip(1)
                    .Take(50);
            }
        }
        catch (Exception ex)
        {
            // A failure while reading frames is itself logged to Seq, and the method then returns
            // null.
            _logger.Error(ex, "AddToSystemLog Error");
        }

        // The result may be null, or lazily evaluated, as described above.
        return stackFrames;
    }
    #endregion Helpers
    
    #region Console logging

    private readonly ConsoleErrorLogger _consoleLogger;

    #endregion

    #region Helper methods
    /// <summary>
    /// Returns a TruncatedLogObject holding the type name and the serialized text. If serialization
    /// throws, the original object is returned, so the builder must accept either shape.
    /// </summary>
    private object TruncateAssociatedObject(object associatedObject)
    {
        if (associatedObject == null)
            return null;
        
        try
        {
            // First, safely serialize the object
            var serializedObject = LogTruncator.SafeSerializeObject(associatedObject);
            
            // The serialized text stands in for the object, so the event body stays within the
            // serializer's limit.
            return new TruncatedLogObject(associatedObject.GetType().Name, serializedObject);
        }
        catch
        {
            // If serialization fails completely, return the original object
            return associatedObject;
        }
    }
    #endregion
}
