/*
 * Defines the settings for sending logs to a Loki server: endpoint, labels, credentials, tenant
 * and batching limits. It also declares helpers that check for a run environment and for
 * credentials, and that render the environment as a log value.
 */
namespace TELTATRO.Common.GrafanaLoki.Configuration
{
    public interface ILokiConfiguration
    {
        string LokiURL { get; set; }
        string AppNamespacePrefix { get; set; }
        string RunEnvironment { get; set; }
        string? Username { get; set; }
        string? Password { get; set; }
        string? TenantId { get; set; }
        bool UseGzipCompression { get; set; }
        int BatchPostingLimit { get; set; }
        int BatchPeriodSeconds { get; set; }
        int QueueLimit { get; set; }
        bool HasRunEnvironment();
        bool HasCredentials();
        string GetRunEnvironmentLogValue(bool addFormatting = false);
    }
}
