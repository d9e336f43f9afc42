/*
 * Formats warnings, errors and trace events as plain multi-line text and sends each entry through
 * Debug.WriteLine, with no sink or configuration to set up. Every public overload builds its text
 * either inline or through BuildLogMessage. The text starts with a UTC timestamp and level header,
 * then tenant, correlation ID and tags. Depending on the overload, it adds a stack trace,
 * associated-object JSON, service response fields and the exception's Data entries. Obsolete
 * overloads either write a fixed layout from loose arguments or wrap them in a LogMetaData and
 * forward to a newer overload. The only shared state is one JsonSerializerOptions instance, and
 * each call ends in a single debug write.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TELTATRO.Common.SimpleLogging.DebugLogger;

/// <summary>
/// Error logger that outputs detailed error information to the Debug output window.
/// Perfect for development debugging without needing full logging infrastructure.
/// </summary>
public class DebugErrorLogger : IErrorLogger, IEventLogger
{
    /// <summary>
    /// Built once in the constructor and reused by every SerializeObject call; it does not affect
    /// the exception Data text, which is formatted by hand.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public DebugErrorLogger()
    {
        // Compact single-line JSON, with null-valued properties left out so associated objects
        // stay short in the debug output.
        _jsonOptions = new JsonSerializerOptions
        {
            WriteIndented = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
    }

    // ========================================================================
    // IErrorLogger Implementation
    // ========================================================================

    public void AddWarningToErrorLog(string warningMessage, LogMetaData logMetaData)
    {
        // With no stack trace or associated object, BuildLogMessage writes only the header and
        // metadata lines; a null logMetaData is tolerated there and prints empty fields.
        var output = BuildLogMessage("WARNING", warningMessage, logMetaData, null, null, null);
        WriteToDebug(output);
    }

    public void AddWarningToErrorLog(string warningMessage, object associatedObject, LogMetaData logMetaData)
    {
        // A null object gives a null type name and an empty JSON string, and BuildLogMessage then
        // leaves out the associated-object block entirely rather than printing an empty one.
        var associatedObjectTypeName = associatedObject?.GetType().Name;
        var associatedObjectJson = SerializeObject(associatedObject);
        
        var output = BuildLogMessage("WARNING", warningMessage, logMetaData, null, associatedObjectTypeName, associatedObjectJson);
        WriteToDebug(output);
    }

    public void AddToErrorLog(string simpleErrorMessage, LogMetaData logMetaData)
    {
        var output = BuildLogMessage("ERROR", simpleErrorMessage, logMetaData, null, null, null);
        WriteToDebug(output);
    }

    public void AddToErrorLog(string simpleErrorMessage, string stackTrace, LogMetaData logMetaData)
    {
        // Built inline instead of through BuildLogMessage, so the StackTrace line is always
        // written, even when the trace is empty; null logMetaData still prints empty fields.
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] {simpleErrorMessage}");
        output.AppendLine($"Tenant:{logMetaData?.TenantCode} CorrelationID:{logMetaData?.CorrelationID} Tags:{FormatTags(logMetaData?.Tags)}");
        output.AppendLine($"StackTrace: {stackTrace}");
        
        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(string simpleErrorMessage, string stackTrace, object associatedObject, LogMetaData logMetaData)
    {
        var associatedObjectTypeName = associatedObject?.GetType().Name;
        var associatedObjectJson = SerializeObject(associatedObject);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] {simpleErrorMessage}");
        output.AppendLine($"Tenant:{logMetaData?.TenantCode} CorrelationID:{logMetaData?.CorrelationID} Tags:{FormatTags(logMetaData?.Tags)}");
        output.AppendLine($"StackTrace: {stackTrace}");
        output.AppendLine();
        // Unlike the warning overload, this line is written even for a null object, appearing as
        // "Associated Object[]: " with nothing after it.
        output.AppendLine($"Associated Object[{associatedObjectTypeName}]: {associatedObjectJson}");
        
        WriteToDebug(output.ToString());
    }

    public void AddToSystemLog(TELTATRO.Common.Logging.LogEntryTypes.ObjectEventLog objectEventLog)
    {
        // The event is labelled with the associated object's runtime type name; when that object
        // is null the label is "UnknownEvent" and the parameters part is empty.
        var eventType = objectEventLog.AssociatedObject?.GetType().Name ?? "UnknownEvent";
        var associatedObjectJson = SerializeObject(objectEventLog.AssociatedObject);
        var output = $"[{GetTimestamp()}] [INFO] EVENT {eventType}, parameters={associatedObjectJson}";
        WriteToDebug(output);
    }

    public void AddToSystemLog(TELTATRO.Common.Logging.LogEntryTypes.TraceEventLog traceEventLog)
    {
        var tags = FormatTags(traceEventLog.Tags);
        // Tags follow the message directly and show as "[]" when there are none.
        var output = $"[{GetTimestamp()}] [INFO] {traceEventLog.LogMessage} {tags}";
        WriteToDebug(output);
    }

    // Deprecated methods
    [Obsolete("Please use the overload with LogMetaData instead.  If it's null, use LogMetaData.None")]
    public void AddToSystemLog(string traceMessage, IEnumerable<string> tags = null)
    {
        // The obsolete trace overloads keep the layout message, then tags, then whichever of
        // tenant and correlation ID they were given.
        var formattedTags = FormatTags(tags);
        var output = $"[{GetTimestamp()}] [INFO] {traceMessage} {formattedTags}";
        WriteToDebug(output);
    }

    [Obsolete("Please use the overload with LogMetaData instead.  If it's null, use LogMetaData.None")]
    public void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string> tags = null)
    {
        var formattedTags = FormatTags(tags);
        var output = $"[{GetTimestamp()}] [INFO] {traceMessage} {formattedTags} CorrelationID:{correlationID}";
        WriteToDebug(output);
    }

    [Obsolete("Please use the overload with LogMetaData instead.  If it's null, use LogMetaData.None")]
    public void AddToSystemLog(string traceMessage, string correlationID, string tenantCode, IEnumerable<string> tags = null)
    {
        var formattedTags = FormatTags(tags);
        var output = $"[{GetTimestamp()}] [INFO] {traceMessage} {formattedTags} Tenant:{tenantCode} CorrelationID:{correlationID}";
        WriteToDebug(output);
    }

    public void AddToSystemLog(string traceMessage, LogMetaData logMetaData)
    {
        // Same path as the warning overload but at INFO level, giving a two-line entry: header and
        // metadata.
        var output = BuildLogMessage("INFO", traceMessage, logMetaData, null, null, null);
        WriteToDebug(output);
    }

    // Friendly exception methods (deprecated)
    [Obsolete("Please use the overload with SimpleFriendlyException and LogMetaData instead.  If meta data is null, use LogMetaData.None")]
    public void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string> tags = null)
    {
        var output = new StringBuilder();
        // No exception is involved, so this entry has no error message or stack trace, only the
        // friendly text, suggested action and metadata.
        output.AppendLine($"[{GetTimestamp()}] [ERROR] (Friendly) {friendlyErrorDescription}");
        output.AppendLine($"Suggested Action: {suggestedAction}");
        output.AppendLine($"Tenant:{tenantCode} CorrelationID:{correlationID} Tags:{FormatTags(tags)}");
        WriteToDebug(output.ToString());
    }

    [Obsolete("Please use the overload with SimpleFriendlyException and LogMetaData instead.  If meta data is null, use LogMetaData.None")]
    public void AddToErrorLog(System.Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string> tags = null)
    {
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] (Friendly) {friendlyErrorDescription}");
        output.AppendLine($"Error Message: {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Suggested Action: {suggestedAction}");
        output.AppendLine($"Tenant:{tenantCode} CorrelationID:{correlationID} Tags:{FormatTags(tags)}");
        output.AppendLine($"StackTrace: {ex.StackTrace}");
        WriteToDebug(output.ToString());
    }

    [Obsolete("Please use the overload with LogMetaData instead.  If it's null, use LogMetaData.None")]
    public void AddToErrorLog(System.Exception ex, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
    {
        // A missing tenant becomes "UNKNOWN" before wrapping. The static types here resolve the
        // call to the (Exception, LogMetaData) overload, so the output matches a modern call.
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? "UNKNOWN", correlationID, tags));
    }

    [Obsolete("Please use the overload with LogMetaData instead.  If it's null, use LogMetaData.None")]
    public void AddToErrorLog(System.Exception ex, object associatedObject, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
    {
        // Because associatedObject is typed object, the call binds to the (Exception, object,
        // LogMetaData) overload, not the one taking a debugging-info string.
        AddToErrorLog(ex, associatedObject, LogMetaData.Create(tenantCode ?? "UNKNOWN", correlationID, tags));
    }

    [Obsolete("Please use the overload with LogMetaData instead.  If it's null, use LogMetaData.None")]
    public void AddToErrorLog(GeneralServiceException ex, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
    {
        // The static type GeneralServiceException selects its own overload, so the forwarded entry
        // also carries the service response fields.
        AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? "UNKNOWN", correlationID, tags));
    }

    public void AddToErrorLog(System.Exception ex, LogMetaData logMetaData)
    {
        // The exception's Data entries become "key: value" lines; an empty or null dictionary
        // yields an empty string and the Data line is skipped.
        var extraData = SerializeLogData(ex.Data);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] {GetAllExceptionMessages(ex)}");
        // From here on logMetaData is dereferenced without a null check, so each of these
        // overloads needs a non-null instance or it throws while formatting.
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine($"StackTrace: {ex.StackTrace}");
        
        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(System.Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] {GetAllExceptionMessages(ex)}");
        // The caller's extra debugging text sits between the headline and the metadata line.
        output.AppendLine($"Debugging Info: {extraDebuggingInfo}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine($"StackTrace: {ex.StackTrace}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(System.Exception ex, object associatedObject, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        var associatedObjectTypeName = associatedObject?.GetType().Name;
        var associatedObjectJson = SerializeObject(associatedObject);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine($"StackTrace: {ex.StackTrace}");
        output.AppendLine();
        // The associated object is always printed here, so a null object shows an empty type name
        // and empty JSON.
        output.AppendLine($"Associated Object[{associatedObjectTypeName}]: {associatedObjectJson}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(System.Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        var associatedObjectTypeName = associatedObject?.GetType().Name;
        var associatedObjectJson = SerializeObject(associatedObject);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Debugging Info: {extraDebuggingInfo}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine($"StackTrace: {ex.StackTrace}");
        output.AppendLine();
        output.AppendLine($"Associated Object[{associatedObjectTypeName}]: {associatedObjectJson}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(GeneralServiceException ex, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine($"StackTrace: {ex.StackTrace}");
        output.AppendLine();
        // Each response field is read null-conditionally, so a null response prints empty values
        // instead of throwing; the request parameters are serialized as JSON, empty when null.
        output.AppendLine($"ServiceErrorResponse: {ex.ServiceErrorResponse?.DebugMessage}");
        output.AppendLine($"Request: {ex.ServiceErrorResponse?.Request}");
        output.AppendLine($"Request Parameters: {SerializeObject(ex.ServiceErrorResponse?.RequestParameters)}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Debugging Info: {extraDebuggingInfo}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine($"StackTrace: {ex.StackTrace}");
        output.AppendLine();
        output.AppendLine($"ServiceErrorResponse: {ex.ServiceErrorResponse?.DebugMessage}");
        output.AppendLine($"Request: {ex.ServiceErrorResponse?.Request}");
        output.AppendLine($"Request Parameters: {SerializeObject(ex.ServiceErrorResponse?.RequestParameters)}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        
        var output = new StringBuilder();
        // Friendly overloads lead with the user-facing message and suggested action, then the full
        // exception message chain; they write no stack trace line.
        output.AppendLine($"[{GetTimestamp()}] [ERROR] (Friendly) {ex.FriendlyMessage}");
        output.AppendLine($"Suggested Action: {ex.SuggestedAction}");
        output.AppendLine($"Error Message: {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] (Friendly) {ex.FriendlyMessage}");
        output.AppendLine($"Suggested Action: {ex.SuggestedAction}");
        output.AppendLine($"Debugging Info: {extraDebuggingInfo}");
        output.AppendLine($"Error Message: {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(SimpleFriendlyException ex, object associatedObject, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        var associatedObjectTypeName = associatedObject?.GetType().Name;
        var associatedObjectJson = SerializeObject(associatedObject);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] (Friendly) {ex.FriendlyMessage}");
        output.AppendLine($"Suggested Action: {ex.SuggestedAction}");
        output.AppendLine($"Error Message: {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine();
        output.AppendLine($"Associated Object[{associatedObjectTypeName}]: {associatedObjectJson}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        
        var output = new StringBuilder();
        // The headline is the service's debug message rather than the exception message. The whole
        // response is serialized again at the end, so its fields appear twice.
        output.AppendLine($"[{GetTimestamp()}] [ERROR] (Debug) {ex.ServiceErrorResponse?.DebugMessage}");
        output.AppendLine($"Error Message: {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine($"Request: {ex.ServiceErrorResponse?.Request}");
        output.AppendLine($"Request Parameters: {SerializeObject(ex.ServiceErrorResponse?.RequestParameters)}");
        output.AppendLine();
        output.AppendLine($"ServiceErrorResponse: {SerializeObject(ex.ServiceErrorResponse)}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        var extraData = SerializeLogData(ex.Data);
        
        var output = new StringBuilder();
        output.AppendLine($"[{GetTimestamp()}] [ERROR] (Debug) {ex.ServiceErrorResponse?.DebugMessage}");
        output.AppendLine($"Error Message: {GetAllExceptionMessages(ex)}");
        output.AppendLine($"Debugging Info: {extraDebuggingInfo}");
        output.AppendLine($"Tenant:{logMetaData.TenantCode} CorrelationID:{logMetaData.CorrelationID} Tags:{FormatTags(logMetaData.Tags)}");
        output.AppendLine($"Request: {ex.ServiceErrorResponse?.Request}");
        output.AppendLine($"Request Parameters: {SerializeObject(ex.ServiceErrorResponse?.RequestParameters)}");
        output.AppendLine();
        output.AppendLine($"ServiceErrorResponse: {SerializeObject(ex.ServiceErrorResponse)}");

        if (!string.IsNullOrEmpty(extraData))
        {
            output.AppendLine($"Data: {extraData}");
        }

        WriteToDebug(output.ToString());
    }

    // ========================================================================
    // Helper Methods
    // ========================================================================

    private void WriteToDebug(string message)
    {
        // Debug.WriteLine is compiled only when the DEBUG symbol is defined. In other builds the
        // message is still built by the caller, but nothing is written.
        Debug.WriteLine(message);
    }

    private string GetTimestamp()
    {
        // UTC, 24-hour clock, millisecond precision, so entries from different machines or time
        // zones sort consistently.
        return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
    }

    private string BuildLogMessage(string level, string message, LogMetaData logMetaData, string stackTrace, string associatedObjectTypeName, string associatedObjectJson)
    {
        var output = new StringBuilder();
        // Header example: level "WARNING" and message "Disk low" give "[<timestamp>] [WARNING]
        // Disk low". The metadata line for null metadata reads "Tenant: CorrelationID: Tags:[]".
        output.AppendLine($"[{GetTimestamp()}] [{level}] {message}");
        output.AppendLine($"Tenant:{logMetaData?.TenantCode} CorrelationID:{logMetaData?.CorrelationID} Tags:{FormatTags(logMetaData?.Tags)}");
        
        if (!string.IsNullOrEmpty(stackTrace))
        {
            output.AppendLine($"StackTrace: {stackTrace}");
        }

        // Both parts are required, so a null associated object, which has no type name, adds
        // neither the blank line nor the block.
        if (!string.IsNullOrEmpty(associatedObjectTypeName) && !string.IsNullOrEmpty(associatedObjectJson))
        {
            output.AppendLine();
            output.AppendLine($"Associated Object[{associatedObjectTypeName}]: {associatedObjectJson}");
        }

        return output.ToString();
    }

    private string FormatTags(IEnumerable<string> tags)
    {
        // Null and empty both print "[]". Tags "a" and "b" print "[a, b]". The sequence is
        // enumerated twice, once by Any and once by Join.
        if (tags == null || !tags.Any())
        {
            return "[]";
        }
        return "[" + string.Join(", ", tags) + "]";
    }

    private string GetAllExceptionMessages(System.Exception ex)
    {
        if (ex == null)
        {
            return string.Empty;
        }

        var exMessage = ex.Message;
        var innerEx = ex.InnerException;
        // loopCount starts at 1 to count the outer exception, and the loop stops at 8, so at most
        // 7 inner messages are added. For example, an outer "Save failed" with an inner "Timeout"
        // gives "Save failed ----> Timeout".
        var loopCount = 1;
        const int maxLoops = 8;
        
        // The walk ends at the first inner exception with an empty message, so deeper inner
        // exceptions beyond it are not reported.
        while (innerEx != null && !string.IsNullOrEmpty(innerEx.Message) && loopCount < maxLoops)
        {
            exMessage += " ----> " + innerEx.Message;
            innerEx = innerEx.InnerException;
            loopCount++;
        }

        return exMessage;
    }

    private string SerializeLogData(IDictionary logData)
    {
        if (logData == null || logData.Count == 0)
        {
            return string.Empty;
        }

        try
        {
            // First attempt treats the items as DictionaryEntry values. string.Join enumerates
            // inside the try, so a cast failure during the lazy Select is caught here.
            return string.Join(Environment.NewLine, logData.Cast<DictionaryEntry>().Select(kv => $"{kv.Key}: {kv.Value}"));
        }
        catch
        {
            try
            {
                // Second attempt, for dictionaries whose items are KeyValuePair<string, object>;
                // any other item type throws on the cast and falls through.
                return string.Join(
                    Environment.NewLine,
                    logData.Cast<object>()
                           .Select(item => (KeyValuePair<string, object>)item)
                           .Select(kv => $"{kv.Key}: {kv.Value}"));
            }
            catch
            {
                try
                {
                    // Third attempt walks the keys and looks each value up through the indexer,
                    // which works for any key type.
                    return string.Join(Environment.NewLine, 
                        logData.Keys.Cast<object>().Select(key => $"{key}: {logData[key]}"));
                }
                catch
                {
                    // When every attempt fails, this fixed text is logged instead, so a Data
                    // dictionary that cannot be formatted never breaks the log call.
                    return "Unable to serialize log data";
                }
            }
        }
    }

    private string SerializeObject(object obj)
    {
        if (obj == null)
        {
            return string.Empty;
        }

        try
        {
            // Null properties are left out and the output stays on one line, per the shared
            // options.
            return JsonSerializer.Serialize(obj, _jsonOptions);
        }
        catch (System.Exception ex)
        {
            // The failure is reported inline in the log text instead of being thrown, so an object
            // that cannot be serialized still lets the rest of the entry be written.
            return $"[Serialization failed: {ex.Message}]";
        }
    }
}
