 /*
  * Writes domain events, trace messages and error entries to a Serilog-style logger that the
  * constructor creates as a ConsoleLogger. Trace and event overloads log at Information level;
  * error overloads log at Error level and usually attach the exception itself. They also flatten
  * the exception's inner-message chain into one string through GetAllExceptionMessages. Overloads
  * that take loose correlation ID, tenant code and tags either pass them straight through or wrap
  * them in LogMetaData and delegate. Service-exception overloads add the request details held in
  * ServiceErrorResponse, and the GeneralServiceException overloads write two entries per call.
  * WebAssemblyErrorLogger derives from this class and reuses its Logger.
  */
 using System;
using System.Collections.Generic;
using Serilog;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.Common.OtherExtensions;
using Newtonsoft.Json;


namespace TELTATRO.Common.SimpleLogging.WASM {
    /// <summary>
    /// The attribute makes the compiler warn at each use of this type, including in
    /// WebAssemblyErrorLogger, which derives from it.
    /// </summary>
    [Obsolete(
        "Use WebAssemblyErrorLogger **if** you need error logging.  For logging Domain Events, keep using this.  This message will self-destruct after some months")]
    public class WebAssemblyEventLogger : IEventLogger {
        /// <summary>
        /// Assigned once in the constructor and shared with subclasses; every overload in this
        /// class and in WebAssemblyErrorLogger writes through this one instance.
        /// </summary>
        protected readonly ILogger Logger;

        public WebAssemblyEventLogger() {
            // Each logger instance builds its own ConsoleLogger, so two instances do not share a
            // logger object.
            Logger = new ConsoleLogger(true);
        }

        public void AddToSystemLog(ObjectEventLog objectEventLog) {
            // AssociatedObject is dereferenced without a check, so a null AssociatedObject throws
            // here before anything is logged.
            string associatedObjectName = objectEventLog.AssociatedObject.GetType().Name;
            string associatedObjectJson = JsonConvert.SerializeObject(objectEventLog.AssociatedObject);
            // Name and JSON are passed as log properties, so braces in the JSON are not parsed as
            // template syntax.
            Logger.Information("EVENT {AssociatedObjectName}, parameters={AssociatedObjectJson}", associatedObjectName, associatedObjectJson);
        }


        public void AddToSystemLog(TraceEventLog traceEventLog) {
            // Tags are passed as they are; unlike the other overloads, a null Tags is not replaced
            // with an empty array.
            Logger.Information("{@LogMessage} {@Tags}", traceEventLog.LogMessage, traceEventLog.Tags);
        }


        /// <summary>
        /// This option is most likely used in around the boundary of the system
        /// where there is no correlation yet (i.e. outside of WebEntryPoint).
        /// </summary>
        public void AddToSystemLog(string traceMessage, IEnumerable<string>? tags = null) {
            // With tags omitted, the entry still renders a Tags value because null becomes an
            // empty array.
            Logger.Information("{@TraceMessage} {@Tags}", traceMessage, tags ?? Array.Empty<string>());
        }


        /// <summary>
        /// This option is most likely used in services that are outside of the Workspace DB,
        /// even tho possibly still part of the SalesPack logic and implemented within the service layer
        /// </summary>
        public void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string>? tags = null) {
            // Placeholders are bound by position, so tags must come before correlationID in the
            // argument list to match the template's Tags-then-CorrelationID order.
            Logger.Information("{@TraceMessage} {@Tags} CorrelationID:{@CorrelationID}", traceMessage,
                               tags ?? Array.Empty<string>(), correlationID);
        }


        /// <summary>
        /// This option is most likely used in services that are outside of the Workspace DB,
        /// even tho possibly still part of the SalesPack logic and implemented within the service layer
        /// </summary>
        public void AddToSystemLog(string traceMessage, string correlationID,
                                   string tenantCode, IEnumerable<string>? tags = null) {
            // The signature takes correlationID before tenantCode, but the arguments are reordered
            // to tenant then correlation to follow the template.
            Logger.Information("{@TraceMessage} {@Tags} Tenant:{@TenantCode} CorrelationID:{@CorrelationID}",
                               traceMessage, tags ?? Array.Empty<string>(),
                               tenantCode, correlationID);
        }


        /// <summary>
        /// This option is most likely used in services that are outside of the Workspace DB,
        /// even though possibly still part of the SalesPack logic and implemented within the service layer
        /// </summary>
        public void AddToSystemLog(string traceMessage, LogMetaData logMetaData) {
            // Produces the same entry as the overload above, but reads tenant, correlation ID and
            // tags from LogMetaData.
            Logger.Information("{@TraceMessage} {@Tags} Tenant:{@TenantCode} CorrelationID:{@CorrelationID}",
                               traceMessage,
                               logMetaData.Tags ?? Array.Empty<string>(),
                               logMetaData.TenantCode,
                               logMetaData.CorrelationID);
        }


