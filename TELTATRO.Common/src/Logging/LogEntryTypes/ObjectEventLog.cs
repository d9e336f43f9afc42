namespace TELTATRO.Common.Logging.LogEntryTypes;

/// <summary>
/// A domain event: an object logged with a message and its metadata.
/// </summary>
public class ObjectEventLog
{
    /// <summary>
    /// The object the event is about.
    /// </summary>
    public object AssociatedObject { get; set; }

    /// <summary>
    /// The event's message.
    /// </summary>
    public string LogMessage { get; set; }

    /// <summary>
    /// The ID that ties together the entries of one request.
    /// </summary>
    public string CorrelationID { get; set; }

    /// <summary>
    /// The tenant the event belongs to.
    /// </summary>
    public string TenantCode { get; set; }

    /// <summary>
    /// Free tags; may be null.
    /// </summary>
    public IEnumerable<string> Tags { get; set; }
}
