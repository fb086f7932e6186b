using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Auth0.AuthenticationApi;

using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Client.Auth
{
    /// <summary>
    /// <para>
    /// Provides a set of methods and properties that help with the management of
    /// user authentication.
    /// </para>
    /// <para>
    /// This interface derives from <see cref="INotifyPropertyChanged"/>, which
    /// makes it easier to respond to changes such as the <see cref="TenantInfo"/>
    /// being updated during login.
    /// </para>
    /// </summary>
    public interface IAuthManager : INotifyPropertyChanged, IAuthLogin
    {
        /// <summary>
        /// App information needed to authenticate with Auth0.
        /// </summary>
        Auth0AppInfoResource App { get; }

        /// <summary>
        /// A set, so each service name is held at most once.
        /// </summary>
        ISet<string> ServicesToLoginTo { get; }

        /// <summary>
        /// <para>
        /// Once a user has logged in successfully with Auth0, this gives
        /// information about the tenant the user belongs to.
        /// </para>
        /// <para>
        /// Listen for <see cref="PropertyChangedEventArgs">
        /// PropertyChangedEventArgs</see> when <see cref="TenantInfo"/> is
        /// updated to know when this property has been populated.
        /// </para>
        /// </summary>
        TenantInfoResource TenantInfo { get; }

        /// <summary>
        /// Raised with the signed-in user once a login completes.
        /// </summary>
        event EventHandler<UserEventArgs> LoggedIn;

        /// <summary>
        /// SessionId that is generated when user logs in.
        /// </summary>
        Guid SessionId { get; }

        Task SetUser(User user);

        IAuthenticationApiClient AuthenticationApiClient { get; }

        IAuth0Client LoginClient { get; }

        /// <summary>
        /// Fetches the user's profile using the token from their identity provider.
        /// </summary>
        Task RetrieveProfileWithIdpToken(User user);

        /// <summary>
        /// Each entry pairs a key with the token details to check; the result reports whether a
        /// refresh token was revoked.
        /// </summary>
        Task<bool> CheckForRevokedRefreshTokenAsync(IEnumerable<KeyValuePair<string, TokenInfo>> tokensToRefresh);

        /// <summary>
        /// Signs in again from stored refresh tokens instead of prompting the user.
        /// </summary>
        Task<User> LoginFromRefreshTokenAsync(IEnumerable<KeyValuePair<string, TokenInfo>> tokensToRefresh);

        bool IsLoggingOut { get; }

        /// <summary>
        /// Prepares sign-in for the named organization.
        /// </summary>
        Task Initialize(string organizationName);

        /// <summary>
        /// Drops the organization chosen by Initialize.
        /// </summary>
        void ClearOrganization();
    }
}
