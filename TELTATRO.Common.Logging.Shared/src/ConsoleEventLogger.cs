/*
 * Writes structured log events to the console through a Serilog logger built once in the
 * constructor, and also to the debug output when asked. The event overloads all log at Information
 * level, and the error overloads all log at Error level. Each overload builds a message template
 * and passes values whose order matches the placeholders in that template. Two private helpers
 * flatten an exception's inner-message chain and its Data dictionary into strings for those
 * templates. The GeneralServiceException overloads that take a LogMetaData write two error events
 * per call: a summary with the stack trace, then the service response details.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.Logging.LogEntryTypes;
using Newtonsoft.Json;
using Serilog.Core;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TELTATRO.Common.Logging.Shared
{
    /// <summary>
    /// Implements IEventLogger over a single Serilog Logger that is shared by every overload. The
    /// logger is fixed at construction, so the sinks and the minimum level cannot change
    /// afterwards.
    /// </summary>
    public class ConsoleEventLogger: IEventLogger
    {
        /// <summary>
        /// Protected so that subclasses can write through the same configured logger. Readonly, so
        /// it can only be assigned inside the constructor.
        /// </summary>
        protected readonly Logger Logger;

        /// <summary>
        /// Picks one of two logger configurations. Both configurations use the same console output
        /// template, so the formatting of each line does not depend on the flag.
        /// </summary>
        public ConsoleEventLogger(bool shouldWriteToDebugWithSerilog = false)
        {
            // With the flag set, the minimum level drops to Debug instead of Serilog's default of
            // Information, and events also go to the Debug sink.
            if (shouldWriteToDebugWithSerilog) { 
                Logger = new LoggerConfiguration()
                            .MinimumLevel.Debug()
                            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                            .WriteTo.Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                            .CreateLogger();
                // Without this return, execution would fall through and reassign Logger with the
                // console-only configuration, so the debug logger would be lost.
                return;
            }

            // The default path writes to the console only, at Serilog's default minimum level of
            // Information.
            Logger = new LoggerConfiguration()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();

            

        }

        #region eventful logs
        /// <summary>
        /// Logs the associated object under its runtime type's short name, which has no namespace.
        /// For example, a List&lt;int&gt; logs as "List`1".
        /// </summary>
        public void AddToSystemLog(ObjectEventLog objectEventLog)
        {
            var associatedObjectTypeName = objectEventLog.AssociatedObject.GetType().Name;
            var associatedObjectJson = JsonConvert.SerializeObject(objectEventLog.AssociatedObject);
            // The type name and JSON are passed as properties, so braces in the JSON are not parsed
            // as template syntax. A null AssociatedObject throws on GetType.
            Logger.Information("EVENT {AssociatedObjectTypeName}, parameters={AssociatedObjectJson}", associatedObjectTypeName, associatedObjectJson);
        }

        /// <summary>
        /// The @ operator makes Serilog destructure LogMessage and Tags into structured values
        /// rather than calling ToString on them. A null Tags is passed through unchanged here,
        /// unlike in the overloads below.
        /// </summary>
        public void AddToSystemLog(TraceEventLog traceEventLog)
        {
            Logger.Information("{@LogMessage} {@Tags}", traceEventLog.LogMessage, traceEventLog.Tags);
        }

        /// <summary>
        /// Serilog binds message-template properties by position, not by name, so the argument
        /// order must follow the order of the placeholders. A null tags argument becomes an empty
        /// array, so it renders as [] rather than as null.
        /// </summary>
        public void AddToSystemLog(string traceMessage, IEnumerable<string> tags = null)
        {
            Logger.Information("{@TraceMessage} {@Tags}", traceMessage, tags ?? Array.Empty<string>());
        }

        public void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string> tags = null)
        {
            Logger.Information("{@TraceMessage} {@Tags} CorrelationID:{@CorrelationID}", traceMessage, tags ?? Array.Empty<string>(), correlationID);
        }

        /// <summary>
        /// Same positional binding as above: tags, then tenantCode, then correlationID, in template
        /// order.
        /// </summary>
        public void AddToSystemLog(string traceMessage, string correlationID, string tenantCode, IEnumerable<string> tags = null)
        {
            Logger.Information("{@TraceMessage} {@Tags} Tenant:{@TenantCode} CorrelationID:{@CorrelationID}", traceMessage, tags ?? Array.Empty<string>(), tenantCode, correlationID);
        }

        /// <summary>
        /// Takes its values from LogMetaData, in the same order as the string overload above. A
        /// null logMetaData throws before anything is logged.
        /// </summary>
        public void AddToSystemLog(string traceMessage, LogMetaData logMetaData)
        {
            Logger.Information("{@TraceMessage} {@Tags} Tenant:{@TenantCode} CorrelationID:{@CorrelationID}",
              traceMessage, logMetaData.Tags ?? Array.Empty<string>(), logMetaData.TenantCode, logMetaData.CorrelationID);
        }

        #endregion

        #region error logs

        /// <summary>
        /// Logs at Error level with no exception attached, so the output template's {Exception}
        /// line stays empty. The variable name aside, the string is only a Serilog message
        /// template.
        /// </summary>
        public void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID,
            string tenantCode = null, IEnumerable<string> tags = null)
        {
            var emailBodyWithHeader = @"ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
              "Suggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";

            Logger.Error(emailBodyWithHeader, friendlyErrorDescription, suggestedAction, tenantCode, correlationID, tags ?? Array.Empty<string>());
        }
        
        public void AddToErrorLog(Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string> tags = null)
        {
            var emailBodyWithHeader = @"ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
              "Error Message: {@Message}" + Environment.NewLine +
               "Suggested Action: {SuggestedAction} Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";

            Logger.Error(ex, emailBodyWithHeader, friendlyErrorDescription, GetAllExceptionMessages(ex), suggestedAction, tenantCode, correlationID, tags ?? Array.Empty<string>());
        }

        /// <summary>
        /// All metadata arguments are optional. A missing correlation ID or tenant is logged as
        /// null, because this overload does not substitute a placeholder value.
        /// </summary>
        public void AddToErrorLog(Exception ex, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
        {
            var emailBodyWithHeader = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
              "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";

            Logger.Error(ex, emailBodyWithHeader, GetAllExceptionMessages(ex), tenantCode, correlationID, tags ?? Array.Empty<string>());
        }


        /// <summary>
        /// Fills in "UNKNOWN" when no tenant is given, then hands off to the
        /// GeneralServiceException/LogMetaData overload. The compiler picks that overload over the
        /// Exception one because it is more specific, so this call writes two events.
        /// </summary>
        public void AddToErrorLog(GeneralServiceException gse, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
        {
            AddToErrorLog(gse, LogMetaData.Create(tenantCode ?? "UNKNOWN", correlationID, tags));
        }

        /// <summary>
        /// This is the LogMetaData form of the plain-exception overload. The three template values
        /// come from logMetaData, whose Tags falls back to an empty array.
        /// </summary>
        public void AddToErrorLog(Exception ex, LogMetaData logMetaData)
        {
            var emailBodyWithHeader = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
              "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";

            Logger.Error(ex, emailBodyWithHeader, GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>());
        }

        /// <summary>
        /// The extra debugging text sits between the error message and the metadata, so it is
        /// passed second to match the template order.
        /// </summary>
        public void AddToErrorLog(Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            var emailBodyWithHeader = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
               "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
               "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";

            Logger.Error(ex, emailBodyWithHeader, GetAllExceptionMessages(ex), extraDebuggingInfo, logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>());
        }

        /// <summary>
        /// The associated object is serialized to JSON with Newtonsoft's default settings. Its type
        /// name is logged separately, so the JSON itself does not need to carry the type. A null
        /// associatedObject throws on GetType before anything is logged.
        /// </summary>
        public void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData)
        {
            var associatedObjectTypeName = associatedObject.GetType().Name;
            var associatedObjectJson = JsonConvert.SerializeObject(associatedObject);

            var emailBodyWithHeader = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
            "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine + Environment.NewLine +
            "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";

            Logger.Error(ex, emailBodyWithHeader, GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(), associatedObjectTypeName, associatedObjectJson);
        }

        /// <summary>
        /// This combines the two overloads above. The argument order is: messages, debugging info,
        /// metadata, object type name, object JSON.
        /// </summary>
        public void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            var associatedObjectTypeName = associatedObject.GetType().Name;
            var associatedObjectJson = JsonConvert.SerializeObject(associatedObject);

            var emailBodyWithHeader = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
               "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
              "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine + Environment.NewLine +
              "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";

            Logger.Error(ex, emailBodyWithHeader, GetAllExceptionMessages(ex), extraDebuggingInfo, logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(), associatedObjectTypeName, associatedObjectJson);
        }


        /// <summary>
        /// Writes two Error events for one exception. The first carries the flattened messages and
        /// the stack trace. The second carries the ServiceErrorResponse fields and the serialized
        /// Data dictionary.
        /// </summary>
        public void AddToErrorLog(GeneralServiceException gse, LogMetaData logMetaData)
        {
            // The Data dictionary is serialized before anything is logged, and only the second
            // event uses it.
            var dataString = SerializeLogData(gse.Data);

            var emailBodyWithHeader0 = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
               "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} " + Environment.NewLine +
               "StackTrace:{@StackTrace}";
            Logger.Error(gse, emailBodyWithHeader0, GetAllExceptionMessages(gse), logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(), gse.StackTrace);

            var emailBodyWithHeader = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
               "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
              "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
              "ServiceErrorResponse: {@ServiceErrorResponse}  " + Environment.NewLine + 
              "Data: {@dataString}";
            // In this event, the {ErrorMessage} slot receives the response's DebugMessage instead
            // of the exception messages. RequestParameters is turned into JSON only when it is
            // present; otherwise null is logged.
            Logger.Error(gse, emailBodyWithHeader, gse.ServiceErrorResponse.DebugMessage, logMetaData.TenantCode, logMetaData.CorrelationID, 
                logMetaData.Tags ?? Array.Empty<string>(), gse.ServiceErrorResponse.Request, gse.ServiceErrorResponse.RequestParameters?.ObjectToJson(), gse.ServiceErrorResponse, dataString);
        }

        /// <summary>
        /// Same two-event pattern as the overload above. The extra debugging text appears only in
        /// the first event, and the second event is identical to that overload's.
        /// </summary>
        public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            var dataString = SerializeLogData(ex.Data);
            var emailBodyWithHeader0 = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
               "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
               "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} " + Environment.NewLine +
               "StackTrace:{@StackTrace}";
            Logger.Error(ex, emailBodyWithHeader0, GetAllExceptionMessages(ex), extraDebuggingInfo, logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(), 
                ex.StackTrace);


            var emailBodyWithHeader = @"ERROR: {ErrorMessage}. " + Environment.NewLine +
               "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
              "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
              "ServiceErrorResponse: {@ServiceErrorResponse}  " + Environment.NewLine + 
              "Data: {@dataString}";
            // The argument list matches the previous overload's second event exactly, so the two
            // outputs can be compared line for line.
            Logger.Error(ex, emailBodyWithHeader, ex.ServiceErrorResponse.DebugMessage, logMetaData.TenantCode, logMetaData.CorrelationID, 
                logMetaData.Tags ?? Array.Empty<string>(), ex.ServiceErrorResponse.Request, ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(), ex.ServiceErrorResponse, dataString);
        }

        public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData)
        {
            var dataString = SerializeLogData(ex.Data);
            var emailBodyWithHeader = @"ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
            "Suggested Action: {SuggestedAction}" + Environment.NewLine +
            "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}  Data:{@dataString}";

            Logger.Error(ex, emailBodyWithHeader, ex.FriendlyMessage, ex.SuggestedAction, GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(), dataString);
        }

        /// <summary>
        /// The debugging info is placed third, between the suggested action and the error message,
        /// to match its position in the template.
        /// </summary>
        public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            var dataString = SerializeLogData(ex.Data);
            var emailBodyWithHeader = @"ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
            "Suggested Action: {SuggestedAction}" + Environment.NewLine +
             "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
            "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}  Data:{@dataString}";

            Logger.Error(ex, emailBodyWithHeader, ex.FriendlyMessage, ex.SuggestedAction, extraDebuggingInfo, GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(), dataString);
        }

        /// <summary>
        /// The associated object's JSON is followed by the Data dictionary text, and both are
        /// appended after the metadata line.
        /// </summary>
        public void AddToErrorLog(SimpleFriendlyException ex, object associatedObject, LogMetaData logMetaData)
        {
            var dataString = SerializeLogData(ex.Data);

            var associatedObjectTypeName = associatedObject.GetType().Name;
            var associatedObjectJson = JsonConvert.SerializeObject(associatedObject);

            var emailBodyWithHeader = @"ERROR:(Friendly) {FriendlyErrorDescription}. " + Environment.NewLine +
            "Suggested Action: {SuggestedAction}" + Environment.NewLine +
            "Error Message: {@Message}  Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" + Environment.NewLine + Environment.NewLine +
            "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}  " + Environment.NewLine +
            "Data: {@dataString}";
            

            Logger.Error(ex, emailBodyWithHeader, ex.FriendlyMessage, ex.SuggestedAction, GetAllExceptionMessages(ex), logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(), 
                associatedObjectTypeName, associatedObjectJson, dataString);
        }

        public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData)
        {
            var dataString = SerializeLogData(ex.Data);
            var emailBodyWithHeader = @"ERROR:(Debug) {ErrorMessage} " + Environment.NewLine +
            "Error Message: {@Message} " + Environment.NewLine +
            "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
              "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
              "ServiceErrorResponse: {@ServiceErrorResponse}  " + Environment.NewLine +
              "Data: {@dataString}";
            Logger.Error(ex, emailBodyWithHeader, ex.ServiceErrorResponse.DebugMessage, GetAllExceptionMessages(ex),  logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(),
                ex.ServiceErrorResponse.Request, ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(), ex.ServiceErrorResponse, dataString);
        }

        /// <summary>
        /// This is the same event as the previous overload, with the debugging info added after the
        /// error message, following the template order.
        /// </summary>
        public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            var dataString = SerializeLogData(ex.Data);
            var emailBodyWithHeader = @"ERROR:(Debug) {ErrorMessage} " + Environment.NewLine +
            "Error Message: {@Message} " + Environment.NewLine +
             "Debugging Info: {ExtraDebuggingInfo}" + Environment.NewLine +
              "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags} Request:{@Request}" + Environment.NewLine +
              "Request Parameters:{@RequestParameters}" + Environment.NewLine + Environment.NewLine +
              "ServiceErrorResponse: {@ServiceErrorResponse}  " + Environment.NewLine +
              "Data: {@dataString}";
            Logger.Error(ex, emailBodyWithHeader, ex.ServiceErrorResponse.DebugMessage, GetAllExceptionMessages(ex), extraDebuggingInfo, logMetaData.TenantCode, logMetaData.CorrelationID, logMetaData.Tags ?? Array.Empty<string>(),
                ex.ServiceErrorResponse.Request, ex.ServiceErrorResponse.RequestParameters?.ObjectToJson(), ex.ServiceErrorResponse, dataString);
        }



        /// <summary>
        /// Defaults the tenant to "UNKNOWN" and wraps the loose arguments in LogMetaData, then
        /// hands off to the Exception/object/LogMetaData overload.
        /// </summary>
        public void AddToErrorLog(Exception ex, object associatedObject, string correlationID = null, string tenantCode = null, IEnumerable<string> tags = null)
        {
            AddToErrorLog(ex, associatedObject, LogMetaData.Create(tenantCode ?? "UNKNOWN", correlationID, tags));
        }






        //------------------------------------HELPERS---------------------------------------

        private string GetAllExceptionMessages(Exception ex)
        {
            // Starts from the outer message and appends each inner exception's message after "
            // ----> ". For example, A wrapping B wrapping C gives "A ----> B ----> C".
            var result = ex.Message;
            var lastEx = ex.InnerException;
            var i = 1;
            // Stops at the first inner exception that is null or has an empty message, or once
            // seven inner messages have been added. The counter starts at 1 and the loop requires
            // i < 8, which caps the chain at seven inner messages.
            while (lastEx != null && !string.IsNullOrEmpty(lastEx.Message) && i < 8)
            {
                result += " ----> " + lastEx.Message;
                lastEx = lastEx.InnerException; i++;
            }

            return result;
        }

        /// <summary>
        /// Formats a dictionary, such as Exception.Data, as one "key: value" line per entry. A null
        /// dictionary gives an empty string.
        /// </summary>
        private string SerializeLogData(IDictionary logData)
        {
            if (logData == null)
            {
                return "";
            }

            try
            {
                // Cast is lazy, so an enumerator that yields something other than DictionaryEntry
                // throws only while Join runs. That is still inside this try, so the catch below
                // handles it.
                return string.Join(Environment.NewLine, logData.Cast<DictionaryEntry>().Select(kv => $"{kv.Key}: {kv.Value}") );
            }
            catch
            {
                try
                {
                    // The second attempt handles dictionaries whose enumerator yields
                    // KeyValuePair<string, object>. It works only when every item is exactly that
                    // type.
                    return string.Join(Environment.NewLine, logData.Cast<object>().Select(item => (KeyValuePair<string, object>)item).Select(kv => $"{kv.Key}: {kv.Value}") );
                }
                catch
                {
                    // The last fallback reads each value through the indexer by key, so it does
                    // not depend on what the enumerator yields. It is not wrapped in a try, so any
                    // exception here reaches the caller.
                    return string.Join(Environment.NewLine,
                        logData.Keys.Cast<object>().Select(key => $"{key}: {logData[key]}")
                    );
                }
            }
            
        } 
        #endregion

    }
}
