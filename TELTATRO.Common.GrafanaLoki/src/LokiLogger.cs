#nullable enable
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.GrafanaLoki.Configuration;
using TELTATRO.Common.GrafanaLoki.Http;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.Logging.Shared;
using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.Common.GrafanaLoki;

/// <summary>
/// A .NET 8 native implementation of IErrorLogger that pushes logs directly to 
/// a Grafana Loki backend via the Loki HTTP API with high throughput and batching.
/// </summary>
public class LokiLogger : IErrorLogger, IEventLogger, IDisposable
{
    private readonly ILokiConfiguration _config;
    private readonly LokiHttpClient _lokiClient;
    private readonly ConsoleErrorLogger _consoleLogger;
    private const string UNKNOWN_TENANT_CODE = "UNKNOWN";
    private bool _disposed;

    /// <summary>
    /// Labels, credentials and tenant are fixed here for the lifetime of the logger; later changes
    /// to the configuration object are not picked up.
    /// </summary>
    public LokiLogger(ILokiConfiguration config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _consoleLogger = new ConsoleErrorLogger(false);

        // These labels go on every entry. "app" is always present, and "env" is added only when a
        // run environment is configured.
        var staticLabels = new Dictionary<string, string>
        {
            { "app", config.AppNamespacePrefix }
        };

        if (config.HasRunEnvironment())
        {
            staticLabels["env"] = config.GetRunEnvironmentLogValue(false);
        }

        // The batch period is given in seconds and passed on in milliseconds, so 5 seconds becomes
        // 5000.
        _lokiClient = new LokiHttpClient(
            config.LokiURL,
            staticLabels,
            config.BatchPeriodSeconds * 1000,
            config.BatchPostingLimit);
        if (config.HasCredentials())
        {
            _lokiClient.SetBasicAuth(config.Username, config.Password);
        }

        // An empty tenant id is treated like a missing one, and no tenant is set on the client.
        if (!string.IsNullOrEmpty(config.TenantId))
        {
            _lokiClient.SetTenantId(config.TenantId);
        }
                Console.WriteLine($"[LokiDirectLogger] Configured for {config.LokiURL} with app={config.AppNamespacePrefix}");
    }

    /// <summary>
    /// Adds an event to the system log.
    /// </summary>
    /// <param name="objectEventLog"></param>
    public void AddToSystemLog(ObjectEventLog objectEventLog)
    {
        ArgumentNullException.ThrowIfNull(objectEventLog);
        // AssociatedObject is required because GetType is called on it without a null check.
        ArgumentNullException.ThrowIfNull(objectEventLog.AssociatedObject, nameof(objectEventLog.AssociatedObject));

        var objectType = objectEventLog.AssociatedObject.GetType();

        // A null correlation ID or tenant code is stored as an empty string. SafeSerialize never
        // returns null, so the ! only silences the nullable warning.
        var customProps = new Dictionary<string, object>
        {
            { "correlationId", objectEventLog.CorrelationID ?? "" },
            { "tenantCode", objectEventLog.TenantCode ?? "" },
            { "objectType", objectType.Name },
            { "object", SafeSerialize(objectEventLog.AssociatedObject)! }
        };

        var dynamicLabels = BuildLabels(objectEventLog.Tags);

        // Grafana tools automatically indexes structured metadata.
        // We can pass custom properties as additional info.
        _lokiClient.Log(
            LokiLogLevel.Info,
            LogRedactor.Redact(objectEventLog.LogMessage),
            dynamicLabels,
            customProps);
        // The console copy is written only after the Loki call returns, so an exception from the
        // Loki client skips it.
        _consoleLogger.AddToSystemLog(objectEventLog);
    }

