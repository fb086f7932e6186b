/*
 * Builds the HTTP client used to call the services from an ArcFmServicesConfig. It assembles a
 * handler pipeline, wraps it in an HttpClient that sends a JSON Accept header and any configured
 * timeout, and installs the configured authenticator. The pipeline must contain exactly one
 * AuthenticatingHandler. The default pipeline adds one, but a custom handler that is not an
 * HttpClientHandler is used as given. The authenticator can be replaced later through
 * UseAuthenticator, which locates that handler again.
 */
namespace PelsaVik.Services.Common.SDK
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;

    using PelsaVik.Services.Common.SDK.Authentication;
    using PelsaVik.Services.Common.SDK.Extensions;
    using PelsaVik.Services.Common.Security;

    public class ArcFmServices
    {
        public ArcFmServicesConfig Config
        {
            get;
        }

        internal HttpClient Client
        {
            get;
        }

        internal HttpMessageHandler Pipeline
        {
            get;
        }

        public ArcFmServices(ArcFmServicesConfig config)
        {
            this.Config = config ?? throw new ArgumentNullException(nameof(config));
            var constructedHandler = ConstructPipeline(config);
            this.Pipeline = constructedHandler ?? throw new ArgumentNullException("handler");
            // Passing false for disposeHandler means disposing Client leaves Pipeline intact.
            this.Client = new HttpClient(constructedHandler, false);
            this.UseAuthenticator(this.Config.Authenticator);

            // Without a configured timeout, the HttpClient default applies.
            if (config.Timeout.HasValue)
            {
                this.Client.Timeout = config.Timeout.Value;
            }

            var headerValue = MediaTypeWithQualityHeaderValue.Parse("application/json");
            this.Client.DefaultRequestHeaders.Accept.Add(headerValue);
        }

        public void UseAuthenticator(IAuthenticator authenticator)
        {
            try
            {
                // Single throws InvalidOperationException when there are zero or several
                // AuthenticatingHandlers, and either case is rethrown below with an explanatory
                // message.
                var authenticatingHandler = this.Pipeline.AsEnumerable()
                    .OfType<AuthenticatingHandler>()
                    .Single();
                authenticatingHandler.SetAuthenticator(authenticator);
            }
            catch (InvalidOperationException e)
            {
                throw new InvalidOperationException("An AuthenticatingHandler is required in the HTTP handler stack.", e);
            }
        }

        private static HttpMessageHandler ConstructPipeline(ArcFmServicesConfig config)
        {
            // A null handler gets a new HttpClientHandler with the default handlers layered on
            // top, and a supplied HttpClientHandler is wrapped the same way. Any other handler
            // type is returned unchanged, so it gets none of the factories, retry or
            // authentication layers.
            var handler = config.Handler;
            if (handler == null)
            {
                handler = CreateDefaultPipeline(null, config);
            }
            else if (handler is HttpClientHandler httpHandler)
            {
                handler = CreateDefaultPipeline(httpHandler, config);
            }

            return handler;
        }

        private static HttpMessageHandler CreateDefaultPipeline(HttpClientHandler handler, ArcFmServicesConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (handler == null)
            {
                handler = new HttpClientHandler();
            }

            HttpMessageHandler constructedHandler = handler;
            // Factories are invoked on every pipeline build, so each ArcFmServices gets fresh
            // handler instances. Pre factories are applied before the retry and authenticating
            // handlers, and post factories after them.
            foreach (var factory in config.PreDelegatingHandlerFactories)
            {
                constructedHandler = constructedHandler.DecorateWith(factory());
            }

            constructedHandler = constructedHandler
                .DecorateWith(new RetryHandler(new Config { 
                    MaxRetryCount = config.MaxRetryCount,
                    RequestRetryDelay = config.RequestRetryDelay
                }))
                .DecorateWith(new AuthenticatingHandler());

            foreach (var factory in config.PostDelegatingHandlerFactories)
            {
                constructedHandler = constructedHandler.DecorateWith(factory());
            }

            return constructedHandler;
        }
    }
}
