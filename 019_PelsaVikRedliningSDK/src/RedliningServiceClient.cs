/*
 * Holds the configured HttpClient, the serialization formatter, and one operations object per
 * resource area; each operations object sends its requests through this client. The constructor
 * builds a handler pipeline in which the authentication handler runs first on outgoing requests
 * and the retry handler sits inside it. It then sets the base address, an optional timeout and a
 * JSON Accept header before creating the operations objects. UseAuthenticator works after
 * construction because the pipeline keeps this same handler instance.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;

using PelsaVik.Redlining.SDK.Operations;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Redlining.SDK
{
    public class RedliningServiceClient
    {
        private readonly AuthenticatingHandler _authHandler = new AuthenticatingHandler();
        private Config _config;
        private MediaTypeFormatter _formatter;
        private MediaTypeFormatter[] _formatters;

        public HttpClient Client { get; }

        public MediaTypeFormatter Formatter
        {
            get { return _formatter; }
            set
            {
                // Setting Formatter also replaces Formatters with a one-element array holding the
                // same value, so writing and reading always use one formatter.
                _formatter = value;
                _formatters = new[] { value };
            }
        }

        public MediaTypeFormatter[] Formatters => _formatters;

        public RedlineTypeOperations RedlineTypes { get; private set; }
        public RedlineOperations Redlines { get; private set; }
        public AssignmentOperations Assignments { get; private set; }

        public RedliningServiceClient(Config config) : this(null, config)
        {
        }

        public RedliningServiceClient(HttpMessageHandler innerHandler, Config config)
        {
            // A null config is replaced with a default Config instead of being rejected.
            if (config == null) config = new Config();

            _config = config;

            var handlers = new DelegatingHandler[] { _authHandler, new RetryHandler(config) };

            // With no inner handler, HttpClientFactory puts its default HttpClientHandler at the
            // bottom of the pipeline.
            Client = innerHandler == null ? HttpClientFactory.Create(handlers) : HttpClientFactory.Create(innerHandler, handlers);

            Client.BaseAddress = new Uri(config.BaseUrl);
            if (config.Timeout.HasValue) Client.Timeout = config.Timeout.Value;
            var mediaType = MediaTypeWithQualityHeaderValue.Parse("application/json");
            Client.DefaultRequestHeaders.Accept.Add(mediaType);

            Formatter = new JsonMediaTypeFormatter();

            InitializeOperations();
        }

        private void InitializeOperations()
        {
            RedlineTypes = new RedlineTypeOperations(this);
            Redlines = new RedlineOperations(this);
            Assignments = new AssignmentOperations(this);
        }

        public void UseAuthenticator(IAuthenticator authenticator)
        {
            _authHandler.SetAuthenticator(authenticator);
        }
    }
}
