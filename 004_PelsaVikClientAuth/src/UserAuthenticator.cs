/*
 * Supplies "Bearer <token>" authorization values for one service. Before each lookup it asks the
 * user info provider to refresh tokens and then re-reads the user, so a token renewed elsewhere is
 * picked up. The token is taken from the user's token cache, keyed by the service's Auth0 API
 * identifier. When no token is found, an AuthException is raised.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Client.Auth
{
    public class UserAuthenticator : IAuthenticator
    {
        private readonly IUserInfoProvider _userInfoProvider;
        private User _user;
        private readonly ServiceResource _service;

        public UserAuthenticator(IUserInfoProvider userInfoProvider, ServiceResource service)
        {
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));

            // This snapshot is replaced on every token request, so it only matters until the first
            // one.
            _user = _userInfoProvider.User;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        [Obsolete("To get automatic refresh of tokens please use the constructor that takes an IUserInfoProvider", true)]
        public UserAuthenticator(User user, ServiceResource service)
        {
            _user = user ?? throw new InvalidOperationException("User must be non-null");
            _service = service;
        }

        public async Task<string> AuthenticateAsync()
        {
            var token = await AccessToken();
            return $"Bearer {token}";
        }

        public string Authenticate()
        {
            // Runs the async path on the thread pool so its continuations don't need the caller's
            // synchronization context, which avoids a deadlock while this thread blocks on the
            // result.
            return Task.Factory.StartNew(s => AuthenticateAsync(), null, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
          
        }

        private async Task<string> AccessToken()
        {
            // With no provider, the stored user is used as is, with no refresh.
            if (_userInfoProvider != null)
            {
                await _userInfoProvider.RequestTokenRefreshAsync();

                // Get the latest user profile
                _user = _userInfoProvider.User;
            }

            if (_user != null && _user.TokenCache.TryGetValue(_service.Auth0ApiIdentifier, out var accessToken))
                return accessToken.AccessToken;

            var name = _service.Name;

            // The service name is given in the message because it is more readable than the API
            // identifier used as the cache key.
            throw new AuthException($"Could not find an authorization token for api '{name}'", null, _user);
        }
    }
}
