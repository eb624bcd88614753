/*
 * Registers the exchange API client in a service collection. The public three-legged method
 * supplies a callback that, when the container invokes it, validates the options, attaches a
 * desktop token signer and converts everything into shared client defaults. The private helper
 * adds the REST client, the factory singleton and the OAuth2 client registration that uses those
 * defaults.
 */
using System;
using Autodesk.Extensions;
using Autodesk.Http.CircuitBreaker;
using Autodesk.Http.DevPortal;
using Autodesk.Http.OAuth.Implementation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace MFGInterop.FDX
{

    /// <summary>
    /// Service collection
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds a 3-Legged client
        /// </summary>
        /// <param name="services">The service collection</param>
        public static IServiceCollection AddFdxApiClientThreeLegged(this IServiceCollection services)
        {
            Check.IsNotNull(services, nameof(services));
            return services.AddFdxApiClientDefault(sp =>
            {
                var options = sp.GetRequiredService<IOptions<FdxApiThreeLeggedOptions>>().Value;
                // These checks run when the container invokes the callback, not during
                // AddFdxApiClientThreeLegged itself, so missing options fail at first resolution.
                Check.IsNotNull(options.RestClientOptions, nameof(options.RestClientOptions));
                Check.IsNotNull(options.DesktopTokenFunc, nameof(options.DesktopTokenFunc));
                // Assigns into the shared RestClientOptions object and replaces any signer already
                // set on its Authorization.
                options.RestClientOptions.Authorization.CustomSigner = new DesktopRequestSigner(options.DesktopTokenFunc, null);
                return GetDefaultOptions(options.RestClientOptions,  null, options.Retries,
                    options.CircuitBreaker, options.RetryAfter);
            });
        }

        private static IServiceCollection AddFdxApiClientDefault(
            this IServiceCollection services,
            Func<IServiceProvider, ClientDefaultsOptions> accessor)
        {
            Check.IsNotNull(services, nameof(services));

            // Adds the Fluent Rest Client
            services.AddRestClient();

            // Adds and registers the API client singleton factory
            services.TryAddSingleton<IFdxApiClientFactory, FdxApiClientFactory>();

            // Adds and registers the shared options accessor
            return services.AddOAuth2ClientWithDefaults<IFdxApiClient, IFdxApiClientFactory>(accessor);
        }

        private static ClientDefaultsOptions GetDefaultOptions(Autodesk.Http.RestClientOptions restClientOptions,
            PipelineOptions oauthOptions, int retries, CircuitBreakerConfig breakerConfig, bool addRetryAfterSupport)
        {
            var result = ClientDefaultsOptions.GetDefaultOptions(nameof(IFdxApiClient),
                breakerConfig, retries > 0, addRetryAfterSupport);

            // A retry count of zero or less passes false to the defaults and skips this
            // assignment. For example, 3 passes true and sets Retries to 3, while 0 leaves the
            // retry settings as the defaults made them.
            if ((retries > 0))
            {
                result.Retry.Retries = retries;
            }

            result.RestClientOptions = restClientOptions;
            result.OAuth2Options = oauthOptions;

            return result;
        }

    
    }
}
