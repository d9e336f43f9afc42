using System;

namespace TELTATRO.Common.SeqLogging;

/// <summary>
/// Utility class for safely truncating long log values to prevent "request entity too large" errors.
/// Handles stack traces, serialized objects, and debugging info that can become too big.
/// </summary>
public static class LogTruncator
{
    /// <summary>
    /// Default maximum length for individual log fields (50KB)
    /// </summary>
    public const int DefaultMaxFieldLength = 50_000;

    /// <summary>
    /// Default maximum length for serialized object values (100KB)
    /// </summary>
    public const int DefaultMaxSerializedObjectLength = 100_000;

    /// <summary>
    /// Default maximum length for stack traces (20KB)
    /// </summary>
    public const int DefaultMaxStackTraceLength = 20_000;

    /// <summary>
    /// Default maximum length for exception details (30KB)
    /// </summary>
    public const int DefaultMaxExceptionLength = 30_000;

    /// <summary>
    /// Truncation suffix to indicate the value was truncated
    /// </summary>
    private const string TruncationSuffix = "... [TRUNCATED - original length: {0}]";

    /// <summary>
    /// Truncates a string value if it exceeds the specified maximum length
    /// </summary>
    /// <param name="value">The value to potentially truncate</param>
    /// <param name="maxLength">Maximum allowed length (default: 50KB)</param>
    /// <returns>Original value if under max length, otherwise truncated with indicator</returns>
    public static string Truncate(string value, int maxLength = DefaultMaxFieldLength)
    {
        // Null and empty values come back unchanged; a value exactly at maxLength is not cut.
        if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
        {
            return value;
        }

        var truncationInfo = string.Format(TruncationSuffix, value.Length);
        // Example: a 60,000-char value at maxLength 50,000 gets a 40-char suffix, so 49,960 chars
        // are kept and the result is exactly 50,000.
        var availableLength = maxLength - truncationInfo.Length;

        // When maxLength is too small to hold the suffix, only the suffix is returned, so the
        // result can be longer than maxLength.
        if (availableLength <= 0)
        {
            return truncationInfo;
        }

        return value.Substring(0, availableLength) + truncationInfo;
    }

    /// <summary>
    /// Safely truncates serialized objects to prevent oversized log entries
    /// </summary>
    /// <param name="serializedObject">The serialized object string</param>
    /// <param name="maxLength">Maximum allowed length (default: 100KB)</param>
    /// <returns>Truncated serialized object with indicator if needed</returns>
    public static string TruncateSerializedObject(string serializedObject, int maxLength = DefaultMaxSerializedObjectLength)
    {
        // Uses the larger serialized-object default of 100,000 chars instead of the 50,000 field
        // default.
        return Truncate(serializedObject, maxLength);
    }

    /// <summary>
    /// Safely truncates stack traces to prevent massive stack trace errors
    /// </summary>
    /// <param name="stackTrace">The stack trace string</param>
    /// <param name="maxLength">Maximum allowed length (default: 20KB)</param>
    /// <returns>Truncated stack trace with indicator if needed</returns>
    public static string TruncateStackTrace(string stackTrace, int maxLength = DefaultMaxStackTraceLength)
    {
        return Truncate(stackTrace, maxLength);
    }

    /// <summary>
    /// Safely truncates extra debugging info that may contain oversized data
    /// </summary>
    /// <param name="extraDebuggingInfo">The debugging info string</param>
    /// <param name="maxLength">Maximum allowed length (default: 50KB)</param>
    /// <returns>Truncated debugging info with indicator if needed</returns>
    public static string TruncateExtraDebuggingInfo(string extraDebuggingInfo, int maxLength = DefaultMaxFieldLength)
    {
        return Truncate(extraDebuggingInfo, maxLength);
    }

    /// <summary>
    /// Safely serializes an object with automatic truncation
    /// </summary>
    /// <param name="obj">The object to serialize</param>
    /// <param name="maxLength">Maximum serialized length (default: 100KB)</param>
    /// <returns>Serialized and potentially truncated object</returns>
    public static string SafeSerializeObject(object obj, int maxLength = DefaultMaxSerializedObjectLength)
    {
        // Null input gives null rather than the JSON text "null".
        if (obj == null)
            return null;

        try
        {
            // Serialize with a depth limit to prevent deep recursion
            var serialized = System.Text.Json.JsonSerializer.Serialize(obj, new System.Text.Json.JsonSerializerOptions
            {
                WriteIndented = false,
                MaxDepth = 32 // Prevent deep recursion
            });

            return TruncateSerializedObject(serialized, maxLength);
        }
        catch (Exception ex)
        {
            // Any failure, including going past MaxDepth, returns this marker instead of throwing;
            // the marker is not cut to maxLength.
            return $"[Serialization failed: {ex.Message}]";
        }
    }

    /// <summary>
    /// Safely truncates exception details including message and inner exception messages
    /// </summary>
    /// <param name="ex">The exception to process</param>
    /// <param name="maxLength">Maximum allowed length for the combined exception info</param>
    /// <returns>Truncated exception information</returns>
    public static string TruncateExceptionMessage(Exception ex, int maxLength = DefaultMaxExceptionLength)
    {
        if (ex == null)
            return null;

        try
        {
            // Build truncated exception info
            var exceptionInfo = GetFullExceptionMessage(ex);
            return Truncate(exceptionInfo, maxLength);
        }
        catch
        {
            // Falls back to the outer message alone if building the chain throws.
            return Truncate(ex.Message, maxLength);
        }
    }

    /// <summary>
    /// Gets the full exception message including inner exceptions (up to a limited depth)
    /// </summary>
    private static string GetFullExceptionMessage(Exception ex, int depth = 0)
    {
        // Depths 0 to 5 are written, so at most six exceptions appear; a longer chain ends with a
        // trailing " --> ".
        if (ex == null || depth > 5) // Limit depth to prevent infinite loops
            return string.Empty;

        // Each level is written as "[TypeName] message" and joined by " --> ", following only
        // InnerException.
        string output = $"[{ex.GetType().Name}] {ex.Message}";

        if (ex.InnerException != null)
        {
            output += " --> " + GetFullExceptionMessage(ex.InnerException, depth + 1);
        }

        return output;
    }

    /// <summary>
    /// Checks whether the combined length of the given string values is small enough to avoid size issues
    /// </summary>
    /// <param name="contents">Array of string values to check</param>
    /// <returns>True if the combined length is below the limit</returns>
    public static bool IsContentLikelySafe(params string[] contents)
    {
        var totalSize = 0;
        foreach (var content in contents)
        {
            // Null entries count as zero; the sum is in characters, not encoded bytes, and an
            // empty list gives true.
            if (content != null)
                totalSize += content.Length;
        }

        // Conservative check - if combined content exceeds 200KB, consider it potentially problematic
        return totalSize < 200_000;
    }
}
