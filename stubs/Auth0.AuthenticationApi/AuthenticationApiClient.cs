// Stand-in for Auth0.AuthenticationApi.IAuthenticationApiClient and AuthenticationApiClient
// (package not served): the user-info call, GET {domain}userinfo with the user's bearer token.
// A domain given without a scheme is reached over https.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Auth0.AuthenticationApi.Models;

namespace Auth0.AuthenticationApi
{
    public interface IAuthenticationApiClient
    {
        Task<UserInfo> GetUserInfoAsync(string accessToken, CancellationToken cancellationToken = default);
    }

    public class AuthenticationApiClient : IAuthenticationApiClient
    {
        private readonly Uri _baseUri;
        private readonly IAuthenticationConnection _connection;

        public AuthenticationApiClient(string domain, IAuthenticationConnection connection)
        {
            _baseUri = new Uri((domain.Contains("://") ? domain : "https://" + domain).TrimEnd('/') + "/");
            _connection = connection;
        }

        public Task<UserInfo> GetUserInfoAsync(string accessToken, CancellationToken cancellationToken = default) =>
            _connection.GetAsync<UserInfo>(new Uri(_baseUri, "userinfo"),
                new Dictionary<string, string> { ["Authorization"] = "Bearer " + accessToken }, cancellationToken);
    }
}