    /// <summary>
    /// Adds a trace event to the system log.
    /// </summary>
    /// <param name="traceEventLog"></param>
    public void AddToSystemLog(TraceEventLog traceEventLog)
    {
        ArgumentNullException.ThrowIfNull(traceEventLog);

        var customProps = new Dictionary<string, object>
        {
            { "correlationId", traceEventLog.CorrelationID ?? "" },
            { "tenantCode", traceEventLog.TenantCode ?? "" }
        };

        var dynamicLabels = BuildLabels(traceEventLog.Tags);

        _lokiClient.Log(
            LokiLogLevel.Info,
            LogRedactor.Redact(traceEventLog.LogMessage),
            dynamicLabels,
            customProps);
        _consoleLogger.AddToSystemLog(traceEventLog);
    }

    /// <summary>
    /// Adds a simple trace message to the system log.
    /// </summary>
    /// <param name="traceMessage"></param>
    /// <param name="tags"></param>
    public void AddToSystemLog(string traceMessage, IEnumerable<string>? tags = null)
    {
        var dynamicLabels = BuildLabels(tags);

        // No custom properties are passed, so these entries carry no correlation ID or tenant
        // code.
        _lokiClient.Log(
            LokiLogLevel.Info,
            LogRedactor.Redact(traceMessage),
            dynamicLabels,
            null);
        _consoleLogger.AddToSystemLog(traceMessage, tags);
    }

