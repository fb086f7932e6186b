using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.SDK
{
    /// <summary>
    /// Sends a request again, up to MaxRetryCount times, after a transport failure or a transient
    /// status (408, 429, 5xx), waiting RequestRetryDelay between tries.
    /// </summary>
    public class RetryHandler : DelegatingHandler
    {
        private readonly Config _config;

        public RetryHandler(Config config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            for (var attempt = 0; ; attempt++)
            {
                HttpResponseMessage response;
                try
                {
                    response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                catch (HttpRequestException) when (attempt < _config.MaxRetryCount)
                {
                    await Task.Delay(_config.RequestRetryDelay, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                if (attempt >= _config.MaxRetryCount || !IsTransient(response.StatusCode))
                {
                    return response;
                }

                response.Dispose();
                await Task.Delay(_config.RequestRetryDelay, cancellationToken).ConfigureAwait(false);
            }
        }

        private static bool IsTransient(HttpStatusCode statusCode)
        {
            var code = (int)statusCode;
            return code == 408 || code == 429 || code >= 500;
        }
    }
}