        /// <summary>
        /// Use when since we don't have the original exception, but want to make a log entry
        /// </summary>
        public void AddToErrorLog(string friendlyErrorDescription,
                                  string suggestedAction, string? correlationID, string? tenantCode = null,
                                  IEnumerable<string>? tags = null) {
            // The placeholders without @ take plain string values; the @ ones ask for structured
            // capture, which matters only when a non-string value is passed.
            string tmpl = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                "Suggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            // The argument order is friendly text, action, tenantCode, correlationID and tags,
            // which differs from the parameter order; for example, tenantCode "T1" and
            // correlationID "C9" render as "Tenant:T1 CorrelationID:C9". Either may be null and is
            // logged as null.
            Logger.Error(tmpl,
                         friendlyErrorDescription, suggestedAction, tenantCode, correlationID,
                         tags ?? Array.Empty<string>());
        }


        public void AddToErrorLog(Exception ex, string friendlyErrorDescription,
                                  string suggestedAction, string correlationID, string tenantCode = null,
                                  IEnumerable<string>? tags = null) {
            string tmpl = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                "Error Message: {@Message}" + Environment.NewLine +
                                "Suggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            // The exception is passed as the first argument so the logger receives the exception
            // object itself, while the flattened message chain fills the Message placeholder in
            // the text.
            Logger.Error(ex, tmpl,
                         friendlyErrorDescription, GetAllExceptionMessages(ex), suggestedAction, tenantCode,
                         correlationID, tags ?? Array.Empty<string>());
        }


        /// <summary>
        /// Null correlationID and tenantCode are logged as null here, unlike the
        /// GeneralServiceException and associated-object overloads, which substitute "UNKNOWN" for
        /// a missing tenant.
        /// </summary>
        public void AddToErrorLog(Exception ex, string correlationID = null, string tenantCode = null,
                                  IEnumerable<string> tags = null) {
            string tmpl = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            Logger.Error(ex, tmpl,
                         GetAllExceptionMessages(ex), tenantCode, correlationID,
                         tags ?? Array.Empty<string>());
        }


        public void AddToErrorLog(GeneralServiceException gse, string correlationID = null,
                                  string tenantCode = null, IEnumerable<string> tags = null) {
            // Because gse's static type is GeneralServiceException, overload resolution binds this
            // call to the GeneralServiceException plus LogMetaData overload, not the Exception
            // one. A null tenantCode becomes "UNKNOWN" before LogMetaData.Create is called.
            AddToErrorLog(gse, LogMetaData.Create(
                              tenantCode ?? "UNKNOWN",
                              correlationID, tags
                          ));
        }


        public void AddToErrorLog(Exception ex, LogMetaData logMetaData) {
            string tmpl = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            // Same entry as the loose-argument Exception overload, but with values read from
            // LogMetaData.
            Logger.Error(ex, tmpl,
                         GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>());
        }


        /// <summary>
        /// A call passing a string as the second argument binds here rather than to the object
        /// overload below, so strings meant as associated objects are logged as debugging info.
        /// </summary>
        public void AddToErrorLog(Exception ex, string extraDebuggingInfo,
                                  LogMetaData logMetaData) {
            string tmpl = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            Logger.Error(ex, tmpl,
                         GetAllExceptionMessages(ex),
                         extraDebuggingInfo,
                         logMetaData.TenantCode, logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>());
        }


