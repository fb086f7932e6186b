/*
 * Drives the refresh button. F5 and the button both run RefreshView, which reloads the solution
 * center's active item through a ConfirmingActionPanelViewModel. The button is enabled when the
 * active deep link names a plugin other than Home, the same rule the home button uses. It is shown
 * when the SolutionCenter/RefreshEnabled flag is on, and PadExtra follows the navigation flag.
 * IsVisible is cleared during a refresh, which hides the button and blocks a second refresh until
 * the first completes.
 */
using Caliburn.Micro;
using Nito.Mvvm;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.FeatureFlags.Contracts;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    [Export(typeof(ILeftHeaderItem)), Name("RefreshButtonViewModel"), Order(After="", Before="HomeButtonViewModel"), Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class RefreshButtonViewModel : PropertyChangedBase, ILeftHeaderItem
    {
        private bool _isEnabled;
        private readonly ISolutionCenterView _solutionCenterView;
        private bool _isVisible;
        private readonly IFeatureFlagRepository _featureFlagRepository;
        private bool _padExtra;

        [ImportingConstructor]
        public RefreshButtonViewModel(
             ISolutionCenterView solutionCenterView,
             IInputManager inputManager,
             INotificationService notificationService,
             IFeatureFlagRepository featureFlagRepository)
        {

            // With a null view no handler is attached, so IsEnabled stays false and F5 never
            // refreshes.
            if (solutionCenterView != null)
            {
                _solutionCenterView = solutionCenterView;
                _solutionCenterView.PropertyChanged += _solutionCenterView_PropertyChanged;
            }

            _featureFlagRepository = featureFlagRepository;
            // Created once and exposed, so the view and RefreshView use the same panel.
            ConfirmDialog = new ConfirmingActionPanelViewModel(notificationService);

            inputManager.SetGlobalShortcut(new KeyGesture(Key.F5), new WindowsPresentation.Data.DelegateCommand(async () =>
            {
                // F5 checks only IsEnabled; RefreshView then also checks IsVisible.
                if (IsEnabled)
                {
                    await RefreshView();
                }
            }));

            Nito.Mvvm.NotifyTask.Create(InitializeAsync);
        }

        public ConfirmingActionPanelViewModel ConfirmDialog { get; }

        private async Task InitializeAsync()
        {
            // A missing repository, or a lookup that returns false, leaves the button hidden, and
            // a hidden button makes RefreshView return early.
            var isEnabled = _featureFlagRepository != null
                && await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/RefreshEnabled").ConfigureAwait(false);
            IsVisible = isEnabled;
            var padEnabled = _featureFlagRepository != null
                && await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/NavigationEnabled").ConfigureAwait(false);
            PadExtra = padEnabled;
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

        private void _solutionCenterView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_solutionCenterView.ActiveDeepLink))
            {
                // Same rule as the home button: a null link or the Home plugin disables, and any
                // other plugin name enables.
                IsEnabled = (_solutionCenterView.ActiveDeepLink?.PluginName != null) 
                    && (_solutionCenterView.ActiveDeepLink?.PluginName != "Home");
            }
        }

        public async Task RefreshView()
        {
            // IsVisible also serves as the guard. Being hidden by the flag or by a refresh in
            // progress both make this call a no-op.
            if (!IsVisible)
            {
                return;
            }
            // Cleared before awaiting, so a second F5 during the refresh returns at the check
            // above.
            IsVisible = false;
            // The reload runs inside ExecuteAction, and the confirm panel decides when the
            // delegate runs.
            await ConfirmDialog.ExecuteAction(async () =>
            {
                await _solutionCenterView.RefreshActiveItem();
            });
            // Reached only after ExecuteAction completes; if it throws, this line is skipped and
            // the button stays hidden.
            IsVisible = true;
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                Set(ref _isVisible, value);
            }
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
