/*
 * Drives the home button and two global shortcuts that return the solution center to pane
 * selection. The button is enabled whenever the active deep link names a plugin other than Home.
 * Escape closes an active dialog if there is one and goes home only otherwise; Alt+Up goes home
 * whenever the button is enabled. PadExtra is set when either the navigation or the refresh flag
 * is on, both read once at construction.
 */
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.FeatureFlags.Contracts;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    [Export(typeof(ILeftHeaderItem)), Name("HomeButtonViewModel"), Order(After="BackButtonViewModel"), PartCreationPolicy(CreationPolicy.Shared)]
    public class HomeButtonViewModel : PropertyChangedBase, ILeftHeaderItem
    {
        private readonly ISolutionCenterView _solutionCenterView;
        private bool _isEnabled;
        private readonly IFeatureFlagRepository _featureFlagRepository;
        private bool _padExtra;

        /// <summary>
        /// Only inputManager is required. With a null view IsEnabled stays false for good. With a
        /// null dialog service or shell, Escape acts only as a home key. With null flags, PadExtra
        /// stays false.
        /// </summary>
        [ImportingConstructor]
        public HomeButtonViewModel(
             ISolutionCenterView solutionCenterView,
             IEventAggregator eventAggregator,
             IInputManager inputManager,
             IDialogService dialogService = null,
             IShell shellViewModel = null,
             IFeatureFlagRepository featureFlags = null)
        {
            if (solutionCenterView != null)
            {
                _solutionCenterView = solutionCenterView;
                _solutionCenterView.PropertyChanged += _solutionCenterView_PropertyChanged;
            }

            _featureFlagRepository = featureFlags;
            InitializeGlobalShortcuts(inputManager, dialogService, shellViewModel);

            Nito.Mvvm.NotifyTask.Create(InitializeAsync);
        }

        private void InitializeGlobalShortcuts(IInputManager inputManager, IDialogService dialogService, IShell shellViewModel)
        {
            inputManager.SetGlobalShortcut(new KeyGesture(Key.Escape), new WindowsPresentation.Data.DelegateCommand(async () =>
            {
                // Dialog handling wins over navigation. While a dialog is active Escape never goes
                // home, and a dialog that is not a DialogBase is left open.
                if ((dialogService?.IsAnyDialogActive() ?? false) && shellViewModel != null)
                {
                    // Close dialog if one is active
                    var dialog = dialogService.GetActiveDialog(shellViewModel) as DialogBase;
                    if (dialog != null)
                    {
                        dialog.Close(true);
                    }
                }
                else if (IsEnabled)
                {
                    // Navigate solution center to home tab
                    await Home();
                }
            }));


            // Alt+Up ignores dialogs and checks only IsEnabled.
            inputManager.SetGlobalShortcut(new KeyGesture(Key.Up, ModifierKeys.Alt), new WindowsPresentation.Data.DelegateCommand(async () =>
            {
                if (IsEnabled)
                {
                    await Home();
                }
            }));

        }

        private void _solutionCenterView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to ActiveDeepLink can change enablement; other property changes are
            // ignored.
            if (e.PropertyName == nameof(_solutionCenterView.ActiveDeepLink))
            {
                // A null ActiveDeepLink counts as a null name through the ?. operator. For
                // example, a null link or PluginName "Home" gives false, and any other name gives
                // true.
                IsEnabled = _solutionCenterView.ActiveDeepLink?.PluginName != null
                    && _solutionCenterView.ActiveDeepLink?.PluginName != "Home";
            }
        }

        private async Task InitializeAsync()
        {
            // A missing repository counts as the flag being off, and && then skips the lookup.
            var navigationEnabled = _featureFlagRepository != null
                && await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/NavigationEnabled").ConfigureAwait(false);
            var refreshEnabled = _featureFlagRepository != null
                && await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/RefreshEnabled").ConfigureAwait(false);
            // True when at least one of the two flags is on; false only when both are off or the
            // repository is missing.
            PadExtra = navigationEnabled || refreshEnabled;
        }

        public bool PadExtra
        {
            get
            {
                return _padExtra;
            }
            set
            {
                Set(ref _padExtra, value);
            }
        }

        public async Task Home()
        {
            // IsEnabled is not checked here; both shortcuts check it before calling.
            await _solutionCenterView.ShowPaneSelection(true);
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                Set(ref _isEnabled, value);
            }
        }
    }
}
