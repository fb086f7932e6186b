// Stand-in for Auth0.AuthenticationApi.IAuthenticationConnection and HttpClientAuthenticationConnection
// (package not served): sends the sign-in service's GET requests and reads their JSON answers.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Auth0.AuthenticationApi
{
    public interface IAuthenticationConnection
    {
        Task<T> GetAsync<T>(Uri uri, IDictionary<string, string> headers, CancellationToken cancellationToken = default);
    }

    public class HttpClientAuthenticationConnection : IAuthenticationConnection
    {
        private readonly HttpClient _httpClient;

        public HttpClientAuthenticationConnection(HttpMessageHandler handler)
        {
            _httpClient = new HttpClient(handler, false);
        }

        public async Task<T> GetAsync<T>(Uri uri, IDictionary<string, string> headers, CancellationToken cancellationToken = default)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                foreach (var header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        // A failed call throws HttpRequestException with the status, reason and
                        // body, where Auth0's connection throws its own ErrorApiException.
                        throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {content}");
                    }
                    return JsonConvert.DeserializeObject<T>(content);
                }
            }
        }
    }
}
