/*
 * Registers a Loki-backed logger with a dependency injection container. The string overload wraps
 * its values in a configure action, that overload fills a new LokiConfiguration, and the
 * configuration overload registers it along with a logger built from it.
 */
using System;
using TELTATRO.Common.GrafanaLoki.Configuration;
using TELTATRO.Common.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.Common.GrafanaLoki
{
    public static class ServiceCollectionExtensions
    {
        public static IErrorLogger AddLokiLogging(this IServiceCollection services, ILokiConfiguration lokiConfiguration)
        {
            ArgumentNullException.ThrowIfNull(services);
            ArgumentNullException.ThrowIfNull(lokiConfiguration);

            services.AddSingleton<ILokiConfiguration>(lokiConfiguration);
            // Built eagerly rather than by the container, so the same instance is registered as
            // the IErrorLogger singleton and returned for immediate use.
            var loggerInstance = new LokiLogger(lokiConfiguration);
            services.AddSingleton<IErrorLogger>(loggerInstance);
            return loggerInstance;
        }

        public static IErrorLogger AddLokiLogging(this IServiceCollection services, Action<LokiConfiguration> configureAction)
        {
            ArgumentNullException.ThrowIfNull(services);
            ArgumentNullException.ThrowIfNull(configureAction);

            var config = new LokiConfiguration();
            configureAction(config);
            return services.AddLokiLogging(config);
        }

        public static IErrorLogger AddLokiLogging(this IServiceCollection services, string lokiURL, string appNamespacePrefix, 
            string? runEnvironment = null)
        {
            return AddLokiLogging(services, config =>
            {
                config.LokiURL = lokiURL;
                config.AppNamespacePrefix = appNamespacePrefix;
                // A null environment becomes an empty string, so the configuration never carries
                // null here.
                config.RunEnvironment = runEnvironment ?? string.Empty;
            });
        }
    }
}
