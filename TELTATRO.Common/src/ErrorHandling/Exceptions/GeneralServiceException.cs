namespace TELTATRO.Common.ErrorHandling.Exceptions;

/// <summary>
/// A service call failed; the response says how.
/// </summary>
public class GeneralServiceException : Exception
{
    /// <summary>
    /// Creates the exception from its message and the service's error response.
    /// </summary>
    public GeneralServiceException(string message, ServiceErrorResponse serviceErrorResponse) : base(message)
    {
        ServiceErrorResponse = serviceErrorResponse;
    }

    /// <summary>
    /// The service's error response.
    /// </summary>
    public ServiceErrorResponse ServiceErrorResponse { get; }
}
