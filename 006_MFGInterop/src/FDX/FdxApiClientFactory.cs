/*
 * Factory that the OAuth2 client base class uses to produce exchange API clients. It builds a
 * fluent REST client from the supplied pipeline builder and options, then wraps it in a new
 * FdxApiClient.
 */
using System;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Http.Fluent;
using Autodesk.Http.Pipeline;

namespace MFGInterop.FDX
{
    /// <summary>
    /// 3-Legged client factory implementation
    /// </summary>
    public sealed class FdxApiClientFactory : OAuth2ClientFactoryBase<IFdxApiClient>, IFdxApiClientFactory
    {
      
        private readonly IFluentRestClientFactory _fluentRestClientFactory;
        /// <inheritdoc cref="OAuth2ClientFactoryBase{IClient}" />
        public FdxApiClientFactory(IServiceProvider services, IFluentRestClientFactory fluentRestClientFactory)
            : base(services, false)
        {
            // A null factory fails here, at construction, rather than at the first CreateBare
            // call.
            Check.IsNotNull(fluentRestClientFactory, nameof(fluentRestClientFactory));
            _fluentRestClientFactory = fluentRestClientFactory;
        }
        
        /// <inheritdoc/>
        public override IFdxApiClient CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder)
        {
            return new FdxApiClient(_fluentRestClientFactory.Create(builder, options));
        }
    }
}
