/*
 * Drives a Caliburn.Micro login screen that restores a saved organization and session on load, or
 * else lets the user enter an organization, submit it and pick a sign-in provider. OnLoaded reads
 * the stored organization name and initializes the auth manager for it. It then reuses or
 * refreshes a saved user before calling Submit. Submit resolves the tenant if needed, stores the
 * organization name, fills the labels and reloads Providers, and Login hands the chosen provider
 * to the auth manager. The bindable properties raise change notifications only when their value
 * differs, and FormLoading, ProvidersLoading and Error report progress and failures to the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Common.Logging;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Properties;
using PelsaVik.Services.Common.SDK.Exceptions;
using ILog = Common.Logging.ILog;
using LogManager = Common.Logging.LogManager;

namespace PelsaVik.Client.Auth.Desktop.ViewModels
{
    public sealed class LoginViewModel : Screen
    {
        private readonly IAuthenticationSettingsStorage _settingsStorage;
        private readonly ILog _log = LogManager.GetLogger(typeof(LoginViewModel));
        private bool _providersLoading;
        private string _organizationName;
        private string _error;
        /// <summary>
        /// Re-entry guard for OnLoaded, kept apart from the bound FormLoading flag.
        /// </summary>
        private bool _loading;
        private string _loginToLabel;
        private string _currentOrganizationLabel;

        /// <summary>
        /// The auth manager checks the tenant and minimum requirements of a signed-in user.
        /// </summary>
        public LoginViewModel(IAuthManager authManager, IAuthenticationSettingsStorage settingsStorage)
        {
            AuthManager = authManager;
            _settingsStorage = settingsStorage;
        }

        public IAuthManager AuthManager { get; }

        public string OrganizationName
        {
            get { return _organizationName; }
            set
            {
                if (value == _organizationName)
                {
                    return;
                }
                _organizationName = value;
                NotifyOfPropertyChange(() => OrganizationName);
            }
        }

        /// <summary>
        /// Starts true, so the organization entry is shown unless a stored name hides it.
        /// </summary>
        private bool _organizationNameSelectionIsVisible = true;

        /// <summary>
        /// Starts true, so the view shows its loading state until OnLoaded finishes.
        /// </summary>
        private bool _formLoading = true;

        public bool FormLoading
        {
            get
            {
                return _formLoading;
            }
            set
            {
                if (value == _formLoading)
                {
                    return;
                }

                _formLoading = value;
                NotifyOfPropertyChange(nameof(FormLoading));
            }
        }

        public bool ProvidersLoading
        {
            get { return _providersLoading; }
            set
            {
                if (value == _providersLoading)
                {
                    return;
                }

                _providersLoading = value;
                NotifyOfPropertyChange("ProvidersLoading");
            }
        }

        public bool OrganizationNameSelectionIsVisible
        {
            get { return _organizationNameSelectionIsVisible; }
            set
            {
                if (value == _organizationNameSelectionIsVisible)
                {
                    return;
                }

                // Any switch between organization entry and provider selection drops the previous
                // error.
                Error = null;

                _organizationNameSelectionIsVisible = value;
                NotifyOfPropertyChange("OrganizationNameSelectionIsVisible");
            }
        }

        public string LoginToLabel
        {
            get { return _loginToLabel; }
            set
            {
                if (value == _loginToLabel)
                {
                    return;
                }

                _loginToLabel = value;
                NotifyOfPropertyChange("LoginToLabel");
            }
        }

        public string CurrentOrganizationLabel
        {
            get { return _currentOrganizationLabel; }
            set
            {
                if (value == _currentOrganizationLabel)
                {
                    return;
                }

                _currentOrganizationLabel = value;
                NotifyOfPropertyChange("CurrentOrganizationLabel");
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                if (value == _error)
                {
                    return;
                }

                _error = value;
                NotifyOfPropertyChange("Error");
            }
        }

        /// <summary>
        /// Set to a non-null collection here, and the setter rejects null, so Submit can clear it
        /// without a null check.
        /// </summary>
        private ObservableCollection<IProvider> _providers = new ObservableCollection<IProvider>();

        public ObservableCollection<IProvider> Providers
        {
            get { return _providers; }
            set
            {
                if (value == null)
                {
                    return;
                }

                _providers = value;
                NotifyOfPropertyChange("Providers");
            }
        }

        /// <summary>
        /// Wraps AuthManager.Initialize: any exception becomes the not-retrieved message in Error
        /// and a false result, so callers only branch on the bool.
        /// </summary>
        private async Task<bool> Initialize()
        {
            try
            {
                await AuthManager.Initialize(OrganizationName);
            }
            catch
            {
                Error = Resources.Login_Organization_Not_Retrieved;
                return false;
            }

            return true;
        }

        public async void OnLoaded(ActionExecutionContext context)
        {
            // A second load event that arrives while the first is still awaiting is ignored.
            if (_loading)
            {
                return;
            }

           
            _loading = true;

            var organizationName = await _settingsStorage.GetOrganizationNameAsync();
            if (!string.IsNullOrWhiteSpace(organizationName))
            {
                // The entry is hidden before the name is assigned, and this setter also clears
                // Error.
                OrganizationNameSelectionIsVisible = false;
            }

            OrganizationName = organizationName;

            // With no stored organization the form just stops loading and waits for the user to
            // enter one.
            if (!string.IsNullOrWhiteSpace(OrganizationName))
            {
                // A failed tenant lookup leaves the error from Initialize on screen and skips the
                // session restore.
                if (!await Initialize())
                {
                    FormLoading = false;
                    return;
                }

                try
                {
                    var previousUser = await _settingsStorage.GetUserAsync();

                    // The saved user's tokens carry the refresh tokens.
                    if (previousUser != null && previousUser.TokenCache.Any())
                    {
                        // The saved session is reused only while at least 90 seconds remain on
                        // every access token. With expiry at 12:00:00 UTC, reuse stops at 11:58:30.
                        //check to see if enough time is left on the token for what we need to do
                        if (previousUser.TokenCache.Values.All(t => DateTime.UtcNow < t.AccessTokenExpiration.Subtract(TimeSpan.FromMinutes(1.5))))
                        {
                            //we can use the existing data
                            if (!await AuthManager.CheckForRevokedRefreshTokenAsync(previousUser.TokenCache))
                            {
                                // A false result from the check throws, so the catch below clears
                                // the stored session.
                                throw new InvalidOperationException("Could not refresh login from refresh token. Please try again.");
                            }

                            //set the tenant information
                            previousUser.TenantInfo = AuthManager.TenantInfo;
                            await AuthManager.SetUser(previousUser);
                            // This path returns early, so the shared Submit after the try block is
                            // not run a second time.
                            await Submit(); //open the app if needed
                            FormLoading = false;
                            _loading = false;
                            return; //skip any auth0 server calls
                        }

                        //need to refresh the tokens
                        var user = await AuthManager.LoginFromRefreshTokenAsync(previousUser.TokenCache);

                        // A null user from the refresh is handled like any other failure by the
                        // catch below.
                        if (user == null)
                        {
                            throw new InvalidOperationException("Could not refresh login from refresh token. Please try again.");
                        }

                        // The refreshed user gets its profile before it becomes the current user.
                        await AuthManager.RetrieveProfileWithIdpToken(user);
                        await AuthManager.SetUser(user);
                    }
                }
                catch (Exception ex)
                {
                    // On any failure both the saved user and refresh token are cleared, so the
                    // next load will not retry the same bad token.
                    _log.Error("Could not log in", ex);

                    Error = ex.Message + Environment.NewLine + Resources.Login_UnknownErrorExtraMessage;

                    await _settingsStorage.SetUserAsync(null);
                    await _settingsStorage.SetRefreshTokenAsync(null);
                }

                // Runs after a restored session, after a failed restore, and when no user was
                // saved, so the provider list is filled in each of these cases.
                await Submit();
            }

            FormLoading = false;
            _loading = false;
        }

        public async void KeyDown(ActionExecutionContext context)
        {
            // Events that are not key events give null here, and null never equals Return, so only
            // the Return key submits.
            var keyEventArgs = context.EventArgs as KeyEventArgs;
            if (keyEventArgs?.Key != Key.Return)
            {
                return;
            }

            await Submit();
        }

        /// <summary>
        /// Errors other than cancellation show their message, and FormLoading stays set for the
        /// whole call.
        /// </summary>
        public async void Login(IProvider provider)
        {
            Error = null;

            FormLoading = true;

            try
            {
                // The auth manager checks the user, saves the last connection and the user, and
                // sets it; a cancelled sign-in shows no error.
                await AuthManager.LoginAsync(provider);
            }
            catch (LoginCancelledException)
            {
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

            FormLoading = false;
        }

        public async Task ResetOrganizationName()
        {
            OrganizationName = null;
            AuthManager.ClearOrganization();
            await _settingsStorage.SetOrganizationNameAsync(null);
            await _settingsStorage.SetLastConnectionAsync(null);
            OrganizationNameSelectionIsVisible = true;
            // Cleared explicitly because the visibility setter clears Error only when its value
            // changes, which does not happen if the entry was already shown.
            Error = null;
        }

        public async Task Submit()
        {
            // Cleared first, so a repeated submit does not append the same providers twice.
            Providers.Clear();

            // The tenant is looked up only when TenantInfo is missing, and a failed lookup returns
            // with the error already set.
            if (AuthManager.TenantInfo == null)
            {
                FormLoading = true;

                var success = await Initialize();
                FormLoading = false;

                if (!success)
                {
                    return;
                }
            }

            // A missing App after initialization counts as an unknown organization.
            if (AuthManager.App != null)
            {
                OrganizationNameSelectionIsVisible = false;
                ProvidersLoading = true;
                // The name is stored only after the organization resolves to an App, so an unknown
                // name is never saved.
                await _settingsStorage.SetOrganizationNameAsync(OrganizationName);
                // Runs again even when the lookup above has just run, and the labels below read
                // TenantInfo after it.
                await AuthManager.Initialize(OrganizationName);
                // The alias fills the login label and the tenant ID fills the switch-organization
                // text, each through a resource format string.
                LoginToLabel = string.Format(Resources.LoginTo_LabelFormat, AuthManager.TenantInfo.TenantAlias);
                CurrentOrganizationLabel = string.Format(Resources.SwitchOrganization_TextFormat, AuthManager.TenantInfo.TenantId);
                await GetConnections();
                ProvidersLoading = false;
            }
            else
            {
                // The entry stays visible with the error, since OrganizationNameSelectionIsVisible
                // is not changed on this branch.
                Error = Resources.Login_Organization_Not_Found;
                AuthManager.ClearOrganization();
            }
        }

        private async Task GetConnections()
        {
            try
            {
                // The auth manager lists the organization's enabled connections with their display
                // names.
                foreach (var provider in await AuthManager.GetConnectionsAsync())
                {
                    // Each Add raises its own change on the bound collection.
                    Providers.Add(provider);
                }
            }
            catch (Exception ex)
            {
                // A failure is only written to the console, providers added before it remain, and
                // Submit still resets ProvidersLoading.
                Console.WriteLine(ex);
            }
        }
    }
}
