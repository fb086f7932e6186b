/*
 * Manages a client's login session against a tenant's identity provider: it resolves the tenant
 * and app, builds the login, user-info and token clients, and tracks the current user. A user is
 * signed in through a provider or rebuilt from stored refresh tokens, and is then checked for
 * tenant membership, scopes and minimum requirements. Setting a non-null User raises LoggedIn and
 * starts a background loop that refreshes access tokens shortly before they expire. A shared
 * semaphore keeps refreshes from overlapping, and the integer flag _refreshTimerRunning
 * coordinates the loop with logout and manual refresh requests. When offline access is allowed,
 * network failures fall back to stored tenant, user and scope data and mark the manager offline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Auth0.AuthenticationApi;
using Auth0.AuthenticationApi.Models;
using Duende.IdentityModel.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Extensions;
using PelsaVik.Client.Auth.Properties;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Authentication;
using Config = PelsaVik.Services.Common.SDK.Config;
using DelegatingHandler = System.Net.Http.DelegatingHandler;

namespace PelsaVik.Client.Auth
{
    public sealed class AuthManager : IAuthManager, INotifyPropertyChanged, IAuthLogin, IUserInfoProvider
    {
        private readonly string _appName;
        /// <summary>
        /// How far past expiry a stored access token may be and still restore a session offline on
        /// first login; defaults to one day.
        /// </summary>
        private readonly TimeSpan _tokenGracePeriod;
        private readonly IAuthenticationSettingsStorage _settingsStorage;
        private readonly IUserEnvironmentInitializer _environmentInitializer;
        /// <summary>
        /// HTTP pipeline shared by the token, user-info and connection-list clients: a plain
        /// handler wrapped by a retry handler, optionally wrapped again by a diagnostic handler.
        /// </summary>
        private readonly HttpMessageHandler _auth0delegatingHandler;
        /// <summary>
        /// When true, network failures fall back to stored data and set IsOnline to false; when
        /// false, the same failures are rethrown.
        /// </summary>
        private readonly bool _allowOfflineAccess;
        private readonly IAuth0ClientFactory _clientFactory;
        private readonly IMinimumRequirementsEvaluator _minimumRequirementEvaluator;
        /// <summary>
        /// Lets only one token refresh run at a time, whether it comes from the timer or from
        /// RequestTokenRefreshAsync.
        /// </summary>
        private readonly SemaphoreSlim _refreshMutex = new SemaphoreSlim(1);
        private User _user;
        private bool _isOnline = true;
        private bool _isLoggingOut;
        private CancellationTokenSource _refreshCancelToken;
        private TenancyServiceClient _tenancyClient;
        private AccessServicesClient _accessClient;
        /// <summary>
        /// Refresh loop state: 1 while the loop runs, 0 once it has stopped after cancellation or a
        /// revoked token, and -1 while logout is under way. It is changed only through Interlocked
        /// calls.
        /// </summary>
        private int _refreshTimerRunning;

        public event EventHandler<UserEventArgs> TokenRefreshed;

        public event EventHandler<UserEventArgs> LoggedIn;

        public event EventHandler LoggingOut;

        public event EventHandler LoggedOut;

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Connection strategy names accepted by GetConnectionsAsync; a connection whose strategy
        /// is not in this list is never offered.
        /// </summary>
        public const string AD = "ad";
        public const string WAAD = "waad";
        public const string Adfs = "adfs";
        public const string Samlp = "samlp";
        public const string Apple = "apple";
        public const string WindowsLive = "windowslive";
        public const string Oauth2 = "oauth2";
        public IAuthenticationApiClient AuthenticationApiClient { get; private set; }
        public TokenClient RefreshClient { get; private set; }
        public IAuth0Client LoginClient { get; private set; }
        public TenantInfoResource TenantInfo { get; private set; }
        public Auth0AppInfoResource App { get; private set; }
        public ISet<string> ServicesToLoginTo { get; }
        public Guid SessionId { get; }
        public bool IsOnline
        {
            get => _isOnline;
            // Raises ConnectionStatusChanged only on a real change, so repeated failures while
            // already offline raise no further events.
            private set
            {
                if (_isOnline == value) return;
                _isOnline = value;
                ConnectionStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(_isOnline));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoggingOut
        {
            get => _isLoggingOut;
            // Raises PropertyChanged for both IsLoggingOut and its negation, so bindings to either
            // property update together.
            private set {
                if (value == _isLoggingOut) return;
                _isLoggingOut = value;
                OnPropertyChanged(nameof(IsLoggingOut));
                OnPropertyChanged(nameof(IsNotLoggingOut));
            }
        }

        public bool IsNotLoggingOut => !IsLoggingOut;

        public User User
        {
            get => _user;
            // Compares by reference, so assigning the same instance again raises no events and
            // does not start a second refresh loop.
            private set
            {
                if (!ReferenceEquals(value, _user))
                {
                    _user = value;
                    if (_user != null)
                    {
                        // If a LoggedIn handler throws, the user is reset to null and the
                        // exception rethrown, so no refresh loop starts for a login the handlers
                        // rejected. The reset goes straight to the field and raises no LoggedOut.
                        try
                        {
                            OnLoggedIn(new UserEventArgs(this));
                        }
                        catch
                        {
                            _user = null;
                            throw;
                        }

                        // The returned task is not awaited: the loop keeps running in the
                        // background after the setter returns.
                        StartRefreshTimer();
                    }
                    else
                        OnLoggedOut();
                }
            }
        }

        public AuthManager(string appName, IEnumerable<string> servicesToLoginTo, IAuthenticationSettingsStorage settingsStorage, IMinimumRequirementsEvaluator minimumRequirementEvaluator, IAuth0ClientFactory clientFactory)
            : this(appName, servicesToLoginTo, settingsStorage, minimumRequirementEvaluator, clientFactory, null)
        {
        }

        public AuthManager(string appName, IEnumerable<string> otherServicesToLoginTo, IAuthenticationSettingsStorage settingsStorage, IMinimumRequirementsEvaluator minimumRequirementEvaluator, IAuth0ClientFactory clientFactory, IUserEnvironmentInitializer environmentInitializer, Guid? sessionId = null, TimeSpan? tokenGracePeriod = null, bool allowOfflineAccess = true)
            : this(appName, otherServicesToLoginTo, settingsStorage, minimumRequirementEvaluator, clientFactory, environmentInitializer, null, sessionId, tokenGracePeriod, allowOfflineAccess)
        {
        }

        public AuthManager(string appName, IEnumerable<string> otherServicesToLoginTo, IAuthenticationSettingsStorage settingsStorage, IMinimumRequirementsEvaluator minimumRequirementEvaluator, IAuth0ClientFactory clientFactory, IUserEnvironmentInitializer environmentInitializer, DelegatingHandler diagnosticLoggingHandler, Guid? sessionId = null, TimeSpan? tokenGracePeriod = null, bool allowOfflineAccess = true)
        {
            // With no session id supplied, each instance gets a new random one.
            SessionId = sessionId ?? Guid.NewGuid();
            _appName = appName;
            _settingsStorage = settingsStorage;
            _clientFactory = clientFactory;
            _minimumRequirementEvaluator = minimumRequirementEvaluator;
            _environmentInitializer = environmentInitializer;
            // Built once per instance and reused by every client this class creates, so retries
            // and diagnostics apply to all Auth0 traffic.
            _auth0delegatingHandler = new HttpClientHandler().DecorateWith(new RetryHandler(new Config()));
            if (diagnosticLoggingHandler != null)
            {
                _auth0delegatingHandler = _auth0delegatingHandler.DecorateWith(diagnosticLoggingHandler);
            }
            _allowOfflineAccess = allowOfflineAccess;
            _tokenGracePeriod = tokenGracePeriod ?? TimeSpan.FromDays(1);

            // Copied into a set, so duplicate service names collapse to one.
            ServicesToLoginTo = new HashSet<string>(otherServicesToLoginTo);
        }

        public async Task Initialize(string organizationName)
        {
            // If a user is already signed in, GetTenantInfo returns that user's tenant and the
            // organization name is ignored.
            TenantInfo = await GetTenantInfo(organizationName).ConfigureAwait(false);

            App = TenantInfo?.Auth0Apps?.FirstOrDefault(a => a.Name == _appName);

            // If the tenant or a matching app is missing, no clients are built and any clients
            // from an earlier call stay in place.
            if (TenantInfo != null && App != null)
            {
                AuthenticationApiClient = new AuthenticationApiClient(TenantInfo.Auth0Domain.Replace("https://", string.Empty).TrimEnd('/'), new HttpClientAuthenticationConnection(_auth0delegatingHandler));
                LoginClient = _clientFactory.CreateClient(TenantInfo.Auth0Domain.Replace("https://", string.Empty).TrimEnd('/'), App.ClientId);
                RefreshClient = new TokenClient(new HttpMessageInvoker(_auth0delegatingHandler), new TokenClientOptions
                {
                    Address = $"{TenantInfo.Auth0Domain.TrimEnd('/')}/oauth/token",
                    ClientId = App.ClientId,
                    Parameters =
                    {
                        {"tenantId", TenantInfo.TenantId}
                    }
                });
            }
        }

        /// <summary>
        /// Drops only the organization data and the clients built by Initialize; the current user,
        /// the cached access client and the tenancy client stay as they are.
        /// </summary>
        public void ClearOrganization()
        {
            TenantInfo = null;
            App = null;
            AuthenticationApiClient = null;
            LoginClient = null;
            RefreshClient = null;
        }

        /// <summary>
        /// The environment initializer runs before the user is stored. If it throws, nothing is
        /// stored and User does not change.
        /// </summary>
        public async Task SetUser(User user)
        {
            if (user != null && _environmentInitializer != null)
            {
                await _environmentInitializer.Initialize(user);
            }

            if (user == null)
            {
                // Signing out also removes the stored refresh token, so the next start cannot
                // restore the session from it.
                await _settingsStorage.SetUserAsync(null);
                await _settingsStorage.SetRefreshTokenAsync(null);
            }
            else
            {
                await _settingsStorage.SetUserAsync(user);
            }

            // Assigned last, so LoggedIn or LoggedOut handlers see storage already updated.
            User = user;
        }

        /// <summary>
        /// Refreshes only tokens close to expiry, then restarts the background loop if it had
        /// stopped (flag 0). A running loop (1) and a logout in progress (-1) are left untouched.
        /// </summary>
        public async Task RequestTokenRefreshAsync()
        {
            await RefreshExpiringTokensAsync(true);
            if (Interlocked.CompareExchange(ref _refreshTimerRunning, 1, 0) == 0)
            {
                StartRefreshTimer();
            }
        }

        public async Task RetrieveProfileWithIdpToken(User user)
        {
            // First throws if the tenant lists no Access service; that exception is raised outside
            // the try below and is never turned into offline mode.
            var accessService = TenantInfo.Services.First(s => s.Name == "Access");

            // Without an access token for the Access service, nothing is requested and
            // IdProviderInfo stays unchanged.
            if (user.TokenCache.ContainsKey(accessService.Auth0ApiIdentifier))
            {
                // Swaps the authenticator on the shared access client, so later calls through that
                // client use this user's token.
                GetAccessClient().UseAuthenticator(new JWTAuthenticator(user.TokenCache[accessService.Auth0ApiIdentifier].AccessToken));

                try
                {
                    var response = await GetAccessClient().Client.GetAsync(new Uri(accessService.Url, "api/v1/users/self"));

                    response.EnsureSuccessStatusCode();

                    var content = await response.Content.ReadAsStringAsync();

                    // Reads only the "identities" array of the profile; when it is absent, the
                    // user's identity provider info is left as it was.
                    var identityString = (JObject.Parse(content)["identities"])?.ToString();

                    if (identityString != null)
                    {
                        // Only the first identity in the array is kept.
                        user.IdProviderInfo = JsonConvert.DeserializeObject<IEnumerable<IdentityProviderResource>>(identityString).FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    if (!_allowOfflineAccess)
                    {
                        throw new InvalidOperationException("Cannot retrieve user token at this time.", ex);
                    }
                    else
                    {
                        IsOnline = false;
                    }
                }
            }
        }

        /// <summary>
        /// Tries each stored refresh token. A 403 on any of them is treated as revocation: the
        /// stored token is cleared, User is set to null, and false is returned. Other refresh
        /// errors are ignored, and the new tokens from successful refreshes are not kept.
        /// </summary>
        public async Task<bool> CheckForRevokedRefreshTokenAsync(IEnumerable<KeyValuePair<string, TokenInfo>> tokensToRefresh)
        {
            foreach (var tokenToRefresh in tokensToRefresh)
            {
                var refreshResponse = await RefreshClient.RequestRefreshTokenAsync(tokenToRefresh.Value.RefreshToken);

                if (refreshResponse.IsError && refreshResponse.HttpStatusCode == HttpStatusCode.Forbidden)
                {
                    await _settingsStorage.SetRefreshTokenAsync(null);
                    User = null;
                    return false;
                }
            }
            
            // Scopes and requirements are checked against the stored user, not against fresh
            // tokens.
            var previousUser = await _settingsStorage.GetUserAsync();
            await SetClientScopesAsync(previousUser).ConfigureAwait(false);

            string failureMessage = null;
            // With no evaluator, the requirements count as met.
            if (_minimumRequirementEvaluator?.MeetsRequirements(previousUser, out failureMessage) ?? true)
            {
                return true;
            };
            throw new AuthException(failureMessage, user: previousUser);
        }

        public Task<User> LoginFromRefreshTokenAsync(IEnumerable<KeyValuePair<string, TokenInfo>> tokensToRefresh)
        {
            return LoginFromRefreshTokenAsync(tokensToRefresh, true);
        }

        internal async Task<User> LoginFromRefreshTokenAsync(
            IEnumerable<KeyValuePair<string, TokenInfo>> tokensToRefresh, bool initialLogin)
        {
            // On a cold start, the organization is restored from storage. Any failure while doing
            // so yields null instead of an exception.
            if (LoginClient == null || TenantInfo == null)
            {
                try
                {
                    var organizationName = await _settingsStorage.GetOrganizationNameAsync();
                    await Initialize(organizationName);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            var user = new User
            {
                TenantInfo = TenantInfo,
            };

            var listOfTokensToRefresh = tokensToRefresh.ToList();
            // Holds the last successful refresh response; its access token is the one later used
            // to fetch the profile.
            TokenResponse profileLoginResult = null;
            foreach (var token in listOfTokensToRefresh)
            {
                var refreshResponse = await RefreshClient.RequestRefreshTokenAsync(token.Value.RefreshToken).ConfigureAwait(false);

                if (refreshResponse.IsError)
                {
                    // Only a 403 means revocation. The loop is stopped and storage cleared before
                    // the throw, so a later start cannot restore the session. Other errors skip
                    // that token.
                    if (refreshResponse.HttpStatusCode == HttpStatusCode.Forbidden)
                    {
                        _refreshCancelToken?.Cancel();
                        await _settingsStorage.SetRefreshTokenAsync(null);
                        await _settingsStorage.SetUserAsync(null);
                        User = null;
                        throw new TokenRevokedException();
                    }
                }
                else
                {
                    profileLoginResult = refreshResponse;
                    // The refresh token is reused rather than taken from the response. Expiry is
                    // computed locally: ExpiresIn of 3600 gives now plus one hour.
                    user.TokenCache[token.Key] =
                        new TokenInfo
                        {
                            AccessToken = refreshResponse.AccessToken,
                            RefreshToken = token.Value.RefreshToken,
                            IdentityToken = refreshResponse.IdentityToken,
                            AccessTokenExpiration = DateTime.UtcNow.Add(TimeSpan.FromSeconds(refreshResponse.ExpiresIn)),
                            AuthenticationTime = DateTime.UtcNow
                        };
                }
            }

            // At least one token was refreshed, so the manager is back online and the rebuilt user
            // must pass the requirements check.
            if (profileLoginResult != null)
            {
                var auth0User = await AuthenticationApiClient.GetUserInfoAsync(profileLoginResult.AccessToken)
                    .ConfigureAwait(false);
                user.Auth0User = auth0User;

                await SetClientScopesAsync(user).ConfigureAwait(false);

                IsOnline = true;
                string failureMessage = null;
                if (_minimumRequirementEvaluator?.MeetsRequirements(user, out failureMessage) ?? true)
                {
                    return user;
                }
                else
                {
                    throw new AuthException(failureMessage, user: user);
                }
            }
            else if (!_allowOfflineAccess)
            {
                return null;
            }

            if (initialLogin)
            {
                // With the default one-day grace period, a token that expired more than a day ago
                // ends the stored session: the user is cleared and null returned.
                var gracePeriod = DateTime.UtcNow.Subtract(_tokenGracePeriod);

                if (
                    listOfTokensToRefresh.Any(
                        t => t.Value.AccessTokenExpiration < gracePeriod))
                {
                    await SetUser(null);
                    return null;
                }
            }

            // Offline fallback: returns the stored user as it was saved, with its old tokens.
            return await _settingsStorage.GetUserAsync();
        }

        /// <summary>
        /// Order matters: the tenant claim is checked first, then scopes, which the requirements
        /// evaluator reads. Only after that are the profile fetched, the connection remembered and
        /// the user set. A null user from the provider ends the method without error or changes.
        /// </summary>
        public async Task LoginAsync(IProvider provider)
        {
            string error = null;
            User user = null;

            try
            {
                user = await provider.LoginAsync(ServicesToLoginTo);
                if (user != null)
                {
                    if (ValidTenant(user) == true)
                    {
                        string failureMessage = null;
                        await SetClientScopesAsync(user);
                        if (_minimumRequirementEvaluator?.MeetsRequirements(user, out failureMessage) ?? true)
                        {
                            await RetrieveProfileWithIdpToken(user);
                            await _settingsStorage.SetLastConnectionAsync(provider.ConnectionName);
                            await SetUser(user);
                        }
                        else
                        {
                            error = failureMessage;
                        }
                    }
                    else
                    {
                        error = "Insufficient privileges to use this application";
                    }
                }

                if (error != null)
                {
                    // This exception is thrown inside the try, so the general catch below wraps it
                    // again: the message gains the extra resource text, and the first exception
                    // becomes the inner one.
                    throw new AuthException(error, user: user);
                }
            }
            catch (LoginCancelledException)
            {
                throw;
            }
            catch (Exception e)
            {
                error = e.Message + Environment.NewLine + Resources.Login_UnknownErrorExtraMessage;
                throw new AuthException(error, e, user: user);
            }
        }

        /// <summary>
        /// Fetches the app's public connection list and turns each enabled connection with a known
        /// strategy into a provider with a display label. Needs Initialize to have set TenantInfo
        /// and App.
        /// </summary>
        public async Task<IEnumerable<IProvider>> GetConnectionsAsync()
        {
            var providers = new List<Provider>();

            var client = new HttpClient(_auth0delegatingHandler)
            {
                BaseAddress = new Uri(TenantInfo.Auth0Domain),
            };

            var connectionsResponse = await client.GetAsync($"/public/api/{App.ClientId}/connections");

            var unfilteredConnections = await connectionsResponse.ReadContentAsync<IEnumerable<Connection>>();

            // Disabled connections and connections with other strategies are dropped here, so only
            // the listed strategies reach the switch below.
            var connections = unfilteredConnections.Where(c => c.Status == true &&
                                                        (c.Strategy == AD ||
                                                        c.Strategy == WAAD ||
                                                        c.Strategy == Adfs ||
                                                        c.Strategy == Samlp ||
                                                        c.Strategy == Apple ||
                                                        c.Strategy == WindowsLive ||
                                                        c.Strategy == Oauth2)).ToArray();

            // When two or more corporate connections exist, each label gets its strategy in
            // capitals, for example " (ADFS)", so the user can tell them apart.
            var loginAccountQtyFilter = connections.Count(c => c.Strategy == AD || c.Strategy == Adfs || c.Strategy == WAAD ||
                                         c.Strategy == Samlp) >= 2;

            // Only connections with this prefix that match a tenant service name are counted,
            // which matches the set actually shown in the Oauth2 case.
            var authNameQtyFilter = connections.Count(c => c.Name.StartsWith("ESRI-Portal") && TenantInfo.Services.Any(s => s.Name == c.Name)) >= 2;

            var arcGisAccountNameQtyFilter = connections.Count(c => c.Name.StartsWith("ESRI-AGOL")) >= 2;
            
            foreach (var connection in connections)
            {
                string displayName;

                switch (connection.Strategy)
                {
                    case AD:
                    case WAAD:
                    case Adfs:
                    case Samlp:
                        displayName = loginAccountQtyFilter
                            ? Resources.Login_Corporate_Account + " (" + connection.Strategy.ToUpper() + ")"
                            : Resources.Login_Corporate_Account;

                        providers.Add(new Provider(connection.Strategy, displayName, connection.Name, LoginClient,
                            AuthenticationApiClient, TenantInfo));
                        break;

                    case WindowsLive:
                        displayName = Resources.Login_Microsoft_Account;
                        providers.Add(new Provider(connection.Strategy, displayName, connection.Name, LoginClient,
                            AuthenticationApiClient, TenantInfo));
                        break;

                    case Apple:
                        displayName = Resources.Login_AppleId;
                        providers.Add(new Provider(connection.Strategy, displayName, connection.Name, LoginClient,
                            AuthenticationApiClient, TenantInfo));
                        break;

                    case Oauth2:
                        if (connection.Name.StartsWith("ESRI-Portal"))
                        {
                            // A connection with this prefix is shown only if the tenant has a
                            // service of the same name.
                            if (TenantInfo.Services.All(s => s.Name != connection.Name))
                            {
                                continue;
                            }

                            // The last dash-separated part of the name is the suffix added to the
                            // label; a name ending in "-North" gets " (North)" when two or more
                            // such connections exist.
                            var split = connection.Name.Split('-');
                            displayName = authNameQtyFilter
                                ? Resources.Login_Portal_for_ArcGIS + " (" + split.Last() + ")"
                                : Resources.Login_Portal_for_ArcGIS;

                            providers.Add(new Provider(connection.Strategy, displayName, connection.Name, LoginClient,
                                AuthenticationApiClient, TenantInfo));
                        }
                        else if (connection.Name.StartsWith("ESRI-AGOL"))
                        {
                            var split = connection.Name.Split('-');
                            displayName = arcGisAccountNameQtyFilter
                                ? Resources.Login_ArcGIS_Online + " (" + split.Last() + ")"
                                : Resources.Login_ArcGIS_Online;

                            providers.Add(new Provider(connection.Strategy, displayName, connection.Name, LoginClient,
                                AuthenticationApiClient, TenantInfo));
                        }
                        // Oauth2 connections that match neither prefix are not added.
                        break;
                    default:
                        continue;
                }
            }

            return providers;
        }

        public async Task LogoutAsync()
        {
            // Order matters: the flag is set to -1 before cancelling, so RequestTokenRefreshAsync
            // cannot restart the loop while logout runs. SetUser(null) then clears storage and
            // raises LoggedOut.
            IsLoggingOut = true;
            OnLoggingOut();
            Interlocked.Exchange(ref _refreshTimerRunning, -1);
            _refreshCancelToken?.Cancel();
            await SetUser(null);
            IsLoggingOut = false;
        }

        /// <summary>
        /// Checks once a minute whether any token is close to expiry. The loop stops when its delay
        /// is cancelled or a token is revoked, and both cases set the flag to 0. Any other failure
        /// is ignored, so the next minute tries again.
        /// </summary>
        private async Task StartRefreshTimer()
        {
            if (_user == null)
                return;
            // Each start gets a new token source, which is the one logout and revocation cancel.
            _refreshCancelToken = new CancellationTokenSource();
            Interlocked.Exchange(ref _refreshTimerRunning, 1);
            while (_refreshTimerRunning == 1)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromMinutes(1), _refreshCancelToken.Token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    Interlocked.Exchange(ref _refreshTimerRunning, 0);
                    break;
                }

                try
                {
                    await RefreshExpiringTokensAsync(false);
                }
                catch (TokenRevokedException)
                {
                    Interlocked.Exchange(ref _refreshTimerRunning, 0);
                    break;
                }
                catch
                {
                    //  Ignore everything else
                }
            }
        }

        /// <summary>
        /// A token is due when less than 90 seconds of validity remain: a token expiring at
        /// 12:00:00 is picked from 11:58:30 on. Because the loop runs every minute, the token is
        /// refreshed before it expires.
        /// </summary>
        private async Task RefreshExpiringTokensAsync(bool manuallyTriggered)
        {
            if (_user == null)
            {
                return;
            }

            // Checked once without the lock, so the usual case of nothing being due never waits on
            // the semaphore.
            var tokensNearingExpiration = _user.TokenCache.Where(c => DateTime.UtcNow > c.Value.AccessTokenExpiration.Subtract(TimeSpan.FromMinutes(1.5))).ToList();

            if (!tokensNearingExpiration.Any())
                return;

            await _refreshMutex.WaitAsync().ConfigureAwait(false);
            try
            {
                // Checked again under the lock, because another caller may have refreshed these
                // tokens while this one waited.
                tokensNearingExpiration = _user.TokenCache.Where(c => DateTime.UtcNow > c.Value.AccessTokenExpiration.Subtract(TimeSpan.FromMinutes(1.5))).ToList();

                if (!tokensNearingExpiration.Any())
                    return;

                var refreshedUser = await LoginFromRefreshTokenAsync(tokensNearingExpiration, false);

                // A null result means the refresh failed without a revocation. The manager goes
                // offline and the AuthException is ignored by the timer loop but reaches
                // RequestTokenRefreshAsync callers.
                if (refreshedUser?.TokenCache == null)
                {
                    IsOnline = false;
                    throw new AuthException("Could not refresh tokens for unknown reason");
                }

                // The new tokens are merged into the existing user, so tokens that were not due
                // stay as they were and the User instance is not replaced.
                foreach (var token in refreshedUser.TokenCache)
                {
                    _user.TokenCache[token.Key] = token.Value;
                }
                await RetrieveProfileWithIdpToken(_user);

                _user.Auth0User = refreshedUser.Auth0User;
                _user.Scopes = refreshedUser.Scopes;
                OnTokenRefreshed(new UserEventArgs(this));
            }
            finally
            {
                _refreshMutex.Release();
            }
        }

        /// <summary>
        /// Created on first use with the service address read from storage once, and called
        /// anonymously because tenant lookup happens before login.
        /// </summary>
        private async Task<TenancyServiceClient> GetTenancyClient()
        {
            if (_tenancyClient == null)
            {
                var config = new Config
                {
                    BaseUrl = await _settingsStorage.GetTenancyServiceUri()
                };
                _tenancyClient = new TenancyServiceClient(config);
                _tenancyClient.UseAnonymous();
            }
            return _tenancyClient;
        }

        /// <summary>
        /// Built from the TenantInfo in place at the first call and reused afterwards.
        /// ClearOrganization does not reset it.
        /// </summary>
        private AccessServicesClient GetAccessClient()
        {
            if (_accessClient == null)
            {
                var serviceConfig = TenantInfo.ServiceResource("Access");
                _accessClient = new AccessServicesClient(serviceConfig.CreateDefaultConfig());
            }
            return _accessClient;
        }

        /// <summary>
        /// The user belongs to the tenant only if the tenant-id claim exists and equals the
        /// tenant's id exactly; a missing claim or user profile fails.
        /// </summary>
        private bool ValidTenant(User user)
        {
            var userTenant = user?.Auth0User?.AdditionalClaims != null && (user.Auth0User?.AdditionalClaims?.ContainsKey("http://schemas.miner.com/claims/TenantID") ?? false)
                ? user.Auth0User?.AdditionalClaims?["http://schemas.miner.com/claims/TenantID"].ToString()
                : null;

            if (userTenant == null || userTenant != user.TenantInfo.TenantId)
            {
                return false;
            }

            return true;
        }

        private async Task<TenantInfoResource> GetTenantInfo(string organizationName)
        {
            // A signed-in user's tenant is returned without any network call.
            if (User?.TenantInfo != null)
                return User?.TenantInfo;
            TenantInfoResource tenantInfo;
            try
            {
                var client = await GetTenancyClient();
                tenantInfo = await client.Tenants.GetPublicAsync(organizationName);

                foreach (var service in tenantInfo.Services)
                {
                    // Services without an API identifier get a default one, so lookups by
                    // identifier in the token cache have a key to use.
                    if (string.IsNullOrWhiteSpace(service.Auth0ApiIdentifier))
                    {
                        service.Auth0ApiIdentifier = "https://services.example/api/v1/";
                    }
                }
                await _settingsStorage.SetTenantInfo(tenantInfo);
            }
            catch (Exception)
            {
                // Without offline access, the original failure is rethrown; otherwise the stored
                // tenant is used. If nothing is stored, the original exception is rethrown.
                if (!_allowOfflineAccess)
                {
                    throw;
                }
                IsOnline = false;
                tenantInfo = await _settingsStorage.GetTenantInfoAsync();

                if (tenantInfo == null)
                {
                    throw;
                }
            }

            return tenantInfo;
        }

        /// <summary>
        /// Loads the user's scopes from the Access service using the user's access token for that
        /// service. With offline access, any failure, including a missing token, falls back to the
        /// stored user's scopes, or to an empty list if there are none.
        /// </summary>
        private async Task SetClientScopesAsync(User user)
        {
            try
            {
                var client = GetAccessClient();
                var serviceConfig = TenantInfo.ServiceResource("Access");

                user.TokenCache.TryGetValue(serviceConfig.Auth0ApiIdentifier,out var tokenInfo);

                client.UseAuthenticator(new JWTAuthenticator(tokenInfo.AccessToken));
                user.Scopes = new List<string>((await client.Roles.GetMyScopesAsync()).Scopes);
            }
            catch (Exception)
            {
                if (!_allowOfflineAccess)
                {
                    throw;
                }
                var previousUser = await _settingsStorage.GetUserAsync();
                user.Scopes = previousUser?.Scopes ?? new List<string>();
            }
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread. This is also true of the other raise
        /// methods below.
        /// </summary>
        private void OnTokenRefreshed(UserEventArgs e)
        {
            this.TokenRefreshed?.Invoke(this, e);
        }

        private void OnLoggedIn(UserEventArgs e)
        {
            this.LoggedIn?.Invoke(this, e);
        }

        private void OnLoggingOut()
        {
            this.LoggingOut?.Invoke(this, EventArgs.Empty);
        }

        private void OnLoggedOut()
        {
            this.LoggedOut?.Invoke(this, EventArgs.Empty);
        }

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
