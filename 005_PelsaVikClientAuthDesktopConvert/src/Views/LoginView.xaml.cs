/*
 * Code-behind that turns the view's Loaded, KeyDown and provider-button Click events into calls on
 * the LoginViewModel held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Desktop.ViewModels;

namespace PelsaVik.Client.Auth.Desktop.Views
{
    /// <summary>
    /// Hands the view's load, key and provider clicks to its LoginViewModel.
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null while DataContext is unset or of another type; each handler then does nothing.
        /// </summary>
        private LoginViewModel ViewModel => DataContext as LoginViewModel;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded(new ActionExecutionContext { EventArgs = e });
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            ViewModel?.KeyDown(new ActionExecutionContext { EventArgs = e });
        }

        private void OnProviderClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be an IProvider; anything else throws
            // InvalidCastException.
            ViewModel?.Login((IProvider)((FrameworkElement)sender).DataContext);
        }
    }
}
