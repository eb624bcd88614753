// Stand-in for the vendor's REST client library (Autodesk.Http): the fluent client that sends a
// request over HTTP to the host of its options, signed with the desktop token, and answers the
// body of a successful response; any other status is thrown as an HttpResponseException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.OAuth.Implementation;
using Autodesk.Http.Pipeline;

namespace Autodesk.Http.Pipeline
{
    public class RestClientPipelineBuilder : IRestClientPipelineBuilder
    {
    }
}

namespace Autodesk.Http.Fluent
{
    public class FluentRestClientFactory : IFluentRestClientFactory
    {
        /// <summary>
        /// The pipeline builder is ignored here, so PipelineModifiers never run on these requests,
        /// unlike a client built on the library's pipeline.
        /// </summary>
        public IFluentRestClient Create(IRestClientPipelineBuilder builder, RestClientOptions options) => new FluentRestClient(options);
    }

    public sealed class FluentRestClient : IFluentRestClient
    {
        private readonly HttpClient _http = new HttpClient();

        public FluentRestClient(RestClientOptions options) => Options = options;

        public RestClientOptions Options { get; }

        public IFluentRequest BuildRequest(string name) => new FluentRequest(this);

        internal async Task<StringResponse> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Only a DesktopRequestSigner signs in this stub; any other signer, or an empty token,
            // sends the request without an Authorization header.
            var token = (Options.Authorization.CustomSigner as DesktopRequestSigner)?.TokenProvider();
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using (var response = await _http.SendAsync(request, ct).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new HttpResponseException(new HttpResponse { StatusCode = response.StatusCode, ReasonPhrase = response.ReasonPhrase });
                return new StringResponse { Body = body };
            }
        }

        public void Dispose() => _http.Dispose();
    }

    /// <summary>A request built step by step; the address is the host's, its path, then the relative url and the query.</summary>
    internal sealed class FluentRequest : IFluentRequest
    {
        private readonly FluentRestClient _client;
        private readonly List<string> _query = new List<string>();
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private HttpMethod _method = HttpMethod.Get;
        private string _path = "";

        public FluentRequest(FluentRestClient client) => _client = client;

        public IFluentRequest GET
        {
            get
            {
                _method = HttpMethod.Get;
                return this;
            }
        }

        public IFluentRequest SendingNoBody => this;

        public IFluentRequest AddRelativeUrl(string path)
        {
            _path = _path.TrimEnd('/') + "/" + path.TrimStart('/');
            return this;
        }

        public IFluentRequest QueryItem(string name, string value)
        {
            _query.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value));
            return this;
        }

        public IFluentRequest WithHeader(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public Task<StringResponse> GetResponseAsStringAsync(CancellationToken ct)
        {
            var host = _client.Options.Host;
            var path = (host.Path ?? "").TrimEnd('/') + _path;
            var request = new HttpRequestMessage(_method, $"{host.Scheme}://{host.Host}{path}" + (_query.Any() ? "?" + string.Join("&", _query) : ""));
            foreach (var header in _headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return _client.SendAsync(request, ct);
        }
    }
}
