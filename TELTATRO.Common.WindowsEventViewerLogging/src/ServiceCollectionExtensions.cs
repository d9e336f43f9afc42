using TELTATRO.Common.Logging;

using TELTATRO.Common.WindowsEventViewerLogging.Configuration;

using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.Common.WindowsEventViewerLogging
{
    /// <summary>
    /// Each overload builds the logger immediately, so event source lookup or creation, and any
    /// failure from it, happens during registration, not on first resolve.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Add Windows Event Log logging to the service collection
        /// </summary>
        /// <param name="services">The service collection to add the logger to</param>
        /// <param name="eventLogConfiguration">Use the IEventLogConfiguration interface to configure the Windows Event Log logging</param>
        /// <returns>The service that was added.</returns>
        public static IErrorLogger AddEventLogLogging(this IServiceCollection services, IEventLogConfiguration eventLogConfiguration)
        {
            ArgumentNullException.ThrowIfNull(services);
            ArgumentNullException.ThrowIfNull(eventLogConfiguration);

            // Register the configuration
            services.AddSingleton(eventLogConfiguration);
            
            // Register the Windows Event Log logger
            var eventLogLogger = new WindowsEventLogLogger(eventLogConfiguration);
            // Only IErrorLogger is registered; IEventLogger and the concrete type are not. Because
            // the container receives a ready instance, it does not dispose it.
            services.AddSingleton<IErrorLogger>(eventLogLogger);
            
            // Returning the same instance lets startup code log before the service provider is
            // built.
            return eventLogLogger;
        }

        /// <summary>
        /// Add Windows Event Log logging to the service collection with configuration action
        /// </summary>
        /// <param name="services">The service collection to add the logger to</param>
        /// <param name="configureAction">Action to configure the Windows Event Log configuration</param>
        /// <returns>The service that was added.</returns>
        public static IErrorLogger AddEventLogLogging(this IServiceCollection services, Action<EventLogConfiguration> configureAction)
        {
            ArgumentNullException.ThrowIfNull(services);
            ArgumentNullException.ThrowIfNull(configureAction);

            var configuration = new EventLogConfiguration();
            // The action runs before any validation; an empty Source is only rejected when the
            // logger is constructed.
            configureAction(configuration);
            
            return services.AddEventLogLogging(configuration);
        }

        /// <summary>
        /// Add Windows Event Log logging to the service collection with individual parameters
        /// </summary>
        /// <param name="services">The service collection to add the logger to</param>
        /// <param name="source">Event log source name (appears in Windows Event Viewer source column)</param>
        /// <param name="appNamespacePrefix">Application namespace prefix (appears in log 'app' field)</param>
        /// <param name="runEnvironment">Environment name (production, staging, development, etc.)</param>
        /// <param name="logName">Windows Event Log name (defaults to 'Application')</param>
        /// <returns>The service that was added.</returns>
        public static IErrorLogger AddEventLogLogging(this IServiceCollection services, 
            string source, 
            string appNamespacePrefix, 
            string? runEnvironment = null,
            string? logName = null)
        {
            return services.AddEventLogLogging(config =>
            {
                config.Source = source;
                config.AppNamespacePrefix = appNamespacePrefix;
                // Null becomes empty, which leaves the env field out of entries; a null logName
                // falls back to the same "Application" default as the class.
                config.RunEnvironment = runEnvironment ?? string.Empty;
                config.LogName = logName ?? "Application";
            });
        }
    }
}
