using System.Text.RegularExpressions;

namespace TELTATRO.Common.Logging;

/// <summary>
/// Masks secrets in text before it is logged: the value of every key whose name contains
/// password, pwd, secret, token or apikey / api_key, in any case.
/// </summary>
public static class LogRedactor
{
    /// <summary>
    /// What a secret value is replaced with.
    /// </summary>
    public const string Mask = "[REDACTED]";

    // A key starts only where a word starts, so long runs of word characters are scanned once.
    private const string SecretKey = @"(?<![\w.\-])[\w.\-]*?(?:password|pwd|secret|token|api_?key)[\w.\-]*";

    private static readonly RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    // "key":"value" in JSON; the mask stays a JSON string.
    private static readonly Regex JsonPair = new Regex("(?<key>\"" + SecretKey + "\"\\s*:\\s*)\"(?:[^\"\\\\]|\\\\.)*\"", Options);

    // key=value in connection and query strings, up to ; or & (or a quote or line end).
    private static readonly Regex AssignedPair = new Regex(@"(?<key>" + SecretKey + @"[ \t]*=[ \t]*)[^;&""\r\n]+", Options);

    // key: value, as in the lines of Exception.Data: a quoted value, or the text up to a quote or
    // the line end.
    private static readonly Regex ColonPair = new Regex(@"(?<key>" + SecretKey + @"[ \t]*:[ \t]*)(?:""[^""\r\n]*""|[^""\r\n]+)", Options);

    /// <summary>
    /// Returns the text with secret values masked; null and "" come back as given.
    /// </summary>
    public static string Redact(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var redacted = JsonPair.Replace(text, "${key}\"" + Mask + "\"");
        redacted = AssignedPair.Replace(redacted, "${key}" + Mask);
        return ColonPair.Replace(redacted, "${key}" + Mask);
    }
}
