/*
 * Represents one sign-in connection for a tenant and runs interactive logins through it.
 * LoginAsync takes the tenant's services whose names were requested, keeps one per API identifier,
 * and logs in once per remaining service. Each successful result's tokens go into the returned
 * User's TokenCache, keyed by that identifier. The last successful access token is then used to
 * fetch the user's profile. DisplayName and ConnectionName raise PropertyChanged when given
 * non-null values, and ConnectionName is read again on every login call.
 */
using Auth0.AuthenticationApi;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Extensions;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Duende.IdentityModel.OidcClient;

namespace PelsaVik.Client.Auth;

public class Provider : IProvider, INotifyPropertyChanged
{
    private readonly IAuth0Client _loginClient;
    private readonly IAuthenticationApiClient _authenticationApiClient;
    private readonly TenantInfoResource _tenantInfo;
    private string _displayName;
    private string _connectionName;

    public string DisplayName
    {
        get => _displayName;
        set
        {
            // Null assignments are ignored, so the old value stays and no change notification
            // fires.
            if (value == null)
                return;
            this._displayName = value;
            this.OnPropertyChanged(nameof (DisplayName));
        }
    }

    public string ConnectionName
    {
        get => _connectionName;
        set
        {
            if (value == null)
                return;
            this._connectionName = value;
            this.OnPropertyChanged(nameof (ConnectionName));
        }
    }

    public string Strategy { get; }

    /// <summary>
    /// Fields are assigned directly here, so no PropertyChanged is raised for the initial values.
    /// </summary>
    public Provider(
        string strategy,
        string displayName,
        string connectionName,
        IAuth0Client loginClient,
        IAuthenticationApiClient authenticationApiClient,
        TenantInfoResource tenantInfo)
    {
        this._loginClient = loginClient;
        this._authenticationApiClient = authenticationApiClient;
        this._tenantInfo = tenantInfo;
        this.Strategy = strategy;
        this._displayName = displayName;
        this._connectionName = connectionName;
    }

    public async Task<User> LoginAsync(IEnumerable<string> serviceNames)
    {
        User user = new User()
        {
            TenantInfo = _tenantInfo
        };
        LoginResult profileLoginResult = null;
        // Requested names the tenant lacks are dropped silently. Distinct keeps the first service
        // for each API identifier, so requesting A, B and C where B and C share an identifier
        // gives two logins.
        List<ServiceResource> loginServices = _tenantInfo.Services
            .Where(s => serviceNames.Contains(s.Name))
            .Distinct(new ServiceResourceApiIdentifierComparer())
            .ToList();
        if (!loginServices.Any())
        {
            throw new AuthException(
                "No valid services provided.  Please provide at least one valid service when initializing the AuthManager.", null, null);
        }
        foreach (var service in loginServices)
        {
            LoginResult loginResult = null;
            // The continuation rethrows the login's inner exception, and the await surfaces it. A
            // cancelled task, or a fault with no inner exception, leaves loginResult null.
            await this._loginClient.LoginAsync(ConnectionName, "openid profile offline_access tenantId:" + this._tenantInfo.TenantId, service.Auth0ApiIdentifier)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        if (t.Exception?.InnerException != null)
                            throw t.Exception.InnerException;
                    }
                    else
                    {
                        if (t.IsCanceled)
                            return;
                        loginResult = t.Result;
                    }
                });
            // A null result skips this service without storing tokens and moves on to the next.
            if (loginResult != null)
            {
                // Any error aborts the whole loop, and tokens already gathered for earlier
                // services are lost with the unreturned user.
                if (loginResult.IsError)
                {
                    // A user cancel becomes LoginCancelledException, and "access_denied" becomes
                    // AuthException with the server's description. Every other error becomes
                    // InvalidOperationException.
                    if (loginResult.Error == Duende.IdentityModel.OidcClient.Browser.BrowserResultType.UserCancel.ToString())
                        throw new LoginCancelledException();
                    if (loginResult.Error == "access_denied")
                        throw new AuthException(loginResult.ErrorDescription, null, null);
                    throw new InvalidOperationException("Could not get token: " + loginResult.Error);
                }
                // This is overwritten on each success, so the profile lookup uses the last
                // service's token.
                profileLoginResult = loginResult;
                user.TokenCache[service.Auth0ApiIdentifier] = new TokenInfo()
                {
                    AccessToken = loginResult.AccessToken,
                    RefreshToken = loginResult.RefreshToken,
                    IdentityToken = loginResult.IdentityToken,
                    AccessTokenExpiration = loginResult.AccessTokenExpiration.ToUtcDateTime(),
                    AuthenticationTime = loginResult.AuthenticationTime.ToUtcDateTime()
                };
            }
        }
        // Null is returned when no login produced a result, for example when every one was
        // cancelled.
        if (profileLoginResult != null)
        {
            user.Auth0User = await this._authenticationApiClient.GetUserInfoAsync(profileLoginResult.AccessToken, new CancellationToken());
            return user;
        }
        return null;
    }
    /// <summary>
    /// Two services count as equal when their API identifiers match, and two nulls also count as
    /// equal.
    /// </summary>
    private class ServiceResourceApiIdentifierComparer : EqualityComparer<ServiceResource>
    {
        public override bool Equals(ServiceResource x, ServiceResource y) => x?.Auth0ApiIdentifier == y?.Auth0ApiIdentifier;

        public override int GetHashCode(ServiceResource obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            return obj.Auth0ApiIdentifier.GetHashCode();
        }
    }
    
    #region Implement INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the name when it is omitted, but the setters pass it explicitly.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    #endregion
}
