/*
 * Backs the login window: it wraps a LoginViewModel, completes a pending login task when the auth
 * manager raises LoggedIn, and shows an incident list whose active entries drive a severity level
 * and a high-incident flag. Callers must call Reset before LoginAsync, because Reset creates the
 * TaskCompletionSource that the LoggedIn handler completes. Switching the tenancy service stores
 * the new URL, invalidates two cached tenant-info entries and restarts the application. While
 * plugins load, ShowLoadingProgress and UpdateStatus drive the progress text and bar. Close hides
 * the window without the application shutdown that OnDeactivateAsync otherwise performs.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Akavache;
using Caliburn.Micro;
using Common.Logging;
using ILog = Common.Logging.ILog;
using Nito.Mvvm;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;
using PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident;
using PelsaVik.Client.Auth;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Desktop.ViewModels;
using PelsaVik.Client.DeepLinking;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.WindowsPresentation.Controls;
using IProductInformation = PelsaVik.Desktop.Common.Interfaces.IProductInformation;
using Resources = PelsaVik.ArcFMSolutionCenter.Properties.Resources;


namespace PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow;

/// <summary>
/// Exported both as its own type and as IProductionStatus; with NonShared, each import gets a new
/// instance.
/// </summary>
[Export(typeof(LoginWindowViewModel))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(IProductionStatus))]
public sealed class LoginWindowViewModel : Screen, IProductionStatus
{
    private readonly IAuthManager _authManager;
    private readonly IAuthenticationSettingsStorage _authSettingsStorage;
    private readonly IProductInformation _productInformation;
    private readonly IRestarter _restarter;
    private readonly IBlobCache _blobCache;
    private readonly IAdvancedDebugging _debugging;
    private readonly IDeepLinkProvider<DeepLinkArgs> _deepLinkProvider;
    private LoginViewModel _loginViewModel;
    /// <summary>
    /// Starts as true so that closing the window ends the application; only Close clears it, and
    /// Reset sets it back to true.
    /// </summary>
    private bool _performShutdown = true;
    private bool _showTenancyServiceSelector;
    private bool _useDevTenancyService;
    /// <summary>
    /// Created by Reset and completed once by LoggedIn; LoginAsync hands out its task.
    /// </summary>
    private TaskCompletionSource<IUserInfoProvider> _tcs;
    private bool _showPluginProgress;
    private string _pluginProgressText;
    private bool _progressIsIndeterminate;
    private double _progressValue;
    private bool _activeHighIncidents;
    private IncidentListViewModel _incidentListViewModel;
    private object _leftHeaderViewModel;
    private Brush _titleColor;
    private bool _viewingIncidents;
    private Incident.ResourceObjects.IncidentSeverity? _incidentLevel;

    private readonly ILog _log;

    [ImportingConstructor]
    public LoginWindowViewModel(IAuthManager authManager,
        IAuthenticationSettingsStorage authSettingsStorage,
        IInputManager inputManager,
        IProductInformation productInformation,
        IRestarter restarter,
        IBlobCache blobCache,
        ILog log,
        IAdvancedDebugging debugging,
        IDeepLinkProvider<DeepLinkArgs> deepLinkProvider,
        IEventAggregator eventAggregator)
    {
        _authManager = authManager;
        _authSettingsStorage = authSettingsStorage;
        _productInformation = productInformation;
        _restarter = restarter;
        _blobCache = blobCache;
        _debugging = debugging;
        _deepLinkProvider = deepLinkProvider;

        _log = log;
        DisplayName = string.Empty;
        LoginViewModel = new LoginViewModel(authManager, authSettingsStorage);
        // Subscribed here and removed in LoggedIn after the first non-null login event, so later
        // events on this instance are ignored.
        authManager.LoggedIn += LoggedIn;

        IncidentListViewModel = new IncidentListViewModel(authSettingsStorage, this);
        //Handle CollectionChanged event to pass all ActiveIncidents
        IncidentListViewModel.ActiveIncidents.CollectionChanged += ActiveIncidents_CollectionChanged;

        LeftHeaderViewModel = new HomeButtonViewModel(solutionCenterView: null, eventAggregator: eventAggregator, inputManager: inputManager);

        TitleColor = Brushes.Transparent;

        // InitializeForm starts here, and Initialized exposes its task so callers can await the
        // loaded tenancy selector state.
        Initialized = NotifyTask.Create(InitializeForm).Task;
    }

    /// <summary>
    /// Recomputes both indicators on every change to the collection. ActiveHighIncidents is true
    /// only when an active entry is Critical or High. IncidentLevel is the highest severity among
    /// active entries, by enum order.
    /// </summary>
    private void ActiveIncidents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        //If there are any active incidents.
        var anyIncidents = IncidentListViewModel.ActiveIncidents.Any();
        ActiveHighIncidents =
            IncidentListViewModel.ActiveIncidents.Where(p => p.IsActiveIncident)
                .Any(p => p.Incident.Severity is Incident.ResourceObjects.IncidentSeverity.Critical or Incident.ResourceObjects.IncidentSeverity.High);

        if (anyIncidents)
        {
            // The cast to a nullable severity makes Max return null, rather than throw, when
            // entries exist but none is active.
            IncidentLevel = IncidentListViewModel.ActiveIncidents.Where(p => p.IsActiveIncident).Max(p => (Incident.ResourceObjects.IncidentSeverity?)p.Incident.Severity);
        }
        else
        {
            IncidentLevel = null;
        }
    }

    public Incident.ResourceObjects.IncidentSeverity? IncidentLevel
    {
        get => _incidentLevel;
        set => Set(ref _incidentLevel, value);
    }

    public string AppName => _productInformation.ApplicationName;

    /// <summary>
    /// Interpolating a null or empty instance name leaves a trailing space, which TrimEnd removes;
    /// for example, "2.1 " becomes "2.1".
    /// </summary>
    public string RunningAppInfo => $"{_productInformation.Version} {App.InstanceName}".TrimEnd();

    public string Version => "";

    public string SubTitle => _productInformation.SubTitle;

    public string CopyrightInformation => _productInformation.CopyrightInformation;

    public bool ActiveHighIncidents
    {
        get => _activeHighIncidents;
        set => Set(ref _activeHighIncidents, value);
    }

    public bool ViewingIncidents
    {
        get => _viewingIncidents;
        set
        {
            // Set returns true only on a real change, so the colour switch and error reset run
            // once per transition. Leaving the incident view also clears any login error.
            if (Set(ref _viewingIncidents, value))
            {
                NotifyOfPropertyChange(() => NotViewingIncidents);
                if (_viewingIncidents)
                {
                    // BrushConverter parses the fixed ARGB hex string into the title brush that is
                    // shown while incidents are open.
                    TitleColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3DCD58");
                }
                else
                {
                    TitleColor = Brushes.Transparent;
                    LoginViewModel.Error = null;
                }
            }
        }
    }

    public bool NotViewingIncidents => !ViewingIncidents;

    public Brush TitleColor
    {
        get => _titleColor;
        set => Set(ref _titleColor, value);
    }

    public IncidentListViewModel IncidentListViewModel
    {
        get => _incidentListViewModel;
        set => Set(ref _incidentListViewModel, value);
    }

    public object LeftHeaderViewModel
    {
        get => _leftHeaderViewModel;
        set => Set(ref _leftHeaderViewModel, value);
    }

    public bool ShowTenancyServiceSelector
    {
        get => _showTenancyServiceSelector;
        set => Set(ref _showTenancyServiceSelector, value);
    }

    public bool UseDevTenancyService
    {
        get => _useDevTenancyService;
        set
        {
            // The save is started without being awaited; it stores the chosen URL, clears the
            // cached tenant info and restarts the application.
            if (Set(ref _useDevTenancyService, value))
            {
                NotifyTask.Create(SaveTenancyServiceUrl(value
                    ? "https://tenancy-dev.gridservices.example"
                    : "https://tenancy.gridservices.example"));
                LoginViewModel.ResetOrganizationName();
                NotifyOfPropertyChange(nameof(UseDevTenancyService));
            }
        }
    }

    public LoginViewModel LoginViewModel
    {
        get => _loginViewModel;
        set => Set(ref _loginViewModel, value);
    }

    public bool ShowingPluginLoadingProgress
    {
        get => _showPluginProgress;
        set
        {
            if (Set(ref _showPluginProgress, value))
            {
                NotifyOfPropertyChange(() => ShowingPluginLoadingProgress);
                NotifyOfPropertyChange(() => IsNotShowingPluginLoadingProgress);
            }
        }
    }

    public bool IsNotShowingPluginLoadingProgress => !ShowingPluginLoadingProgress;

    public string PluginProgressText
    {
        get => _pluginProgressText;
        set => Set(ref _pluginProgressText, value);
    }

    public bool ProgressIsIndeterminate
    {
        get => _progressIsIndeterminate;
        set => Set(ref _progressIsIndeterminate, value);
    }

    public double ProgressValue
    {
        get => _progressValue;
        set => Set(ref _progressValue, value);
    }

    public void ViewIncidents()
    {
        ViewingIncidents = true;
    }

    public void Back()
    {
        ViewingIncidents = false;
    }

    private async Task InitializeForm()
    {
        var tenancyServiceUrl = await _authSettingsStorage.GetTenancyServiceUri();

        // Any stored URL other than the production one, including null, counts as the dev service.
        // The field is set directly so that the setter's save-and-restart does not run at startup.
        _useDevTenancyService = tenancyServiceUrl != "https://tenancy.gridservices.example";
        NotifyOfPropertyChange(() => UseDevTenancyService);
        // The selector is visible only when advanced debugging is enabled.
        ShowTenancyServiceSelector = _debugging.IsEnabled;
    }

    public async Task SaveTenancyServiceUrl(string tenancyServiceUrl)
    {
        await _authSettingsStorage.SetTenancyServiceUri(tenancyServiceUrl);

        // would be nice to have multiple storages, clearing the cache twice
        await BlobCache.UserAccount.Invalidate(ClientMultiTenantTenantInfoProvider.CacheName);
        await BlobCache.UserAccount.Invalidate(ClientManyTenantTenantInfoProvider.CacheName);
        // The restart comes last, after the URL is stored and both caches are invalidated, and it
        // reuses the current startup arguments.
        _restarter.ShutdownAndRestartApplication(App.StartupArgs);
    }

    /// <summary>
    /// By default the bar is indeterminate with value 1; pass isIndeterminate as false and a value
    /// to show determinate progress.
    /// </summary>
    public void UpdateStatus(string progressText, bool isIndeterminate = true, double progressValue = 1)
    {
        PluginProgressText = progressText;
        ProgressIsIndeterminate = isIndeterminate;
        ProgressValue = progressValue;
    }

    /// <summary>
    /// Throws until Reset has run; after that it returns the task that LoggedIn completes with the
    /// user info provider.
    /// </summary>
    public Task<IUserInfoProvider> LoginAsync()
    {
        if (_tcs == null)
        {
            throw new InvalidOperationException(@"Must call reset before awaiting the login.");
        }

        return _tcs.Task;
    }

    public void Reset()
    {
        _tcs = new TaskCompletionSource<IUserInfoProvider>();
        _performShutdown = true;
    }

    public async Task Close()
    {
        // Clearing the flag before closing makes OnDeactivateAsync skip the application shutdown
        // for this close.
        _performShutdown = false;
        await TryCloseAsync();
    }

    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellation)
    {
        await base.OnDeactivateAsync(close, cancellation);
        // Shutdown runs only on a real close that did not come through Close, such as the user
        // closing the window.
        if (close && _performShutdown)
        {
            //should have been tracked in app.xaml.cs, but just to be safe
            Application.Current.Shutdown(0);
        }
    }

    private void LoggedIn(object sender, UserEventArgs e)
    {
        // Null-conditional access lets the log line show "NULL" instead of throwing when the event
        // args, provider or user is missing.
        _log.Info($"LoginWindowViewModel.LoggedIn-UserId: {e?.UserInfoProvider?.User?.UserId ?? "NULL"}");
        if (e == null)
        {
            Bootstrapper.Client.TrackException(new Exception("LoginViewModel.LoggedIn-UserEventArgs is NULL"));
            return;
        }
        
        // SetResult completes the task from LoginAsync; it throws if that task was already
        // completed. The handler then unsubscribes.
        _tcs.SetResult(e.UserInfoProvider);
        _authManager.LoggedIn -= LoggedIn;
    }

    public bool IsProduction => !UseDevTenancyService;

    /// <summary>
    /// Lowercasing the organization name before comparing makes the match case-insensitive.
    /// </summary>
    public bool IsPelsaVik => LoginViewModel.OrganizationName.ToLower().Equals(@"pelsavik");

    /// <summary>
    /// A null tenant info result yields false.
    /// </summary>
    public bool IsProductionTenant => Extensions.Invoke(_authSettingsStorage.GetTenantInfoAsync)?.IsProductionTenant ?? false;

    public Task Initialized { get; }
    
    public async Task ShowLoadingProgress(string message = null)
    {
        ShowingPluginLoadingProgress = true;
        
        // When the stored flag is missing it reads as false, so the first call shows the first-use
        // text and stores true; every later call shows the given message, which may be null.
        var isFirstUse = !await _blobCache.GetOrCreateObject(FirstUseKey, () => false);

        if (isFirstUse)
        {
            PluginProgressText = Resources.Initialize_First_Use;
            await _blobCache.InsertObject(FirstUseKey, true);
        }
        else
        {
            PluginProgressText = message;
        }
    }

    /// <summary>
    /// Cache key for the first-use flag that ShowLoadingProgress reads and writes.
    /// </summary>
    private const string FirstUseKey = "FirstUse";
    
    public void HideLoadingProgress()
    {
        // Only hides the progress panel; the text and values stay as they were for the next show.
        ShowingPluginLoadingProgress = false;
    }
}
