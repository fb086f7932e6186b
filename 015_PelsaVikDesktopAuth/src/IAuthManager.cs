/*
 * Contract for an auth manager that notifies bindings of property changes. It resolves and clears
 * an organization's tenant, holds the current user, logs in from a refresh token, retrieves
 * profiles and logs out.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using PelsaVik.Desktop.Auth;
using Auth0.Windows;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Desktop.Auth
{
    public interface IAuthManager : INotifyPropertyChanged
    {
        System.Windows.Forms.IWin32Window Window { get; }

        Auth0AppInfoResource MainApp { get; }
        ISet<string> OtherAppsToLoginTo { get; }

        TenantInfoResource TenantInfo { get; }


        /// <summary>
        /// The refresh and login events pass the user in UserEventArgs, and the two logout events
        /// carry no data.
        /// </summary>
        event System.EventHandler<UserEventArgs> TokenRefreshed;

        event System.EventHandler<UserEventArgs> LoggedIn;

        event System.EventHandler LoggingOut;

        event System.EventHandler LoggedOut;

        User User { get; }

        Task SetUser(User user);

        Auth0Client LoginClient { get; }

        Task RetrieveProfileWithIdpToken(User user);

        Task<User> LoginFromRefreshTokenAsync(string refreshToken, bool renewDelegationTokens);

        bool IsLoggingOut { get; }

        Task LogoutAsync();

        Task Initialize(string organizationName);

        void ClearOrganization();
    }
}
