namespace TELTATRO.Common.Logging;

/// <summary>
/// An event logger that also takes warnings and errors without an exception object.
/// </summary>
public interface IErrorLogger : IEventLogger
{
    /// <summary>
    /// Logs a warning.
    /// </summary>
    void AddWarningToErrorLog(string warningMessage, LogMetaData logMetaData);

    /// <summary>
    /// Logs a warning with an associated object.
    /// </summary>
    void AddWarningToErrorLog(string warningMessage, object associatedObject, LogMetaData logMetaData);

    /// <summary>
    /// Logs an error message when there is no exception.
    /// </summary>
    void AddToErrorLog(string simpleErrorMessage, LogMetaData logMetaData);

    /// <summary>
    /// Logs an error message with a stack trace given as text.
    /// </summary>
    void AddToErrorLog(string simpleErrorMessage, string stackTrace, LogMetaData logMetaData);

    /// <summary>
    /// Logs an error message with a stack trace and an associated object.
    /// </summary>
    void AddToErrorLog(string simpleErrorMessage, string stackTrace, object associatedObject, LogMetaData logMetaData);
}
