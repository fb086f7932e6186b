/*
 * Fetches an OAuth access token by posting the subclass's form to the domain's oauth/token
 * endpoint, and reuses it until shortly before it expires. A single semaphore lets one caller at a
 * time check or refresh the token, so concurrent callers wait for one request instead of each
 * fetching their own. A failure status throws DetailedHttpRequestException and leaves the previous
 * token and expiry as they were.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    /// Gets a token from the sign-in domain's oauth/token endpoint and keeps it until it expires.
    /// </summary>
    public abstract class TokenAuthenticator : IAuthenticator
    {
        private readonly HttpClient _client;
        private readonly Uri _tokenUri;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private string _token;
        private DateTime _expiresAt;

        protected TokenAuthenticator(string auth0Domain, HttpMessageHandler handler)
        {
            // A handler passed in is not disposed with the client, so it stays with its owner.
            _client = handler == null ? new HttpClient() : new HttpClient(handler, false);
            _tokenUri = new Uri(new Uri(auth0Domain), "oauth/token");
        }

        protected abstract IDictionary<string, string> TokenRequest();

        public async Task<string> AuthenticateAsync()
        {
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_token == null || DateTime.UtcNow >= _expiresAt)
                {
                    var response = await _client.PostAsync(_tokenUri, new FormUrlEncodedContent(TokenRequest())).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new DetailedHttpRequestException(response);
                    }
                    var token = JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    // With expires_in 86400 the token is reused for 86340 seconds; a value under
                    // 60 makes it expired at once, so the next call fetches again.
                    _token = token.AccessToken;
                    // A minute early, so a token is never sent just as it runs out.
                    _expiresAt = DateTime.UtcNow.AddSeconds(token.ExpiresIn - 60);
                }
                return "Bearer " + _token;
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Blocks the calling thread until the async path completes.
        /// </summary>
        public string Authenticate() => AuthenticateAsync().GetAwaiter().GetResult();

        private class TokenResponse
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }

            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }
        }
    }
}
