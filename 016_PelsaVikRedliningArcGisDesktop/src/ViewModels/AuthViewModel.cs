/*
 * A MEF-exported Caliburn screen that wraps a LoginViewModel built from the injected auth manager,
 * settings storage and requirements evaluator. It hides its window when a user logs in, and it
 * turns a window close into a hide, so the view instance is kept and can be shown again.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using Common.Logging;
using PelsaVik.Desktop.Auth;
using PelsaVik.Desktop.Auth.ViewModels;

namespace PelsaVik.Redlining.ArcGisDesktop.ViewModels
{
    [Export(typeof (AuthViewModel))]
    internal class AuthViewModel : Screen
    {
        private static readonly ILog Log = LogManager.GetLogger<AuthViewModel>();

        public IAuthManager AuthManager { get; set;}
        public LoginViewModel LoginViewModel { get; set; }


        /// <summary>
        /// MEF supplies all three dependencies, and the class logger is passed on to the login view
        /// model.
        /// </summary>
        [ImportingConstructor]
        public AuthViewModel(IAuthManager authManager,
            IAuthenticationSettingsStorage authSettingsStorage, IMinimumRequirementsEvaluator minimumRequirements)
        {
            AuthManager = authManager;
            LoginViewModel = new LoginViewModel(AuthManager, authSettingsStorage, minimumRequirements, Log);

            // Subscribing here means every successful login hides the window through ResetForm.
            AuthManager.LoggedIn += AuthManager_LoggedIn;
            AuthManager.LoggedOut += AuthManager_LoggedOut;
        }

        private void AuthManager_LoggedIn(object sender, UserEventArgs e)
        {
            ResetForm();
        }

        private void AuthManager_LoggedOut(object sender, System.EventArgs e)
        {
        }

        public async void Logout()
        {
           await AuthManager.LogoutAsync();
        }

        public void OnClosing(ActionExecutionContext context)
        {
            var cancelEventArgs = context.EventArgs as System.ComponentModel.CancelEventArgs;

            if (cancelEventArgs != null)
            {
                // Cancelling the close keeps the window object alive; ResetForm then hides it
                // instead.
                cancelEventArgs.Cancel = true;
            }
            ResetForm();
        }

        /// <summary>
        /// GetView(null) fetches the view attached under the default context, which this cast
        /// requires to be a Window.
        /// </summary>
        private void ResetForm()
        {
            ((Window) this.GetView(null)).Hide();

        }
    }
}
