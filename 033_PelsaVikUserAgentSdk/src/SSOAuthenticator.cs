using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using PelsaVik.Client.Auth;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Desktop;

namespace PelsaVik.UserAgent.Sdk
{
    /// <summary>
    /// What an application asks of the sign-in agent: its Auth0 app, the services to get tokens for
    /// and the roles of which the user must hold one; and, in place of the agent's own, the kept
    /// settings (organization, tenancy address, last connection, user) and the sign-in page.
    /// </summary>
    public class SSOAuthenticatorConfiguration
    {
        public string AppName { get; set; }

        public string[] ServicesToLoginTo { get; set; }

        public string[] MinimumAllowedRoles { get; set; }

        public IAuthenticationSettingsStorage Settings { get; set; }

        public IAuth0ClientFactory SignInHost { get; set; }
    }

    /// <summary>
    /// Client of the local sign-in agent: one sign-in shared through the agent, made with the
    /// client sign-in classes (AuthManager) and reported as LoginStates. A caller that gives no
    /// settings or sign-in page gets the agent's own: its settings kept in the blob caches (set
    /// BlobCache.ApplicationName first), and AgentSignInPage.
    /// </summary>
    public class SSOAuthenticator
    {
        private readonly SSOAuthenticatorConfiguration _configuration = new SSOAuthenticatorConfiguration();
        private AuthManager _manager;

        public SSOAuthenticator(Action<SSOAuthenticatorConfiguration> configure)
        {
            configure?.Invoke(_configuration);
            _configuration.Settings = _configuration.Settings ?? new AuthenticationSettingsStorage(BlobCache.Secure, BlobCache.UserAccount);
            _configuration.SignInHost = _configuration.SignInHost ?? AgentSignInPage;
        }

        /// <summary>
        /// The agent's own sign-in page.
        /// </summary>
        public static IAuth0ClientFactory AgentSignInPage { get; set; } = new WpfAuth0ClientFactory();

        public event Action<LoginStates> LoginStatusChanged;

        public User LoggedInUser() => _manager?.User;

        /// <summary>
        /// The agent is there when it knows an organization to sign in to.
        /// </summary>
        public bool UserAgentInstalled() => !string.IsNullOrEmpty(Task.Run(OrganizationNameAsync).GetAwaiter().GetResult());

        /// <summary>
        /// The organization the agent keeps, else the host's appSettings "OrganizationName".
        /// </summary>
        private async Task<string> OrganizationNameAsync()
        {
            var kept = await _configuration.Settings.GetOrganizationNameAsync();
            return string.IsNullOrEmpty(kept) ? ConfigurationManager.AppSettings["OrganizationName"] : kept;
        }

        /// <summary>
        /// The agent's installer is not served, so installing fails once the progress is closed.
        /// </summary>
        public Task InstallUserAgent(IProgress<int> progress, Action completed)
        {
            completed?.Invoke();
            return Task.FromException(new NotSupportedException("The sign-in agent's installer is not available."));
        }

        /// <summary>
        /// Signs in to the organization the agent keeps, through the connection used last (else the
        /// first one offered). The agent shows its own page, so the owner window is not used.
        /// </summary>
        public async Task LoginAsync(IntPtr owner)
        {
            if (!UserAgentInstalled())
            {
                throw new InvalidOperationException("The sign-in agent is not installed.");
            }
            var manager = Manager();
            if (manager.App == null)
            {
                await manager.Initialize(await OrganizationNameAsync());
            }
            var providers = (await manager.GetConnectionsAsync()).ToList();
            var lastConnection = await _configuration.Settings.GetLastConnectionAsync();
            await manager.LoginAsync(providers.FirstOrDefault(p => p.ConnectionName == lastConnection) ?? providers.First());
        }

        public Task LogoutAsync() => _manager?.LogoutAsync() ?? Task.CompletedTask;

        private AuthManager Manager()
        {
            if (_manager == null)
            {
                var roles = _configuration.MinimumAllowedRoles;
                _manager = new AuthManager(_configuration.AppName, _configuration.ServicesToLoginTo, _configuration.Settings,
                    roles == null ? null : new GroupPrivilegeEvaluator(roles), _configuration.SignInHost);
                _manager.LoggedIn += (sender, e) => LoginStatusChanged?.Invoke(LoginStates.LoggedIn);
                _manager.LoggedOut += (sender, e) => LoginStatusChanged?.Invoke(LoginStates.LoggedOut);
                _manager.TokenRefreshed += (sender, e) => LoginStatusChanged?.Invoke(LoginStates.TokenRefreshed);
            }
            return _manager;
        }
    }
}
