using System;

namespace TELTATRO.Common.WindowsEventViewerLogging.Configuration
{
    /// <summary>
    /// Settings read by WindowsEventLogLogger. Source must be non-empty, and an empty
    /// RunEnvironment leaves the env field out of every entry.
    /// </summary>
    public interface IEventLogConfiguration
    {
        string Source { get; set; }
        string LogName { get; set; }
        /// <summary>
        /// Written unchanged as the "app" field of every entry.
        /// </summary>
        string AppNamespacePrefix { get; set; }
        string RunEnvironment { get; set; }
        
        /// <summary>
        /// Check if Run Environment was provided
        /// </summary>
        /// <returns>True if Run Environment was provided</returns>
        bool HasRunEnvironment();

        /// <summary>
        /// Get the Run Environment character value that will be used in the log entry
        /// </summary>
        /// <param name="addFormatting">Determines if we add formatting around the character so it's easier to see where it starts or ends.</param>
        /// <returns>The character representation of the environment.</returns>
        string GetRunEnvironmentLogValue(bool addFormatting = false);
    }
}
