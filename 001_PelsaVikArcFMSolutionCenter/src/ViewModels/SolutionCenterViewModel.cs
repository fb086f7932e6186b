/*
 * Hosts the plugin panes and keeps one of them active at a time, with a pane-selection screen
 * shown whenever none is active. Panes come from composition at construction and from plugin
 * assemblies installed at runtime, and a card list stays in step with them. Navigation history is
 * a back stack and a forward stack of deep links. Pane changes publish ActiveItemChanged, and
 * HandleAsync(ActiveItemChanged) updates that history under _activeItemSemaphore. Back and Forward
 * acquire _navigationSemaphore and set _navigating; the ActiveItemChanged that results releases
 * both. Per-plugin global shortcuts are restored from and written to per-user key-value storage,
 * and background loops poll the selection view's opacity so the shown surface matches the active
 * item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Akavache;
using Caliburn.Micro;
using Microsoft.ApplicationInsights.DataContracts;
using Nito.Mvvm;
using Newtonsoft.Json.Linq;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;
using PelsaVik.ArcFMSolutionCenter.Converters;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Events;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Extentions;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Dialogs;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;
using PelsaVik.ArcFMSolutionCenter.ViewModels.NavigationWindow;
using PelsaVik.ArcFMSolutionCenter.Views;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.DeepLinking;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.DeepLinking;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.Desktop.JsonEditor.Services;
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.WindowsPresentation.Data;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels
{
    /// <summary>
    /// Registered as the view model of the region and exported under three contracts, so each
    /// importer of one of them gets this single conductor. The IHandle interfaces receive shortcut
    /// changes, About and Settings requests, and active-item changes through the event aggregator.
    /// </summary>
    [RegionViewModel(RegionName)]
    [Export(typeof(ISolutionCenterView))]
    [Export(typeof(IDynamicSolutionCenterPaneManager))]
    [Export(typeof(INavigationInfoProvider))]
    public sealed class SolutionCenterViewModel : Conductor<ISolutionCenterPaneViewModel>.Collection.OneActive, ISolutionCenterView, INotifyPropertyChanged,
                                                  IDynamicSolutionCenterPaneManager, INavigationInfoProvider, IHandle<PluginShortcutSet>, IHandle<PluginShortcutUnset>, IHandle<ShowAboutPage>, IHandle<ShowSettingsPage>, IHandle<ActiveItemChanged>
    {
        public const string RegionName    = "SolutionCenter";
        /// <summary>
        /// Plugin name of the deep link that stands for the pane-selection screen in the navigation
        /// history.
        /// </summary>
        public const string HomePluginName = "Home";
        private readonly IInputManager          _inputManager;
        private          ShortcutKeyBindingValueDocument _shortcutKeys;
        private readonly IEventAggregator                       _eventAggregator;
        private readonly IPluginManager                         _pluginManager;
        private readonly INotificationService                   _notificationService;
        private readonly IProductionStatus                      _productionStatus;
        private readonly IDialogService                         _dialogService;
        private readonly SearchViewModel                        _search;
        private readonly ApplicationSettingsManager             _applicationSettingsManager;
        private readonly IBlobCache                             _blobCache;
        private readonly IProductInformation                    _productInformation;
        private readonly Lazy<ITenantListProvider>              _tenantListProvider;
        private readonly IUserInfoProvider                      _userInfoProvider;
        private readonly ArcFmServices                          _arcFm;
        private readonly IFeatureFlagRepository                 _featureFlagRepository;
        /// <summary>
        /// Back and forward history of deep links. Back pops from the back stack and pushes the
        /// current screen onto the forward stack; Forward does the reverse.
        /// </summary>
        private          ObservableStack<DeepLinkArgs>         _backScreens = new ObservableStack<DeepLinkArgs>(50);
        private          ObservableStack<DeepLinkArgs>         _forwardScreens = new ObservableStack<DeepLinkArgs>(50);

        /// <summary>
        /// Starts empty; AddToView appends the settings view models exported by each installed
        /// plugin assembly.
        /// </summary>
        public       BindableCollection<ISettingsViewModel> Settings              { get; }
        /// <summary>
        /// Blob-cache key under which the full type name of the last successfully activated item is
        /// stored.
        /// </summary>
        public const string                                 LastTabKey = "LastSelectedTab";
        private      BindableCollection<PluginCardViewModel> _plugins;
        private      BindableCollection<ISolutionCenterPaneViewModel> _openPlugins;
        /// <summary>
        /// Page-view telemetry of the active pane, sent with its duration when the pane-selection
        /// screen is shown or the main window closes, then cleared.
        /// </summary>
        private      PageViewTelemetry                                  _currentPage;
        /// <summary>
        /// Time the current page-view telemetry started, used to compute its duration.
        /// </summary>
        private      DateTime                                           _tabLoaded;
        /// <summary>
        /// Held around AddPane while panes from a newly installed assembly are added.
        /// </summary>
        private readonly object                     _lockObject = new object();
        private          double                     _sizeSlider = 100;
        private readonly NotifyTask                 _initializer;
        private          Visibility                 _pluginSelectionVisibility = Visibility.Visible;
        /// <summary>
        /// Created by ShowPaneSelection for its opacity poll and cancelled by PluginSelected, so
        /// opening a plugin stops a pending "show selection" poll.
        /// </summary>
        private          CancellationTokenSource    _pluginSelectedCancellation;
        /// <summary>
        /// Created by PluginSelected for its opacity poll and cancelled by ShowPaneSelection, so
        /// the two polls never keep running against each other.
        /// </summary>
        private          CancellationTokenSource    _showPaneSelectionCancellation;
        /// <summary>
        /// Converts key gestures to and from the strings kept in the shortcut binding document.
        /// </summary>
        private readonly KeyGestureConverter        _keyGestureConverter;
        private                    BitmapImage                                         _backgroundImage;
        private                    double                                              _backgroundImageBlurRadius;
        /// <summary>
        /// Held by Back or Forward from their start until the resulting ActiveItemChanged is
        /// handled, so only one history move is in flight.
        /// </summary>
        private readonly SemaphoreQueue _navigationSemaphore = new SemaphoreQueue(1, 1);
        /// <summary>
        /// Lets only one ActiveItemChanged at a time change the history and the active deep link.
        /// </summary>
        private readonly SemaphoreQueue _activeItemSemaphore = new SemaphoreQueue(1, 1);
        /// <summary>
        /// True from the start of a Back or Forward move until its ActiveItemChanged is handled.
        /// While true, the forward stack is kept, TenantChanged returns early, and NavigationInfo
        /// reports a move in progress.
        /// </summary>
        private          bool                       _navigating;
        /// <summary>
        /// Deep link of what is on screen now; backing field of ActiveDeepLink and the "from" side
        /// of every history comparison.
        /// </summary>
        private          DeepLinkArgs _activeScreen;
        private readonly NavigationWindowViewModel      _navigationWindow;
        private          SolutionCenterView             _view;
        /// <summary>
        /// Picks the stack that receives the outgoing screen when AddToNavigation allows it: Back
        /// sets it false (forward stack), Forward and fresh navigation set it true (back stack).
        /// </summary>
        private          bool                       _addActiveScreenToBack = true;
        /// <summary>
        /// Only read to name the blocking link in the timeout message of Back and Forward.
        /// </summary>
        private          DeepLinkArgs               _currentDeepLinkThatIsTryingToNavigate;
        /// <summary>
        /// Only read to name the blocking item in the timeout message of
        /// HandleAsync(ActiveItemChanged).
        /// </summary>
        private          ActiveItemChanged          _currentActivatingItem;
        /// <summary>
        /// Cancelled when the main window closes, which ends VisibilityWatcher.
        /// </summary>
        private          CancellationTokenSource    _token;
        /// <summary>
        /// While true, HandleAsync(ActiveItemChanged) returns without doing anything.
        /// </summary>
        private          bool                       _tenantSwitching;
        private          bool                       _isRefreshing;

        /// <summary>
        /// Built once by composition; every parameter comes from the container, and the pane parts
        /// are created here by reading their lazy values.
        /// </summary>
        [ImportingConstructor]
        public SolutionCenterViewModel([ImportMany] IEnumerable<Lazy<ISolutionCenterPaneViewModel, IOrderable>> parts, IInputManager inputManager,
                                       IEventAggregator eventAggregator, IWindowManager windowManager, IPluginManager pluginManager,
                                       INotificationService notificationService, IProductionStatus productionStatus, IDialogService dialogService,
                                       SearchViewModel search, ApplicationSettingsManager applicationSettingsManager,
                                       IAdvancedDebugging advancedDebugging, IBlobCache blobCache, IProductInformation productInformation,
                                       Lazy<ITenantListProvider> tenantListProvider, IUserInfoProvider userInfoProvider, ArcFmServices arcFm,
                                       IDeepLinkProvider<DeepLinkArgs> deepLinkProvider, Lazy<DeepLinkUrlCreator> deepLinkUrlCreator,  IFeatureFlagRepository featureFlagRepository, IWebViewVisibilityManager webViewVisibilityManager)
        {
            Settings = new BindableCollection<ISettingsViewModel>();
            _token   = new CancellationTokenSource();
            _keyGestureConverter = new KeyGestureConverter();
            _inputManager        = inputManager;
            _eventAggregator     = eventAggregator;
            // The navigation window is opened with F12 and closed when this conductor is
            // deactivated with close.
            _navigationWindow    = new NavigationWindowViewModel(this, windowManager, advancedDebugging, deepLinkUrlCreator);
            // F1 opens the About pane and Ctrl+F1 the Settings pane through the same handlers the
            // event aggregator uses. Ctrl+G shows the go-to dialog with web views hidden for as
            // long as the GoTo task runs.
            inputManager.SetGlobalShortcut(new KeyGesture(Key.F1),
                                           new AsyncCommand(() => HandleAsync(new ShowAboutPage(), CancellationToken.None)));

            inputManager.SetGlobalShortcut(new KeyGesture(Key.F1, ModifierKeys.Control),
                                           new AsyncCommand(() => HandleAsync(new ShowSettingsPage(), CancellationToken.None)));
            inputManager.SetGlobalShortcut(new KeyGesture(Key.G, ModifierKeys.Control),
                                           new DelegateCommand(() => webViewVisibilityManager.HideWhile(GoTo())));

            inputManager.SetGlobalShortcut(new KeyGesture(Key.F12), new AsyncCommand(() => _navigationWindow.ShowWindow()));

            // Handlers run on the thread that publishes, so a message published on the UI thread
            // is handled there.
            eventAggregator.SubscribeOnPublishedThread(this);
            _pluginManager               = pluginManager;
            _notificationService         = notificationService;
            _productionStatus            = productionStatus;
            _dialogService               = dialogService;
            _search                      = search;
            _applicationSettingsManager  = applicationSettingsManager;
            _blobCache                   = blobCache;
            _productInformation          = productInformation;
            _tenantListProvider          = tenantListProvider;
            _userInfoProvider            = userInfoProvider;
            _arcFm                       = arcFm;
            _featureFlagRepository       = featureFlagRepository;

            // With no deep link requested, or one without a plugin name, the start screen is Home
            // in the user's tenant. Otherwise _activeScreen stays null until the first
            // ActiveItemChanged, and AddToNavigation keeps that first move out of the history.
            if (!deepLinkProvider.DeepLinkRequested ||
                string.IsNullOrWhiteSpace(deepLinkProvider.DeepLinkArgs.PluginName))
            {
                _activeScreen = new DeepLinkArgs
                {
                    PluginName           = HomePluginName,
                    RequestedTenantId    = userInfoProvider.User.TenantId,
                    SearchTerm           = null
                };
                if (!_productionStatus.IsProduction)
                {
                    _activeScreen.UseDevTenancyService = true;
                }

                NotifyOfPropertyChange(() => ActiveDeepLink);
            }

            // Composed panes are ordered by CompositionOrderer and then by header text. OrderBy is
            // stable, so panes with equal header text keep the composed order. Each pane's
            // PropertyChanged is watched for IsVisible.
            Items.AddRange(CompositionOrderer.Order(parts).Select(i =>
                                                                  {
                                                                      var pane = i.Value;
                                                                      pane.PropertyChanged += Pane_PropertyChanged;
                                                                      return pane;
                                                                  }).OrderBy(i => i.Header.Text));

            // Attached after the initial panes are in, so those do not pass through the handler;
            // their cards are built directly on the next line.
            Items.CollectionChanged += Items_CollectionChanged;

            Plugins = new BindableCollection<PluginCardViewModel>(Items.Select(i => new PluginCardViewModel(i)));

            _openPlugins = new BindableCollection<ISolutionCenterPaneViewModel>();

            // Icon-scaling changes from the settings manager feed SizeSlider, whose setter stores
            // the value only when it differs from the current one.
            applicationSettingsManager.IconScalingChanged.Subscribe(e =>
                                                                    {
                                                                        SizeSlider = e.IconScaling;
                                                                    });

            // A null image from settings selects the built-in hero image with a blur of 30; a user
            // image is shown unblurred. Both assignments run on the UI thread because the image is
            // a bound WPF object.
            applicationSettingsManager.BackgroundImageChanged.Subscribe(e =>
                                                                        {
                                                                            if (e.BitmapImage == null)
                                                                            {
                                                                                OnUIThread(() =>
                                                                                           {
                                                                                               BackgroundImage     = new BitmapImage(new Uri("pack://application:,,,/Images/hero.jpg"));
                                                                                               BackgroundImageBlurRadius = 30;
                                                                                           });
                                                                            }
                                                                            else
                                                                            {
                                                                                OnUIThread(() =>
                                                                                           {
                                                                                               BackgroundImage     = e.BitmapImage;
                                                                                               BackgroundImageBlurRadius = 0;
                                                                                           });
                                                                            }
                                                                        });
            // The watcher runs on the thread pool until _token is cancelled. NotifyTask keeps the
            // outcome of InitializeAsync, and Initialized exposes it.
            Task.Run(VisibilityWatcher);
            _initializer = NotifyTask.Create(InitializeAsync());

            // Static hook that lets DeepLinkToIcon reach this instance.
            DeepLinkToIcon.SolutionCenterViewModel = this;
        }

        /// <summary>
        /// Asks for a link in a dialog and parses it with a fresh DeepLinkProvider, passing it as
        /// the second element of the argument array. A link that parses is recorded for the timeout
        /// message and published as a ReprocessDeepLink on the UI thread; a cancelled dialog or a
        /// link that does not parse does nothing.
        /// </summary>
        private async Task GoTo()
        {
            var dialog = new GoToDialogViewModel();
            dialog = await _dialogService.Show(dialog);

            if (!dialog.Canceled)
            {
                var deepLinkProvider = new DeepLinkProvider<DeepLinkArgs>();
                deepLinkProvider.ProcessDeepLinkArgs(new[] { "", dialog.DeepLink });
                if (deepLinkProvider.DeepLinkRequested)
                {
                    _currentDeepLinkThatIsTryingToNavigate = deepLinkProvider.DeepLinkArgs;
                    await _eventAggregator.PublishOnUIThreadAsync(new ReprocessDeepLink<DeepLinkArgs>(deepLinkProvider.DeepLinkArgs));
                }
            }
        }

        /// <summary>
        /// Every 50 ms, reads the opacity of the PluginSelection element on the UI thread. When no
        /// pane is active and the selection is collapsed or fully transparent, it makes the
        /// selection visible and then waits another 152 ms before the next check. This way some
        /// surface is always shown when nothing is active.
        /// </summary>
        private async Task VisibilityWatcher()
        {
            while (!_token.IsCancellationRequested)
            {
                await Task.Delay(50);

                if (_token.IsCancellationRequested)
                {
                    return;
                }

                // Stays -1 until the view has loaded, and a -1 skips the check for this round.
                double opacity = -1;
                if (_view != null)
                {
                    await Execute.OnUIThreadAsync(async () => { opacity = _view.PluginSelection.Opacity; });
                }

                if (opacity > -1)
                {
                    bool delay = false;
                    await Execute.OnUIThreadAsync(async () =>
                                                  {
                                                      // Cancellation is checked again on the UI thread
                                                      // because closing may happen between the opacity
                                                      // read and this check.
                                                      if (_token.IsCancellationRequested)
                                                      {
                                                          return;
                                                      }

                                                      bool isPluginNull        = ActiveItem == null;
                                                      bool isViewCollapsed     = PluginSelectionVisibility == Visibility.Collapsed;
                                                      bool isViewTransparent   = opacity <= 0;

                                                      if (isPluginNull && (isViewCollapsed || isViewTransparent))
                                                      {
                                                          PluginSelectionVisibility =  Visibility.Visible;
                                                          NotifyOfPropertyChange(() => PluginSelectionVisibility);
                                                          delay = true;
                                                      }
                                                  });

                    if (_token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (delay)
                    {
                        await Task.Delay(152);
                    }
                }
            }
        }

        /// <summary>
        /// When closing, the navigation window is closed before the base deactivation runs.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellation)
        {
            if (close)
            {
                await _navigationWindow.TryCloseAsync();
            }

            await base.OnDeactivateAsync(close, cancellation);
        }

        /// <summary>
        /// Raises a change for ActiveDeepLink without replacing the object, for changes made to the
        /// existing deep link.
        /// </summary>
        public void DeepLinkChanged()
        {
            NotifyOfPropertyChange(nameof(ActiveDeepLink));
        }

        public DeepLinkArgs ActiveDeepLink
        {
            get => _activeScreen;
            set => Set(ref _activeScreen, value);
        }

        /// <summary>
        /// Loads the user's background image; any failure falls back to the default image with a
        /// blur of 10. Both branches assign on the UI thread.
        /// </summary>
        private async Task GetBackgroundImage()
        {
            try
            {
                var image = await _applicationSettingsManager.GetBackgroundImageAsync();
                OnUIThread(() =>
                           {
                               BackgroundImage = image;
                               BackgroundImageBlurRadius = 0;
                           });
            }
            catch
            {
                OnUIThread(() =>
                           {
                               BackgroundImage     = new BitmapImage(new Uri("pack://application:,,,/Images/DefaultBackground.jpg"));
                               BackgroundImageBlurRadius = 10;
                           });
            }
        }

        /// <summary>
        /// Keeps the view so the opacity polls can read PluginSelection; the cast throws if the
        /// view is of another type. The selection starts visible.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = (SolutionCenterView)view;
            PluginSelectionVisibility = Visibility.Visible;
            NotifyOfPropertyChange(() => _pluginSelectionVisibility);
        }

        /// <summary>
        /// Keeps the cards in step with Items, but only for Add and Remove actions. A Reset, such
        /// as the clear and re-add in AddPane, leaves the cards as they are, and this is why
        /// AddPane does not duplicate cards.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        // A new card gets its shortcut from the loaded bindings. If the bindings
                        // are not loaded yet, RestoreShortcutKeysAsync applies them later to every
                        // card.
                        var item = new PluginCardViewModel(newItem as ISolutionCenterPaneViewModel);
                        Plugins.Add(item);
                        RestoreShortcutForPlugin(item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        // Cards are matched to removed panes by reference; a pane without a card
                        // is skipped.
                        var item = Plugins.FirstOrDefault(p => p.Plugin == oldItem);
                        if (item != null)
                        {
                            Plugins.Remove(item);
                        }
                    }
                }
            }

            // Re-sorts whenever items came or went, including Replace, which changes no cards.
            if (e.OldItems != null || e.NewItems != null)
            {
                Plugins.Sort();
            }
        }

        public BindableCollection<PluginCardViewModel> Plugins
        {
            get => _plugins;
            set
            {
                // Only a different collection instance replaces the field and raises the change.
                if (Equals(value, _plugins))
                {
                    return;
                }

                _plugins = value;
                NotifyOfPropertyChange(() => Plugins);
            }
        }

        public BindableCollection<ISolutionCenterPaneViewModel> OpenPlugins
        {
            get => _openPlugins;
            set => Set(ref _openPlugins, value);
        }

        private bool _isLoading;
        private ISolutionCenterPaneViewModel _selectedPlugin;

        /// <summary>
        /// Writes made while PluginSelected is running are dropped, so the selection echoed back by
        /// a bound control cannot start a second open. A new non-null value opens its card; First
        /// throws if the pane has no card. Setting null only clears the field.
        /// </summary>
        public ISolutionCenterPaneViewModel SelectedPlugin
        {
            get => _selectedPlugin;
            set
            {
                if (_isLoading)
                {
                    return;
                }

                if (Set(ref _selectedPlugin, value) && value != null)
                {
                    PluginSelected(Plugins.First(p => p.Plugin == value), true);
                }
            }
        }

        public string ApplicationName => _productInformation.ApplicationName;

        IEnumerable<ISolutionCenterPaneViewModel> ISolutionCenterView.Items => Items;

        /// <summary>
        /// Stops VisibilityWatcher and sends the pending page-view telemetry with the time since
        /// the tab was loaded.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            _token.Cancel();
            
            if (_currentPage != null)
            {
                _currentPage.Duration = DateTime.Now.Subtract(_tabLoaded);
                Bootstrapper.Client.TrackPageView(_currentPage);
            }
        }

        /// <summary>
        /// Stored as an int, so a fractional value is truncated, e.g. 112.7 is saved as 112. An
        /// equal value writes nothing.
        /// </summary>
        public double SizeSlider
        {
            get => _sizeSlider;
            set
            {
                if (Set(ref _sizeSlider, value))
                {
                    _applicationSettingsManager.SetIconScaling((int) value);
                }
            }
        }

        public Visibility ActivePluginVisibility
        {
            // Inverse of the selection visibility: Visible selection gives a collapsed pane area,
            // while Collapsed or Hidden selection gives a visible one.
            get => PluginSelectionVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
        public Visibility PluginSelectionVisibility
        {
            get => _pluginSelectionVisibility;
            set
            {
                if (value == _pluginSelectionVisibility)
                {
                    return;
                }

                _pluginSelectionVisibility = value;
                NotifyOfPropertyChange(() => PluginSelectionVisibility);
                NotifyOfPropertyChange(() => ActivePluginVisibility);
            }
        }

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the old image's stream is disposed,
        /// and its StreamSource is cleared when the image is not frozen, because a frozen Freezable
        /// cannot be changed. A full collection and wait for finalizers then run before the new
        /// image is stored, so the old bitmap's memory is reclaimed at once.
        /// </summary>
        public BitmapImage BackgroundImage
        {
            get => _backgroundImage;
            set
            {
                if (ReferenceEquals(value, _backgroundImage))
                {
                    return;
                }

                if (_backgroundImage != null)
                {
                    _backgroundImage.StreamSource?.Dispose();
                    if (!_backgroundImage.IsFrozen)
                    {
                        _backgroundImage.StreamSource = null;
                    }
                    _backgroundImage = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                _backgroundImage = value;
                NotifyOfPropertyChange(() => BackgroundImage);
            }
        }

        public double BackgroundImageBlurRadius
        {
            get => _backgroundImageBlurRadius;
            set => Set(ref _backgroundImageBlurRadius, value);
        }

        public ObservableStack<DeepLinkArgs> BackStack
        {
            get => _backScreens;
            set => Set(ref _backScreens, value);
        }

        public ObservableStack<DeepLinkArgs> ForwardStack
        {
            get => _forwardScreens;
            set => Set(ref _forwardScreens, value);
        }

        private bool _tabFeatureEnabled;
        /// <summary>
        /// A real change also raises TabFeatureDisabled, which the view binds to as the inverse.
        /// </summary>
        public bool TabFeatureEnabled
        {
            get => _tabFeatureEnabled;
            set
            {
                if (Set(ref _tabFeatureEnabled, value))
                {
                    NotifyOfPropertyChange(() => TabFeatureDisabled);
                }
            }
        }

        public bool TabFeatureDisabled => !TabFeatureEnabled;

        /// <summary>
        /// Completes when InitializeAsync completes, including its wait for the plugin manager.
        /// </summary>
        public Task Initialized => _initializer.Task;

        /// <summary>
        /// Tells plugins' navigation publishers that a Back or Forward is under way.
        /// </summary>
        public NavigationInfo NavigationInfo => new NavigationInfo(_navigating);

        /// <summary>
        /// Runs once from the constructor, in this order: it activates itself, hooks activation and
        /// main-window closing, reads the tab feature flag, then loads the background and icon
        /// scaling. After that it subscribes to plugin install and uninstall, waits for the plugin
        /// manager, subscribes to notifications, and starts restoring shortcuts.
        /// Application.Current.MainWindow must already exist.
        /// </summary>
        private async Task InitializeAsync()
        {
            await ((IActivate)this).ActivateAsync(CancellationToken.None);

            base.ActivationProcessed += SolutionCenterViewModel_ActivationProcessed;

            Application.Current.MainWindow.Closing += MainWindow_Closing;

            try
            {
                // Any failure while reading the flag turns the tabbed interface off rather than
                // failing initialization.
                TabFeatureEnabled = await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/TabbedInterface");
            }
            catch (Exception)
            {
                TabFeatureEnabled = false;
            }

            await GetBackgroundImage();

            SizeSlider = await _applicationSettingsManager.GetIconScalingAsync();

            _pluginManager.PluginUninstalled.Subscribe(PluginManager_PluginUninstalled);
            _pluginManager.PluginInstalled.Subscribe(PluginManager_PluginInstalled);

            // Plugin notifications are subscribed only after the plugin manager has finished
            // initializing.
            await _pluginManager.InitializationNotifier;

            _pluginManager.Notifications.Subscribe(PluginManager_Notifications);

            // Started without awaiting, so a failure is captured on that NotifyTask and does not
            // fail initialization.
            NotifyTask.Create(RestoreShortcutKeysAsync);
        }

        /// <summary>
        /// Binding keys have the form "packageId|fileName", so a plugin is matched by the file name
        /// of its assembly at the end of the key, e.g. key "pkg|Tools.dll" for a pane from
        /// Tools.dll. The first match wins. A null or empty binding means the shortcut is unset.
        /// Nothing happens while the bindings are not loaded.
        /// </summary>
        private void RestoreShortcutForPlugin(PluginCardViewModel plugin)
        {
            var fileName = Path.GetFileName(plugin.Plugin.GetType().Assembly.Location);
            var keyToRestore = _shortcutKeys?.KeyBindings.Keys.FirstOrDefault(k => k.EndsWith(fileName));
            if (keyToRestore != null)
            {
                var keyBindingString = _shortcutKeys.KeyBindings[keyToRestore];

                if (!string.IsNullOrEmpty(keyBindingString))
                {
                    // Registered on the UI thread because RestoreShortcutKeysAsync resumes without
                    // the UI context.
                    OnUIThread(() => _inputManager.SetGlobalShortcut((KeyGesture) _keyGestureConverter.ConvertFromString(keyBindingString), new DelegateCommand(() => HandleShortcut(plugin))));
                }
            }
        }

        /// <summary>
        /// On success, stores the activated item's full type name in the blob cache. Page-view
        /// telemetry starts only after initialization has completed, so activations during startup
        /// are not tracked.
        /// </summary>
        private async void SolutionCenterViewModel_ActivationProcessed(object sender, ActivationProcessedEventArgs e)
        {
            if (e.Success)
            {
                await _blobCache.InsertObject(LastTabKey, e.Item.GetType().FullName);

                if (_initializer.IsCompleted && e.Item != null)
                {
                    _currentPage = new PageViewTelemetry(e.Item.GetType().Name);
                    // The page URL takes the form "tab:\" followed by the item's type name.
                    _currentPage.Url = new Uri($"tab:\\{e.Item.GetType().Name}");
                    _tabLoaded = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// A notification that carries an exception becomes an error, keeping its message when
        /// there is one; otherwise an info notification of the given type is shown.
        /// </summary>
        private void PluginManager_Notifications(PluginNotificationMessage e)
        {
            if (e.Exception != null)
            {
                _notificationService.AddMessage(e.Message== null ?
                                                    new ErrorNotificationViewModel(e.Exception, nameof(PluginManager_Notifications)) :
                                                    new ErrorNotificationViewModel(e.Message, e.Exception, nameof(PluginManager_Notifications)), fromUser: true);
            }
            else
            {
                _notificationService.AddMessage(new InfoNotificationViewModel(e.Message, e.NotificationType), fromUser: true);
            }
        }

        /// <summary>
        /// Times the whole add. A failure while the assembly is added is shown as an error
        /// notification instead of being thrown to the plugin manager.
        /// </summary>
        private void PluginManager_PluginInstalled(PluginInstalledEventArgs e)
        {
            using var __ = new LogDuration($"{nameof(PluginManager_PluginInstalled)} {e.InstalledAssembly.GetName().Name}");
            try
            {
                AddToView(e.InstalledAssembly, e.IsLocalPlugin);
            }
            catch (Exception ex)
            {
                _notificationService.AddMessage(new ErrorNotificationViewModel($"Could not add {e.InstalledAssembly.GetName().Name} to the assembly resolver with error {ex.Message}", ex, nameof(PluginManager_PluginInstalled)), fromUser: true);
            }
        }

        /// <summary>
        /// Runs later on the UI thread, so the caller returns before any pane exists. A container
        /// whose catalog holds only this assembly is parented to the bootstrapper container, so the
        /// plugin's imports can be met by the host. Its panes with INamed metadata and its settings
        /// view models are created, and each pane is added and, for local installs, marked local on
        /// its card.
        /// </summary>
        private void AddToView(Assembly assembly, bool isLocalPlugin)
        {
            Execute.BeginOnUIThread(() =>
                                    {
                                        try
                                        {
                                            var catalog = new CatalogExportProvider(new AggregateCatalog
                                                                                    {
                                                                                        Catalogs = {
                                                                                                    new AssemblyCatalog(assembly)
                                                                                                }
                                                                                    });

                                            var container = new CompositionContainer(Bootstrapper.Container, catalog);
                                            // CatalogExportProvider needs its SourceProvider set
                                            // before exports are requested; it is set to the new
                                            // container so imports resolve through it and its
                                            // parent.
                                            catalog.SourceProvider = container;
                                            List<ISolutionCenterPaneViewModel> pluginPanes = new();
                                            using (new LogDuration($"GetExports {assembly.GetName().Name}")){
                                                pluginPanes = catalog.GetExports<ISolutionCenterPaneViewModel, INamed>()
                                                                                      .Select(p => p.Value).ToList();

                                                Settings.AddRange(catalog.GetExports<ISettingsViewModel>().Select(p => p.Value).ToList());
                                            }

                                            foreach (var pane in pluginPanes)
                                            {
                                                lock (_lockObject)
                                                {
                                                    AddPane(pane);
                                                }

                                                if (isLocalPlugin)
                                                {
                                                    // The card exists here because Items.Add inside
                                                    // AddPane raised an Add event that created it
                                                    // synchronously.
                                                    Plugins.First(p => p.Plugin == pane).IsLocalPlugin = true;
                                                }
                                            }
                                        }
                                        catch (ReflectionTypeLoadException rtEx)
                                        {
                                            // The outer exception and each loader exception are
                                            // reported together, so the notification names the
                                            // types that failed to load.
                                            var exceptions = new List<Exception> {rtEx};
                                            exceptions.AddRange(rtEx.LoaderExceptions);

                                            var aggregateException = new AggregateException(exceptions);
                                            _notificationService.AddMessage(new ErrorNotificationViewModel($"Could not find or create view {nameof(ISolutionCenterPaneViewModel)} in {assembly.GetName().Name}", aggregateException, nameof(AddToView)), fromUser: true);
                                        }
                                        catch (Exception ex)
                                        {
                                            _notificationService.AddMessage(new ErrorNotificationViewModel($"Could not find or create view {nameof(ISolutionCenterPaneViewModel)} in {assembly.GetName().Name}", ex, nameof(AddToView)), fromUser: true);

                                        }
                                    });
        }

        /// <summary>
        /// Collects every pane whose type comes from the removed package before removing any,
        /// because RemovePane changes Items. Removals run one at a time, and removing the active
        /// pane returns to the selection screen.
        /// </summary>
        private async void PluginManager_PluginUninstalled(PluginUninstalledEventArgs e)
        {
            var panesToRemove = new List<ISolutionCenterPaneViewModel>();

            foreach (var viewModel in Items.Where(v => v.GetType().IsFromPlugin(_pluginManager, e.PackageId)).ToList())
            {
                panesToRemove.Add(viewModel);
            }

            foreach (var paneToRemove in panesToRemove)
            {
                await RemovePane(paneToRemove);
            }
        }

        /// <summary>
        /// Reloads the active pane. It returns at once when the selection screen is shown, and a
        /// pane that implements IHandleRefreshInternally refreshes itself. Otherwise, on the thread
        /// pool, a new export whose Name metadata equals the current pane's type name replaces the
        /// old pane, which is disposed if possible. The local flag is carried over and the deep
        /// link captured at the start is republished, so the new pane opens at the same place.
        /// </summary>
        public Task RefreshActiveItem()
        {
            var tsc = new TaskCompletionSource<bool>();
            if (PluginSelectionVisibility == Visibility.Visible)
            {
                return Task.CompletedTask;
            }

            var deepLink = _activeScreen;

            var  currentPluginViewModel     = ActiveItem;
            var  currentPluginViewModelType = currentPluginViewModel.GetType();
            var  currentPlugin              = Plugins.FirstOrDefault(p => p.Plugin == currentPluginViewModel);

            if (currentPluginViewModel is IHandleRefreshInternally refresher)
            {
                return refresher.Refresh();
            }

            IsRefreshing = true;
            Task.Run(async () =>
                     {
                         Assembly pluginAssembly = currentPluginViewModelType.Assembly;
                         CompositionContainer container;
                         // Panes from plugin assemblies are resolved from a new container over
                         // their own assembly; panes of the host assembly come from the
                         // bootstrapper container.
                         if (pluginAssembly != typeof(Bootstrapper).Assembly)
                         {
                             var pluginAssemblyCatalog = new CatalogExportProvider(new AggregateCatalog
                                                                                   {
                                                                                       Catalogs = {
                                                                                                      new AssemblyCatalog
                                                                                                          (pluginAssembly)
                                                                                                  }
                                                                                   });
                             container = new CompositionContainer(Bootstrapper.Container, pluginAssemblyCatalog);
                             pluginAssemblyCatalog.SourceProvider = container;
                         }
                         else
                         {
                             container = Bootstrapper.Container;
                         }

                         ISolutionCenterPaneViewModel pane = null;
                         // Exports are created on the UI dispatcher at Background priority,
                         // because the new pane is a UI object.
                         await Application.Current.Dispatcher.InvokeAsync(() =>
                                                                 {
                                                                     var exports =
                                                                         container
                                                                             .GetExports<ISolutionCenterPaneViewModel,
                                                                                 INamed>();

                                                                     var matchingPane = exports.FirstOrDefault(exp =>
                                                                         exp.Metadata.Name ==
                                                                         currentPluginViewModelType.Name);

                                                                     pane = matchingPane?.Value;
                                                                 }, DispatcherPriority.Background);
                         if (pane != null)
                         {
                             await RemovePane(currentPluginViewModel).ConfigureAwait(false);

                             if (currentPluginViewModel is IDisposable disposable)
                             {
                                 disposable.Dispose();
                             }

                             AddPane(pane);

                             if (currentPlugin?.IsLocalPlugin ?? false)
                             {
                                 Plugins.First(p => p.Plugin == pane).IsLocalPlugin = true;
                             }

                             await _eventAggregator.PublishOnBackgroundThreadAsync(new ReprocessDeepLink<DeepLinkArgs>(deepLink));
                         }
                         else
                         {
                             _notificationService.AddMessage(new InfoNotificationMessage("Could not reload the plugin"), fromUser: true);
                         }
                     })
                    .ContinueWith(t =>
                                  {
                                      tsc.SetResult(true);
                                      Task.Delay(1000).ContinueWith(x => IsRefreshing = false);
                                  });
            return tsc.Task;
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => Set(ref _isRefreshing, value);
        }

        /// <summary>
        /// When the active pane reports IsVisible false, the selection screen is shown without a
        /// history entry; changes to inactive panes are ignored.
        /// </summary>
        private async void Pane_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISolutionCenterPaneViewModel.IsVisible))
            {
                //method to set the default tab to home when hiding views that are not visible such as plugin panes and their children
                if (sender is ISolutionCenterPaneViewModel viewModel)
                {
                    if (!viewModel.IsVisible)
                    {
                        if (ActiveItem == viewModel)
                        {
                            await ShowPaneSelection(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a plugin and records a default navigation entry for it.
        /// </summary>
        public async Task PluginSelected(PluginCardViewModel plugin)
        {
            await PluginSelected(plugin,true);
        }
        /// <summary>
        /// Opens the card's pane as the active item. It first cancels the poll of a pending
        /// ShowPaneSelection and collapses the selection. The pane is added once to the open tabs,
        /// then activated, and the selection field is set directly so the setter does not reopen
        /// it. Unless the caller declines or the pane does its own navigation through
        /// IProvideNavigation, an ActiveItemChanged with the pane's deep-link name is published, or
        /// with AppName when it has none.
        /// </summary>
        public async Task PluginSelected(PluginCardViewModel plugin, bool addDefaultNavigation)
        {
            _isLoading = true;
            _showPaneSelectionCancellation?.Cancel();
            _showPaneSelectionCancellation = new CancellationTokenSource();
            _pluginSelectedCancellation?.Cancel();
            PluginSelectionVisibility = Visibility.Collapsed;
            try
            {
                if (!OpenPlugins.Contains(plugin.Plugin))
                {
                    OpenPlugins.Add(plugin.Plugin);
                }

                await ActivateItemAsync(plugin.Plugin);

                _selectedPlugin = plugin.Plugin;
                NotifyOfPropertyChange(nameof(SelectedPlugin));
                if (addDefaultNavigation && !(plugin.Plugin is IProvideNavigation))
                {
                    var pluginName = plugin.AppName;
                    if (plugin.Plugin is IHaveDeepLinkName haveDeepLinkName)
                    {
                        pluginName = haveDeepLinkName.DeepLinkName;
                    }
                    await _eventAggregator.PublishOnUIThreadAsync(new ActiveItemChanged(new DeepLinkArgs { PluginName = pluginName }));
                }
            }
            catch (Exception ex)
            {
                // On failure, the error is shown and the selection screen returns with a Home
                // entry in the history.
                _notificationService.AddMessage(new ErrorNotificationViewModel(Properties.Resources.PluginFailedToLoad, ex, nameof(PluginSelected)), fromUser: true);
                ShowPaneSelection(true);
            }
            finally
            {
                _isLoading = false;
            }

            // Polls the selection opacity every 10 ms until it reaches 0. After more than three
            // polls, a reading still at full opacity sets Collapsed again; e.g. a fourth reading
            // of 1 collapses it once more. ShowPaneSelection ends the poll by cancelling the
            // token.
            Task.Run(async () =>
                     {
                         if (!_showPaneSelectionCancellation.IsCancellationRequested)
                         {
                             double currentPluginSelectionOpacity = 1;
                             await Execute.OnUIThreadAsync(async () =>
                                                           {
                                                               currentPluginSelectionOpacity = _view.PluginSelection.Opacity;
                                                           });
                             int count = 0;
                             while (currentPluginSelectionOpacity > 0)
                             {
                                 try
                                 {
                                     await Task.Delay(10, _showPaneSelectionCancellation.Token);
                                 }
                                 catch
                                 {
                                     break;
                                 }

                                 await Execute.OnUIThreadAsync(async () =>
                                                               {
                                                                   currentPluginSelectionOpacity = _view.PluginSelection.Opacity;
                                                               });

                                 if (_showPaneSelectionCancellation.IsCancellationRequested)
                                 {
                                     break;
                                 }

                                 count++;
                                 if (count > 3 && currentPluginSelectionOpacity >= 1)
                                 {
                                     if (_showPaneSelectionCancellation.IsCancellationRequested)
                                     {
                                         break;
                                     }

                                     PluginSelectionVisibility = Visibility.Collapsed;
                                     NotifyOfPropertyChange(() => PluginSelectionVisibility);
                                 }

                                 if (_showPaneSelectionCancellation.IsCancellationRequested)
                                 {
                                     break;
                                 }
                             }
                         }
                     });
        }

        /// <summary>
        /// Shows the selection screen. It cancels both opacity polls, makes the selection visible,
        /// deactivates the current pane without closing it, and activates nothing. The pending
        /// page-view telemetry is then sent. With addNavigation, a Home deep link in the active
        /// tenant is published, marked for the development tenancy service outside production.
        /// </summary>
        public async Task ShowPaneSelection(bool addNavigation = true)
        {
           _pluginSelectedCancellation?.Cancel();
           _showPaneSelectionCancellation?.Cancel();

            _pluginSelectedCancellation = new CancellationTokenSource();
            
            PluginSelectionVisibility = Visibility.Visible;
            
            try
            {
                await DeactivateItemAsync(ActiveItem, false);
                await ActivateItemAsync(null);
                // The setter stores null without opening anything, because it acts only on
                // non-null values.
                SelectedPlugin = null;
            }
            catch (TaskCanceledException)
            {
            }

            if (_currentPage != null)
            {
                _currentPage.Duration = DateTime.Now.Subtract(_tabLoaded);
                Bootstrapper.Client.TrackPageView(_currentPage);
                _currentPage = null;
            }

            if (addNavigation)
            {
                var deepLink = new DeepLinkArgs
                {
                    PluginName           = HomePluginName,
                    RequestedTenantId    = _tenantListProvider.Value.ActiveTenant.TenantId,
                    SearchTerm           = null
                };
                if (!_productionStatus.IsProduction)
                {
                    deepLink.UseDevTenancyService = true;
                }
                await _eventAggregator.PublishOnUIThreadAsync(new ActiveItemChanged(deepLink));
            }

            // Mirror of the poll in PluginSelected: it waits for the selection to become fully
            // opaque and, after more than three polls still at 0, sets Visible again.
            // PluginSelected cancels it.
            Task.Run(async () =>
                     {
                         if (!_pluginSelectedCancellation.IsCancellationRequested)
                         {
                             double currentPluginSelectionOpacity = 0;
                             await Execute.OnUIThreadAsync(async () =>
                                                           {
                                                               currentPluginSelectionOpacity = _view.PluginSelection.Opacity;
                                                           });
                             int count = 0;
                             while (currentPluginSelectionOpacity < 1)
                             {
                                 try
                                 {
                                     await Task.Delay(10, _pluginSelectedCancellation.Token);
                                 }
                                 catch
                                 {
                                     break;
                                 }

                                 await Execute.OnUIThreadAsync(async () =>
                                                               {
                                                                   currentPluginSelectionOpacity = _view.PluginSelection.Opacity;
                                                               });
                                 count++;
                                 if (count > 3 && currentPluginSelectionOpacity <= 0)
                                 {
                                     if (_pluginSelectedCancellation.IsCancellationRequested)
                                     {
                                         break;
                                     }

                                     PluginSelectionVisibility = Visibility.Visible;
                                     NotifyOfPropertyChange(() => PluginSelectionVisibility);
                                 }

                                 if (_pluginSelectedCancellation.IsCancellationRequested)
                                 {
                                     break;
                                 }
                             }
                         }
                     });
        }

        /// <summary>
        /// The mouse side buttons XButton1 and XButton2 move back and forward through the history.
        /// </summary>
        public async Task SolutionCenterMouseDown(MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.XButton1:
                    await Back();
                    break;
                case MouseButton.XButton2:
                    await Forward();
                    break;
            }
        }

        /// <summary>
        /// Closes a tab without deactivating its pane; closing the last tab returns to the
        /// selection screen with a Home entry.
        /// </summary>
        public void CloseTab(RoutedEventArgs args, ISolutionCenterPaneViewModel dataContext)
        {
           OpenPlugins.Remove(dataContext);
            if (!OpenPlugins.Any())
            {
                ShowPaneSelection(true);
            }
        }

        /// <summary>
        /// The Add event creates the pane's card. Items is then rebuilt in header-text order, and
        /// panes with a null header sort first. The clear and re-add raise Reset events, which
        /// Items_CollectionChanged ignores.
        /// </summary>
        public void AddPane(ISolutionCenterPaneViewModel viewModel)
        {
            viewModel.PropertyChanged += Pane_PropertyChanged;
            Items.Add(viewModel);
            List<ISolutionCenterPaneViewModel> pendingSort = Items.ToList();
            Items.Clear();

            Items.AddRange(pendingSort.OrderBy(i => i.Header?.Text));
        }

        /// <summary>
        /// Whether the pane was active is captured before removal; only then is the selection
        /// screen shown, without a history entry. Removing it from Items also removes its card.
        /// </summary>
        public async Task RemovePane(ISolutionCenterPaneViewModel item)
        {
            var isActiveItem = ActiveItem == item;
            Items.Remove(item);
            OpenPlugins.Remove(item);
            if (isActiveItem)
            {
                await ShowPaneSelection(false);
            }
        }

        /// <summary>
        /// Moves one step back. Only the semaphore wait is bounded (30 s); if the wait throws, an
        /// error naming the link in flight is shown and nothing moves. On the UI thread, the top of
        /// the back stack is popped and the current screen goes onto the forward stack. With
        /// navigate, the semaphore stays held until HandleAsync(ActiveItemChanged) handles the
        /// result. E.g. back [A], active B: A is popped, forward becomes [B], and A is published.
        /// </summary>
        public async Task Back(bool navigate = true)
        {
            try
            {
                await _navigationSemaphore.WaitAsync(TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
                var deepLinkTitle = !string.IsNullOrWhiteSpace(_currentDeepLinkThatIsTryingToNavigate?.DeepLinkTitle) ?
                                    _currentDeepLinkThatIsTryingToNavigate.DeepLinkTitle :
                                    _currentDeepLinkThatIsTryingToNavigate?.PluginName ?? 
                                    "Current Deep Link was Null";
                
                _notificationService.AddMessage(new ErrorNotificationViewModel($"Unable to navigate in a timely fashion (Back Button), please report this issue. Action that is blocking this is {deepLinkTitle}", ex, nameof(Back)), fromUser: true);
                return;
            }

            _navigating = true;

            DeepLinkArgs deepLink = null;
            bool hasBack = false;
            Execute.OnUIThread(() =>
                               {
                                   if (!_backScreens.Any())
                                   {
                                       return;
                                   }

                                   hasBack = true;
                                   deepLink = _backScreens.Pop();
                                   _forwardScreens.Push(_activeScreen);
                               });

            // An empty back stack releases the semaphore and ends the move here.
            if (!hasBack)
            {
                _navigating = false;
                _navigationSemaphore.Release();
                return;
            }

            _addActiveScreenToBack = false;
            if (navigate)
            {
                _currentDeepLinkThatIsTryingToNavigate = deepLink;
                // A clone is published, so the handlers that process it can change it without
                // altering the entry kept in the history.
                var toProcess = deepLink.Clone();
                await _eventAggregator.PublishOnUIThreadAsync(new ReprocessDeepLink<DeepLinkArgs>(toProcess));
            }
            else
            {
                // Without navigate, only the active screen changes and the semaphore is released
                // at once, since no ActiveItemChanged will arrive to release it.
                _currentDeepLinkThatIsTryingToNavigate = null;
                _activeScreen = deepLink;
                _navigating = false;
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Mirror of Back: pops the forward stack and pushes the current screen onto the back
        /// stack. E.g. back [A], active B, forward [C]: C is popped, back becomes [A, B], and C is
        /// published. HandleAsync then sees B on top of the back stack and adds no second entry.
        /// </summary>
        public async Task Forward(bool navigate = true)
        {
            try
            {
                await _navigationSemaphore.WaitAsync(TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
                var deepLinkTitle = !string.IsNullOrWhiteSpace(_currentDeepLinkThatIsTryingToNavigate?.DeepLinkTitle) ?
                                    _currentDeepLinkThatIsTryingToNavigate.DeepLinkTitle :
                                    _currentDeepLinkThatIsTryingToNavigate?.PluginName ?? 
                                    "Current Deep Link was Null";
                
                _notificationService.AddMessage(new ErrorNotificationViewModel($"Unable to navigate in a timely fashion (Forward Button), please report this issue. Action that is blocking this is {deepLinkTitle}", ex, nameof(Forward)), fromUser: true);
                return;
            }

            _navigating = true;
            DeepLinkArgs deepLink = null; 
            bool hasForward = false;
            Execute.OnUIThread(() =>
                               {
                                   if (!_forwardScreens.Any())
                                   {
                                       return;
                                   }

                                   hasForward = true;
                                   deepLink = _forwardScreens.Pop();
                                   _backScreens.Push(_activeScreen);
                               });

            if (!hasForward)
            {
                _navigating = false;
                _navigationSemaphore.Release();
                return;
            }

            _addActiveScreenToBack = true;
            if (navigate)
            {
                _currentDeepLinkThatIsTryingToNavigate = deepLink;
                var toProcess = deepLink.Clone();
                await _eventAggregator.PublishOnUIThreadAsync(new ReprocessDeepLink<DeepLinkArgs>(toProcess));
            }
            else
            {
                _currentDeepLinkThatIsTryingToNavigate = null;
                _activeScreen = deepLink;
                _navigating = false;
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns null, so closing or deactivating a pane never activates a neighbouring one; with
        /// nothing active, the selection screen is shown instead.
        /// </summary>
        protected override ISolutionCenterPaneViewModel DetermineNextItemToActivate(
            IList<ISolutionCenterPaneViewModel> list, int lastIndex)
        {
            return null;
        }

        /// <summary>
        /// Search is told the new active pane before the base activation runs, and it receives null
        /// when the selection screen is shown.
        /// </summary>
        protected override async Task ChangeActiveItemAsync(ISolutionCenterPaneViewModel newItem, bool closePrevious,
                                                            CancellationToken cancellation)
        {
            _search.ActiveItem(newItem);

            await base.ChangeActiveItemAsync(newItem, closePrevious, cancellation);
        }

        /// <summary>
        /// Assigns a global shortcut to a plugin package. An older gesture stored under
        /// "packageId|fileName" is unregistered first, so one plugin holds only one shortcut. The
        /// new gesture is registered, and the whole binding document is written to the user's
        /// key-value storage for the user's tenant. It relies on _shortcutKeys having been loaded
        /// by RestoreShortcutKeysAsync.
        /// </summary>
        public async Task HandleAsync(PluginShortcutSet message, CancellationToken cancellation)
        {
            var plugin = FindPlugin(message.PackageId, out var pluginFileName);
            if (plugin != null)
            {
                var keyBindingString = _keyGestureConverter.ConvertToString(message.KeyGesture);
                if (_shortcutKeys.KeyBindings.TryGetValue(message.PackageId + "|" + pluginFileName, out var oldKeyBindingString) && !string.IsNullOrWhiteSpace(oldKeyBindingString))
                    _inputManager.RemoveGlobalShortcut((KeyGesture) _keyGestureConverter.ConvertFromString(oldKeyBindingString));
                _inputManager.SetGlobalShortcut((KeyGesture) message.KeyGesture,
                                                new DelegateCommand(() => HandleShortcut(plugin)));
                _shortcutKeys.KeyBindings[message.PackageId + "|" + pluginFileName] = keyBindingString;
                await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.PutKeyAsync(
                    "SolutionCenter/ShortcutKeyBindings", JToken.FromObject(_shortcutKeys));
            }
        }

        /// <summary>
        /// Unregisters the gesture unless its text is empty or the "no key binding" resource text.
        /// The key is kept with a null value, which restore treats as unset, and the document is
        /// written to storage.
        /// </summary>
        public async Task HandleAsync(PluginShortcutUnset message, CancellationToken cancellation)
        {
            var plugin = FindPlugin(message.PackageId, out var fileName);

            if (plugin != null)
            {
                if (!string.IsNullOrWhiteSpace(message.KeyGestureText) && message.KeyGestureText != Properties.Resources.NoKeyBinding_Text)
                    _inputManager.RemoveGlobalShortcut((KeyGesture) _keyGestureConverter.ConvertFromString(message.KeyGestureText));

                _shortcutKeys.KeyBindings[message.PackageId + "|" + fileName] = null;

                await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.PutKeyAsync(
                    "SolutionCenter/ShortcutKeyBindings", JToken.FromObject(_shortcutKeys));
            }
        }

        /// <summary>
        /// Returns the first card whose pane type comes from the package and the file name of that
        /// pane's assembly, or null for both when no card matches.
        /// </summary>
        private PluginCardViewModel FindPlugin(string packageId, out string pluginFileName)
        {
            PluginCardViewModel result = null;
            pluginFileName = null;

            foreach (var card in Plugins)
            {
                var type = card.Plugin.GetType();
                var fileName = Path.GetFileName(type.Assembly.Location);

                if (type.IsFromPlugin(_pluginManager, packageId))
                {
                    result = card;
                    pluginFileName = fileName;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks the card up again by AppName, so a card recreated for the same app, e.g. after
        /// RefreshActiveItem, is still found. Hidden plugins are not opened.
        /// </summary>
        private async void HandleShortcut(PluginCardViewModel pluginBeingRequested)
        {
            var plugin = Plugins.FirstOrDefault(p => p.AppName == pluginBeingRequested.AppName);
            if (plugin != null && plugin.Plugin.IsVisible)
            {
                await PluginSelected(plugin);
            }
        }

        /// <summary>
        /// Loads the bindings from the user's key-value storage, with errors going to the
        /// notification service, then applies them to every card. The continuation may run off the
        /// UI thread, which is why the registration inside RestoreShortcutForPlugin runs on the UI
        /// thread.
        /// </summary>
        private async Task RestoreShortcutKeysAsync()
        {
            var shortcutKeys = await _arcFm.KvStorageOperations(_userInfoProvider.User.TenantId, _notificationService)
                                           .GetShortcutKeyBindingsAsync().ConfigureAwait(false);

            _shortcutKeys = shortcutKeys;

            foreach (var plugin in Plugins)
            {
                RestoreShortcutForPlugin(plugin);
            }
        }

        /// <summary>
        /// Applies a navigation to the history and to ActiveDeepLink. Messages are dropped while
        /// tabs are reordered or a tenant switch is under way, and handling is one at a time, with
        /// a two-minute bound on the wait. A missing tenant is filled from the active tenant before
        /// comparing, so a link without a tenant compares equal to one naming the active tenant.
        /// </summary>
        public async Task HandleAsync(ActiveItemChanged message, CancellationToken cancellation)
        {
            if (_reorderingPlugins)
            {
                return;
            }

            if (_tenantSwitching)
            {
                return;
            }

            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                await _activeItemSemaphore.WaitAsync(TimeSpan.FromMinutes(2));
                _currentActivatingItem = message;
            }
            catch (Exception ex)
            {
                var deepLinkTitle = !string.IsNullOrWhiteSpace(_currentActivatingItem?.DeepLinkArgs.DeepLinkTitle) ?
                                    _currentActivatingItem.DeepLinkArgs.DeepLinkTitle :
                                    _currentActivatingItem?.DeepLinkArgs.PluginName ?? 
                                    "Current Activating Item was Null";
                
                _notificationService.AddMessage(new ErrorNotificationViewModel($"Unable to navigate in a timely fashion (Handle ActiveItemChanged), please report this issue. Action that is blocking this is {deepLinkTitle}", ex, nameof(HandleAsync)), fromUser: true);

                return;
            }

            try
            {
                // An empty string when nothing is active makes the first navigation always count
                // as a change.
                var comparableFrom = _activeScreen?.ComparableString() ?? string.Empty;
                if (message.DeepLinkArgs.RequestedTenantId == null)
                {
                    message.DeepLinkArgs.RequestedTenantId = _tenantListProvider.Value.ActiveTenant.TenantId;
                }

                if (!_productionStatus.IsProduction)
                {
                    message.DeepLinkArgs.UseDevTenancyService = true;
                }

                var comparableTo = message.DeepLinkArgs.ComparableString();
                //If the page we are navigating to is the same as what we have right now, just update the title we have
                if (comparableFrom.Equals(comparableTo))
                {
                    // Same page: a clone replaces ActiveDeepLink, so Set sees a new instance and
                    // raises a change, and only the title is taken from the message when it has
                    // one.
                    if (ActiveDeepLink != null)
                    {
                        var args = ActiveDeepLink.Clone();

                        if (message.DeepLinkArgs.DeepLinkTitle != null)
                        {
                            args.DeepLinkTitle = message.DeepLinkArgs.DeepLinkTitle;
                        }

                        ActiveDeepLink = args;
                    }
                }
                else
                {
                    // A navigation that is not a Back or Forward move discards the forward
                    // history, and the outgoing screen goes onto the back stack.
                    if (!_navigating)
                    {
                        _forwardScreens.Clear();
                        _addActiveScreenToBack = true;
                    }

                    //If we are adding this page, Push the Current DeepLink we have now on the Back stack
                    if (AddToNavigation(message.DeepLinkArgs))
                    {
                        if (_addActiveScreenToBack)
                        {
                            _backScreens.Push(_activeScreen.Clone());
                        }
                        else
                        {
                            _forwardScreens.Push(_activeScreen.Clone());
                        }
                    }

                    //If the deeplink we are about to navigate to is the same as the next one on the stack, we are moving back, so remove the last one from the back stack
                    var comparableTop = _backScreens.Any() ? _backScreens.Peek().ComparableString() : string.Empty;
                    if (comparableTo.Equals(comparableTop))
                    {
                        _backScreens.Pop();
                    }

                    ActiveDeepLink = message.DeepLinkArgs;
                }
            }
            finally
            {
                // Ends a Back or Forward move. The semaphore is released only when it is held, so
                // a message handled after the move already ended does not raise its count above
                // one.
                if (_navigating)
                {
                    if (_navigationSemaphore.CurrentCount == 0)
                    {
                        _navigationSemaphore.Release();
                    }

                    _navigating = false;
                }
                _currentActivatingItem = null;
                _activeItemSemaphore.Release();
            }
        }

        /// <summary>
        /// Reopens the current screen, or Home when there is none, in the newly selected tenant
        /// with no search term, and clears the search. Programmatic switches, and switches during a
        /// Back or Forward move, are ignored.
        /// </summary>
        public async Task TenantChanged(SelectedTenantChanged message)
        {
            if (message.Programmatic || _navigating)
            {
                return;
            }

            // The flag is true only while the search is cleared, so ActiveItemChanged calls made
            // during that clear are dropped. It is reset before the navigation below, so that one
            // is handled.
            _tenantSwitching = true;

            var deepLink = _activeScreen?.Clone();
            if (deepLink == null)
            {
                deepLink = new DeepLinkArgs
                           {
                               PluginName = HomePluginName
                           };
                if (!_productionStatus.IsProduction)
                {
                    deepLink.UseDevTenancyService = true;
                }
            }

            deepLink.RequestedTenantId = message.TenantInfo.TenantId;
            deepLink.SearchTerm        = null;

            _search.ClearSearch();
            _tenantSwitching = false;

            await HandleAsync(new ActiveItemChanged(deepLink), CancellationToken.None);
        }

        /// <summary>
        /// Opens the card whose pane has the deep-link name "About"; with no such card nothing
        /// happens.
        /// </summary>
        public async Task HandleAsync(ShowAboutPage message, CancellationToken cancellation)
        {
            var plugin = Plugins.FirstOrDefault(p => (p.Plugin as IHaveDeepLinkName)?.DeepLinkName == "About");
            if (plugin != null)
            {
                await PluginSelected(plugin);
            }
        }

        /// <summary>
        /// Opens the card whose pane has the deep-link name "Settings"; with no such card nothing
        /// happens.
        /// </summary>
        public async Task HandleAsync(ShowSettingsPage message, CancellationToken cancellation)
        {
            var plugin = Plugins.FirstOrDefault(p => (p.Plugin as IHaveDeepLinkName)?.DeepLinkName == "Settings");
            if (plugin != null)
            {
                await PluginSelected(plugin);
            }
        }

        /// <summary>
        /// The current screen is added to a stack only when it differs from the target and is not
        /// already on top of either stack. E.g. active B with B on top of the back stack, as after
        /// Forward, returns false, so B is not pushed twice.
        /// </summary>
        private bool AddToNavigation(DeepLinkArgs message)
        {
            if (_activeScreen == null)
            {
                return false;
            }

            var comparableFrom = _activeScreen.ComparableString();
            var comparableBack = _backScreens.Any() ? _backScreens.Peek().ComparableString() : string.Empty;
            var comparableForward = _forwardScreens.Any() ? _forwardScreens.Peek().ComparableString() : string.Empty;
            var comparableTo = message.ComparableString();

            bool addCurrent = !comparableFrom.Equals(comparableTo);
            bool backMatches = comparableFrom.Equals(comparableBack);
            bool forwardMatches = comparableFrom.Equals(comparableForward);

            return addCurrent && !backMatches && !forwardMatches;
        }

        private bool _reorderingPlugins;

        /// <summary>
        /// The drop index is taken before the moved tab is removed. For tabs [X, Y, Z], moving X
        /// onto Z gives index 2 and then [Y, Z, X], and moving Z onto X gives index 0 and then [Z,
        /// X, Y]. The moved tab is then selected while _reorderingPlugins is true, so
        /// ActiveItemChanged calls made in that window leave the history alone.
        /// </summary>
        public void ReorderOpenPlugins(ISolutionCenterPaneViewModel tabToMove, ISolutionCenterPaneViewModel droppedLocation)
        {
            _reorderingPlugins = true;
            var droppedIndex = OpenPlugins.IndexOf(droppedLocation);
            OpenPlugins.Remove(tabToMove);
            OpenPlugins.Insert(droppedIndex, tabToMove);
            SelectedPlugin = tabToMove;
            _reorderingPlugins = false;
        }

        /// <summary>
        /// Exposes the conductor's active item through the ISolutionCenterView contract.
        /// </summary>
        ISolutionCenterPaneViewModel ISolutionCenterView.ActiveItem => ActiveItem;
    }
}
