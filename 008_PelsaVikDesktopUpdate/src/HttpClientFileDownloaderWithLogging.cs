/*
 * A Squirrel file downloader whose HttpClient sends requests through an optional DelegatingHandler
 * from the supplied factory, placed in front of the base class's client handler.
 */
using System;
using System.Net.Http;
using Squirrel.Sources;
using Serilog;
using PelsaVik.Desktop.Common.Extensions;

namespace PelsaVik.Desktop.Update
{
    public class HttpClientFileDownloaderWithLogging : HttpClientFileDownloader
    {
        private readonly Func<DelegatingHandler> _handler;

        public HttpClientFileDownloaderWithLogging(Func<DelegatingHandler> handler = null)
        {
            _handler = handler;
        }

        protected override HttpClient CreateHttpClient(string authorization, string accept)
        {
            var clientHandler = CreateHttpClientHandler();
            HttpMessageHandler handler = clientHandler;

            if (_handler != null)
            {
                // The factory is called once per client, so each client gets a fresh handler; a
                // DelegatingHandler's InnerHandler cannot be reassigned after it has sent a
                // request.
                handler = clientHandler.DecorateWith(_handler());
            }

            // With disposeHandler set to true, disposing the client also disposes the whole
            // handler chain.
            var client = new HttpClient(handler, disposeHandler: true);

            // All of these headers are required when downloading directly from Github
            client.DefaultRequestHeaders.UserAgent.Add(UserAgent);

            if (authorization != null)
            {
                client.DefaultRequestHeaders.Add("Authorization", authorization);
            }
            if (accept != null)
            {
                client.DefaultRequestHeaders.Add("Accept", accept);
            }
            return client;
        }
    }
}