        public void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData) {
            // associatedObject must be non-null, since GetType() is called on it.
            string associatedObjectName = associatedObject.GetType().Name;
            string associatedObjectJson = JsonConvert.SerializeObject(associatedObject);
            string tmpl = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" +
                                Environment.NewLine + Environment.NewLine +
                                "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
            // Seven placeholders take six arguments after the exception, in template order:
            // messages, tenant, correlation, tags, type name, JSON.
            Logger.Error(ex, tmpl,
                         GetAllExceptionMessages(ex),
                         logMetaData.TenantCode,
                         logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>(),
                         associatedObjectName,
                         associatedObjectJson);
        }


        public void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo,
                                  LogMetaData logMetaData) {
            // Requires a non-null associatedObject; the debugging-info line sits between the error
            // message and the metadata line.
            string associatedObjectName = associatedObject.GetType().Name;
            string associatedObjectJson = JsonConvert.SerializeObject(associatedObject);
            string tmpl = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" +
                                Environment.NewLine + Environment.NewLine +
                                "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
            Logger.Error(ex, tmpl,
                         GetAllExceptionMessages(ex),
                         extraDebuggingInfo,
                         logMetaData.TenantCode,
                         logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>(),
                         associatedObjectName,
                         associatedObjectJson);
        }


        /// <summary>
        /// GeneralServiceExceptions contain request details that have to be logged
        /// </summary>
        public void AddToErrorLog(GeneralServiceException gse, LogMetaData logMetaData) {
            // Writing the ResponseErrors property is important only if the exception contains errors
            // i.e. if gse.ServiceErrorResponse.HasErrors
            // has a Count>0
            IDictionary<string, string[]> errorDictionary = gse.ServiceErrorResponse.ResponseErrors;
            // ResponseErrors is included only when it is non-null and has at least one key;
            // otherwise the shorter template without it is used. ServiceErrorResponse itself is
            // dereferenced unchecked and must be non-null.
            if (errorDictionary != null && errorDictionary.Count > 0) {
                string tmpl = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                    "ResponseErrors:{@ErrorDictionary}" + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} " +
                                    Environment.NewLine +
                                    "StackTrace:{@StackTrace}";
                // The error dictionary is serialized to a JSON string first, so it is logged as
                // text and not destructured by the logger.
                Logger.Error(gse, tmpl,
                             GetAllExceptionMessages(gse),
                             JsonConvert.SerializeObject(errorDictionary),
                             logMetaData.TenantCode,
                             logMetaData.CorrelationID,
                             logMetaData.Tags ?? Array.Empty<string>(),
                             gse.StackTrace);
            }
            else {
                // The fallback entry keeps the exception messages, metadata and stack trace but
                // leaves out ResponseErrors.
                string tmpl = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} " +
                                    Environment.NewLine +
                                    "StackTrace:{@StackTrace}";
                Logger.Error(gse, tmpl,
                             GetAllExceptionMessages(gse),
                             logMetaData.TenantCode,
                             logMetaData.CorrelationID,
                             logMetaData.Tags ?? Array.Empty<string>(),
                             gse.StackTrace);
            }

            // A second Error entry follows on every call, whichever branch ran above, so each
            // GeneralServiceException produces two log entries.
            string tmpl2 = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                 "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" +
                                 Environment.NewLine +
                                 "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
                                 "ServiceErrorResponse: {@ServiceErrorResponse}";
            // Here ErrorMessage is filled with ServiceErrorResponse.DebugMessage rather than the
            // exception messages. RequestParameters becomes JSON via ObjectToJson, or null when
            // there are no parameters.
            Logger.Error(gse, tmpl2,
                         gse.ServiceErrorResponse.DebugMessage,
                         logMetaData.TenantCode,
                         logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>(),
                         gse.ServiceErrorResponse.Request,
                         gse.ServiceErrorResponse.RequestParameters?.ObjectToJson(),
                         gse.ServiceErrorResponse);
        }


        /// <summary>
        /// GeneralServiceExceptions contain request details that have to be logged
        /// </summary>
        public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo,
                                  LogMetaData logMetaData) {
            // This overload writes no ResponseErrors at all, even when the dictionary has entries.
            string tmpl = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} " +
                                Environment.NewLine +
                                "StackTrace:{@StackTrace}";
            // First of two entries: exception messages, debugging info, metadata and the stack
            // trace.
            Logger.Error(ex, tmpl,
                         GetAllExceptionMessages(ex),
                         extraDebuggingInfo,
                         logMetaData.TenantCode,
                         logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>(),
                         ex.StackTrace);

            string tmpl2 = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                 "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" +
                                 Environment.NewLine +
                                 "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
                                 "ServiceErrorResponse: {@ServiceErrorResponse}";
            // Second entry, identical in shape to the one in the overload above: DebugMessage,
            // request, parameters as JSON, and the whole ServiceErrorResponse.
            Logger.Error(ex, tmpl2,
                         ex.ServiceErrorResponse.DebugMessage,
                         logMetaData.TenantCode,
                         logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>(),
                         ex.ServiceErrorResponse.Request,
                         ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(),
                         ex.ServiceErrorResponse);
        }


        public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData) {
            string tmpl = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                "Suggested Action: {SuggestedAction}" + Environment.NewLine +
                                "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            // FriendlyMessage and SuggestedAction come from the exception, and the flattened
            // inner-message chain fills Message.
            Logger.Error(ex, tmpl,
                         ex.FriendlyMessage, ex.SuggestedAction, GetAllExceptionMessages(ex),
                         logMetaData.TenantCode, logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>());
        }


        public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo,
                                  LogMetaData logMetaData) {
            string tmpl = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                "Suggested Action: {SuggestedAction}" + Environment.NewLine +
                                "Debugging Info: {ExtraDebuggingInfo}" +
                                Environment.NewLine +
                                "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            // Arguments follow the template order of friendly text, action, debugging info,
            // messages, then metadata; moving the Debugging Info line in the template requires
            // moving extraDebuggingInfo to match.
            Logger.Error(ex, tmpl,
                         ex.FriendlyMessage,
                         ex.SuggestedAction,
                         extraDebuggingInfo,
                         GetAllExceptionMessages(ex),
                         logMetaData.TenantCode, logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>());
        }


        public void AddToErrorLog(SimpleFriendlyException ex, object associatedObject,
                                  LogMetaData logMetaData) {
            // associatedObject must be non-null, since GetType() is called on it.
            string associatedObjectName = associatedObject.GetType().Name;
            string associatedObjectJson = JsonConvert.SerializeObject(associatedObject);
            string tmpl = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                "Suggested Action: {SuggestedAction}" + Environment.NewLine +
                                "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" +
                                Environment.NewLine + Environment.NewLine +
                                "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
            // Eight placeholders, eight arguments after the exception, listed in template order.
            Logger.Error(ex, tmpl,
                         ex.FriendlyMessage,
                         ex.SuggestedAction,
                         GetAllExceptionMessages(ex),
                         logMetaData.TenantCode,
                         logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>(),
                         associatedObjectName,
                         associatedObjectJson);
        }


        /// <summary>
        /// SimpleMessageServiceExceptions and ValidationServiceExceptions contain request details too,
        /// which have to be logged
        /// </summary>
        public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData) {
            string tmpl = "ERROR:(Debug) {ErrorMessage} " + Environment.NewLine +
                                "Error Message: {@Message} " +
                                Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" +
                                Environment.NewLine +
                                "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
                                "ServiceErrorResponse: {@ServiceErrorResponse}";
            // Writes one entry combining DebugMessage and the flattened exception messages;
            // ServiceErrorResponse must be non-null, since its members are read directly.
            Logger.Error(ex, tmpl,
                         ex.ServiceErrorResponse.DebugMessage,
                         GetAllExceptionMessages(ex),
                         logMetaData.TenantCode,
                         logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>(),
                         ex.ServiceErrorResponse.Request,
                         ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(),
                         ex.ServiceErrorResponse);
        }


        /// <summary>
        /// SimpleMessageServiceExceptions and ValidationServiceExceptions contain request details too,
        /// which have to be logged
        /// </summary>
        public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo,
                                  LogMetaData logMetaData) {
            string tmpl = "ERROR:(Debug) {ErrorMessage} " + Environment.NewLine +
                                "Error Message: {@Message} " + Environment.NewLine +
                                "Debugging Info: {ExtraDebuggingInfo}" +
                                Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" +
                                Environment.NewLine +
                                "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
                                "ServiceErrorResponse: {@ServiceErrorResponse}";
            // Ten arguments after the exception match the ten placeholders in order, with
            // debugging info third.
            Logger.Error(ex, tmpl,
                         ex.ServiceErrorResponse.DebugMessage,
                         GetAllExceptionMessages(ex),
                         extraDebuggingInfo,
                         logMetaData.TenantCode,
                         logMetaData.CorrelationID,
                         logMetaData.Tags ?? Array.Empty<string>(),
                         ex.ServiceErrorResponse.Request,
                         ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(),
                         ex.ServiceErrorResponse);
        }


        public void AddToErrorLog(Exception ex, object associatedObject, string? correlationID = null,
                                  string? tenantCode = null, IEnumerable<string>? tags = null) {
            // A null tenantCode becomes "UNKNOWN", and the call binds to the Exception, object,
            // LogMetaData overload, which needs a non-null associatedObject.
            AddToErrorLog(ex, associatedObject, LogMetaData.Create(
                              tenantCode ?? "UNKNOWN",
                              correlationID, tags
                          ));
        }


        /// <summary>
        /// Joins the outer message and the chain of inner-exception messages with " ----&gt; ", so
        /// an outer "A" wrapping "B" wrapping "C" yields "A ----&gt; B ----&gt; C".
        /// </summary>
        private string GetAllExceptionMessages(Exception ex) {
            // The outer message is always the start of the result, even when it is empty.
            string message = ex.Message;
            Exception innerException = ex.InnerException;

            // The walk stops at the first inner exception whose message is null or empty, so any
            // deeper messages below it are left out.
            while (innerException != null && !string.IsNullOrEmpty(innerException.Message)) {
                message = message + " ----> " + innerException.Message;
                innerException = innerException.InnerException;
            }

            return message;
        }
    }
}
