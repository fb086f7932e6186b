/*
 * Adapts the sign-on authenticator to ILoginManager. It turns the authenticator's login-state
 * changes into LoggedIn, LoggedOut and TokenRefreshed events, tracks the current user and login
 * flag, and writes status-bar messages. EnsureLoggedIn first offers to download and install the
 * user agent, at most once per instance and only when connectivity allows. It then starts a login
 * if none is active and the agent is installed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Common.Logging;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.InternetStatus.Contracts;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;
using PelsaVik.Redlining.ArcGisDesktop.Interfaces;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.UserAgent.Sdk;
using Res = PelsaVik.Redlining.ArcGisDesktop.Properties.Resources;

namespace PelsaVik.Redlining.ArcGisDesktop.Authentication
{
    public class AuthManagerAdapter : ILoginManager
    {
        private static readonly ILog Log = LogManager.GetLogger<AuthManagerAdapter>();

        private readonly IntPtr _owner;
        private readonly SSOAuthenticator _authenticator;
        private readonly IInternetStatusService _internetStatus;
        private readonly ArcObjectsStatusBar _statusBar;
        private bool _isLoggedIn;
        private User _loggedInUser;
        /// <summary>
        /// Holds the lazily evaluated user-agent install check, which is reset after an install
        /// attempt.
        /// </summary>
        private readonly LatchableLazy<bool> _userAgentInstalled;
        /// <summary>
        /// Set once the user agrees to install and before the attempt, so a failed install is not
        /// retried. A declined prompt leaves it false, so the prompt can appear again on the next
        /// EnsureLoggedIn.
        /// </summary>
        private bool _triedToInstallUserAgent;

        public AuthManagerAdapter(IntPtr owner, SSOAuthenticator authenticator, IInternetStatusService internetStatus, ArcObjectsStatusBar statusBar)
        {
            _owner = owner;
            _authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
            _internetStatus = internetStatus;
            _statusBar = statusBar;
            _authenticator.LoginStatusChanged += AuthenticatorOnLoginStatusChanged;

            _userAgentInstalled = new LatchableLazy<bool>(() => _authenticator.UserAgentInstalled(), true);
        }

        /// <summary>
        /// The flag and user are updated before the event is raised so handlers see the new state.
        /// Logout clears the flag but leaves the last user in LoggedInUser, a token refresh
        /// replaces the user without touching the flag, and unknown states throw.
        /// </summary>
        private void AuthenticatorOnLoginStatusChanged(LoginStates currentLoginState)
        {
            Log.Debug($"Handle LoginStatusChanged: {currentLoginState}");
            switch (currentLoginState)
            {
                case LoginStates.LoggedIn:
                    _isLoggedIn = true;
                    _loggedInUser = _authenticator.LoggedInUser();
                    _statusBar.Message($"Signed in as {_loggedInUser.UserId}");
                    LoggedIn?.Invoke(this, new UserEventArgs(_loggedInUser));
                    break;
                case LoginStates.LoggedOut:
                    _isLoggedIn = false;
                    _statusBar.Message("Signed out");
                    LoggedOut?.Invoke(this, new UserEventArgs(null));
                    break;
                case LoginStates.TokenRefreshed:
                    _loggedInUser = _authenticator.LoggedInUser();
                    TokenRefreshed?.Invoke(this, new UserEventArgs(_loggedInUser));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(currentLoginState), currentLoginState, null);
            }
        }

        public User LoggedInUser => _loggedInUser;
        public event EventHandler<UserEventArgs> LoggedIn;
        public event EventHandler<UserEventArgs> LoggedOut;
        public event EventHandler<UserEventArgs> TokenRefreshed;

        public SSOAuthenticator Authenticator => _authenticator;
        public bool IsLoggedIn => _isLoggedIn;

        public bool UserAgentInstalled => _userAgentInstalled.Value;

        public async Task EnsureLoggedIn()
        {
            if (ShouldTryToInstallUserAgent())
            {
                Log.Debug("User agent is not installed.");
                if (GetUserPermissionToDownloadAndInstallUserAgent())
                {
                    Log.Debug("Attempt to download & install the user agent");
                    _triedToInstallUserAgent = true;

                    try
                    {
                        // The progressor is passed both as the IProgress target and, through
                        // Complete, as a callback that hides the bar.
                        var downloadProgressor = _statusBar.ShowDownloadProgressor("Downloading ArcFM XI SSO User Agent");

                        await _authenticator.InstallUserAgent(downloadProgressor, downloadProgressor.Complete);
                        _statusBar.Message("Installed ArcFM XI SSO User Agent");
                    }
                    catch (Exception e)
                    {
                        // Install errors are logged and shown but not rethrown, so the login check
                        // below still runs.
                        Log.Error("Unable to install user agent", e);
                        _statusBar.Message($"Failed to install ArcFM XI SSO User Agent: {e.Message}");
                    }
                    finally
                    {
                        // Reset runs whether the install succeeded or failed, before
                        // UserAgentInstalled is read again below.
                        _userAgentInstalled.Reset();
                    }
                }
            }

            // If the agent is still not installed, the method returns without logging in and
            // without raising an error.
            if (!_isLoggedIn && UserAgentInstalled)
            {
                Log.Debug("Initiate login");
                try
                {
                    await _authenticator.LoginAsync(_owner);
                }
                catch (LoginCancelledException)
                {
                    // A cancelled login is reported on the status bar and rethrown to the caller;
                    // other login errors propagate unchanged.
                    Log.Info("Login cancelled");
                    _statusBar.Message("Login cancelled");
                    throw;
                }
            }
        }

        public bool ShouldTryToInstallUserAgent()
        {
            // All three must hold: the agent is missing, no install has been tried yet, and
            // connectivity reports it can connect.
            return !UserAgentInstalled && !_triedToInstallUserAgent && _internetStatus.ConnectivityStatus.CanConnect();
        }

        public bool GetUserPermissionToDownloadAndInstallUserAgent()
        {
            Log.Debug("Request permission to download & install user agent");
            // Blocks on a modal Yes/No box, and any answer other than Yes counts as refusal.
            var r = MessageBox.Show(Res.InstallUserAgentPrompt, "Confirm", MessageBoxButton.YesNo);
            Log.Debug($"User responded with [{r}]");
            return r == MessageBoxResult.Yes;
        }

        public void Logout()
        {
            Log.Info("Logout");
            // Blocks the calling thread until the asynchronous logout completes.
            _authenticator.LogoutAsync().GetAwaiter().GetResult();
        }
    }
}
