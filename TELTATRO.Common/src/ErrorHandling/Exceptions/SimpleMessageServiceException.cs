namespace TELTATRO.Common.ErrorHandling.Exceptions;

/// <summary>
/// A service call failed with a plain message; the response says how.
/// </summary>
public class SimpleMessageServiceException : Exception
{
    /// <summary>
    /// Creates the exception from its message and the service's error response.
    /// </summary>
    public SimpleMessageServiceException(string message, ServiceErrorResponse serviceErrorResponse) : base(message)
    {
        ServiceErrorResponse = serviceErrorResponse;
    }

    /// <summary>
    /// The service's error response.
    /// </summary>
    public ServiceErrorResponse ServiceErrorResponse { get; }
}
