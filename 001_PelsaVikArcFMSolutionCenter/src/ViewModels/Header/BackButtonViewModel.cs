/*
 * Drives the header's back button over the solution center's back stack. Enablement follows
 * whether the stack has entries, and Alt+Left runs the same Back as the button. Visibility comes
 * from the SolutionCenter/NavigationEnabled flag, read once asynchronously at construction. Back
 * disables the button while navigating and works out enablement again afterwards. NavigateBack
 * pops entries until a given history item is on top.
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
    [Export(typeof(ILeftHeaderItem)), Name("BackButtonViewModel"), Order(After=""), PartCreationPolicy(CreationPolicy.Shared)]
    public class BackButtonViewModel : PropertyChangedBase, ILeftHeaderItem
    {
        private readonly IFeatureFlagRepository _featureFlagRepository;
        private bool _isEnabled;
        private bool _showBack;

        [ImportingConstructor]
        public BackButtonViewModel(
             ISolutionCenterView solutionCenterView,
             ICoreServiceClients serviceClients,
             IUserInfoProvider userInfoProvider,
             IInputManager inputManager,
             IFeatureFlagRepository featureflags)
        {
            SolutionCenterViewModel = solutionCenterView;

            // Subscribing to the stack keeps IsEnabled in step with every change to it, not only
            // changes made through this button.
            SolutionCenterViewModel.BackStack.CollectionChanged += BackStack_CollectionChanged;
            _featureFlagRepository = featureflags;
            inputManager.SetGlobalShortcut(new KeyGesture(Key.Left, ModifierKeys.Alt), new WindowsPresentation.Data.DelegateCommand(async () =>
               {
                   // Checking IsEnabled means the shortcut does nothing while a Back is running or
                   // when the stack is empty.
                   if (IsEnabled)
                   {
                       await Back();
                   }
               }));

            // Fire-and-forget: ShowBack stays false until the flag lookup completes.
            Nito.Mvvm.NotifyTask.Create(InitializeAsync);
        }

        private void BackStack_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsEnabled = SolutionCenterViewModel.BackStack.Any();
        }

        private async Task InitializeAsync()
        {
            var isVisible = await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/NavigationEnabled").ConfigureAwait(false);
            // After ConfigureAwait(false) this setter may run off the UI thread.
            ShowBack = isVisible;
        }

        public async Task Back()
        {
            // Disabling first blocks a second Back from the button or Alt+Left until this one
            // finishes.
            IsEnabled = false;
            await SolutionCenterViewModel.Back();
            // The stack is read again here because the disabled state set above must be lifted
            // even if no collection event follows.
            IsEnabled = SolutionCenterViewModel.BackStack.Any();
        }

        public ISolutionCenterView SolutionCenterViewModel { get; }

        public bool ShowBack
        {
            get
            {
                return _showBack;
            }

           private set
             {
                Set(ref _showBack, value);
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
        /// Pops with Back(false) until Peek returns currentItem, then makes one Back(true) call.
        /// For example, with A on top and currentItem B beneath it, one Back(false) removes A, the
        /// loop ends, and Back(true) follows.
        /// </summary>
        public async Task NavigateBack(DeepLinkArgs currentItem)
        {
            while (SolutionCenterViewModel.BackStack.Peek() != currentItem)
            {
                // stop at the previous deep link since it was correct already
                await SolutionCenterViewModel.Back(false);
            };

            // trigger navigation to the current screen
            await SolutionCenterViewModel.Back(true);
        }
    }
}
