// Stand-in for the vendor's REST client library (Autodesk.Http): the options, pipeline, fluent
// requests, OAuth2 client defaults and circuit breaker that the cloud clients and the
// exchange-service client are built from. A client registered with AddOAuth2ClientWithDefaults
// sends its fluent requests over HTTP (FluentRestClient.cs); retries and the circuit breaker are
// kept as options only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.CircuitBreaker;
using Autodesk.Http.Fluent;
using Autodesk.Http.OAuth.Implementation;
using Autodesk.Http.Pipeline;
using Microsoft.Extensions.DependencyInjection;

namespace Autodesk.Http
{
    public class UriFragment
    {
        public string Scheme { get; set; }
        public string Host { get; set; }
        public string Path { get; set; }
    }

    public class AuthorizationOptions
    {
        public IRequestSigner CustomSigner { get; set; }
    }

    public class RestClientOptions
    {
        public UriFragment Host { get; set; }
        public List<Action<IRestClientPipeline, IServiceProvider>> PipelineModifiers { get; } = new List<Action<IRestClientPipeline, IServiceProvider>>();
        public AuthorizationOptions Authorization { get; } = new AuthorizationOptions();
    }

    public class HttpResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
    }

    public class HttpResponseException : Exception
    {
        public HttpResponseException(HttpResponse response) : base(response.ReasonPhrase) => Response = response;

        public HttpResponse Response { get; }
    }
}

namespace Autodesk.Http.Pipeline
{
    public class RestRequest
    {
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
    }

    public class RequestContext
    {
        public RestRequest Request { get; set; }
    }

    public class HandlerContext
    {
        public RequestContext RequestContext { get; set; }
    }

    public class CallbackHandler
    {
        public Action<HandlerContext> BeforeInvoke { get; set; }
    }

    public interface IRestClientPipeline
    {
        void AddHandlerFirst(CallbackHandler handler);
    }

    public interface IRestClientPipelineBuilder
    {
    }
}

namespace Autodesk.Http.Fluent
{
    public class StringResponse
    {
        public string Body { get; set; }
    }

    public interface IFluentRequest
    {
        IFluentRequest GET { get; }
        IFluentRequest SendingNoBody { get; }
        IFluentRequest AddRelativeUrl(string path);
        IFluentRequest QueryItem(string name, string value);
        IFluentRequest WithHeader(string name, string value);
        Task<StringResponse> GetResponseAsStringAsync(CancellationToken ct);
    }

    public interface IFluentRestClient : IDisposable
    {
        IFluentRequest BuildRequest(string name);
    }

    public interface IFluentRestClientFactory
    {
        IFluentRestClient Create(IRestClientPipelineBuilder builder, RestClientOptions options);
    }
}

namespace Autodesk.Http.OAuth.Implementation
{
    public interface IRequestSigner
    {
    }

    public class PipelineOptions
    {
    }

    public class DesktopRequestSigner : IRequestSigner
    {
        /// <summary>
        /// The pipeline options are ignored here; the signer only holds the token provider that
        /// FluentRestClient calls for each request.
        /// </summary>
        public DesktopRequestSigner(Func<string> tokenProvider, PipelineOptions options) => TokenProvider = tokenProvider;

        public Func<string> TokenProvider { get; }
    }
}

namespace Autodesk.Http.CircuitBreaker
{
    public class CircuitBreakerConfig
    {
        public TimeSpan DurationOfBreak { get; set; }
        public double FailureThreshold { get; set; }
        public int MinimumThroughput { get; set; }
        public string Name { get; set; }
        public TimeSpan SamplingWindow { get; set; }
    }
}

namespace Autodesk.Http.DevPortal
{
    public class RetryOptions
    {
        public int Retries { get; set; }
    }

    public class ClientDefaultsOptions
    {
        public RetryOptions Retry { get; } = new RetryOptions();
        public RestClientOptions RestClientOptions { get; set; }
        public PipelineOptions OAuth2Options { get; set; }

        /// <summary>
        /// In this stub all four arguments are ignored and RestClientOptions is left null, where
        /// the library builds its defaults from them. The caller's accessor must therefore set
        /// RestClientOptions itself before AddOAuth2ClientWithDefaults creates a client, and no
        /// retry or circuit-breaker policy comes from these settings.
        /// </summary>
        public static ClientDefaultsOptions GetDefaultOptions(string name, CircuitBreakerConfig breaker, bool retry, bool retryAfter) =>
            new ClientDefaultsOptions();
    }

    public interface IOAuth2ClientFactory<T>
    {
        T CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder);
    }

    public abstract class OAuth2ClientFactoryBase<T> : IOAuth2ClientFactory<T>
    {
        protected OAuth2ClientFactoryBase(IServiceProvider services, bool ownsClients) => Services = services;

        protected IServiceProvider Services { get; }

        public abstract T CreateBare(RestClientOptions options, IRestClientPipelineBuilder builder);
    }

    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddRestClient(this IServiceCollection services) =>
            services.AddSingleton<IFluentRestClientFactory, FluentRestClientFactory>();

        /// <summary>Each client asked for is made by the factory with the options the accessor gives.</summary>
        public static IServiceCollection AddOAuth2ClientWithDefaults<TClient, TFactory>(this IServiceCollection services,
            Func<IServiceProvider, ClientDefaultsOptions> accessor) where TFactory : IOAuth2ClientFactory<TClient> =>
            services.AddTransient(typeof(TClient), sp => sp.GetRequiredService<TFactory>().CreateBare(accessor(sp).RestClientOptions, new RestClientPipelineBuilder()));
    }
}
