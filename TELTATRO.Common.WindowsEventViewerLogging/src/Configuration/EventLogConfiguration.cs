using System;

namespace TELTATRO.Common.WindowsEventViewerLogging.Configuration
{
    /// <summary>
    /// Defaults leave Source empty, which the logger constructor rejects, and send entries to the
    /// Application log.
    /// </summary>
    public class EventLogConfiguration : IEventLogConfiguration
    {
        /// <summary>
        /// Check if Run Environment was provided
        /// </summary>
        /// <returns>True if Run Environment was provided</returns>
        public bool HasRunEnvironment()
        {
            return !string.IsNullOrEmpty(this.RunEnvironment);
        }

        /// <summary>
        /// Get the Run Environment character value that will be used in the log entry
        /// </summary>
        /// <param name="addFormatting">Determines if we add formatting around the character so it's easier to see where it starts or ends.</param>
        /// <returns>The character representation of the environment.</returns>
        public string GetRunEnvironmentLogValue(bool addFormatting = false)
        {
            if(!this.HasRunEnvironment())
            {
                // Returned even when addFormatting is true, so no empty "|::|" marker is produced.
                return "";
            }

            // Case-insensitive aliases collapse to one letter, e.g. "Production" or "PROD" becomes
            // "P"; anything else, such as "qa", is kept with its original casing.
            var runEnv = this.RunEnvironment.ToLower() switch
            {
                "development" or "d" or "dev" => "D",
                "staging" or "s" or "stg" => "S",
                "production" or "p" or "prod" => "P",
                _ => this.RunEnvironment  // Default case with fallback
            };

            if (!addFormatting)
            {
                return runEnv;
            }

            return "|:" + runEnv + ":|";
        }

        public string Source { get; set; } = string.Empty;

        public string LogName { get; set; } = "Application";

        public string AppNamespacePrefix { get; set; } = string.Empty;

        public string RunEnvironment { get; set; } = string.Empty;
    }
}
