namespace TELTATRO.Common.Logging.LogEntryTypes;

/// <summary>
/// A trace message with its metadata.
/// </summary>
public class TraceEventLog
{
    /// <summary>
    /// The trace message.
    /// </summary>
    public string LogMessage { get; set; }

    /// <summary>
    /// The ID that ties together the entries of one request.
    /// </summary>
    public string CorrelationID { get; set; }

    /// <summary>
    /// The tenant the trace belongs to.
    /// </summary>
    public string TenantCode { get; set; }

    /// <summary>
    /// Free tags; may be null.
    /// </summary>
    public IEnumerable<string> Tags { get; set; }
}
