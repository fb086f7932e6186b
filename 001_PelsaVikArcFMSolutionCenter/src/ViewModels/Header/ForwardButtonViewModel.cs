/*
 * Drives the header's forward button over the solution center's forward stack and mirrors the back
 * button. Enablement follows whether the forward stack has entries, and Alt+Right runs the same
 * Forward as the button. Visibility comes from the SolutionCenter/NavigationEnabled flag, read
 * once asynchronously at construction. Forward disables the button while navigating and works out
 * enablement again afterwards. NavigateForward pops forward entries until a given item is on top.
 */
using Caliburn.Micro;
using NuGet;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.FeatureFlags.Contracts;
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    [Export(typeof(ILeftHeaderItem)), Name("ForwardButtonViewModel"), Order(After="BackButtonViewModel"), PartCreationPolicy(CreationPolicy.Shared)]
    public class ForwardButtonViewModel : PropertyChangedBase, ILeftHeaderItem
    {
        private bool _isEnabled;
        private readonly IFeatureFlagRepository _featureFlagRepository;
        private bool _showForward;

        [ImportingConstructor]
        public ForwardButtonViewModel(
             ISolutionCenterView solutionCenterView,
             IFeatureFlagRepository featureFlags,
             IUserInfoProvider userInfoProvider,
             IInputManager inputManager)
        {
            SolutionCenterViewModel = solutionCenterView;

            // Listening to the stack keeps IsEnabled current for every change, including changes
            // caused by back navigation.
            SolutionCenterViewModel.ForwardStack.CollectionChanged += ForwardStack_CollectionChanged;
            _featureFlagRepository = featureFlags;
            inputManager.SetGlobalShortcut(new KeyGesture(Key.Right, ModifierKeys.Alt), new WindowsPresentation.Data.DelegateCommand(async () =>
            {
                // The shortcut does nothing while a Forward is running or when the forward stack
                // is empty.
                if (IsEnabled)
                {
                    await Forward();
                }
            }));

            // Fire-and-forget: ShowForward stays false until the flag lookup completes.
            Nito.Mvvm.NotifyTask.Create(InitializeAsync);

        }

        private void ForwardStack_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsEnabled = SolutionCenterViewModel.ForwardStack.Any();
        }

        private async Task InitializeAsync()
        {
            var isVisible = await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/NavigationEnabled").ConfigureAwait(false);
            ShowForward = isVisible;
        }

        public async Task Forward()
        {
            // Disabling first blocks a second Forward from the button or Alt+Right until this one
            // finishes.
            IsEnabled = false;
            await SolutionCenterViewModel.Forward();
            // The stack is read again so the disabled state set above is lifted even if no
            // collection event follows.
            IsEnabled = SolutionCenterViewModel.ForwardStack.Any();
        }

        public ISolutionCenterView SolutionCenterViewModel { get; }

        public bool ShowForward
        {
            get
            {
                return _showForward;
            }

            private set
            {
                Set(ref _showForward, value);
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

        /// <summary>
        /// Calls Forward(false) until Peek returns currentItem, then calls Forward(true) once. For
        /// example, with X on top and currentItem Y next, one Forward(false) removes X, the loop
        /// ends, and Forward(true) follows.
        /// </summary>
        public async Task NavigateForward(DeepLinkArgs currentItem)
        {
            while (SolutionCenterViewModel.ForwardStack.Peek() != currentItem)
            {
                // stop at the previous deep link since it was correct already
                await SolutionCenterViewModel.Forward(false);
            };

            // trigger navigation to the current screen
            await SolutionCenterViewModel.Forward(true);
        }
    }
}
