/*
 * Writes warnings, trace events and errors as structured Serilog events to the console, and
 * optionally to the debug output as well. Each event is a message template plus values that
 * Serilog binds to its placeholders by position. Most public methods follow one pattern. They
 * check the metadata argument, pass messages and serialized objects through LogRedactor.Redact,
 * and replace missing tags with an empty array. Then they hand the template and values to the one
 * shared Logger. Error overloads flatten an exception's inner-message chain with
 * GetAllExceptionMessages, and SerializeLogData turns an exception's Data dictionary into
 * key/value lines. Overloads that take loose correlation, tenant and tag arguments build a
 * LogMetaData and forward to a richer overload.
 */
using System.Collections;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.OtherExtensions;
using Newtonsoft.Json;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace TELTATRO.Common.Logging.Shared
{
    /// <summary>
    /// Serves both the error-logging and event-logging contracts from a single Serilog pipeline.
    /// The pipeline is chosen once at construction, so every overload writes to the same sinks with
    /// the same output format.
    /// </summary>
    public class ConsoleErrorLogger : IErrorLogger, IEventLogger
    {
        /// <summary>
        /// Assigned only in the constructor and never replaced, so all calls share the sink setup
        /// chosen there. It is protected so that derived loggers can write through the same
        /// pipeline.
        /// </summary>
        protected readonly Logger Logger;

        /// <summary>
        /// The flag only decides which sinks and minimum level the pipeline gets. Nothing can
        /// change that choice after construction.
        /// </summary>
        public ConsoleErrorLogger(bool shouldWriteToDebugWithSerilog = false)
        {

            // With the flag set, the minimum level drops to Debug and events also go to the debug
            // output. Both sinks use the same output template, so console and debug lines look
            // alike.
            if (shouldWriteToDebugWithSerilog)
            {
                // In the output template, Level:u3 prints a three-letter upper-case level such as
                // WRN, INF or ERR. Message:lj renders string values without quotes and other
                // values as JSON. Exception appends the exception text after a newline when an
                // exception is attached to the event.
                Logger = new LoggerConfiguration()
                    .MinimumLevel.Debug()
                    .WriteTo.Console(LogEventLevel.Verbose,
                        "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}").WriteTo
                    .Debug(LogEventLevel.Verbose,
                        "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                    .CreateLogger();
            }
            else
            {
                // With the flag off, no minimum level is set, so Serilog's default of Information
                // applies. The Warning, Information and Error calls in this class are all at or
                // above that level.
                Logger = new LoggerConfiguration()
                    .WriteTo.Console(LogEventLevel.Verbose,
                        "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                    .CreateLogger();
            }
        }

        public void AddWarningToErrorLog(string warningMessage, LogMetaData logMetaData)
        {
            // The metadata must not be null because its tenant, correlation ID and tags are read
            // directly below. A null argument throws before anything is logged.
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            // Serilog binds values to placeholders by position. The four arguments below must stay
            // in the same order as WarningMessage, TenantCode, CorrelationID and Tags.
            const string template =
                "WARNING: {@WarningMessage}   Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            Logger.Warning(template,
                LogRedactor.Redact(warningMessage),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>());
        }

        /// <summary>
        /// This overload appends the associated object's runtime type name and its JSON form under
        /// a blank line after the usual warning header.
        /// </summary>
        public void AddWarningToErrorLog(string warningMessage, object associatedObject, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            // The associated object must be non-null, because GetType is called on it directly.
            var associatedObjectTypeName = associatedObject.GetType().Name;
            // The object is serialized to JSON first and redacted afterwards, so redaction works
            // on the JSON text as a whole.
            var associatedObjectJson = LogRedactor.Redact(JsonConvert.SerializeObject(associatedObject));

            var template =
                "WARNING: {@WarningMessage}   Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" +
                Environment.NewLine + Environment.NewLine + "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
            Logger.Warning(template,
                LogRedactor.Redact(warningMessage),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                associatedObjectTypeName,
                associatedObjectJson);
        }

        public void AddToSystemLog(ObjectEventLog objectEventLog)
        {
            // The event log's associated object must be non-null here, because its runtime type
            // name is read directly.
            var associatedObjectTypeName = objectEventLog.AssociatedObject.GetType().Name;
            var associatedObjectJson = LogRedactor.Redact(JsonConvert.SerializeObject(objectEventLog.AssociatedObject));

            // The type name and JSON are passed as properties rather than concatenated into the
            // message template, so the JSON text is never parsed as template syntax.
            Logger.Information("EVENT {@AssociatedObjectTypeName}, parameters={@AssociatedObjectJson}", associatedObjectTypeName, associatedObjectJson);
        }

        public void AddToSystemLog(TraceEventLog traceEventLog)
        {
            // This overload passes the tags through exactly as the event log holds them, with no
            // empty-array substitution.
            const string template = "{@LogMessage} {@Tags}";
            Logger.Information(template,
                LogRedactor.Redact(traceEventLog.LogMessage),
                traceEventLog.Tags);
        }

        public void AddToSystemLog(string traceMessage, IEnumerable<string>? tags = null)
        {
            // When no tags are given, an empty array is logged, so the Tags property renders as an
            // empty sequence.
            const string template = "{@TraceMessage} {@Tags}";
            Logger.Information(template,
                LogRedactor.Redact(traceMessage),
                tags ?? Array.Empty<string>());
        }

        public void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string>? tags = null)
        {
            // The argument order below matches the placeholder order TraceMessage, Tags,
            // CorrelationID. Reordering either one would swap the logged values.
            const string template = "{@TraceMessage} {@Tags} CorrelationID:{@CorrelationID}";
            Logger.Information(template,
                LogRedactor.Redact(traceMessage),
                tags ?? Array.Empty<string>(),
                correlationID);
        }

        public void AddToSystemLog(string traceMessage, string correlationID, string tenantCode, IEnumerable<string>? tags = null)
        {
            // Tenant comes before CorrelationID in this template, so tenantCode must be passed
            // before correlationID.
            const string template = "{@TraceMessage} {@Tags} Tenant:{@TenantCode} CorrelationID:{@CorrelationID}";
            Logger.Information(template,
                LogRedactor.Redact(traceMessage),
                tags ?? Array.Empty<string>(),
                tenantCode,
                correlationID);
        }

        public void AddToSystemLog(string traceMessage, LogMetaData logMetaData)
        {
            // This is the metadata-based twin of the overload above. It has the same template, but
            // all values are read from logMetaData.
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            const string template = "{@TraceMessage} {@Tags} Tenant:{@TenantCode} CorrelationID:{@CorrelationID}";
            Logger.Information(template,
                LogRedactor.Redact(traceMessage),
                logMetaData.Tags ?? Array.Empty<string>(),
                logMetaData.TenantCode,
                logMetaData.CorrelationID);
        }

        /// <summary>
        /// This overload logs an error with no exception attached. The friendly description is
        /// redacted, and the suggested action, tenant and correlation ID are bound as given.
        /// </summary>
        public void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID, string? tenantCode = null, IEnumerable<string>? tags = null)
        {
            var template = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                    "Suggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            Logger.Error(template,
                LogRedactor.Redact(friendlyErrorDescription),
                suggestedAction,
                tenantCode,
                correlationID,
                tags ?? Array.Empty<string>());
        }

        public void AddToErrorLog(Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string? tenantCode = null, IEnumerable<string>? tags = null)
        {
            var template = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                    "Error Message: {@Message}" + Environment.NewLine +
                                    "Suggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            // The exception object itself is passed first, so the sink's Exception token prints
            // its full text as well. The flattened inner-message chain is still bound to the
            // Message placeholder.
            Logger.Error(ex,
                template,
                LogRedactor.Redact(friendlyErrorDescription),
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                suggestedAction,
                tenantCode,
                correlationID,
                tags ?? Array.Empty<string>());
        }

        /// <summary>
        /// Every metadata argument is optional here. A missing correlation ID or tenant is bound as
        /// null, while missing tags become an empty array.
        /// </summary>
        public void AddToErrorLog(Exception ex, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
        {
            var template = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            Logger.Error(ex,
                template,
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                tenantCode,
                correlationID,
                tags ?? Array.Empty<string>());
        }

        /// <summary>
        /// This overload fills in the tenant as "UNKNOWN" when none is given and forwards to the
        /// LogMetaData overload. Because gse is statically a GeneralServiceException, the call
        /// resolves to the GeneralServiceException overload rather than the Exception one.
        /// </summary>
        public void AddToErrorLog(GeneralServiceException gse, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
        {
            AddToErrorLog(gse, LogMetaData.Create(tenantCode ?? "UNKNOWN", correlationID, tags));
        }

        public void AddToErrorLog(Exception ex, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            // This template matches the optional-argument Exception overload above. Only the
            // source of the tenant, correlation ID and tags differs.
            var template = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";

            Logger.Error(ex,
                template,
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>());
        }

        public void AddToErrorLog(Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            // The extra debugging info is redacted separately and gets its own line between the
            // error message and the metadata line.
            var template = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                    "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";

            Logger.Error(ex,
                template,
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                LogRedactor.Redact(extraDebuggingInfo),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>());
        }

        public void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            // The associated object must be non-null, because GetType is called on it directly.
            var associatedObjectTypeName = associatedObject.GetType().Name;
            var associatedObjectJson = LogRedactor.Redact(JsonConvert.SerializeObject(associatedObject));

            var template = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine + Environment.NewLine +
                                    "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";

            Logger.Error(ex,
                template,
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                associatedObjectTypeName,
                associatedObjectJson);
        }


        /// <summary>
        /// This combines the debugging-info line and the associated-object block. The eight values
        /// must follow the placeholder order: message, debugging info, tenant, correlation ID,
        /// tags, type name, JSON.
        /// </summary>
        public void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            var associatedObjectTypeName = associatedObject.GetType().Name;
            var associatedObjectJson = LogRedactor.Redact(JsonConvert.SerializeObject(associatedObject));

            var template = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                    "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine + Environment.NewLine +
                                    "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";

            Logger.Error(ex,
                template,
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                LogRedactor.Redact(extraDebuggingInfo),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                associatedObjectTypeName,
                associatedObjectJson);
        }


        /// <summary>
        /// This overload writes two separate Error events for one exception. The first carries the
        /// flattened message chain and stack trace. The second carries the service error response,
        /// the request, its parameters and the exception's Data lines.
        /// </summary>
        public void AddToErrorLog(GeneralServiceException gse, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            // The data dictionary is serialized and redacted once up front, and the text is bound
            // only into the second event.
            var dataString = LogRedactor.Redact(SerializeLogData(gse.Data));

            var template1 = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                     "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} " + Environment.NewLine +
                                     "StackTrace:{@StackTrace}";
            Logger.Error(gse,
                template1,
                LogRedactor.Redact(GetAllExceptionMessages(gse)),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                gse.StackTrace);

            // In this second template, the ErrorMessage placeholder is filled with the service
            // response's DebugMessage, not with the exception message chain.
            var template2 = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                     "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
                                     "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
                                     "ServiceErrorResponse: {@ServiceErrorResponse}  " + Environment.NewLine +
                                     "Data: {@dataString}";
            // RequestParameters is null-conditional, so a response without parameters passes null
            // to Redact instead of calling ObjectToJson. The whole ServiceErrorResponse is also
            // serialized to JSON and redacted.
            Logger.Error(gse,
                template2,
                LogRedactor.Redact(gse.ServiceErrorResponse.DebugMessage),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                gse.ServiceErrorResponse.Request,
                LogRedactor.Redact(gse.ServiceErrorResponse.RequestParameters?.ObjectToJson()),
                LogRedactor.Redact(JsonConvert.SerializeObject(gse.ServiceErrorResponse)),
                dataString);
        }

		/// <summary>
		/// This mirrors the GeneralServiceException overload above, with the same two events. Only
		/// the first event gains a Debugging Info line holding the redacted extra text.
		/// </summary>
		public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
		{
			ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            var dataString = LogRedactor.Redact(SerializeLogData(ex.Data));

            var template1 = "ERROR: {ErrorMessage}. " + Environment.NewLine +
                                    "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
				                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} " + Environment.NewLine +
                                    "StackTrace:{@StackTrace}";
			Logger.Error(ex,
				template1,
				LogRedactor.Redact(GetAllExceptionMessages(ex)),
                LogRedactor.Redact(extraDebuggingInfo),
				logMetaData.TenantCode,
				logMetaData.CorrelationID,
				logMetaData.Tags ?? Array.Empty<string>(),
				ex.StackTrace);

            var template2 = "ERROR: {ErrorMessage}. " + Environment.NewLine +
			                         "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
			                         "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
			                         "ServiceErrorResponse: {@ServiceErrorResponse}  " + Environment.NewLine +
                                     "Data: {@dataString}";
            // The second event has no debugging-info line, so its ten values line up exactly with
            // the second template of the metadata-only overload.
            Logger.Error(ex,
                template2,
                LogRedactor.Redact(ex.ServiceErrorResponse.DebugMessage),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                ex.ServiceErrorResponse.Request,
				LogRedactor.Redact(ex.ServiceErrorResponse.RequestParameters?.ObjectToJson()),
				LogRedactor.Redact(JsonConvert.SerializeObject(ex.ServiceErrorResponse)),
                dataString);
		}

        /// <summary>
        /// Friendly exceptions are logged as a single event. Its friendly message and suggested
        /// action come first, then the flattened message chain, the metadata and the Data lines.
        /// </summary>
        public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            var dataString = LogRedactor.Redact(SerializeLogData(ex.Data));

            // The Message placeholder receives GetAllExceptionMessages output, while
            // FriendlyErrorDescription receives the exception's FriendlyMessage. Keep the argument
            // order in step with this sequence.
            var template = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                    "Suggested Action: {SuggestedAction}" + Environment.NewLine +
                                    "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}  Data:{@dataString}";
            Logger.Error(ex,
                template,
                LogRedactor.Redact(ex.FriendlyMessage),
                ex.SuggestedAction,
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                dataString);
        }

        public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            var dataString = LogRedactor.Redact(SerializeLogData(ex.Data));

            // The Debugging Info line sits between the suggested action and the error message, so
            // the redacted extra text is the third argument.
            var template = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                    "Suggested Action: {SuggestedAction}" + Environment.NewLine +
                                    "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
                                    "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}  Data:{@dataString}";
            Logger.Error(ex,
                template,
                LogRedactor.Redact(ex.FriendlyMessage),
                ex.SuggestedAction,
                LogRedactor.Redact(extraDebuggingInfo),
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                dataString);
        }

        /// <summary>
        /// The associated object must be non-null because GetType is called on it. Its type name
        /// and JSON are bound after the tags and before the Data lines.
        /// </summary>
        public void AddToErrorLog(SimpleFriendlyException ex, object associatedObject, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            var dataString = LogRedactor.Redact(SerializeLogData(ex.Data));

            var associatedObjectTypeName = associatedObject.GetType().Name;
            var associatedObjectJson = LogRedactor.Redact(JsonConvert.SerializeObject(associatedObject));

            var template = "ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
                                    "Suggested Action: {SuggestedAction}" + Environment.NewLine +
                                    "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine + Environment.NewLine +
                                    "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}  " + Environment.NewLine +
                                    "Data: {@dataString}";
                    
            Logger.Error(ex,
                template,
                LogRedactor.Redact(ex.FriendlyMessage),
                ex.SuggestedAction,
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                associatedObjectTypeName,
                associatedObjectJson,
                dataString);
        }

        /// <summary>
        /// This single event combines the service response's DebugMessage, the flattened exception
        /// chain, the request details, the serialized response and the Data lines. There are nine
        /// values bound in that order.
        /// </summary>
        public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            var dataString = LogRedactor.Redact(SerializeLogData(ex.Data));

            var template = "ERROR:(Debug) {ErrorMessage} " + Environment.NewLine +
                "Error Message: {@Message} " + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
                                    "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
                                    "ServiceErrorResponse: {@ServiceErrorResponse}  " + Environment.NewLine +
                                    "Data: {@dataString}";
            Logger.Error(ex,
                template,
                LogRedactor.Redact(ex.ServiceErrorResponse.DebugMessage),
                LogRedactor.Redact(GetAllExceptionMessages(ex)),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                ex.ServiceErrorResponse.Request,
                LogRedactor.Redact(ex.ServiceErrorResponse.RequestParameters?.ObjectToJson()),
                LogRedactor.Redact(JsonConvert.SerializeObject(ex.ServiceErrorResponse)),
                dataString);
        }

		/// <summary>
		/// This is the same as the overload above plus a Debugging Info line after the error
		/// message. The redacted extra text is therefore the third argument.
		/// </summary>
		public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
		{
			ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

			var dataString = LogRedactor.Redact(SerializeLogData(ex.Data));

            var template = "ERROR:(Debug) {ErrorMessage} " + Environment.NewLine +
                "Error Message: {@Message} " + Environment.NewLine +
                "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
				                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
				                    "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
				                    "ServiceErrorResponse: {@ServiceErrorResponse}  " + Environment.NewLine +
                                    "Data: {@dataString}";
			Logger.Error(ex,
				template,
				LogRedactor.Redact(ex.ServiceErrorResponse.DebugMessage),
				LogRedactor.Redact(GetAllExceptionMessages(ex)),
				LogRedactor.Redact(extraDebuggingInfo),
				logMetaData.TenantCode,
				logMetaData.CorrelationID,
				logMetaData.Tags ?? Array.Empty<string>(),
				ex.ServiceErrorResponse.Request,
				LogRedactor.Redact(ex.ServiceErrorResponse.RequestParameters?.ObjectToJson()),
				LogRedactor.Redact(JsonConvert.SerializeObject(ex.ServiceErrorResponse)),
				dataString);
		}

        /// <summary>
        /// This builds LogMetaData from loose arguments, with the tenant defaulting to "UNKNOWN".
        /// Because associatedObject is typed object, the forwarded call resolves to the Exception,
        /// object, LogMetaData overload, not the one taking a debugging string.
        /// </summary>
        public void AddToErrorLog(Exception ex, object associatedObject, string? correlationID = null, string? tenantCode = null, IEnumerable<string>? tags = null)
        {
            AddToErrorLog(ex, associatedObject, LogMetaData.Create(tenantCode ?? "UNKNOWN", correlationID, tags));
        }

        /// <summary>
        /// This error overload has no exception. Only the redacted message and the metadata are
        /// logged.
        /// </summary>
        public void AddToErrorLog(string simpleErrorMessage, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            var template = "ERROR: {@SimpleErrorMessage}. " + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";

            Logger.Error(template,
                LogRedactor.Redact(simpleErrorMessage),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>());
        }

        /// <summary>
        /// The stack trace is a caller-supplied string and may be null. It is bound without
        /// redaction.
        /// </summary>
        public void AddToErrorLog(string simpleErrorMessage, string? stackTrace, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            var template = "ERROR: {@SimpleErrorMessage}. " + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine +
                                    "StackTrace:{@StackTrace}";

            Logger.Error(template,
                LogRedactor.Redact(simpleErrorMessage),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                stackTrace);
        }

        public void AddToErrorLog(string simpleErrorMessage, string? stackTrace, object? associatedObject, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData, nameof(logMetaData));

            // Unlike the other associated-object overloads, this one accepts null. The
            // null-conditional makes the type name null instead of throwing, and the JSON comes
            // from serializing null.
            var associatedObjectTypeName = associatedObject?.GetType().Name;
            var associatedObjectJson = LogRedactor.Redact(JsonConvert.SerializeObject(associatedObject));

            var template = "ERROR: {@SimpleErrorMessage}. " + Environment.NewLine +
                                    "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine +
                                    "StackTrace:{@StackTrace}" + Environment.NewLine + Environment.NewLine +
                                    "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";

            Logger.Error(template,
                LogRedactor.Redact(simpleErrorMessage),
                logMetaData.TenantCode,
                logMetaData.CorrelationID,
                logMetaData.Tags ?? Array.Empty<string>(),
                stackTrace,
                associatedObjectTypeName,
                associatedObjectJson);
        }

        /// <summary>
        /// This joins the exception's message with its inner exceptions' messages, separated by "
        /// ----&gt; ". Example: outer "A" wrapping "B" wrapping "C" gives "A ----&gt; B ----&gt;
        /// C".
        /// </summary>
        private string GetAllExceptionMessages(Exception ex)
        {
            var message = ex.Message;

            var index = 1; //0 is 1st SO ok to start at 1
            var currentException = ex.InnerException;
            // The walk stops at the first missing inner exception or the first empty inner
            // message. It also stops once index reaches 8, so at most seven inner messages follow
            // the outer one.
            while (currentException != null && !string.IsNullOrEmpty(currentException.Message) && index < 8)
            {
                message = $"{message} ----> {currentException.Message}";

                currentException = currentException.InnerException;
                index++;
            }
            return message;
        }

        /// <summary>
        /// This renders an exception's Data dictionary as one "key: value" line per entry, joined
        /// with newlines. A null dictionary produces no text instead of an exception.
        /// </summary>
        private string SerializeLogData(IDictionary logData)
        {
            if (logData == null)
                return "";

            // The Select is lazy and is only enumerated inside string.Join, so a failed cast of an
            // entry is raised within this try and caught below.
            try
            {
                // Try to serialize as dictionary
                return string.Join(Environment.NewLine, logData.Cast<DictionaryEntry>().Select(kv => $"{kv.Key}: {kv.Value}"));
            }
            catch
            {
                // The second attempt treats each entry as a KeyValuePair of string and object. The
                // last fallback walks the Keys collection and looks each value up through the
                // indexer. Any failure in that final attempt propagates to the caller.
                try
                {
                    // If serialization as dictionary fails, serialize as KeyValuePair<string, object>
                    return string.Join(Environment.NewLine, logData.Cast<object>().Select(item => (KeyValuePair<string, object>)item).Select(kv => $"{kv.Key}: {kv.Value}"));
                }
                catch
                {
                    // If serialization as KeyValuePair<string, object> fails, serialize as generic object type
                    return string.Join(Environment.NewLine, logData.Keys.Cast<object>().Select(key => $"{key}: {logData[key]}"));
                }
            }
        }
    }
}
