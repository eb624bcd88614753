/*
 * Builds a client for the exchange REST API for a given scheme and host. It configures a fresh
 * dependency injection container, registers the three-legged client and resolves IFdxApiClient
 * from it. The token is supplied as a delegate that reads the add-in's login data when invoked; it
 * is not captured as a value here.
 */
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;
using Autodesk.Http.OAuth.Implementation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace MFGInterop.FDX
{
    /// <summary>
    /// Creates configured exchange API clients
    /// </summary>
    public class FdxApi
    {
        /// <summary>
        /// Builds a 3-legged client for the given scheme and host
        /// </summary>
        public static IFdxApiClient ClientFor(string scheme, string host)
        {
            ServiceCollection services = new ServiceCollection();

            services.Configure<FdxApiThreeLeggedOptions>(opt =>
            {
                opt.RestClientOptions = new RestClientOptions
                {
                    Host = new UriFragment
                    {
                        Scheme = scheme,
                        Host = host
                    },
                };
                
                opt.DesktopTokenFunc = () => MFGInteropAddInServer.Instance.LoginData.OAuth2Token;

            });
            services.AddFdxApiClientThreeLegged();

            // A new service collection and provider are built on each call, so no client or
            // options are shared between calls.
            return  services.BuildServiceProvider().GetRequiredService<IFdxApiClient>();
        }
    }
}
