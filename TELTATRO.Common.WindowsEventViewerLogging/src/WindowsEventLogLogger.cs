/*
 * Turns each logging call into one line of JSON and writes it to the Windows Event Log, then
 * passes the same call, with its original arguments, to a console logger. The public methods put
 * context fields such as correlation id, tenant, object and exception details into a dictionary.
 * BuildLogMessage merges that dictionary with the core fields, and WriteEventLog truncates the
 * text and writes it under the configured source. The constructor must finish first: it needs a
 * non-empty Source and registers that source if it is missing. The obsolete overloads pack their
 * loose arguments into LogMetaData and hand off to the newer overloads, and Dispose releases the
 * event log handle once.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.Logging.Shared;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.WindowsEventViewerLogging.Configuration;
using System.Diagnostics;
using System.Text.Json;

namespace TELTATRO.Common.WindowsEventViewerLogging
{
    /// <summary>
    /// Windows Event Log logger that implements structured logging to Windows Event Viewer
    /// </summary>
    public class WindowsEventLogLogger : IErrorLogger, IEventLogger, IDisposable
    {
        /// <summary>
        /// Read on every BuildLogMessage call for the app prefix and environment code, so later
        /// changes to those properties affect later entries. Source and LogName are only copied
        /// into _eventLog at construction.
        /// </summary>
        private readonly IEventLogConfiguration _config;
        /// <summary>
        /// Created once in the constructor, bound to the configured log and source. Every write
        /// goes through it, and Dispose releases it.
        /// </summary>
        private readonly EventLog _eventLog;
        /// <summary>
        /// Gets every call after the event log write, with the caller's original arguments rather
        /// than the built JSON.
        /// </summary>
        private readonly ConsoleErrorLogger _consoleLogger; // Fallback for development
        /// <summary>
        /// Tenant code used by the obsolete overloads when the caller passes a null tenantCode.
        /// </summary>
        private const string UNKNOWN_TENANT_CODE = "UNKNOWN";
        /// <summary>
        /// Set by the first Dispose call so that later calls return without disposing _eventLog
        /// again.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// The order matters: config is null-checked, the Source is validated, the source is
        /// registered, and only then is the EventLog built. A failure at any step throws before a
        /// usable logger exists.
        /// </summary>
        public WindowsEventLogLogger(IEventLogConfiguration config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _consoleLogger = new ConsoleErrorLogger(false); // For console logging in of itself.
            
            // Checked before any event log API is called, so an empty or null Source ends in an
            // ArgumentException reported under the name "config".
            if (string.IsNullOrEmpty(config.Source))
            {
                throw new ArgumentException("Source must be specified", nameof(config));
            }

            // Ensure event source exists
            EnsureEventSourceExists(config.Source, config.LogName);
            
            // Initialize Windows Event Log
            _eventLog = new EventLog(config.LogName)
            {
                Source = config.Source
            };

            // Written straight to standard output rather than through _consoleLogger, once for
            // each logger instance.
            Console.WriteLine($"[EventLogLogger] Configured for source={config.Source}, log={config.LogName}, app={config.AppNamespacePrefix}");
        }

        /// <summary>
        /// Registers the source under logName only when the source is not registered yet. A source
        /// already tied to another log is left as it is. Exceptions from these calls are not
        /// caught, so they escape the constructor, unlike write failures, which WriteEventLog
        /// catches.
        /// </summary>
        private static void EnsureEventSourceExists(string source, string logName)
        {
            if (!EventLog.SourceExists(source))
            {
                // Note: This requires administrative privileges
                EventLog.CreateEventSource(source, logName);
            }
        }

        #region IEventLogger Implementation

        /// <summary>
        /// Both the wrapper and its AssociatedObject must be non-null. The entry records only the
        /// short type name of the object, without its namespace, plus the SafeSerialize text.
        /// </summary>
        public void AddToSystemLog(ObjectEventLog objectEventLog)
        {
            ArgumentNullException.ThrowIfNull(objectEventLog);
            ArgumentNullException.ThrowIfNull(objectEventLog.AssociatedObject);

            var objectType = objectEventLog.AssociatedObject.GetType();
            // These keys are added after the core fields in BuildLogMessage. None of them clash
            // with ts, level, app, msg, env or tags, so they sit alongside those fields.
            var baseEventProps = new Dictionary<string, object>
            {
                ["correlationId"] = objectEventLog.CorrelationID ?? "",
                ["tenantCode"] = objectEventLog.TenantCode ?? "",
                ["objectType"] = objectType.Name,
                ["object"] = SafeSerialize(objectEventLog.AssociatedObject)
            };
            
            var message = BuildLogMessage("info", objectEventLog.LogMessage, objectEventLog.Tags, baseEventProps);
            WriteEventLog(message, EventLogEntryType.Information);
            // The console logger gets the wrapper object itself, not the serialized form.
            _consoleLogger.AddToSystemLog(objectEventLog); // Console logging for development
        }

        public void AddToSystemLog(TraceEventLog traceEventLog)
        {
            ArgumentNullException.ThrowIfNull(traceEventLog);

            var baseEventProps = new Dictionary<string, object>
            {
                ["correlationId"] = traceEventLog.CorrelationID ?? "",
                ["tenantCode"] = traceEventLog.TenantCode ?? ""
            };
            
            var message = BuildLogMessage("info", traceEventLog.LogMessage, traceEventLog.Tags, baseEventProps);
            WriteEventLog(message, EventLogEntryType.Information);
            _consoleLogger.AddToSystemLog(traceEventLog); // Console logging for development
        }

        /// <summary>
        /// Takes no context dictionary, so the entry holds only the core fields and, when there are
        /// any, the tags.
        /// </summary>
        public void AddToSystemLog(string traceMessage, IEnumerable<string>? tags = null)
        {
            var message = BuildLogMessage("info", traceMessage, tags);
            WriteEventLog(message, EventLogEntryType.Information);
            _consoleLogger.AddToSystemLog(traceMessage, tags); // Console logging for development
        }

        /// <summary>
        /// Unlike the LogMetaData overloads, correlationID is stored without a fallback, so a null
        /// value is serialized as a JSON null rather than an empty string.
        /// </summary>
        public void AddToSystemLog(string traceMessage, string correlationID, IEnumerable<string>? tags = null)
        {
            var props = new Dictionary<string, object>
            {
                ["correlationId"] = correlationID
            };
            
            var message = BuildLogMessage("info", traceMessage, tags, props);
            WriteEventLog(message, EventLogEntryType.Information);
            _consoleLogger.AddToSystemLog(traceMessage, correlationID, tags); // Console logging for development
        }

        /// <summary>
        /// Same as the previous overload but with a tenantCode field. Both values are stored as
        /// given, with no empty-string fallback.
        /// </summary>
        public void AddToSystemLog(string traceMessage, string correlationID, string tenantCode, IEnumerable<string>? tags = null)
        {
            var props = new Dictionary<string, object>
            {
                ["correlationId"] = correlationID,
                ["tenantCode"] = tenantCode
            };
            
            var message = BuildLogMessage("info", traceMessage, tags, props);
            WriteEventLog(message, EventLogEntryType.Information);
            _consoleLogger.AddToSystemLog(traceMessage, correlationID, tenantCode, tags); // Console logging for development
        }

        /// <summary>
        /// Null CorrelationID or TenantCode on logMetaData become empty strings. Tags come from
        /// logMetaData rather than from a separate argument.
        /// </summary>
        public void AddToSystemLog(string traceMessage, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = new Dictionary<string, object>
            {
                ["correlationId"] = logMetaData.CorrelationID ?? "",
                ["tenantCode"] = logMetaData.TenantCode ?? ""
            };
            
            var message = BuildLogMessage("info", traceMessage, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Information);
            _consoleLogger.AddToSystemLog(traceMessage, logMetaData); // Console logging for development
        }

        #endregion

        #region IErrorLogger Implementation

        /// <summary>
        /// Warnings use level "warning" in the JSON and EventLogEntryType.Warning in the log, so
        /// the two stay consistent in Event Viewer.
        /// </summary>
        public void AddWarningToErrorLog(string warningMessage, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = new Dictionary<string, object>
            {
                ["correlationId"] = logMetaData.CorrelationID ?? "",
                ["tenantCode"] = logMetaData.TenantCode ?? ""
            };
            
            var message = BuildLogMessage("warning", warningMessage, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Warning);
            _consoleLogger.AddWarningToErrorLog(warningMessage, logMetaData); // Console logging for development
        }

        /// <summary>
        /// associatedObject may be null here. The entry then shows objectType "Unknown" and object
        /// as the string "null" returned by SafeSerialize.
        /// </summary>
        public void AddWarningToErrorLog(string warningMessage, object? associatedObject, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var objectType = associatedObject?.GetType();
            
            var props = new Dictionary<string, object>
            {
                ["correlationId"] = logMetaData.CorrelationID ?? "",
                ["tenantCode"] = logMetaData.TenantCode ?? "",
                ["objectType"] = objectType?.Name ?? "Unknown",
                ["object"] = SafeSerialize(associatedObject)
            };
            
            var message = BuildLogMessage("warning", warningMessage, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Warning);
            _consoleLogger.AddWarningToErrorLog(warningMessage, associatedObject, logMetaData); // Console logging for development
        }

        public void AddToErrorLog(string simpleErrorMessage, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = new Dictionary<string, object>
            {
                ["correlationId"] = logMetaData.CorrelationID ?? "",
                ["tenantCode"] = logMetaData.TenantCode ?? ""
            };
            
            var message = BuildLogMessage("error", simpleErrorMessage, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(simpleErrorMessage, logMetaData); // Console logging for development
        }

        /// <summary>
        /// A null stackTrace is still added under its key and is written as a JSON null.
        /// </summary>
        public void AddToErrorLog(string simpleErrorMessage, string? stackTrace, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = new Dictionary<string, object>
            {
                ["correlationId"] = logMetaData.CorrelationID ?? "",
                ["tenantCode"] = logMetaData.TenantCode ?? "",
                ["stackTrace"] = stackTrace
            };
            
            var message = BuildLogMessage("error", simpleErrorMessage, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(simpleErrorMessage, stackTrace, logMetaData); // Console logging for development
        }

        /// <summary>
        /// Combines the stack trace and the object fields. As with the warning overload, a null
        /// object gives objectType "Unknown" and object "null".
        /// </summary>
        public void AddToErrorLog(string simpleErrorMessage, string stackTrace, object? associatedObject, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var objectType = associatedObject?.GetType();
            
            var props = new Dictionary<string, object>
            {
                ["correlationId"] = logMetaData.CorrelationID ?? "",
                ["tenantCode"] = logMetaData.TenantCode ?? "",
                ["stackTrace"] = stackTrace,
                ["objectType"] = objectType?.Name ?? "Unknown",
                ["object"] = SafeSerialize(associatedObject)
            };
            
            var message = BuildLogMessage("error", simpleErrorMessage, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(simpleErrorMessage, stackTrace, associatedObject, logMetaData); // Console logging for development
        }

        /// <summary>
        /// Wraps the text in a SimpleFriendlyException that is never thrown, so it has no stack
        /// trace and no stackTrace field is written. Overload resolution picks the
        /// SimpleFriendlyException overload, so the entry's msg is the friendly message.
        /// correlationID is passed on without a null fallback.
        /// </summary>
        [Obsolete("Use overload with LogMetaData")]
        public void AddToErrorLog(string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string>? tags = null)
        {
            var exception = new SimpleFriendlyException(friendlyErrorDescription, suggestedAction, friendlyErrorDescription);
            AddToErrorLog(exception, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
        }

        [Obsolete("Use overload with LogMetaData")]
        public void AddToErrorLog(Exception ex, string friendlyErrorDescription, string suggestedAction, string correlationID, string tenantCode = null, IEnumerable<string>? tags = null)
        {
            // The caller's exception becomes the inner exception, so only its Message reaches the
            // entry, under innerException. Its own stack trace and type are not recorded.
            var exception = new SimpleFriendlyException(friendlyErrorDescription, suggestedAction, friendlyErrorDescription, ex);
            AddToErrorLog(exception, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID, tags));
        }

        /// <summary>
        /// Null tenantCode becomes "UNKNOWN" and null correlationID becomes an empty string before
        /// delegating.
        /// </summary>
        [Obsolete("Use overload with LogMetaData")]
        public void AddToErrorLog(Exception ex, string correlationID = null, string tenantCode = null, IEnumerable<string>? tags = null)
        {
            AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID ?? "", tags));
        }

        /// <summary>
        /// Delegates to the overload that takes an associated object and LogMetaData. That overload
        /// requires the object to be non-null.
        /// </summary>
        [Obsolete("Use overload with LogMetaData")]
        public void AddToErrorLog(Exception ex, object associatedObject, string correlationID = null, string tenantCode = null, IEnumerable<string>? tags = null)
        {
            AddToErrorLog(ex, associatedObject, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID ?? "", tags));
        }

        /// <summary>
        /// The static type GeneralServiceException selects the matching overload below, so a
        /// present ServiceErrorResponse is included.
        /// </summary>
        [Obsolete("Use overload with LogMetaData")]
        public void AddToErrorLog(GeneralServiceException ex, string correlationID = null, string tenantCode = null, IEnumerable<string>? tags = null)
        {
            AddToErrorLog(ex, LogMetaData.Create(tenantCode ?? UNKNOWN_TENANT_CODE, correlationID ?? "", tags));
        }

        /// <summary>
        /// ex is expected to be non-null, because BuildExceptionProps and ex.Message both
        /// dereference it without a check.
        /// </summary>
        public void AddToErrorLog(Exception ex, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = BuildExceptionProps(ex, logMetaData);
            var message = BuildLogMessage("error", ex.Message, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, logMetaData); // Console logging for development
        }

        public void AddToErrorLog(Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = BuildExceptionProps(ex, logMetaData);
            // Added after the shared exception fields and passed through LogRedactor, like msg.
            props["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
            
            var message = BuildLogMessage("error", ex.Message, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData); // Console logging for development
        }

        public void AddToErrorLog(Exception ex, object associatedObject, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);
            // Unlike the warning overload, this overload requires an associated object and throws
            // ArgumentNullException without one.
            ArgumentNullException.ThrowIfNull(associatedObject);

            var props = BuildExceptionProps(ex, logMetaData);
            props["objectType"] = associatedObject.GetType().Name;
            props["object"] = SafeSerialize(associatedObject);
            
            var message = BuildLogMessage("error", ex.Message, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, associatedObject, logMetaData); // Console logging for development
        }

        /// <summary>
        /// Produces the union of the two previous overloads: exception fields, object type,
        /// serialized object and redacted debug info.
        /// </summary>
        public void AddToErrorLog(Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);
            ArgumentNullException.ThrowIfNull(associatedObject);

            var props = BuildExceptionProps(ex, logMetaData);
            props["objectType"] = associatedObject.GetType().Name;
            props["object"] = SafeSerialize(associatedObject);
            props["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
            
            var message = BuildLogMessage("error", ex.Message, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, associatedObject, extraDebuggingInfo, logMetaData); // Console logging for development
        }

        /// <summary>
        /// serviceError is added only when the exception carries a response, which is then
        /// serialized through SafeSerialize.
        /// </summary>
        public void AddToErrorLog(GeneralServiceException ex, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = BuildExceptionProps(ex, logMetaData);
            
            if (ex.ServiceErrorResponse != null)
            {
                props["serviceError"] = SafeSerialize(ex.ServiceErrorResponse);
            }
            
            var message = BuildLogMessage("error", ex.Message, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, logMetaData); // Console logging for development
        }

        /// <summary>
        /// debugInfo is added before serviceError. Both are separate keys, so the order does not
        /// change the result.
        /// </summary>
        public void AddToErrorLog(GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = BuildExceptionProps(ex, logMetaData);
            props["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
            
            if (ex.ServiceErrorResponse != null)
            {
                props["serviceError"] = SafeSerialize(ex.ServiceErrorResponse);
            }
            
            var message = BuildLogMessage("error", ex.Message, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData); // Console logging for development
        }

        /// <summary>
        /// The entry's msg is FriendlyMessage rather than ex.Message. suggestedAction is stored as
        /// given, with null replaced by an empty string.
        /// </summary>
        public void AddToErrorLog(SimpleFriendlyException ex, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = BuildExceptionProps(ex, logMetaData);
            props["friendlyMessage"] = LogRedactor.Redact(ex.FriendlyMessage);
            props["suggestedAction"] = ex.SuggestedAction ?? "";
            
            var message = BuildLogMessage("error", ex.FriendlyMessage, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, logMetaData); // Console logging for development
        }

        /// <summary>
        /// Adds redacted debug info to the fields of the previous overload.
        /// </summary>
        public void AddToErrorLog(SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = BuildExceptionProps(ex, logMetaData);
            props["friendlyMessage"] = LogRedactor.Redact(ex.FriendlyMessage);
            props["suggestedAction"] = ex.SuggestedAction ?? "";
            props["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
            
            var message = BuildLogMessage("error", ex.FriendlyMessage, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData); // Console logging for development
        }

        /// <summary>
        /// Same shape as the GeneralServiceException overload, but for this exception type.
        /// </summary>
        public void AddToErrorLog(SimpleMessageServiceException ex, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = BuildExceptionProps(ex, logMetaData);
            
            if (ex.ServiceErrorResponse != null)
            {
                props["serviceError"] = SafeSerialize(ex.ServiceErrorResponse);
            }
            
            var message = BuildLogMessage("error", ex.Message, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, logMetaData); // Console logging for development
        }

        /// <summary>
        /// Same as the previous overload plus the redacted debugInfo field.
        /// </summary>
        public void AddToErrorLog(SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
        {
            ArgumentNullException.ThrowIfNull(logMetaData);

            var props = BuildExceptionProps(ex, logMetaData);
            props["debugInfo"] = LogRedactor.Redact(extraDebuggingInfo);
            
            if (ex.ServiceErrorResponse != null)
            {
                props["serviceError"] = SafeSerialize(ex.ServiceErrorResponse);
            }
            
            var message = BuildLogMessage("error", ex.Message, logMetaData.Tags, props);
            WriteEventLog(message, EventLogEntryType.Error);
            _consoleLogger.AddToErrorLog(ex, extraDebuggingInfo, logMetaData); // Console logging for development
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Build structured log message for Windows Event Log
        /// Format: JSON with core fields (ts, level, app, msg, env, tags) + context properties
        /// </summary>
        private string BuildLogMessage(string level, string msg, IEnumerable<string>? tags, Dictionary<string, object>? props = null)
        {
            // Core fields written on every entry. ts uses the "O" round-trip format of the current
            // UTC time, ending in "Z". msg is always passed through LogRedactor.
            var logData = new Dictionary<string, object>
            {
                ["ts"] = DateTime.UtcNow.ToString("O"),
                ["level"] = level,
                ["app"] = _config.AppNamespacePrefix,
                ["msg"] = LogRedactor.Redact(msg)
            };

            // Add optional fields
            if (_config.HasRunEnvironment())
            {
                // Called without formatting, so the raw code is stored. For example, "Production"
                // or "prod" gives "P", while an unrecognised value such as "qa" is kept exactly as
                // configured.
                logData["env"] = _config.GetRunEnvironmentLogValue();
            }
            
            if (tags != null)
            {
                // Materialised once so that a lazy sequence is enumerated only one time. An empty
                // sequence leaves out the tags field altogether.
                var tagList = tags.ToList();
                if (tagList.Count > 0)
                {
                    // Tags become one comma-joined string; for example, ["auth", "retry"] becomes
                    // "auth,retry".
                    logData["tags"] = string.Join(",", tagList);
                }
            }

            // Add context properties
            if (props != null)
            {
                // Applied after the core fields, so a context key with the same name as a core
                // field would replace it. None of the callers shown use a core key.
                foreach (var kvp in props)
                {
                    logData[kvp.Key] = kvp.Value;
                }
            }
            
            // A new options instance is built on each call. Values already produced as JSON by
            // SafeSerialize are embedded as string values with escaped quotes, not as nested
            // objects.
            return JsonSerializer.Serialize(logData, new JsonSerializerOptions 
            { 
                WriteIndented = false // Single line JSON for log processing
            });
        }

        /// <summary>
        /// Build exception properties dictionary for structured logging
        /// </summary>
        private Dictionary<string, object> BuildExceptionProps(Exception ex, LogMetaData logMetaData)
        {
            // exceptionType is the short type name. Only the immediate inner exception's message
            // is recorded further down; deeper inner exceptions are left out.
            var props = new Dictionary<string, object>
            {
                ["correlationId"] = logMetaData.CorrelationID ?? "",
                ["tenantCode"] = logMetaData.TenantCode ?? "",
                ["exceptionType"] = ex.GetType().Name
            };
            
            // Exceptions that were created but never thrown have no stack trace, so this key is
            // then left out.
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                props["stackTrace"] = ex.StackTrace;
            }
            
            if (ex.InnerException != null)
            {
                props["innerException"] = ex.InnerException.Message;
            }

            return props;
        }

        /// <summary>
        /// Returns text in every case. A null object becomes the four-character string "null", not
        /// a JSON null, and a serialization failure falls back to the object's ToString text.
        /// </summary>
        private object SafeSerialize(object? obj)
        {
            if (obj == null) return "null";

            try
            {
                // Serialize with JSON-aware redaction
                var json = obj.ToJson();
                return LogRedactor.Redact(json) ?? "null";
            }
            catch
            {
                return obj.ToString() ?? "null";
            }
        }

        /// <summary>
        /// Write to Windows Event Log
        /// </summary>
        private void WriteEventLog(string message, EventLogEntryType entryType)
        {
            // Every write failure is caught here, so a logging call does not throw because of the
            // event log, and the console logger is still called afterwards.
            try
            {
                // Windows Event Log has a maximum message size, truncate if necessary
                if (message.Length > 31839) // Leave some room for overhead
                {
                    // Text longer than 31839 characters is cut to its first 31789 characters plus
                    // the 15-character suffix, giving 31804 characters. The cut can fall inside a
                    // JSON value, so truncated entries are not valid JSON.
                    message = message.Substring(0, 31789) + "... [TRUNCATED]";
                }

                _eventLog.WriteEntry(message, entryType);
            }
            catch (Exception eventLogEx)
            {
                // As a struggling failsafe, attempt to log a message to console
                Console.WriteLine("[EventLogLogger] Failed to write to Event Log: " + eventLogEx.Message);
                // Prints the message as it stood at the failure, so already truncated text is
                // printed truncated.
                Console.WriteLine("[EventLogLogger] Original message: " + message);
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Can be called more than once; only the first call disposes _eventLog. The console logger
        /// is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            
            _disposed = true;
            _eventLog.Dispose();
        }

        #endregion
    }
}
