/*
 * Base for HTTP service clients that send through one HttpClient built on a handler chain. The
 * first constructor builds that chain when given no handler or a plain HttpClientHandler, adding
 * registered pre handlers, retry, authentication and registered post handlers. It also sets the
 * base address, timeout and JSON Accept header. The second constructor reuses another client's
 * chain and HttpClient. Every send goes through SendAsync, which tags the request with the tenant
 * ID when one is set.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Common.SDK
{
    public abstract class ServiceClientBase
    {

        /// <summary>
        /// These bags are static, so registered factories affect every client built later with a
        /// default chain, but not clients already built. ConcurrentBag does not promise enumeration
        /// order, so several pre or post handlers may stack in any order.
        /// </summary>
        private static readonly ConcurrentBag<Func<DelegatingHandler>> PreDelegatingHandlerFactories = new ConcurrentBag<Func<DelegatingHandler>>();
        private static readonly ConcurrentBag<Func<DelegatingHandler>> PostDelegatingHandlerFactories = new ConcurrentBag<Func<DelegatingHandler>>();



        [Obsolete("This property should only be used in rare cases.  This gives direct access to the HttpClient and bypasses the automated addition of the tenantId property on the HttpRequestMessage")]

        public HttpClient Client { get { return _client; } }

        /// <summary>
        /// Outermost handler of the chain; UseAuthenticator searches it and the second constructor
        /// shares it.
        /// </summary>
        internal HttpMessageHandler Pipeline { get; }

        private readonly HttpClient _client;

        protected ServiceClientBase(HttpMessageHandler handler, Config config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            // Any other handler, such as a ready-made DelegatingHandler chain, is used unchanged
            // and gets no retry or authenticating handler, so UseAuthenticator then needs one
            // already in it.
            if (handler == null)
                handler = CreateDefaultPipeline(null, config);
            else if (handler is HttpClientHandler clientHandler)
            {
                handler = CreateDefaultPipeline(clientHandler, config);
            }
            Pipeline = handler ?? throw new ArgumentNullException(nameof(handler));

            _client = new HttpClient(handler)
                          {
                              BaseAddress = EnsurePathIncludesTrailingWhack(new Uri(config.BaseUrl))
                          };

            var timeout = config.Timeout;

            // Without a configured timeout, the HttpClient default stays.
            if (timeout.HasValue)
            {
                _client.Timeout = timeout.Value;
            }

            var acceptHeader =
                MediaTypeWithQualityHeaderValue.Parse("application/json");
            _client.DefaultRequestHeaders.Accept.Add(acceptHeader);


        }

        public ServiceResource ServiceResource { get; }

        public Security.ITenantInfo TenantInfo { get; }

        /// <summary>
        /// Takes the Pipeline and HttpClient of an existing client, so both send through the same
        /// handlers and an authenticator set on either applies to both; serviceResource and
        /// tenantInfo are not checked for null.
        /// </summary>
        protected ServiceClientBase(
        ArcFmServices client,
        ServiceResource serviceResource,
        Security.ITenantInfo tenantInfo)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            ServiceResource = serviceResource;
            TenantInfo = tenantInfo;
            Pipeline = client.Pipeline;
            _client = client.Client;
        }



        #region AuthenticatingHandler

        /// <summary>
        /// Single throws InvalidOperationException when the chain has no AuthenticatingHandler or
        /// more than one; that is rethrown with a clearer message, keeping the original as the
        /// inner exception.
        /// </summary>
        public void UseAuthenticator(Security.IAuthenticator authenticator)
        {
            try
            {
                Pipeline.AsEnumerable()
                        .OfType<AuthenticatingHandler>()
                        .Single()
                        .SetAuthenticator(authenticator);
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException($"An {nameof(AuthenticatingHandler)} is required in the HTTP handler stack.", ex);
            }
        }

        [Obsolete("UserAuthenticator is the preferred method, Using this you will have to handle tokens expiring.")]
        public void UseJWT(string jwt)
        {
            UseAuthenticator((Security.IAuthenticator)new JWTAuthenticator(jwt));
        }

        public void UseClientCredentials(string clientId, string clientSecret, string audience, string auth0Domain)
        {
            UseAuthenticator((Security.IAuthenticator)new ClientCredentialsAuthenticator(clientId, clientSecret, audience, auth0Domain));
        }


        #endregion AuthenticatingHandler

        #region Default Pipeline

        /// <summary>
        /// Each factory is called once per default chain, and DecorateWith overwrites the returned
        /// handler's InnerHandler, so it must return a new instance on every call.
        /// </summary>
        public static void AddDefaultPreHandler(Func<DelegatingHandler> handlerFactory)
        {
            PreDelegatingHandlerFactories.Add(handlerFactory);
        }

        public static void AddDefaultPostHandler(Func<DelegatingHandler> handlerFactory)
        {
            PostDelegatingHandlerFactories.Add(handlerFactory);
        }

        /// <summary>
        /// Wraps from the inside out: transport, pre handlers, RetryHandler, AuthenticatingHandler,
        /// post handlers. A request therefore passes the post handlers first and the pre handlers
        /// last, just before the HttpClientHandler.
        /// </summary>
        private static HttpMessageHandler CreateDefaultPipeline(
            HttpClientHandler handler,
            Config config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            if (handler == null)
                handler = new HttpClientHandler();

            HttpMessageHandler pipeline = handler;

            foreach (var preHandlerFactory in PreDelegatingHandlerFactories)
            {
                pipeline = pipeline.DecorateWith(preHandlerFactory());
            }

            pipeline = pipeline.DecorateWith(new RetryHandler(config)).DecorateWith(new AuthenticatingHandler());

            foreach (var postHandlerFactory in PostDelegatingHandlerFactories)
            {
                pipeline = pipeline.DecorateWith(postHandlerFactory());
            }
            return pipeline;
        }

        #endregion Default Pipeline

        #region Misc

        private static Uri EnsurePathIncludesTrailingWhack(Uri uri)
        {
            if (uri == null)
                return null;

            var absolutePath = uri.AbsolutePath;
            if (!string.IsNullOrEmpty(absolutePath) && !absolutePath.EndsWith("/"))
                absolutePath += "/";

            return new Uri(uri.Scheme + "://" + uri.Authority + absolutePath);
        }

        #endregion Misc

        #region Send (Did not originate in the code-gen)


        public Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            // new Uri(string) accepts only absolute URIs and throws UriFormatException on a
            // relative one; the Uri overload may take a relative URI, resolved against
            // BaseAddress.
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, new Uri(requestUri)));
        }

        public Task<HttpResponseMessage> GetAsync(Uri requestUri)
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, requestUri));
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            // ResponseContentRead buffers the whole body before the task completes; pass
            // ResponseHeadersRead to stream large content.
            return SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None);
        }

        public Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            HttpCompletionOption httpCompletionOption)
        {
            return SendAsync(request, httpCompletionOption, CancellationToken.None);
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
        }

        public Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            HttpCompletionOption httpCompletionOption,
            CancellationToken cancellationToken)
        {

            // The tenant is attached as a request property so that handlers further down the chain
            // can read it.
            if (TenantInfo != null)
            {
                request.Properties["http://schemas.miner.com/claims/TenantID"] = TenantInfo.TenantId;
            }
            return _client.SendAsync(request, httpCompletionOption, cancellationToken);
        }

        #endregion  Send

    }
}
