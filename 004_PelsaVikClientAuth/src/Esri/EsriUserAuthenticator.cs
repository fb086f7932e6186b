/*
 * Obtains ArcGIS tokens for service URLs on behalf of the signed-in user. AuthenticateAsync calls
 * AuthenticateEsriAsync, which reads the server's rest/info document and registers the server
 * under its owning portal in a lock-guarded list. It then exchanges the user's refresh token for a
 * portal access token at the portal's oauth2/token endpoint, and posts that token to a
 * generateToken endpoint for a token scoped to the requested URL. That token is cached by
 * normalised URL, where GetCachedToken later finds it. An expired refresh token leads to a fresh
 * login, serialised by a static semaphore, and a background loop renews the portal access token
 * shortly before it expires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Esri.Authentication;
using PelsaVik.Client.Auth.Esri.ResourceObjects;
using PelsaVik.Client.Auth.Extensions;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Client.Auth.Esri
{
    public class EsriUserAuthenticator
    {
        // Static lock to ensure only 1 login attempt is done at a time.  This is necessary
        // since the library tries to log in up to 3 times, and also since the refresh token
        // is disposable, meaning that we need to ensure all failed queries use the new refresh token
        private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Built once in the constructor; every info, generateToken and oauth2/token request goes
        /// through it.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly IAuthLogin _authLogin;
        private readonly IUserInfoProvider _userInfoProvider;
        /// <summary>
        /// Runs a login callback on the UI thread; when null, AcquireRefreshTokenAsync calls
        /// LoginAsync directly.
        /// </summary>
        private readonly Func<Func<Task>, Task> _invokeOnUi;
        /// <summary>
        /// Created by StartRefreshTimer; cancelling it ends the refresh loop.
        /// </summary>
        CancellationTokenSource _refreshCancelToken;
        /// <summary>
        /// 0 or 1; RefreshTokenAsync flips it with Interlocked.CompareExchange so only one refresh
        /// loop starts, and the loop resets it to 0 when cancelled.
        /// </summary>
        private int _refreshTimerIsRunning;
        /// <summary>
        /// Keyed by normalised URL (scheme, authority, path, no query). Holds both portal OAuth
        /// credentials and server tokens from generateToken; RegisterCredential updates existing
        /// entries in place, so references held by the refresh loop see new tokens.
        /// </summary>
        private ConcurrentDictionary<string, OAuthTokenCredential> _credentials = new ConcurrentDictionary<string, OAuthTokenCredential>();
        /// <summary>
        /// Guarded by _serversLock: reads copy or search under the read lock, and RegisterServer
        /// appends under the write lock.
        /// </summary>
        private List<RegisteredServerInfo> _servers = new List<RegisteredServerInfo>();
        private ReaderWriterLockSlim _serversLock = new ReaderWriterLockSlim();
        /// <summary>
        /// The user's current portal refresh token, read at construction and replaced after a fresh
        /// login; sent on every oauth2/token request.
        /// </summary>
        private string _refreshToken;

        public EsriUserAuthenticator(IAuthLogin authLogin,
                                     IUserInfoProvider userInfoProvider,
                                     Func<Func<Task>, Task> invokeOnUi)
                : this(authLogin, userInfoProvider, invokeOnUi, null as HttpMessageHandler)
        {}

        /// <summary>
        /// IAuthManager overloads cast it to IAuthLogin and funnel into the
        /// IAuthLogin/HttpMessageHandler constructor.
        /// </summary>
        public EsriUserAuthenticator(IAuthManager authManager,
                                     IUserInfoProvider userInfoProvider,
                                     Func<Func<Task>, Task> invokeOnUi)
                : this(authManager, userInfoProvider, invokeOnUi, null as HttpClientHandler)
        {}

        public EsriUserAuthenticator(IAuthManager authManager,
                                     IUserInfoProvider userInfoProvider,
                                     Func<Func<Task>, Task> invokeOnUi,
                                     HttpClientHandler innerHandler)
                : this(authManager, userInfoProvider, invokeOnUi, (HttpMessageHandler) innerHandler)
        {}

        public EsriUserAuthenticator(IAuthManager authManager,
                                     IUserInfoProvider userInfoProvider,
                                     Func<Func<Task>, Task> invokeOnUi,
                                     HttpMessageHandler handler)
                : this((IAuthLogin) authManager, userInfoProvider, invokeOnUi, handler)
        {}

        /// <summary>
        /// A null handler becomes a new HttpClientHandler wrapped with RetryHandler, an
        /// HttpClientHandler is wrapped the same way, and any other HttpMessageHandler is used
        /// unchanged. The refresh token is read here, so _userInfoProvider.User must already be
        /// set; non-Esri users get null.
        /// </summary>
        public EsriUserAuthenticator(IAuthLogin authLogin,
                                     IUserInfoProvider userInfoProvider,
                                     Func<Func<Task>, Task> invokeOnUi,
                                     HttpMessageHandler handler)
        {
            if (handler == null) {
                handler = CreateDefaultPipeline(null, new Config());
            } else if (handler is HttpClientHandler clientHandler) {
                handler = CreateDefaultPipeline(clientHandler, new Config());
            }
            _httpClient = new HttpClient(handler);
            _authLogin = authLogin;
            _userInfoProvider = userInfoProvider;
            _invokeOnUi = invokeOnUi;
            _refreshToken = _userInfoProvider.User.LookupRefreshToken();
        }

        /// <summary>
        /// Wraps the handler with a RetryHandler built from config, which must not be null.
        /// </summary>
        private static HttpMessageHandler CreateDefaultPipeline(HttpClientHandler handler, Config config)
        {
            if (config == null) {
                throw new ArgumentNullException(nameof(config));
            }
            if (handler == null) {
                handler = new HttpClientHandler();
            }
            return handler
                    .DecorateWith(new RetryHandler(config));
        }

        /// <summary>
        /// Returns a copy made under the read lock, so callers can enumerate while RegisterServer
        /// appends.
        /// </summary>
        private IReadOnlyCollection<RegisteredServerInfo> GetRegisteredServersSnapshot()
        {
            _serversLock.EnterReadLock();
            try { return _servers.ToList(); }
            finally { _serversLock.ExitReadLock(); }
        }

        private RegisteredServerInfo FindRegisteredServer(Func<RegisteredServerInfo, bool> predicate)
        {
            _serversLock.EnterReadLock();
            try { return _servers.FirstOrDefault(predicate); }
            finally { _serversLock.ExitReadLock(); }
        }

        /// <summary>
        /// Looks up a token already obtained for url. A server matches when url equals its owning
        /// portal or server URL, ignoring case; otherwise the rest/info URL derived from url is
        /// matched and, if found, url is registered under the same portal. Tokens are then gathered
        /// from credentials whose key shares origin with, and lies under the path of, a server
        /// owned by that portal; the first is returned, or null if none.
        /// </summary>
        public async Task<string> GetCachedToken(Uri url)
        {
            var servers = GetRegisteredServersSnapshot();
            var server = servers.FirstOrDefault(s => s.OwningSystemUri.Equals(url.OriginalString, StringComparison.OrdinalIgnoreCase)
                                                     || s.ServerUri.Equals(url.OriginalString, StringComparison.OrdinalIgnoreCase));
            if (server == null) {
                var infoUri = new Uri(new Uri(url.OriginalString.Substring(0, url.OriginalString.IndexOf("rest", StringComparison.OrdinalIgnoreCase) + 4) + "/"),
                                      "info?f=json");
                var infoUriString = infoUri.Scheme + "://" + infoUri.Authority + infoUri.AbsolutePath;
                var ds = servers.FirstOrDefault(s => s.ServerUri.Equals(infoUriString, StringComparison.OrdinalIgnoreCase));
                if (ds == null) {
                    return null;
                }
                server = new RegisteredServerInfo {
                        OwningSystemUri = ds.OwningSystemUri,
                        ServerUri = url.OriginalString
                };
                await RegisterServer(server).ConfigureAwait(false);
            }
            var relatedServers = servers.Where(s => s.OwningSystemUri.Equals(server.OwningSystemUri, StringComparison.OrdinalIgnoreCase));
            var tokenCredentials = new List<OAuthTokenCredential>();
            foreach (var relatedServer in relatedServers)
            {
                // Entries with an empty or whitespace token, such as portal credentials not yet
                // refreshed, are skipped.
                tokenCredentials.AddRange(_credentials.Where(c => !string.IsNullOrWhiteSpace(c.Value.Token) && CanBeUsed(relatedServer, c.Key))
                                                      .Select(c => c.Value));
            }

            return tokenCredentials.FirstOrDefault()?.Token;
        }

        private bool CanBeUsed(RegisteredServerInfo info, string url)
        {
            return HasSameOrigin(info.ServerUri, url) && IsSubPath(info.ServerUri, url);

        }

        /// <summary>
        /// Throws UriFormatException if either string is not an absolute URI.
        /// </summary>
        private static bool HasSameOrigin(string url1, string url2)
        {
            var firstUri = new Uri(url1);
            var secondUri = new Uri(url2);
            return firstUri.Scheme.Equals(secondUri.Scheme, StringComparison.OrdinalIgnoreCase)
                   && firstUri.Host.Equals(secondUri.Host, StringComparison.OrdinalIgnoreCase)
                   && firstUri.Port == secondUri.Port;
        }

        /// <summary>
        /// Unlike HasSameOrigin this never throws: a null or relative base, or an unparseable url,
        /// gives false.
        /// </summary>
        private static bool IsSameOrigin(Uri baseUri, string url)
        {
            return baseUri != null && baseUri.IsAbsoluteUri
                   && Uri.TryCreate(url, UriKind.Absolute, out var otherUri)
                   && baseUri.Scheme.Equals(otherUri.Scheme, StringComparison.OrdinalIgnoreCase)
                   && baseUri.Host.Equals(otherUri.Host, StringComparison.OrdinalIgnoreCase)
                   && baseUri.Port == otherUri.Port;
        }

        /// <summary>
        /// Trailing slashes stop partial segment matches: /arcgis/rest/ is not a prefix of
        /// /arcgis/restricted/, but is of /arcgis/rest/services/. Case is ignored.
        /// </summary>
        private static bool IsSubPath(string url1, string url2)
        {
            var firstUri = new Uri(url1);
            var secondUri = new Uri(url2);
            var firstPath = firstUri.AbsolutePath;
            if (!firstPath.EndsWith("/")) {
                firstPath += "/";
            }
            var secondPath = secondUri.AbsolutePath;
            if (!secondPath.EndsWith("/")) {
                secondPath += "/";
            }
            return secondPath.StartsWith(firstPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a server token for uri. A 498 "refresh_token expired" error is retried once
        /// under the static semaphore, since another caller may already have replaced
        /// _refreshToken; only if that also fails is the user logged in again before a third
        /// attempt. string.Empty is returned only when the first attempt throws
        /// AuthenticationException; exceptions from the retries propagate.
        /// </summary>
        public async Task<string> AuthenticateAsync(Uri uri)
        {
            string response;
            try {
                response = await AuthenticateEsriAsync(uri);
            } catch (ArcGisException age) when (IsRefreshTokenExpiredError(age)) {
                await SemaphoreSlim.WaitAsync();
                try {
                    response = await AuthenticateEsriAsync(uri);
                } catch (ArcGisException age2) when (IsRefreshTokenExpiredError(age2)) {
                    // The login runs on a pool thread; the new token is reread from the user
                    // afterwards and is null if no matching connection was found.
                    _refreshToken = await Task.Run(() => AcquireRefreshTokenAsync(_invokeOnUi));
                    response = await AuthenticateEsriAsync(uri);
                } finally {
                    SemaphoreSlim.Release();
                }
            } catch (AuthenticationException) {
                // Esri frequently relies upon the caller to return string.Empty as a fallback.
                // ArcGISServiceBase and other callers generally handle the HTTP status codes in a performant
                // manner, but AuthenticateAsync allows for more liberal use of exceptions for flow control.
                return string.Empty;
            }

            return response;
        }

        /// <summary>
        /// Full token flow for one request. Throws AuthenticationException when there is no user or
        /// no owning portal, and ArcGisException when either JSON response carries an error object.
        /// </summary>
        private async Task<string> AuthenticateEsriAsync(Uri uri)
        {
            if (_userInfoProvider.User == null) {
                throw new AuthenticationException("User is null");
            }
            
            var infoUriString = uri.OriginalString.Substring(0, uri.OriginalString.IndexOf("rest", StringComparison.OrdinalIgnoreCase) + 4) + "/";
            var infoUri = new Uri(new Uri(infoUriString),
                                  "info?f=json");

            var serverInfoContent = (await GetServerInfoAsync(_httpClient, uri.OriginalString)
                                   .ConfigureAwait(false));
            // An error in the body becomes ArcGisException, which AuthenticateAsync inspects for
            // the expired refresh token case.
            var error = serverInfoContent["error"];
            if (error != null) {
                throw new ArcGisException(error.ToObject<Error>(), uri, serverInfoContent);
            }

            var serverInfo = serverInfoContent.ToObject<ServerInfo>();
            var actualServerInfo = new RegisteredServerInfo {
                    OwningSystemUri = serverInfo.OwningSystemUrl,
                    ServerUri = infoUri.OriginalString
            };
            // Registering the info endpoint lets GetCachedToken map other URLs on this server to
            // the same portal.
            await RegisterServer(actualServerInfo).ConfigureAwait(false);

            var tokenUrl = serverInfoContent["authInfo"]?["tokenServicesUrl"]?.Value<string>();
            if (string.IsNullOrEmpty(tokenUrl)) {
                tokenUrl = serverInfo.OwningSystemUrl + "/sharing/rest/generateToken";
            }

            actualServerInfo = new RegisteredServerInfo {
                    OwningSystemUri = serverInfo.OwningSystemUrl,
                    ServerUri = uri.OriginalString
            };
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            actualServerInfo = await RegisterServer(actualServerInfo).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(actualServerInfo.OwningSystemUri)) {
                throw new AuthenticationException("The Service is missing the OwningSystemUri. " +
                                                  "AuthenticateAsync should never be called manually. " +
                                                  "This could be because the service is not federated " +
                                                  "with portal, or a manual call to AuthenticateAsync.");
            }

            // Stays empty when the user has no refresh token or the tenant lists no service on the
            // owning portal, so generateToken then receives an empty token.
            var oAuthCredentialToken = string.Empty;
            if (!string.IsNullOrEmpty(_refreshToken)) {
                // Picks the tenant service whose URL starts with the owning portal URL and shares
                // its origin; its Auth0AppClientId becomes the OAuth client id.
                var service = _userInfoProvider.User.TenantInfo.Services.FirstOrDefault(s => (s.Url?.OriginalString.StartsWith(actualServerInfo.OwningSystemUri, StringComparison.OrdinalIgnoreCase) ?? false)
                                                                                              && IsSameOrigin(s.Url, actualServerInfo.OwningSystemUri));
                if (service != null) {
                    // The portal token is only ever sent to the portal that issued it.
                    if (!IsSameOrigin(service.Url, tokenUrl)) {
                        tokenUrl = actualServerInfo.OwningSystemUri + "/sharing/rest/generateToken";
                    }
                    var oAuthCredential = new OAuthTokenCredential {
                        ServiceUri = service.Url.OriginalString,
                        OAuthRefreshToken = _refreshToken
                    };
                    // Reusing the cached portal credential carries its token and expiry over;
                    // otherwise the new one is stored under its normalised URL.
                    if (_credentials.TryGetValue(NormaliseServiceUri(oAuthCredential.ServiceUri), out var cachedCredential)) {
                        oAuthCredential = cachedCredential;
                    } else {
                        RegisterCredential(oAuthCredential);
                    }
                    // A token already cached for this portal is reused; a credential without one,
                    // or whose token has expired, triggers a refresh.
                    if (oAuthCredential.Token == null || oAuthCredential.ExpirationDate <= DateTime.UtcNow) {
                        var oAuthClientInfo = new OAuthClientInfo {
                            ClientId = service.Auth0AppClientId,
                            RedirectUri = $"{_userInfoProvider.User.TenantInfo.Auth0Domain}mobile"
                        };
                        await RefreshTokenAsync(oAuthCredential, oAuthClientInfo).ConfigureAwait(false);
                    }
                    oAuthCredentialToken = oAuthCredential.Token;
                }
            }

            // Asks the token service for a token scoped to serverUrl, authorised by the portal
            // token.
            var content = await _httpClient.PostAsync(tokenUrl,
                                                        new FormUrlEncodedContent(new Dictionary<string, string> {
                                                                {"f", "json"},
                                                                {"token", oAuthCredentialToken},
                                                                {"serverUrl", uri.OriginalString}
                                                        }))
                                              .ConfigureAwait(false);
            var notNull = await content.ReadContentAsync().ConfigureAwait(false);
            error = notNull["error"];
            if (error != null) {
                throw new ArcGisException(error.ToObject<Error>(), uri, notNull);
            }
            // Stored without expiry; this call still posts to generateToken every time, and the
            // entry is what GetCachedToken reads.
            RegisterCredential(new OAuthTokenCredential {
                    Token = notNull["token"].Value<string>(),
                    ServiceUri = uri.OriginalString
            });

            return notNull["token"].Value<string>();
        }

        /// <summary>
        /// Returns the stored entry whose ServerUri equals info.ServerUri, ignoring case. Otherwise
        /// a missing owning portal is filled from the server's info document, ServerUri is cut to
        /// scheme, authority and path, and the passed object itself is appended and returned.
        /// </summary>
        private async Task<RegisteredServerInfo> RegisterServer(RegisteredServerInfo info)
        {
            var existing = FindRegisteredServer(s => s.ServerUri.Equals(info.ServerUri, StringComparison.OrdinalIgnoreCase));
            if (existing != null) {
                return existing;
            }
            if (info.OwningSystemUri == null) {
                var serverInfoContent = (await GetServerInfoAsync(_httpClient, info.ServerUri).ConfigureAwait(false));
                var serverInfo = serverInfoContent.ToObject<ServerInfo>();
                info.OwningSystemUri = serverInfo.OwningSystemUrl;
            }

            var uri = new Uri(info.ServerUri);
            var serverUri = uri.Scheme + "://" + uri.Authority + uri.AbsolutePath;
            info.ServerUri = serverUri;
            _serversLock.EnterWriteLock();
            try { _servers.Add(info); }
            finally { _serversLock.ExitWriteLock(); }
            return info;
        }

        private async Task<JToken> GetServerInfoAsync(HttpClient httpClient, string serverUri)
        {
            var infoUri = new Uri(serverUri.Substring(0, serverUri.IndexOf("rest", StringComparison.OrdinalIgnoreCase) + 4) + "/info?f=json");
            return (await (await httpClient.GetAsync(infoUri).ConfigureAwait(false))
                  .ReadContentAsync().ConfigureAwait(false));
        }

        /// <summary>
        /// A new URL is added with the normalised key written back into ServiceUri. For a known URL
        /// the existing object's fields are overwritten, nulls included, so the same instance stays
        /// cached and shared.
        /// </summary>
        private void RegisterCredential(OAuthTokenCredential credential)
        {
            var serviceUri = NormaliseServiceUri(credential.ServiceUri);
            if (!_credentials.TryGetValue(serviceUri, out var existing)) {
                credential.ServiceUri = serviceUri;
                _credentials.TryAdd(credential.ServiceUri, credential);
            } else {
                existing.OAuthRefreshToken = credential.OAuthRefreshToken;
                existing.Token = credential.Token;
                existing.ExpirationDate = credential.ExpirationDate;
                existing.UserName = credential.UserName;
            }
        }

        private static string NormaliseServiceUri(string url)
        {
            var uri = new Uri(url);
            return uri.Scheme + "://" + uri.Authority + uri.AbsolutePath;
        }

        private async Task RefreshTokenAsync(OAuthTokenCredential oAuthTokenCredential, OAuthClientInfo oAuthClientInfo = null)
        {
            var refreshUrl = oAuthTokenCredential.ServiceUri.Substring(0, oAuthTokenCredential.ServiceUri.IndexOf("sharing", StringComparison.OrdinalIgnoreCase) + 7) + "/oauth2/token";
            refreshUrl = refreshUrl.Replace("http:", "https:");
            var registeredServer = FindRegisteredServer(s => s.ServerUri.Equals(oAuthTokenCredential.ServiceUri, StringComparison.OrdinalIgnoreCase));
            if (registeredServer == null) {
                registeredServer = await RegisterServer(new RegisteredServerInfo {
                    ServerUri = oAuthTokenCredential.ServiceUri,
                    OAuthClientInfo = oAuthClientInfo
                }).ConfigureAwait(false);
            }
            if (registeredServer.OAuthClientInfo == null) {
                registeredServer.OAuthClientInfo = oAuthClientInfo;
            }

            var content = (await (await _httpClient.PostAsync(refreshUrl,
                                              new FormUrlEncodedContent(new Dictionary<string, string> {
                                                                                                               {"client_id", registeredServer.OAuthClientInfo.ClientId},
                                                                                                               {"grant_type", "refresh_token"},
                                                                                                               {"refresh_token", _refreshToken}
                                                                                                       }))
                                                  .ConfigureAwait(false))
                          .ReadContentAsync().ConfigureAwait(false));
            var error = content["error"];
            if (error != null) {
                throw new ArcGisException(error.ToObject<Error>(), new Uri(refreshUrl), content);
            }

            oAuthTokenCredential.OAuthRefreshToken = _refreshToken;
            oAuthTokenCredential.Token = content["access_token"].Value<string>();
            // expires_in is in seconds; 7200 gives an expiry two hours from now in UTC.
            oAuthTokenCredential.ExpirationDate = DateTime.UtcNow + TimeSpan.FromSeconds(content["expires_in"].Value<int>());
            oAuthTokenCredential.UserName = content["username"].Value<string>();
            // Only the call that moves the flag from 0 to 1 starts the loop, which then runs in
            // the background while this call returns.
            if (Interlocked.CompareExchange(ref _refreshTimerIsRunning, 1, 0) == 0) {
                StartRefreshTimer(oAuthTokenCredential);
            }
        }

        /// <summary>
        /// Checks once a minute and refreshes when less than 1.5 minutes remain: an expiry at
        /// 10:00:00 refreshes on the first check after 09:58:30. Only this one credential is
        /// watched; exceptions other than cancellation are ignored and the next minute is tried.
        /// </summary>
        private async Task StartRefreshTimer(OAuthTokenCredential oAuthTokenCredential)
        {
            _refreshTimerIsRunning = 1;
            _refreshCancelToken = new CancellationTokenSource();
            while (!_refreshCancelToken.IsCancellationRequested) {
                try {
                    await Task.Delay(TimeSpan.FromMinutes(1), _refreshCancelToken.Token).ConfigureAwait(false);
                    if (oAuthTokenCredential.ExpirationDate.HasValue) {
                        if (DateTime.UtcNow > oAuthTokenCredential.ExpirationDate.Value.Subtract(TimeSpan.FromMinutes(1.5))) {
                            await RefreshTokenAsync(oAuthTokenCredential).ConfigureAwait(false);
                        }
                    }
                } catch (TaskCanceledException) {
                    _refreshTimerIsRunning = 0;
                    break;
                } catch (Exception) {
                }
            }
        }

        private static bool IsRefreshTokenExpiredError(ArcGisException age)
        {
            // Both code 498 and the "refresh_token expired" message text are required, so other
            // 498 errors propagate from AuthenticateAsync.
            return age.Code == 498 && age.OriginalContent["error"]["message"].ToString().Contains("refresh_token expired");
        }

        /// <summary>
        /// Finds the login connection named after the user's identity provider connection, runs
        /// LoginAsync on it (through invokeOnUI when given), then rereads the refresh token from
        /// the user. If no connection matches, no login happens and the user's current token,
        /// possibly null, is returned.
        /// </summary>
        private async Task<string> AcquireRefreshTokenAsync(Func<Func<Task>, Task> invokeOnUI)
        {
            var providers = await _authLogin.GetConnectionsAsync();
            var provider = providers.FirstOrDefault(p => p.ConnectionName == _userInfoProvider.User.IdProviderInfo.Connection);
            if (provider != null) {
                if (invokeOnUI != null) {
                    await invokeOnUI(() => _authLogin.LoginAsync(provider));
                } else {
                    await _authLogin.LoginAsync(provider);
                }
            }

            return _userInfoProvider.User.LookupRefreshToken();
        }
    }
}
