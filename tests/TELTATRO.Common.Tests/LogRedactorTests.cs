/*
 * Checks LogRedactor.Redact on connection strings, query strings, key: value lines and JSON, and
 * checks that null and empty input come back unchanged.
 */
using Newtonsoft.Json.Linq;
using TELTATRO.Common.Logging;

namespace TELTATRO.Common.Tests;

public class LogRedactorTests
{
    [Theory]
    [InlineData("Server=db;Password=s3cret;User Id=app", "Server=db;Password=[REDACTED];User Id=app")]
    [InlineData("https://x/api?api_key=s3cret&page=2", "https://x/api?api_key=[REDACTED]&page=2")]
    [InlineData("PWD=s3cret", "PWD=[REDACTED]")]
    [InlineData("OrderId: 42\nAccessToken: s3cret\nApiKey: s3cret", "OrderId: 42\nAccessToken: [REDACTED]\nApiKey: [REDACTED]")]
    [InlineData("nothing secret here: id=5", "nothing secret here: id=5")]
    public void MasksTheValuesOfSecretKeysInTextForms(string text, string expected)
    {
        Assert.Equal(expected, LogRedactor.Redact(text));
    }

    [Fact]
    public void MasksSecretJsonStringsAndKeepsTheJsonValid()
    {
        // The Password value holds an escaped quote, and its whole string must still be masked.
        // Conn and Note have keys that are not secret, so their secrets are masked by the
        // key=value and key: value patterns, which stop at the closing quote and leave the JSON
        // parseable.
        var json = "{\"User\":\"ann\",\"Password\":\"s3\\\"cret\",\"clientSecret\" : \"x\",\"Conn\":\"Server=db;pwd=s3cret\",\"Note\":\"token: abc\"}";

        var redacted = JObject.Parse(LogRedactor.Redact(json));

        Assert.Equal("ann", (string)redacted["User"]);
        Assert.Equal(LogRedactor.Mask, (string)redacted["Password"]);
        Assert.Equal(LogRedactor.Mask, (string)redacted["clientSecret"]);
        Assert.Equal("Server=db;pwd=[REDACTED]", (string)redacted["Conn"]);
        Assert.Equal("token: [REDACTED]", (string)redacted["Note"]);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    public void ReturnsNullAndEmptyAsGiven(string? text)
    {
        Assert.Equal(text, LogRedactor.Redact(text));
    }
}
