/*
 * Backs one favorite deep link in the settings list: an editable title, the link text and an
 * optional global keyboard shortcut. Setting DeepLinkUri parses the text through a
 * DeepLinkProvider and stores the parsed result in DeepLink, which ExecuteDeepLink publishes as a
 * ReprocessDeepLink message. Shortcut capture has two steps. SetKeyBinding hooks preview key and
 * mouse events on the main window, and the next accepted key chord, Escape or any mouse press ends
 * it through DeactivateKeyBindingCapture. _keyGestureText holds the registered gesture text, while
 * GestureText is what is displayed and may be a placeholder.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Nito.Mvvm;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Dialogs;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Client.Common.Validation.Aggregation;
using PelsaVik.Desktop.Common.DeepLinking;
using PelsaVik.Desktop.Common.Input;
using PelsaVik.Desktop.Common.Services;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings.Favorites
{
    public class FavoriteViewModel : PropertyChangedBase, INotifyDataErrorInfo
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IInputManager _inputManager;
        private readonly IDialogService _dialogService;
        private readonly Action<FavoriteViewModel> _earlyAccessRemovedAction;
        private readonly ViewModelAggregator _viewModelAggregator;
        private string _packageId;
        private string _gestureText;
        private string _keyGestureText;

        public readonly ValidationWithChangeTracking<FavoriteViewModel> Validation;

        public FavoriteViewModel(FavoriteResource favoriteResource, IEventAggregator eventAggregator, IInputManager inputManager, IDialogService dialogService,
            Action<FavoriteViewModel> earlyAccessRemovedAction, ViewModelAggregator viewModelAggregator)
        {
            _eventAggregator = eventAggregator;
            _inputManager = inputManager;
            _dialogService = dialogService;
            _earlyAccessRemovedAction = earlyAccessRemovedAction;
            _viewModelAggregator = viewModelAggregator;
            Validation = new ValidationWithChangeTracking<FavoriteViewModel>(this);
            Id = favoriteResource.Id;
            Title = favoriteResource.Title;
            if (favoriteResource.DeepLink != null)
                DeepLinkUri = favoriteResource.DeepLink;
            GestureText = favoriteResource.ShortcutKey;
            // Records the loaded shortcut as the registered one. The GestureText setter may
            // already have replaced a blank value with the no-binding text.
            _keyGestureText = GestureText;

            Validation.InitChangesTracking();

            NotifyTask.Create(Validation.ValidateAllAsync());

            viewModelAggregator.Connect(this);
        }

        public void Remove()
        {
            _earlyAccessRemovedAction(this);
            _viewModelAggregator.Disconnect(this);
        }

        public async Task Edit()
        {
            var editDialogViewModel = new EditFavoriteDialogViewModel(new FavoriteResource
            {
                DeepLink = DeepLinkUri,
                Title = Title
            });

            // Show returns the dialog view model. Only a result that was not canceled overwrites
            // the link and title, and assigning DeepLinkUri reparses DeepLink.
            editDialogViewModel = await _dialogService.Show(editDialogViewModel);
            if (!editDialogViewModel.Canceled)
            {
                DeepLinkUri = editDialogViewModel.DeepLink;
                Title = editDialogViewModel.Title;
            }
        }

        public async Task ExecuteDeepLink()
        {
            // Nothing is published when no parsed link is present.
            if (DeepLink != null)
                await _eventAggregator.PublishOnUIThreadAsync(new ReprocessDeepLink<DeepLinkArgs>(DeepLink));
        }

        public Guid Id { get; }

        [Required]
        public string Title
        {
            get => _packageId;
            set => Set(ref _packageId, value);
        }

        public DeepLinkArgs DeepLink
        {
            get => _deepLink;
            set => Set(ref _deepLink, value);
        }

        [Required]
        public string DeepLinkUri {
            get => _deepLinkUri;
            set
            {
                // Set returns false for an unchanged value, so parsing happens only on a real
                // change. The URI goes in as the second element after an empty one, the same shape
                // FavoritesViewModel uses.
                if (Set(ref _deepLinkUri, value))
                {
                    _deepLinkProvider.ProcessDeepLinkArgs(new[] { "", _deepLinkUri });
                    DeepLink = _deepLinkProvider.DeepLinkArgs;
                }
            }
        }

        [ChangeTrackedProperty]
        public string GestureText {
            get => _gestureText;
            set
            {
                // Blank input is replaced by the no-binding text rather than stored as is.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = Properties.Resources.NoKeyBinding_Text;
                }

                _gestureText = value;
                NotifyOfPropertyChange(() => GestureText);
            }
        }

        private bool _setKeyBindingIsEnabled = true;
        private readonly KeyGestureConverter _keyGestureConverter = new KeyGestureConverter();
        private readonly Desktop.Common.DeepLinking.DeepLinkProvider<DeepLinkArgs> _deepLinkProvider =
            new Desktop.Common.DeepLinking.DeepLinkProvider<DeepLinkArgs>();
        private DeepLinkArgs _deepLink;

        private string _deepLinkUri;

        public bool SetKeyBindingIsEnabled
        {
            get => _setKeyBindingIsEnabled;
            set => Set(ref _setKeyBindingIsEnabled, value);
        }

        public void SetKeyBinding()
        {
            // SetKeyBindingIsEnabled stays false while capture is active, and
            // DeactivateKeyBindingCapture turns it back on.
            SetKeyBindingIsEnabled = false;
            GestureText = Properties.Resources.WaitingKeyBinding_Text;

            // With no main window, no handlers are attached and the row stays in the waiting
            // state.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewKeyDown += ViewOnPreviewKeyDown;
                Application.Current.MainWindow.PreviewMouseDown += OnPreviewMouseDown;
            }
        }

        public void ClearKeyBinding()
        {
            GestureText = Properties.Resources.NoKeyBinding_Text;
            RemoveRegisteredShortcut();
            // Clearing the registered text after the removal leaves a later capture with no old
            // shortcut to remove.
            _keyGestureText = null;
        }

        private void RemoveRegisteredShortcut()
        {
            // Only real gesture text is converted and unregistered. Blank text and the no-binding
            // placeholder are skipped.
            if (!string.IsNullOrWhiteSpace(_keyGestureText) && _keyGestureText != Properties.Resources.NoKeyBinding_Text)
                _inputManager.RemoveGlobalShortcut((KeyGesture)_keyGestureConverter.ConvertFromString(_keyGestureText));
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DeactivateKeyBindingCapture();
        }

        private void ViewOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the preview event handled stops the keystroke from routing on to other
            // controls while capture is active.
            e.Handled = true;

            // Alt combinations arrive as Key.System, with the real key in SystemKey.
            var actualKey = e.Key == Key.System ? e.SystemKey : e.Key;

            //ESC cancels the key bind request
            if (actualKey == Key.Escape)
            {
                DeactivateKeyBindingCapture();
                return;
            }

            // A lone modifier, or a key with no modifier held, keeps capture open. For example,
            // Ctrl alone keeps waiting, F5 alone is ignored and Ctrl+F5 is accepted.
            if (actualKey == Key.LeftAlt ||
                actualKey == Key.LeftShift ||
                actualKey == Key.LeftCtrl ||
                actualKey == Key.LWin ||
                actualKey == Key.RightAlt ||
                actualKey == Key.RightShift ||
                actualKey == Key.RightCtrl ||
                actualKey == Key.RWin ||
                e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                //Ignore modifier keys
                return;
            }

            try
            {
                // The gesture is built before the old shortcut is removed. If the KeyGesture
                // constructor throws NotSupportedException, the previous shortcut stays registered
                // and capture continues.
                var actualKeyGesture = new KeyGesture(actualKey, e.KeyboardDevice.Modifiers);
                RemoveRegisteredShortcut();
                _keyGestureText = actualKeyGesture.ToDisplayString();
                // The shortcut runs this row's ExecuteDeepLink, so it publishes whatever DeepLink
                // holds when the key is pressed.
                _inputManager.SetGlobalShortcut(actualKeyGesture, new AsyncCommand(ExecuteDeepLink));

            }
            catch (NotSupportedException)
            {
                return;
            }

            DeactivateKeyBindingCapture();
        }

        private void DeactivateKeyBindingCapture()
        {
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewKeyDown -= ViewOnPreviewKeyDown;
                Application.Current.MainWindow.PreviewMouseDown -= OnPreviewMouseDown;
            }

            // Shows the registered gesture again. When _keyGestureText is null, the setter shows
            // the no-binding text instead.
            GestureText = _keyGestureText;
            SetKeyBindingIsEnabled = true;
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return Validation.GetErrors(propertyName);
        }

        public bool HasErrors => Validation.HasErrors;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add => Validation.ErrorsChanged += value;
            remove => Validation.ErrorsChanged -= value;
        }
    }
}
