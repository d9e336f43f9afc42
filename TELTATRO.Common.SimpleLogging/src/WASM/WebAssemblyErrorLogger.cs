 /*
  * Writes warning and error entries that carry a message, not an exception object, through the
  * console-backed Logger inherited from WebAssemblyEventLogger. Each method builds a message
  * template and passes values whose order must match the template's placeholders. The values are
  * the message, then tenant, correlation ID and tags from LogMetaData, and optionally a
  * stack-trace string and an associated object's type name and JSON. Warnings go to Logger.Warning
  * and errors to Logger.Error.
  */
 using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using System;


namespace TELTATRO.Common.SimpleLogging.WASM {
    public class WebAssemblyErrorLogger : WebAssemblyEventLogger, IErrorLogger {
        /// <summary>
        /// LogMetaData is read directly, so it must not be null; a null Tags collection is swapped
        /// for an empty array so the Tags placeholder still gets a value.
        /// </summary>
        public void AddWarningToErrorLog(string warningMessage, LogMetaData logMetaData) {
            const string tmpl = "WARNING: {@WarningMessage}" +
                                "   Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            Logger.Warning(tmpl,
                           warningMessage,
                           logMetaData.TenantCode,
                           logMetaData.CorrelationID,
                           logMetaData.Tags ?? Array.Empty<string>());
        }


        /// <summary>
        /// associatedObject must be non-null because GetType() is called on it; the name is the
        /// short type name, so a List&lt;string&gt; shows as "List`1".
        /// </summary>
        public void AddWarningToErrorLog(string warningMessage, object associatedObject, LogMetaData logMetaData) {
            string associatedObjectName = associatedObject.GetType().Name;
            string associatedObjectJson = Newtonsoft.Json.JsonConvert.SerializeObject(associatedObject);
            // Six placeholders are filled by position from the six arguments below; inserting a
            // placeholder without inserting its argument at the same place shifts every later
            // label.
            string tmpl = "WARNING: {@WarningMessage}" +
                                "   Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" +
                                Environment.NewLine + Environment.NewLine +
                                "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
            Logger.Warning(tmpl,
                        warningMessage,
                        logMetaData.TenantCode,
                        logMetaData.CorrelationID,
                        logMetaData.Tags ?? Array.Empty<string>(),
                        associatedObjectName,
                        associatedObjectJson);
        }


        /// <summary>
        /// Use when we don't have the original exception, but want to make a log entry
        /// It is possible to add other details with the simpleErrorMessage parameter
        /// before calling this method
        /// </summary>
        public void AddToErrorLog(string simpleErrorMessage, LogMetaData logMetaData) {
            // No exception is passed to Logger.Error here, so the entry carries only the caller's
            // text plus the metadata line.
            string tmpl = "ERROR: {@SimpleErrorMessage}. " + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}";
            Logger.Error(tmpl,
                        simpleErrorMessage,
                        logMetaData.TenantCode,
                        logMetaData.CorrelationID,
                        logMetaData.Tags ?? Array.Empty<string>());
        }


        /// <summary>
        /// The stack trace arrives as a plain string from the caller, so it is logged as text under
        /// StackTrace and not as part of an attached exception.
        /// </summary>
        public void AddToErrorLog(string simpleErrorMessage, string stackTrace, LogMetaData logMetaData) {
            string tmpl = "ERROR: {@SimpleErrorMessage}. " + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" +
                                Environment.NewLine + "StackTrace:{@StackTrace}";
            Logger.Error(tmpl,
                        simpleErrorMessage,
                        logMetaData.TenantCode,
                        logMetaData.CorrelationID,
                        logMetaData.Tags ?? Array.Empty<string>(),
                        stackTrace);
        }


        public void AddToErrorLog(string simpleErrorMessage, string stackTrace, object? associatedObject,
                                  LogMetaData logMetaData) {
            // Unlike the overload above, a null associatedObject is accepted: both the type name
            // and the JSON become null and the Associated Object line is still written with those
            // null values.
            string? associatedObjectName = associatedObject?.GetType().Name;
            // This overload serializes with the ToJson extension, while the warning overload above
            // calls JsonConvert directly.
            string? associatedObjectJson = associatedObject != null
                                               ? associatedObject.ToJson()
                                               : null;

            string tmpl = "ERROR: {@SimpleErrorMessage}. " + Environment.NewLine +
                                "Tenant:{@TenantCode} CorrelationID:{@CorrelationID} Tags:{@Tags}" +
                                Environment.NewLine + "StackTrace:{@StackTrace}" +
                                Environment.NewLine + Environment.NewLine +
                                "Associated Object[{@AssociatedObjectTypeName}]: {@AssociatedObjectJson}";
            Logger.Error(tmpl,
                        simpleErrorMessage,
                        logMetaData.TenantCode,
                        logMetaData.CorrelationID,
                        logMetaData.Tags ?? Array.Empty<string>(),
                        stackTrace,
                        associatedObjectName,
                        associatedObjectJson);
        }
    }
}
