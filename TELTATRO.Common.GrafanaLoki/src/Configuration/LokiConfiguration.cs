/*
 * Holds Loki settings with usable defaults: a local endpoint, gzip on, and batching limits. Its
 * helpers check whether the optional environment and credentials are present, and turn common
 * environment names into one-letter codes for log output.
 */
namespace TELTATRO.Common.GrafanaLoki.Configuration
{
    public class LokiConfiguration : ILokiConfiguration
    {
        public string LokiURL { get; set; } = "http://localhost:3100";
        public string AppNamespacePrefix { get; set; } = string.Empty;
        public string RunEnvironment { get; set; } = string.Empty;
        public string? Username { get; set; }
        public string? Password { get; set; }
        public string? TenantId { get; set; }
        public bool UseGzipCompression { get; set; } = true;
        public int BatchPostingLimit { get; set; } = 1000;
        public int BatchPeriodSeconds { get; set; } = 2;
        public int QueueLimit { get; set; } = 100000;

        public bool HasRunEnvironment()
        {
            return !string.IsNullOrEmpty(RunEnvironment);
        }

        public bool HasCredentials()
        {
            // Both parts must be non-empty, so a username without a password counts as having no
            // credentials.
            return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
        }

        public string GetRunEnvironmentLogValue(bool addFormatting = false)
        {
            if (!HasRunEnvironment())
            {
                // An unset environment gives an empty string even when formatting is requested, so
                // no empty "|::|" marker is produced.
                return "";
            }

            // The match ignores case, so "Prod" becomes "P". Names not in the list are returned
            // with their original casing, so "QA" stays "QA".
            string formattedValue = RunEnvironment.ToLower() switch
            {
                "development" => "D",
                "d" => "D",
                "dev" => "D",
                "staging" => "S",
                "s" => "S",
                "stg" => "S",
                "production" => "P",
                "p" => "P",
                "prod" => "P",
                _ => RunEnvironment
            };

            // With formatting, "production" gives "|:P:|".
            return addFormatting ? $"|:{formattedValue}:|" : formattedValue;
        }
    }
}
