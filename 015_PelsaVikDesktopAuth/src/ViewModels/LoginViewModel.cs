using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Auth0.Windows;
using Caliburn.Micro;
using Common.Logging;
using Newtonsoft.Json;
using PelsaVik.Desktop.Auth.Properties;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Desktop.Auth.ViewModels
{
    /// <summary>
    /// View model for the sign-in screen: restores a saved organization and session on load,
    /// otherwise lists the organization's sign-in providers for the user to pick.
    /// </summary>
    public sealed class LoginViewModel : Screen
    {
        private readonly System.Windows.Forms.IWin32Window _window;
        private readonly IAuthenticationSettingsStorage _settingsStorage;
        private readonly IMinimumRequirementsEvaluator _minimumRequirementEvaluator;
        private readonly ILog _log;
        private bool _providersLoading;
        private string _organizationName;
        private string _error;
        private bool _loading;
        private string _loginToLabel;
        private string _currentOrganizationLabel;

        /// <summary>
        /// Without an evaluator every authenticated user is accepted, because Login treats a null
        /// evaluator as meeting requirements.
        /// </summary>
        public LoginViewModel(IAuthManager authManager, IAuthenticationSettingsStorage settingsStorage, ILog log)
            : this(authManager, settingsStorage, null, log)
        {
        }
        
		/// <summary>
		/// The window handle is read once here, so later Provider instances get the window the auth
		/// manager had at construction.
		/// </summary>
		public LoginViewModel(IAuthManager authManager, IAuthenticationSettingsStorage settingsStorage, IMinimumRequirementsEvaluator minimumRequirementEvaluator, ILog log)
        {
            _window = authManager.Window;
            AuthManager = authManager;
            _settingsStorage = settingsStorage;
            _minimumRequirementEvaluator = minimumRequirementEvaluator;
            _log = log;
        }

        public IAuthManager AuthManager { get; }

        public string OrganizationName
        {
            get { return _organizationName; }
            set
            {
                // The equality checks in these setters keep NotifyOfPropertyChange from firing
                // when a binding writes back the same value.
                if (value == _organizationName)
                {
                    return;
                }
                _organizationName = value;
                NotifyOfPropertyChange(() => OrganizationName);
            }
        }

        private bool _organizationNameSelectionIsVisible = true;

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

                // Any change of visibility clears the current error, so switching between
                // organization entry and provider list drops stale messages.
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

        private ObservableCollection<Provider> _providers = new ObservableCollection<Provider>();

        public ObservableCollection<Provider> Providers
        {
            get { return _providers; }
            set
            {
                // A null assignment is ignored, so bindings always see a non-null collection.
                if (value == null)
                {
                    return;
                }

                _providers = value;
                NotifyOfPropertyChange("Providers");
            }
        }

        /// <summary>
        /// Returns false instead of throwing; any failure from AuthManager.Initialize becomes the
        /// generic "organization not retrieved" error.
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

        /// <summary>
        /// Guarded by _loading so a second Loaded event while the first is still awaiting does
        /// nothing. On an early return after a failed Initialize, _loading stays true, so later
        /// loads are skipped too.
        /// </summary>
        public async void OnLoaded(ActionExecutionContext context)
        {
            if (_loading)
            {
                return;
            }

           
            _loading = true;

            var organizationName = await _settingsStorage.GetOrganizationNameAsync();
            // A saved organization hides the organization field and goes straight to sign-in.
            if (!string.IsNullOrWhiteSpace(organizationName))
            {
                OrganizationNameSelectionIsVisible = false;
            }

            OrganizationName = organizationName;

            if (!string.IsNullOrWhiteSpace(OrganizationName))
            {
                if (!await Initialize())
                {
                    FormLoading = false;
                    return;
                }

                try
                {
                    var previousUser = await _settingsStorage.GetUserAsync();
                    var refreshToken = await _settingsStorage.GetRefreshTokenAsync();

                    if (!string.IsNullOrWhiteSpace(refreshToken))
                    {
                        if (previousUser != null)
                        {
                            // The saved session is reused only while at least 90 seconds remain on
                            // the ID token. With expiry at 12:00:00 UTC, reuse stops at 11:58:30.
                            var tempTime = previousUser.Auth0User.IdTokenExpiresAt.Subtract(TimeSpan.FromMinutes(1.5));
                            //check to see if enough time is left on the token for what we need to do
                            if (DateTime.UtcNow < tempTime)
                            {
                                //we can use the existing data
                                var dUser = await AuthManager.LoginFromRefreshTokenAsync(refreshToken, false);

                                if (dUser == null)
                                {
                                    throw new InvalidOperationException("Could not refresh login from refresh token. Please try again.");
                                }

                                //set the tenant information
                                previousUser.TenantInfo = AuthManager.TenantInfo;
                                await AuthManager.SetUser(previousUser);
                                // Submit loads the provider list even though the user is already
                                // set.
                                await Submit(); //open the app if needed
                                FormLoading = false;
                                _loading = false;
                                return; //skip any auth0 server calls
                            }
                        }

                        //need to refresh the tokens
                        var user = await AuthManager.LoginFromRefreshTokenAsync(refreshToken, true);

                        if (user == null)
                        {
                            throw new InvalidOperationException("Could not refresh login from refresh token. Please try again.");
                        }

                        await AuthManager.RetrieveProfileWithIdpToken(user);
                        await AuthManager.SetUser(user);
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the client is logged out and both the saved user and refresh
                    // token are cleared, so the next load will not retry the same bad token.
                    _log.Error("Could not log in", ex);

                    Error = ex.Message + Environment.NewLine + Resources.Login_UnknownErrorExtraMessage;

                    AuthManager?.LoginClient?.Logout(AuthManager.Window);
                    await _settingsStorage.SetUserAsync(null);
                    await _settingsStorage.SetRefreshTokenAsync(null);
                }

                // Runs whether or not the session was restored, so the provider list is always
                // filled for a known organization.
                await Submit();
            }

            FormLoading = false;
            _loading = false;
        }

        public async void KeyDown(ActionExecutionContext context)
        {
            var keyEventArgs = context.EventArgs as KeyEventArgs;
            // Only the Return key submits; a non-key event gives a null cast and is ignored.
            if (keyEventArgs?.Key != Key.Return)
            {
                return;
            }

            await Submit();
        }

        public async void Login(Provider provider)
        {
            Error = null;

            FormLoading = true;

            try
            {
                // A null user means no sign-in happened, and no error is shown.
                var user = await provider.Login(AuthManager.MainApp.Name, AuthManager.OtherAppsToLoginTo);

                if (user != null)
                {
                    string failureMessage = null;
                    // A null evaluator counts as passing. If it refuses, the user is logged out of
                    // the client and nothing is saved.
                    if (_minimumRequirementEvaluator?.MeetsRequirements(user, out failureMessage) ?? true)
                    {
                        await AuthManager.RetrieveProfileWithIdpToken(user);
                        // Saving last connection and refresh token comes before SetUser, so the
                        // stored session exists once the user is set.
                        await _settingsStorage.SetLastConnectionAsync(provider.ConnectionName);
                        await _settingsStorage.SetRefreshTokenAsync(user.Auth0User.RefreshToken);
                        await AuthManager.SetUser(user);
                    }
                    else
                    {
                        Error = failureMessage;
                        AuthManager?.LoginClient?.Logout(AuthManager.Window);
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message + Environment.NewLine +
                           Resources.Login_UnknownErrorExtraMessage;

                AuthManager?.LoginClient?.Logout(AuthManager.Window);
            }

            FormLoading = false;
        }

        /// <summary>
        /// Clears both the in-memory and saved organization and the last connection, then shows
        /// organization entry again.
        /// </summary>
        public async Task ResetOrganizationName()
        {
            OrganizationName = null;
            AuthManager.ClearOrganization();
            await _settingsStorage.SetOrganizationNameAsync(null);
            await _settingsStorage.SetLastConnectionAsync(null);
            OrganizationNameSelectionIsVisible = true;
            Error = null;
        }

        public async Task Submit()
        {
            // Cleared first so providers of a previous organization never stay visible, even when
            // initialization fails below.
            Providers.Clear();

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

            // A missing MainApp after initialization counts as an unknown organization.
            if (AuthManager.MainApp != null)
            {
                OrganizationNameSelectionIsVisible = false;
                ProvidersLoading = true;
                await _settingsStorage.SetOrganizationNameAsync(OrganizationName);
                // Initialize runs again here even when it ran above, after the name is saved.
                await AuthManager.Initialize(OrganizationName);
                LoginToLabel = string.Format(Resources.LoginTo_LabelFormat, AuthManager.TenantInfo.TenantAlias);
                CurrentOrganizationLabel = string.Format(Resources.SwitchOrganization_TextFormat, AuthManager.TenantInfo.TenantId);
                await GetConnections(AuthManager.MainApp);
                ProvidersLoading = false;
            }
            else
            {
                Error = Resources.Login_Organization_Not_Found;
                AuthManager.ClearOrganization();
            }
        }

        private async Task GetConnections(Auth0AppInfoResource app)
        {
            try
            {
                // The tenant's Auth0Domain must be an absolute URI or the Uri constructor throws,
                // which the catch below swallows and leaves the list empty.
                var client = new HttpClient
                {
                    BaseAddress = new Uri(AuthManager.TenantInfo.Auth0Domain)
                };

                var response = await client.GetAsync($"/public/api/{app.ClientId}/connections");

                var connections = await response.Content.ReadAsAsync<IEnumerable<Connection>>();

                // Only enabled connections with a corporate, Microsoft or OAuth2 strategy are
                // listed.
                var validConnections = connections
                    .Where(c => c.Status && (
                                    c.Strategy == "ad" ||
                                    c.Strategy == "adfs" ||
                                    c.Strategy == "samlp" ||
                                    c.Strategy == "windowslive" ||
                                    c.Strategy == "oauth2"))
                    .ToArray();

                // The strategy is appended to the corporate label only when two or more corporate
                // connections exist, e.g. "ad" and "samlp" give two distinguishable entries.
                var showAdName = validConnections.Count(c => c.Strategy.StartsWith("ad") || c.Strategy == "samlp") >= 2;

                foreach (var connection in validConnections)
                {
                    var displayName = string.Empty;
                    switch (connection.Strategy)
                    {
                        case "ad":
                        case "adfs":
                        case "samlp":
                            displayName = showAdName ? $"{Resources.Login_Corporate_Account} ({connection.Strategy.ToUpper()})" : Resources.Login_Corporate_Account;
                            break;
                        case "windowslive":
                            displayName = Resources.Login_Microsoft_Account;
                            break;
                        case "oauth2":
                            // OAuth2 connections are kept only when their name has one of these
                            // two prefixes; others are skipped.
                            if (connection.Name.StartsWith("ESRI-Portal"))
                            {
                                displayName = Resources.Login_Portal_for_ArcGIS;
                            }
                            else if (connection.Name.StartsWith("ESRI-AGOL"))
                            {
                                displayName = Resources.Login_ArcGIS_Online;
                            }
                            else
                            {
                                continue;
                            }

                            break;
                        default:
                            continue;
                    }

                    Providers.Add(new Provider(displayName, connection.Name, AuthManager.LoginClient, AuthManager.TenantInfo, _window));
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; no Error is set, so the user sees an
                // empty list.
                Console.WriteLine(ex);
            }
        }
    }
}
