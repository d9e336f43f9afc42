/*
 * Writes application events and errors as text lines to a rolling file through one Serilog logger
 * that the constructor builds. Event and trace overloads log at Information level, and error
 * overloads log at Error level. Most error overloads attach the exception so the sink's
 * {Exception} token prints it after the message. Associated objects are serialized to JSON with
 * Newtonsoft and logged with their runtime type name. Several error overloads fill ErrorMessage by
 * joining the messages of the exception chain through GetAllExceptionMessages. The logger is the
 * only state the methods share, so they can be called in any order.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Newtonsoft.Json;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.Common.SimpleLogging.File;

/// <summary>
/// Implements IEventLogger by sending every call to the same file-backed logger, so event, trace
/// and error entries all land in one file in the order they are written.
/// </summary>
public class FileEventLogger : IEventLogger
{
    /// <summary>
    /// Built once in the constructor and used by every overload. Its minimum level is Verbose, so
    /// the sink filters out nothing this class writes.
    /// </summary>
    private readonly Logger _logger;
    
    /// <summary>
    /// Both limits go straight to the file sink, where null means no limit. A full file rolls over to
    /// a new one, and by default 90 files are kept.
    /// </summary>
    public FileEventLogger(string filePath, long? fileSizeLimitBytes, int? retainedFileCountLimit = 90)
    {
        // The output template prints a millisecond timestamp with its UTC offset and a
        // three-letter upper-case level such as INF or ERR. Because of :lj, string properties
        // print without quotes and destructured values print as JSON. {Exception} adds the
        // attached exception, including its stack trace, after the message line.
        _logger = new LoggerConfiguration()
            .WriteTo.File(
                path: filePath,
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: fileSizeLimitBytes,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: retainedFileCountLimit
            )
            .CreateLogger();
    }

    public void AddToSystemLog(ObjectEventLog objectEventLog)
    {
        // GetType runs on AssociatedObject before anything else, so a null associated object
        // throws here and nothing is logged. The name is the short runtime type name without its
        // namespace.
        var typeName = objectEventLog.AssociatedObject.GetType().Name;
        // Newtonsoft serializes the whole public object graph with default settings, so a large
        // object becomes one long line in the file.
        var jsonAssociatedObject = Newtonsoft.Json.JsonConvert.SerializeObject(objectEventLog.AssociatedObject);
        
        // The type name and JSON are passed as properties, so braces in the JSON never reach
        // Serilog's template parser.
        _logger.Information("EVENT {TypeName}, parameters={JsonAssociatedObject}", typeName, jsonAssociatedObject);
    }

    public void AddToSystemLog(TraceEventLog traceEventLog)
    {
        // The @ operator destructures the values, so a tag list prints as a JSON-style array such
        // as ["a","b"] rather than as a type name.
        _logger.Information("{@LogMessage} {@Tags}", traceEventLog.LogMessage, traceEventLog.Tags);
    }

    public void AddToSystemLog(string traceMessage, IEnumerable<string>? tags = null)
    {
        // The doubled braces in the interpolated string yield literal single braces, so Serilog
        // gets the same template as a plain string. Tags are passed as given, so null tags print
        // as null.
        _logger.Information($"{{@TraceMessage}} {{@Tags}}", traceMessage, tags);
    }

    public void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string>? tags = null)
    {
        // Serilog binds arguments to placeholders by position, not by name, so the arguments
        // follow the placeholder order here and correlationID comes last. Reordering the
        // placeholders means reordering the arguments too.
        _logger.Information($"{{@TraceMessage}} {{@Tags}} CorrelationID:{{@CorrelationID}}", traceMessage, tags, correlationID);
    }

    public void AddToSystemLog(string traceMessage, string correlationID, string tenantCode, IEnumerable<string>? tags = null)
    {
        // tenantCode comes before correlationID here because Tenant comes first in this template.
        _logger.Information("{@TraceMessage} {@Tags} Tenant:{@TenantCode} CorrelationID:{@CorrelationID}", traceMessage, tags, tenantCode, correlationID);
    }

    public void AddToSystemLog(string traceMessage, LogMetaData logMetaData)
    {
        // Null Tags are replaced with an empty array so the line shows [] instead of null. The
        // same guard appears in every LogMetaData overload below.
        _logger.Information("{@TraceMessage} {@Tags} Tenant:{@TenantCode} CorrelationID:{@CorrelationID}", traceMessage, (logMetaData.Tags ?? Array.Empty<string>()), logMetaData.TenantCode, logMetaData.CorrelationID);
    }

    public void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID,  string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        // The literal \r\n always gives a CRLF line break, while the overloads that use
        // Environment.NewLine follow the platform.
        var msg = "ERROR: {FriendlyErrorDescription}. \r\nSuggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
        _logger.Error(msg, friendlyErrorDescription, suggestedAction, tenantCode, correlationID, tags);   
    }

    public void AddToErrorLog(Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string? tenantCode = null,
        IEnumerable<string>? tags = null)
    {
        var msg = "ERROR: {FriendlyErrorDescription}. \r\nSuggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
        // Passing ex as the first argument attaches it to the event rather than binding it to a
        // placeholder. The five remaining arguments fill the five placeholders in order.
        _logger.Error(ex, msg, friendlyErrorDescription, suggestedAction, tenantCode, correlationID, tags);   
    }

    public void AddToErrorLog(Exception ex, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        var msg = "ERROR: {ErrorMessage}. \r\nTenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
        // With no friendly text supplied, ErrorMessage is built from the exception chain.
        _logger.Error(ex, msg, GetAllExceptionMessages(ex), tenantCode, correlationID, tags);
    }

    public void AddToErrorLog(Exception ex, object associatedObject, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        var typeName = associatedObject.GetType().Name;
        var jsonAssociatedObject = Newtonsoft.Json.JsonConvert.SerializeObject(associatedObject);

        var msg = "ERROR: {ErrorMessage}. \r\nTenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}\r\n\r\nAssociated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
        // The type name and JSON fill the last two placeholders, after Tags. The JSON is a string,
        // so :lj prints it without quotes.
        _logger.Error(ex, msg, GetAllExceptionMessages(ex), tenantCode, correlationID, tags, typeName, jsonAssociatedObject);
    }

    public void AddToErrorLog(GeneralServiceException ex, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
    {
        var msg = "ERROR: {ErrorMessage}. \r\nTenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}\r\n\r\nServiceErrorResponse: {@ServiceErrorResponse}";
        // ServiceErrorResponse is destructured with @, so its public properties print as a
        // structured object after the blank line.
        _logger.Error(ex,msg, GetAllExceptionMessages(ex), tenantCode, correlationID, tags, ex.ServiceErrorResponse);
    }
    
    public void AddToErrorLog(Exception ex, LogMetaData logMetaData)
    {
        var msg = "ERROR: {ErrorMessage}. \r\nTenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
        // This is the same template as the correlationID overload, with tenant, correlation and
        // tags read from logMetaData.
        _logger.Error(ex, msg, GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID, (logMetaData.Tags ?? Array.Empty<string>()));
    }

    public void AddToErrorLog(Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        // Each part is joined with Environment.NewLine, so the debugging info sits on its own line
        // between the error and the metadata.
        var msg = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                  "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                  "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
        _logger.Error(ex, msg, GetAllExceptionMessages(ex), extraDebuggingInfo, logMetaData.TenantCode, logMetaData.CorrelationID, (logMetaData.Tags ?? Array.Empty<string>()));
    }

    public void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData)
    {
        var typeName = associatedObject.GetType().Name;
        var jsonAssociatedObject = Newtonsoft.Json.JsonConvert.SerializeObject(associatedObject);

        var msg = "ERROR: {ErrorMessage}. \r\nTenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}\r\n\r\nAssociated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
        // The argument order matches the string-parameter associated-object overload. Tenant,
        // correlation and tags come from logMetaData, with the empty-array guard on tags.
        _logger.Error(ex, msg, GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID, (logMetaData.Tags ?? Array.Empty<string>()), typeName, jsonAssociatedObject);
    }

    public void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo,
        LogMetaData logMetaData)
    {
        var typeName = associatedObject.GetType().Name;
        var jsonAssociatedObject = Newtonsoft.Json.JsonConvert.SerializeObject(associatedObject);

        var msg = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                  "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                  "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine + Environment.NewLine +
                  "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
        
        // This overload has nine values for nine placeholders, with ExtraDebuggingInfo second to
        // match its place in the template.
        _logger.Error(ex, msg, GetAllExceptionMessages(ex), extraDebuggingInfo, logMetaData.TenantCode, logMetaData.CorrelationID, (logMetaData.Tags ?? Array.Empty<string>()), typeName, jsonAssociatedObject);
    }

    public void AddToErrorLog(GeneralServiceException gse, LogMetaData logMetaData)
    {
        var msg = "ERROR: {ErrorMessage}. \r\nTenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" +
                  "\r\nRequest Parameters:{@RequestParameters}" + 
                  "\r\n\r\nServiceErrorResponse: {@ServiceErrorResponse}";

        // ErrorMessage here is the response's DebugMessage, not the exception chain.
        // RequestParameters are turned into JSON with ObjectToJson only when present. When they
        // are absent, null is passed and the placeholder prints null.
        _logger.Error(gse,msg, gse.ServiceErrorResponse.DebugMessage, logMetaData.TenantCode, logMetaData.CorrelationID, (logMetaData.Tags ?? Array.Empty<string>()),
            gse.ServiceErrorResponse.Request, gse.ServiceErrorResponse.RequestParameters?.ObjectToJson(), gse.ServiceErrorResponse);
    }
    
    public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo , LogMetaData logMetaData)
    {
        var msg = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                  "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                  "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} " + Environment.NewLine +
                  "StackTrace:{@StackTrace}";
        
        // One call writes two Error events. This first one carries the debugging info and the
        // StackTrace property, and the attached exception also prints its own trace through
        // {Exception}.
        _logger.Error(ex,msg, GetAllExceptionMessages(ex), extraDebuggingInfo, logMetaData.TenantCode, logMetaData.CorrelationID, (logMetaData.Tags ?? Array.Empty<string>()), ex.StackTrace);

        var duplicateMsg = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                  "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
                  "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
                  "ServiceErrorResponse: {@ServiceErrorResponse}";
        // This second event has the same shape as the service-exception overload without debugging
        // info, so the request details and response also appear in this case.
        _logger.Error(ex, duplicateMsg,
            ex.ServiceErrorResponse.DebugMessage, logMetaData.TenantCode, logMetaData.CorrelationID,
            (logMetaData.Tags ?? Array.Empty<string>()),
            ex.ServiceErrorResponse.Request, ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(), ex.ServiceErrorResponse);
    }

    public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData)
    {
        var msg = "ERROR: {FriendlyErrorDescription}. \r\nSuggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
        // FriendlyMessage and SuggestedAction fill the same slots that the string-based friendly
        // overload takes as parameters.
        _logger.Error(ex, msg, ex.FriendlyMessage, ex.SuggestedAction, logMetaData.TenantCode, logMetaData.CorrelationID, (logMetaData.Tags ?? Array.Empty<string>()));   
    }

    public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        var msg = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                  "Suggested Action: {SuggestedAction}" + Environment.NewLine +
                  "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                  "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
        // The {@Message} placeholder gets the joined exception chain, which is fourth in the
        // argument list to match the template.
        _logger.Error(ex, msg, ex.FriendlyMessage, ex.SuggestedAction, extraDebuggingInfo, GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID,
            (logMetaData.Tags ?? Array.Empty<string>()));   
    }

    public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData)
    {
        var msg = "ERROR: {ErrorMessage}. \r\nTenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" +
                  "\r\nRequest Parameters:{@RequestParameters}" + 
                  "\r\n\r\nServiceErrorResponse: {@ServiceErrorResponse}";

        // This matches the GeneralServiceException overload: DebugMessage fills ErrorMessage, and
        // the parameters are JSON only when not null.
        _logger.Error(ex,msg, ex.ServiceErrorResponse.DebugMessage, logMetaData.TenantCode, logMetaData.CorrelationID, (logMetaData.Tags ?? Array.Empty<string>()),
            ex.ServiceErrorResponse.Request, ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(), ex.ServiceErrorResponse);
    }

    public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        var msg = "ERROR:(Debug) {ErrorMessage} " + Environment.NewLine +
                  "Error Message: {@Message} " + Environment.NewLine +
                  "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                  "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
                  "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
                  "ServiceErrorResponse: {@ServiceErrorResponse}";
        // ErrorMessage takes DebugMessage and Message takes the joined exception chain, so both
        // texts appear on separate lines.
        _logger.Error(ex,msg, ex.ServiceErrorResponse.DebugMessage, GetAllExceptionMessages(ex), extraDebuggingInfo, logMetaData.TenantCode, logMetaData.CorrelationID,
            (logMetaData.Tags ?? Array.Empty<string>()), ex.ServiceErrorResponse.Request, ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(), ex.ServiceErrorResponse);
    }
        
    /// <summary>
    /// Joins the outer message with the inner messages using " ----&gt; ". For example, exceptions
    /// with messages A, B and C nested in that order give "A ----&gt; B ----&gt; C".
    /// </summary>
    private string GetAllExceptionMessages(Exception ex)
    {
        // The outer message is always included, even when it is empty.
        var result = ex.Message;

        var innerException = ex.InnerException;
        
        var iterationCount = 1;
        // Walking stops at the first inner exception with a null or empty message, even if deeper
        // ones have text. Since iterationCount starts at 1 and must stay below 8, at most seven
        // inner messages are added, giving at most eight in total.
        while (innerException != null && !string.IsNullOrEmpty(innerException.Message) && iterationCount < 8)
        {
            result += " ----> " + innerException.Message;
            innerException = innerException.InnerException;
            iterationCount++;
        }

        return result;
    }
}
