namespace TELTATRO.Common.ErrorHandling.Exceptions;

/// <summary>
/// What a failed service call answered, with the request that caused it.
/// </summary>
public class ServiceErrorResponse
{
    /// <summary>
    /// The message meant for developers.
    /// </summary>
    public string DebugMessage { get; set; }

    /// <summary>
    /// The request that failed.
    /// </summary>
    public string Request { get; set; }

    /// <summary>
    /// The parameters of the request.
    /// </summary>
    public object RequestParameters { get; set; }

    /// <summary>
    /// Errors by field name.
    /// </summary>
    public IDictionary<string, string[]> ResponseErrors { get; set; }
}