    /// <summary>
    /// Adds a simple trace message to the system log, including correlation ID.
    /// </summary>
    /// <param name="traceMessage"></param>
    /// <param name="correlationID"></param>
    /// <param name="tags"></param>
    public void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string>? tags = null)
    {
        // Unlike the LogMetaData overloads, the correlation ID is stored exactly as passed and is
        // not replaced with an empty string.
        var customProps = new Dictionary<string, object>
        {
            { "correlationId", correlationID }
        };

        var dynamicLabels = BuildLabels(tags);

        _lokiClient.Log(
            LokiLogLevel.Info,
            LogRedactor.Redact(traceMessage),
            dynamicLabels,
            customProps);
        _consoleLogger.AddToSystemLog(traceMessage, correlationID, tags);
    }

    /// <summary>
    /// Adds a simple trace message to the system log, including correlation ID and tenant code.
    /// </summary>
    /// <param name="traceMessage"></param>
    /// <param name="correlationID"></param>
    /// <param name="tenantCode"></param>
    /// <param name="tags"></param>
    public void AddToSystemLog(string traceMessage, string correlationID, string tenantCode, IEnumerable<string>? tags = null)
    {
        var customProps = new Dictionary<string, object>
        {
            { "correlationId", correlationID },
            { "tenantCode", tenantCode }
        };

        var dynamicLabels = BuildLabels(tags);

        _lokiClient.Log(
            LokiLogLevel.Info,
            LogRedactor.Redact(traceMessage),
            dynamicLabels,
            customProps);
        _consoleLogger.AddToSystemLog(traceMessage, correlationID, tenantCode, tags);
    }

    /// <summary>
    /// Adds a simple trace message to the system log using LogMetaData.
    /// </summary>
    /// <param name="traceMessage"></param>
    /// <param name="logMetaData"></param>
    public void AddToSystemLog(string traceMessage, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = new Dictionary<string, object>
        {
            { "correlationId", logMetaData.CorrelationID ?? "" },
            { "tenantCode", logMetaData.TenantCode ?? "" }
        };

        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Info,
            LogRedactor.Redact(traceMessage),
            dynamicLabels,
            customProps);
        _consoleLogger.AddToSystemLog(traceMessage, logMetaData);
    }

    /// <summary>
    /// Adds a warning message to the error log.
    /// </summary>
    /// <param name="warningMessage"></param>
    /// <param name="logMetaData"></param>
    public void AddWarningToErrorLog(string warningMessage, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        // The ! on customProps further down only bridges the nullable value type expected by Log.
        // Any null value still reaches the client.
        var customProps = new Dictionary<string, object?>
        {
            { "correlationId", logMetaData.CorrelationID ?? "" },
            { "tenantCode", logMetaData.TenantCode ?? "" }
        };

        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Warning,
            LogRedactor.Redact(warningMessage),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddWarningToErrorLog(warningMessage, logMetaData);
    }

    /// <summary>
    /// Adds a warning message with associated object to the error log.
    /// </summary>
    /// <param name="warningMessage"></param>
    /// <param name="associatedObject"></param>
    /// <param name="logMetaData"></param>
    public void AddWarningToErrorLog(string warningMessage, object? associatedObject, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        // The associated object may be null here. In that case objectType becomes "Unknown" and
        // object becomes the string "null".
        var objectType = associatedObject?.GetType();

        var customProps = new Dictionary<string, object?>
        {
            { "correlationId", logMetaData.CorrelationID ?? "" },
            { "tenantCode", logMetaData.TenantCode ?? "" },
            { "objectType", objectType?.Name ?? "Unknown" },
            { "object", SafeSerialize(associatedObject) }
        };

        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Warning,
            LogRedactor.Redact(warningMessage),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddWarningToErrorLog(warningMessage, associatedObject, logMetaData);
    }

    /// <summary>
    /// Adds a simple error message to the error log.
    /// </summary>
    /// <param name="simpleErrorMessage"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(string simpleErrorMessage, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = new Dictionary<string, object?>
        {
            { "correlationId", logMetaData.CorrelationID ?? "" },
            { "tenantCode", logMetaData.TenantCode ?? "" }
        };

        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(simpleErrorMessage),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(simpleErrorMessage, logMetaData);
    }

    /// <summary>
    /// Adds a simple error message to the error log, including stack trace.
    /// </summary>
    /// <param name="simpleErrorMessage"></param>
    /// <param name="stackTrace"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(string simpleErrorMessage, string stackTrace, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = new Dictionary<string, object?>
        {
            { "correlationId", logMetaData.CorrelationID ?? "" },
            { "tenantCode", logMetaData.TenantCode ?? "" },
            { "stackTrace", stackTrace }
        };

        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(simpleErrorMessage),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(simpleErrorMessage, stackTrace, logMetaData);
    }

    /// <summary>
    /// Adds a simple error message with stack trace and associated object to the error log.
    /// </summary>
    /// <param name="simpleErrorMessage"></param>
    /// <param name="stackTrace"></param>
    /// <param name="associatedObject"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(string simpleErrorMessage, string stackTrace, object? associatedObject, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var objectType = associatedObject?.GetType();

        var customProps = new Dictionary<string, object?>
        {
            { "correlationId", logMetaData.CorrelationID ?? "" },
            { "tenantCode", logMetaData.TenantCode ?? "" },
            { "stackTrace", stackTrace },
            { "objectType", objectType?.Name ?? "Unknown" },
            { "object", SafeSerialize(associatedObject) }
        };

        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(simpleErrorMessage),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(simpleErrorMessage, stackTrace, associatedObject, logMetaData);
    }

    /// <summary>
    /// Legacy method, creates a simple exception.
    /// </summary>
    /// <param name="friendlyErrorDescription"></param>
    /// <param name="suggestedAction"></param>
    /// <param name="correlationID"></param>
    /// <param name="tenantCode"></param>
    /// <param name="tags"></param>
    [Obsolete("Use overload with LogMetaData")]
    public void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // The exception is built here and never thrown, so it has no stack trace, and
        // BuildExceptionProps adds no stackTrace property for it.
        var ex = new SimpleFriendlyException(friendlyErrorDescription, suggestedAction, friendlyErrorDescription, null, null);
        // A missing tenant becomes "UNKNOWN". A missing correlation ID is passed on as given.
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    /// <summary>
    /// Legacy method, creates a simple exception with exception object.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="friendlyErrorDescription"></param>
    /// <param name="suggestedAction"></param>
    /// <param name="correlationID"></param>
    /// <param name="tenantCode"></param>
    /// <param name="tags"></param>
    [Obsolete("Use overload with LogMetaData")]
    public void AddToErrorLog(Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        var simpleEx = new SimpleFriendlyException(friendlyErrorDescription, suggestedAction, friendlyErrorDescription, ex, null);
        AddToErrorLog(simpleEx, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
    }

    /// <summary>
    /// Legacy method, adds exception with meta data.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="correlationID"></param>
    /// <param name="tenantCode"></param>
    /// <param name="tags"></param>
    [Obsolete("Use overload with LogMetaData")]
    public void AddToErrorLog(Exception ex, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // Overloads are chosen by static type. An exception typed as Exception goes to the base
        // overload even when it is a GeneralServiceException, so no serviceError property is
        // added.
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID ?? "", tags));
    }

    /// <summary>
    /// Legacy method, adds exception with meta data and associated object.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="associatedObject"></param>
    /// <param name="correlationID"></param>
    /// <param name="tenantCode"></param>
    /// <param name="tags"></param>
    [Obsolete("Use overload with LogMetaData")]
    public void AddToErrorLog(Exception ex, object associatedObject, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        AddToErrorLog(ex, associatedObject, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID ?? "", tags));
    }

    /// <summary>
    /// Legacy method, adds GeneralServiceException with meta data.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="correlationID"></param>
    /// <param name="tenantCode"></param>
    /// <param name="tags"></param>
    [Obsolete("Use overload with LogMetaData")]
    public void AddToErrorLog(GeneralServiceException ex, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // Because ex is statically a GeneralServiceException, this call goes to the overload that
        // also records ServiceErrorResponse.
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID ?? "", tags));
    }

    /// <summary>
    /// Adds an exception to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(Exception ex, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = BuildExceptionProps(ex, logMetaData);
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.Message),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, logMetaData);
    }

    /// <summary>
    /// Adds an error message with exception and debugging information to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="extraDebuggingInfo"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = BuildExceptionProps(ex, logMetaData);
        // Setting this after BuildExceptionProps adds debugInfo and leaves the shared keys as they
        // are.
        customProps["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.Message),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds an error message with exception and associated object to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="associatedObject"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);
        // Here the associated object must not be null. The warning overload accepts null instead.
        ArgumentNullException.ThrowIfNull(associatedObject);

        var customProps = BuildExceptionProps(ex, logMetaData);
        customProps["objectType"] = associatedObject.GetType().Name;
        customProps["object"] = SafeSerialize(associatedObject);
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.Message),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, associatedObject, logMetaData);
    }

    /// <summary>
    /// Adds an error message with exception, associated object and extra debugging info to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="associatedObject"></param>
    /// <param name="extraDebuggingInfo"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);
        ArgumentNullException.ThrowIfNull(associatedObject);

        var customProps = BuildExceptionProps(ex, logMetaData);
        customProps["objectType"] = associatedObject.GetType().Name;
        customProps["object"] = SafeSerialize(associatedObject);
        customProps["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.Message),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, associatedObject, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds a GeneralServiceException to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(GeneralServiceException ex, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = BuildExceptionProps(ex, logMetaData);
        // The key is left out, rather than set to null, when there is no service error response.
        if (ex.ServiceErrorResponse != null)
        {
            customProps["serviceError"] = SafeSerialize(ex.ServiceErrorResponse);
        }
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.Message),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, logMetaData);
    }

    /// <summary>
    /// Adds a GeneralServiceException with extra debugging info to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="extraDebuggingInfo"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = BuildExceptionProps(ex, logMetaData);
        customProps["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
        if (ex.ServiceErrorResponse != null)
        {
            customProps["serviceError"] = SafeSerialize(ex.ServiceErrorResponse);
        }
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.Message),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds a SimpleFriendlyException to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = BuildExceptionProps(ex, logMetaData);
        // For this type the entry text is FriendlyMessage rather than ex.Message. The same
        // redacted text is also kept as a separate property.
        customProps["friendlyMessage"] = LogRedactor.Redact(ex.FriendlyMessage);
        customProps["suggestedAction"] = ex.SuggestedAction ?? "";
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.FriendlyMessage),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, logMetaData);
    }

    /// <summary>
    /// Adds a SimpleFriendlyException with extra debugging info to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="extraDebuggingInfo"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = BuildExceptionProps(ex, logMetaData);
        customProps["friendlyMessage"] = LogRedactor.Redact(ex.FriendlyMessage);
        customProps["suggestedAction"] = ex.SuggestedAction ?? "";
        customProps["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.FriendlyMessage),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// Adds a SimpleMessageServiceException to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = BuildExceptionProps(ex, logMetaData);
        if (ex.ServiceErrorResponse != null)
        {
            customProps["serviceError"] = SafeSerialize(ex.ServiceErrorResponse);
        }
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.Message),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, logMetaData);
    }

    /// <summary>
    /// Adds a SimpleMessageServiceException with extra debugging info to the error log.
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="extraDebuggingInfo"></param>
    /// <param name="logMetaData"></param>
    public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        ArgumentNullException.ThrowIfNull(logMetaData);

        var customProps = BuildExceptionProps(ex, logMetaData);
        customProps["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
        if (ex.ServiceErrorResponse != null)
        {
            customProps["serviceError"] = SafeSerialize(ex.ServiceErrorResponse);
        }
        var dynamicLabels = BuildLabels(logMetaData.Tags);

        _lokiClient.Log(
            LokiLogLevel.Error,
            LogRedactor.Redact(ex.Message),
            dynamicLabels,
            customProps!);
        _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData);
    }

    /// <summary>
    /// The tags become one Loki label. They are joined in their given order with duplicates kept,
    /// so ["db","retry"] gives tags="db,retry". In Loki each distinct label set is its own stream,
    /// so every different tag combination starts a new stream. A null or empty sequence adds no
    /// label.
    /// </summary>
    private Dictionary<string, string> BuildLabels(IEnumerable<string>? tags)
    {
        var labels = new Dictionary<string, string>();
        if (tags != null)
        {
            // Materialising the sequence enumerates it only once, even though it is used for both
            // the count and the join.
            var tagsList = tags.ToList();
            if (tagsList.Count > 0)
            {
                labels["tags"] = string.Join(",", tagsList);
            }
        }
        return labels;
    }

    /// <summary>
    /// Holds the properties shared by all exception entries. ex must not be null. Stack trace, type
    /// name and inner message are stored without redaction.
    /// </summary>
    private Dictionary<string, object?> BuildExceptionProps(Exception ex, LogMetaData logMetaData)
    {
        var props = new Dictionary<string, object?>
        {
            { "correlationId", logMetaData.CorrelationID ?? "" },
            { "tenantCode", logMetaData.TenantCode ?? "" },
            { "exceptionType", ex.GetType().Name }
        };

        // An exception that was never thrown has a null StackTrace, and then the key is omitted.
        if (!string.IsNullOrEmpty(ex.StackTrace))
        {
            props["stackTrace"] = ex.StackTrace;
        }

        if (ex.InnerException != null)
        {
            // Only the immediate inner exception's message is recorded. Deeper inner exceptions
            // and their stack traces are not.
            props["innerException"] = ex.InnerException.Message;
        }

        return props;
    }

    /// <summary>
    /// Never returns null. A null input gives the string "null".
    /// </summary>
    private object? SafeSerialize(object? obj)
    {
        if (obj == null) return "null";
        try
        {
            // Serialisation output is redacted before it is stored.
            return LogRedactor.Redact(obj.ToJson()) ?? "null";
        }
        catch
        {
            // Any serialisation failure falls back to ToString, and that text is not passed
            // through the redactor.
            return obj.ToString() ?? "null";
        }
    }

    public void Dispose()
    {
        // Repeated calls do nothing. Only the Loki client is released, not the console logger.
        if (_disposed) return;
        _disposed = true;
        _lokiClient.Dispose();
    }
}
