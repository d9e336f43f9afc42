using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging.LogEntryTypes;

namespace TELTATRO.Common.Logging;

/// <summary>
/// Writes traces, object events and errors to one log.
/// </summary>
public interface IEventLogger
{
    /// <summary>
    /// Logs a domain event with its associated object.
    /// </summary>
    void AddToSystemLog(ObjectEventLog objectEventLog);

    /// <summary>
    /// Logs a trace entry.
    /// </summary>
    void AddToSystemLog(TraceEventLog traceEventLog);

    /// <summary>
    /// Logs a trace message with tags.
    /// </summary>
    void AddToSystemLog(string traceMessage, IEnumerable<string> tags = null);

    /// <summary>
    /// Logs a trace message with a correlation ID and tags.
    /// </summary>
    void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string> tags = null);

    /// <summary>
    /// Logs a trace message with a correlation ID, a tenant code and tags.
    /// </summary>
    void AddToSystemLog(string traceMessage, string correlationID, string tenantCode, IEnumerable<string> tags = null);

    /// <summary>
    /// Logs a trace message with its metadata.
    /// </summary>
    void AddToSystemLog(string traceMessage, LogMetaData logMetaData);

    /// <summary>
    /// Logs a friendly error description and a suggested action, without an exception.
    /// </summary>
    void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string> tags = null);

    /// <summary>
    /// Logs an exception with a friendly error description and a suggested action.
    /// </summary>
    void AddToErrorLog(Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string> tags = null);

    /// <summary>
    /// Logs an exception.
    /// </summary>
    void AddToErrorLog(Exception ex, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null);

    /// <summary>
    /// Logs an exception with an associated object.
    /// </summary>
    void AddToErrorLog(Exception ex, object associatedObject, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null);

    /// <summary>
    /// Logs a service exception with its error response.
    /// </summary>
    void AddToErrorLog(GeneralServiceException ex, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null);

    /// <summary>
    /// Logs an exception with its metadata.
    /// </summary>
    void AddToErrorLog(Exception ex, LogMetaData logMetaData);

    /// <summary>
    /// Logs an exception with extra debugging information.
    /// </summary>
    void AddToErrorLog(Exception ex, string extraDebuggingInfo, LogMetaData logMetaData);

    /// <summary>
    /// Logs an exception with an associated object.
    /// </summary>
    void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData);

    /// <summary>
    /// Logs an exception with an associated object and extra debugging information.
    /// </summary>
    void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData);

    /// <summary>
    /// Logs a service exception with its error response.
    /// </summary>
    void AddToErrorLog(GeneralServiceException ex, LogMetaData logMetaData);

    /// <summary>
    /// Logs a service exception with its error response and extra debugging information.
    /// </summary>
    void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData);

    /// <summary>
    /// Logs a friendly exception with its message and suggested action.
    /// </summary>
    void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData);

    /// <summary>
    /// Logs a friendly exception with extra debugging information.
    /// </summary>
    void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData);

    /// <summary>
    /// Logs a message service exception with its error response.
    /// </summary>
    void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData);

    /// <summary>
    /// Logs a message service exception with extra debugging information.
    /// </summary>
    void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData);
}
