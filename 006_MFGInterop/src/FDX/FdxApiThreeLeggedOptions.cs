using System;
using Autodesk.Http;
using Autodesk.Http.CircuitBreaker;

namespace MFGInterop.FDX
{
  
    

    /// <summary>
    /// 3-Legged options
    /// </summary>
    public sealed class FdxApiThreeLeggedOptions
    {
        /// <summary>
        /// If greater or equal to zero, defines number of retries for the automatic re-trial handler. Defaults to <c>3</c>.
        /// Use values less than zero to disable handler. Use values equal to zero to enabled handler, but make no retries.
        /// </summary>
        /// <remarks>
        /// Note that conditional automatic retrial handler is not enabled by default and it needs to be defined explicitly.
        /// Use one of the following methods/conditions: <see cref="RetryIfHelpers.WhenServerError" />,
        /// <see cref="RetryIfHelpers.WhenRequestTimedOut" />, <see cref="RetryIfHelpers.WhenTooManyRequests" />,
        /// <see cref="RetryIfHelpers.RetryWhen(Autodesk.Http.IRestResponse,System.Func{Autodesk.Http.IRestResponse,bool}[])" />, and
        /// <see cref="RetryIfHelpers.RetryWhen(Autodesk.Http.Pipeline.Result)" />.
        /// </remarks>
        public int Retries { get; set; } = 3;

        /// <summary>
        /// If set to <c>true</c>, prevents sending requests until <tt>Retry-After</tt> HTTP header value is lapsed. Defaults to <c>true</c>.
        /// Only <tt>Retry-After</tt> HTTP header is taken into account and not <tt>RetryAfterMilliseconds</tt> in <tt>ErrorResponseBody</tt>.
        /// </summary>
        public bool RetryAfter { get; set; } = true;

        /// <summary>
        /// The default <see cref="CircuitBreakerConfig" /> configuration is set with the following values
        /// <code>
        /// <![CDATA[
        /// CircuitBreaker = new CircuitBreakerConfig()
        /// {
        ///            DurationOfBreak = TimeSpan.FromSeconds(15),
        ///            FailureThreshold = 0.6,
        ///            MinimumThroughput = 16,
        ///            Name = "DefaultFdxApiCircuitBreaker",
        ///            SamplingWindow = TimeSpan.FromSeconds(13)
        ///        }
        /// ]]>
        /// </code>
        /// </summary>
        public FdxApiThreeLeggedOptions()
        {
            // With these values the breaker judges a 13 s window once at least 16 requests were
            // seen. At a failure share of 0.6 or more, for example 10 of 16 (0.6 × 16 = 9.6), it
            // blocks requests for 15 s.
            CircuitBreaker = new CircuitBreakerConfig()
            {
                DurationOfBreak = TimeSpan.FromSeconds(15),
                FailureThreshold = 0.6,
                MinimumThroughput = 16,
                Name = "DefaultFdxApiCircuitBreaker",
                SamplingWindow = TimeSpan.FromSeconds(13)
            };

        }
        
        /// <summary>
        ///  The function to retrieve a desktop token
        /// </summary>
        public Func<string> DesktopTokenFunc { get; set; }

        /// <summary>
        ///  Rest Client options
        /// </summary>
        public RestClientOptions RestClientOptions { get; set; }

        /// <summary>
        /// Circuit breaker configuration. If set to <c>null</c>, the circuit breaker is effectively disabled.
        /// </summary>
        /// <remarks>
        /// Note that the circuit breaker is tricky and complex by it's nature, so it's only recommended for advanced and careful
        /// users. Note that the circuit breaker is caching sockets and may cause socket exhaustion for
        /// <see cref="RestClientOptions.HttpMessageHandler" /> being overridden ad-hoc. See <see cref="CircuitBreakerConfig" />.
        /// </remarks>
        public CircuitBreakerConfig CircuitBreaker { get; set; }
    }
}
