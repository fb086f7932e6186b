/*
 * Backs the user menu in the right-hand header, showing the signed-in user's name, picture and
 * tenant, plus a background brush that reflects the environment. User details are copied from the
 * user info provider in the constructor, while the dark-mode toggle's visibility is loaded
 * asynchronously afterwards from a feature flag. Opening the drop-down creates a
 * TaskCompletionSource whose task keeps web views hidden until the drop-down closes and completes
 * it. The menu actions (feedback, settings, about, logout) close the drop-down. The class is also
 * an ICommand whose Execute starts logout, which is refused while an update is running or app
 * close is blocked.
 */
using Caliburn.Micro;
using Common.Logging;
using ILog = Common.Logging.ILog;
using LogManager = Common.Logging.LogManager;
using Nito.Mvvm;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.Desktop.JsonEditor.Services;
using PelsaVik.Desktop.Update;
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.WindowsPresentation;
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Resources = PelsaVik.ArcFMSolutionCenter.Properties.Resources;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    /// <summary>
    /// MEF exports this as a right-header item placed before the item named AlertsViewModel, and as
    /// its own type; NonShared gives every import a new instance.
    /// </summary>
    [Export(typeof(IRightHeaderItem))]
    [Name("UserStatusViewModel")]
    [Order(before: "AlertsViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(UserStatusViewModel))]
    public class UserStatusViewModel : PropertyChangedBase, IRightHeaderItem, ICommand
    {
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IUserInfoProvider _userInfoProvider;
        private string _userName;
        private readonly IAppUpdate _appUpdate;
        private readonly INotificationService _notificationService;
        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IWebViewVisibilityManager _webViewVisibilityManager;
        private readonly IFeatureFlagRepository _featureFlagRepository;
        private readonly ApplicationSettingsManager _applicationSettingsManager;
        private readonly IProductionStatus _status;
        private string _picture;
        private string _tenantId;
        private string _userLoginInfo;
        private bool _isDropDownOpen;
        private Visibility _themeToggleVisibility = Visibility.Collapsed;
        private Theme _selectedTheme;
        /// <summary>
        /// Created each time the drop-down opens and completed when it closes; its task is what the
        /// web view visibility manager waits on.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        [ImportingConstructor]
        public UserStatusViewModel(IUserInfoProvider userInfoProvider,
                                   IAppUpdate appUpdate,
                                   INotificationService notificationService,
                                   IWindowManager windowManager,
                                   IProductionStatus status,
                                   IEventAggregator eventAggregator,
                                   IWebViewVisibilityManager webViewVisibilityManager,
                                   IFeatureFlagRepository featureFlagRepository,
                                   ApplicationSettingsManager applicationSettingsManager)
        {
            _userInfoProvider = userInfoProvider;
            _appUpdate = appUpdate;
            _status = status;
            _notificationService = notificationService;
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;
            _webViewVisibilityManager = webViewVisibilityManager;
            _featureFlagRepository = featureFlagRepository;
            _applicationSettingsManager = applicationSettingsManager;

            // User details are read once here; nothing in this class reads them again.
            UserName = _userInfoProvider.User.DisplayName;
            // Produces two lines for the tooltip-style text: the display name, a CRLF break, then
            // the user id.
            UserLoginInfo = UserName + "\r\n" + _userInfoProvider.User.UserId;
            Picture = _userInfoProvider.User.Auth0User.Picture;

            // Outside production the tenant is prefixed, so a tenant id of t1 is shown as "DEV:
            // t1"; in production it is shown as is.
            if (!status.IsProduction)
            {
                TenantId = "DEV: " + _userInfoProvider.User.TenantId;
            }
            else
            {
                TenantId = _userInfoProvider.User.TenantId;
            }

            // Starts InitializeAsync without awaiting it, so construction returns at once and the
            // theme toggle stays Collapsed until the flag lookup finishes.
            NotifyTask.Create(InitializeAsync);
        }

        public Visibility ThemeToggleVisibility
        {
            get => _themeToggleVisibility;
            set => Set(ref _themeToggleVisibility, value);
        }

        private async Task InitializeAsync()
        {
            try
            {
                var shouldShowThemeButton = await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/DarkMode");
                // A true flag shows the toggle; false leaves it Collapsed, the same as its initial
                // value.
                ThemeToggleVisibility = shouldShowThemeButton ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception e)
            {
                // On failure the toggle keeps its current visibility; the error is logged and also
                // pushed to the user as a notification.
                Log.Error(e);

                _notificationService?.AddMessage(new ErrorNotificationViewModel("Failed to retrieve feature flag value", e, nameof(InitializeAsync)), true);
            }
        }

        public string TenantId
        {
            get => _tenantId;
            set => Set(ref _tenantId, value);
        }

        public string UserLoginInfo
        {
            get => _userLoginInfo;
            set => Set(ref _userLoginInfo, value);
        }

        public string Picture
        {
            get => _picture;
            set => Set(ref _picture, value);
        }

        public string UserName
        {
            get => _userName;
            set => Set(ref _userName, value);
        }

        public Theme SelectedTheme
        {
            get => _selectedTheme;
            set
            {
                // Set returns true only when the value actually changes, so the theme is saved
                // only on a real change and not on a rebinding of the same value.
                if (Set(ref _selectedTheme, value))
                {
                    _applicationSettingsManager.SetTheme(value);
                }
            }
        }

        public Brush Background
        {
            get
            {
                // A new brush is parsed from the hex ARGB string on every read; it is the value
                // returned unless the red case below applies.
                var converter = new BrushConverter();
                var brush = (SolidColorBrush)converter.ConvertFrom("#FF3DCD58");

                // The background is red only in production with IsPelsaVik or a production
                // tenant. Every other case keeps the default colour.
                if (_status.IsProduction)
                {
                    if (_status.IsPelsaVik || _status.IsProductionTenant)
                    {
                        brush = Brushes.Red;
                    }
                }

                return brush;
            }
        }

        public async Task SendFeedback()
        {
            // Closing the drop-down first completes the hide task, so web views are restored
            // before the feedback dialog opens.
            IsDropDownOpen = false;
            var vm = new FeedbackViewModel();
            await _windowManager.ShowDialogAsync(vm);
        }

        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;
            set
            {
                // Only a real change runs this block, so setting the same value twice neither
                // makes a second TaskCompletionSource nor completes one twice.
                if (Set(ref _isDropDownOpen, value))
                {
                    if (_isDropDownOpen)
                    {
                        _tcs = new TaskCompletionSource<bool>();
                        // Web views stay hidden until this task completes, which happens when the
                        // drop-down is closed below.
                        _webViewVisibilityManager.HideWhile(_tcs.Task);
                        // Tells bindings to re-read ThemeTarget each time the drop-down opens.
                        NotifyOfPropertyChange("ThemeTarget");
                    }
                    else
                    {
                        // Completing the task ends the hiding that HideWhile started when the
                        // drop-down opened.
                        _tcs.SetResult(true);
                    }
                }
            }
        }

        public async Task ShowSettings()
        {
            // The message is published on the UI thread, and the drop-down is closed only after
            // that publish has been awaited.
            await _eventAggregator.PublishOnUIThreadAsync(new ShowSettingsPage());
            IsDropDownOpen = false;
        }

        public async Task ShowAboutPage()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new ShowAboutPage());
            IsDropDownOpen = false;
        }

        public async Task Logout()
        {
            Log.Debug($"Processing Logout for {UserName}");

            //dont allow user to Logout when application closed event is prevented
            if (_appUpdate.IsUpdating || !Panes.Plugin.PreventAppClose.IsAppAllowedToClose)
            {
                // Shows a warning with the upgrade-in-progress text and returns without tracking
                // or logging out.
                _notificationService.AddMessage(new InfoNotificationViewModel(Resources.Upgrade_InProgress, NotificationType.Warning), true);
                return;
            }

            // The logout event is tracked before the provider's logout is awaited, so it is
            // recorded even if that call fails.
            Bootstrapper.Client.TrackEvent("Logout");

            await _userInfoProvider.LogoutAsync();
            Log.Debug($"User logged out {UserName}");
        }
        public ContentControl ThemeTarget
        {
            get { return Application.Current.MainWindow; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Log.Debug($"User.StatusViewModel.Execute() for {UserName}");
            // Logout is started without being awaited; the created NotifyTask is not kept, so the
            // caller gets no result or error back.
            NotifyTask.Create(() => Logout());
        }

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The menu itself is always enabled, unlike the updates icon, whose IsEnabled follows
        /// update status.
        /// </summary>
        public bool IsEnabled => true;
    }
}
