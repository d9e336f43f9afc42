using System.Collections;

namespace TELTATRO.Common.ErrorHandling.Exceptions;

/// <summary>
/// An error with a message fit for users and an action they can take.
/// </summary>
public class SimpleFriendlyException : Exception
{
    /// <summary>
    /// Creates the exception; each entry of data is copied into Exception.Data.
    /// </summary>
    public SimpleFriendlyException(string friendlyMessage, string suggestedAction, string message, Exception innerException = null, IDictionary data = null)
        : base(message, innerException)
    {
        FriendlyMessage = friendlyMessage;
        SuggestedAction = suggestedAction;
        if (data != null)
        {
            foreach (DictionaryEntry entry in data)
            {
                Data[entry.Key] = entry.Value;
            }
        }
    }

    /// <summary>
    /// The message fit for users.
    /// </summary>
    public string FriendlyMessage { get; }

    /// <summary>
    /// What the user can do about it.
    /// </summary>
    public string SuggestedAction { get; }
}
