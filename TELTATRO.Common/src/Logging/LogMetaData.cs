namespace TELTATRO.Common.Logging;

/// <summary>
/// Tenant, correlation ID and tags that travel with a log entry. Pass <see cref="None"/> when there
/// is nothing to give, rather than null.
/// </summary>
public class LogMetaData
{
    /// <summary>
    /// Metadata with no tenant, no correlation ID and no tags.
    /// </summary>
    public static readonly LogMetaData None = new LogMetaData(null, null, null);

    private LogMetaData(string tenantCode, string correlationID, IEnumerable<string> tags)
    {
        TenantCode = tenantCode;
        CorrelationID = correlationID;
        Tags = tags;
    }

    /// <summary>
    /// The tenant the entry belongs to.
    /// </summary>
    public string TenantCode { get; }

    /// <summary>
    /// The ID that ties together the entries of one request.
    /// </summary>
    public string CorrelationID { get; }

    /// <summary>
    /// Free tags; may be null.
    /// </summary>
    public IEnumerable<string> Tags { get; }

    /// <summary>
    /// Builds metadata from its three values, each taken as given.
    /// </summary>
    public static LogMetaData Create(string tenantCode, string correlationID, IEnumerable<string> tags = null)
    {
        return new LogMetaData(tenantCode, correlationID, tags);
    }
}
