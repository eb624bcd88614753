using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;

namespace MFGInterop.FDX
{
   
    
    /// <inheritdoc cref="IFdxApiClient" />
    public sealed class FdxApiClient : IFdxApiClient
    {
        private readonly IFluentRestClient _client;

        /// <summary>
        /// 3-Legged client constructor
        /// </summary>
        /// <param name="client">The pre-configured <see cref="IFdxApiClient" /> instance.</param>
        /// <remarks>
        /// <para>Do not instantiate an instance of this class directly, it is only provided as fallback. Use the dependency injection instead to obtain a preconfigured instance:
        /// <code>
        /// <![CDATA[
        /// class Sample {
        ///      private readonly IFdxApiClient _client;
        ///      public Sample(IFdxApiClient client) {
        ///               if (client is null) {
        ///                     throw new ArgumentNullException(nameof(client));
        ///               }
        ///               _client = client;
        ///       }
        /// }
        /// ]]>
        /// </code>
        /// </para>
        /// </remarks>
        public FdxApiClient(IFluentRestClient client)
        {
            Autodesk.Extensions.Check.IsNotNull(client, nameof(client));

            _client = client;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Disposing this client also disposes the rest client it was given, so that instance
            // must not be used afterwards.
            _client.Dispose();
        }
        
        /// <inheritdoc cref="IFdxApiClient.GetExchangeByFilters" />
        public Task<StringResponse> GetExchangeByFilters(string path, string filters, CancellationToken ctx = default)
        {
            // Only filters is validated. path is appended as a relative URL to the configured
            // host. The Accept header requests changeset JSON, which is the shape ExtractCookie in
            // Service walks.
            Autodesk.Extensions.Check.IsNotNullOrWhitespace(filters, nameof(filters));
            return _client.BuildRequest(nameof(GetExchangeByFilters))
                .GET
                .AddRelativeUrl(path)
                .QueryItem("filters", filters)
                .SendingNoBody
                .WithHeader("Accept", "application/vnd.changeset+json")
                .GetResponseAsStringAsync(ctx);
        }

        
    }
}
