/*
 * Drives the header's tenant switcher: it keeps a sorted, filtered list view over tenant view
 * models and tracks one selected tenant. The constructor decides whether the switcher is shown.
 * When it is shown, it starts Initialize, which loads known products and tenants, picks the first
 * tenant and then reloads the list every five minutes. Selections made from the UI, from
 * SelectTenant or from TenantAdded/TenantRemoved messages are published through the event
 * aggregator. F4 opens the drop-down and focuses its search box, and GenerateReport writes every
 * loaded tenant to a CSV file in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Akavache;
using Caliburn.Micro;
using Common.Logging;
using Nito.Mvvm;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.Views.Header;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.DeepLinking;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Desktop.JsonEditor.Services;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.WindowsPresentation.Controls;
using PelsaVik.WindowsPresentation.Data;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header;

/// <summary>
/// A single shared instance is exported under the header-item, list-provider and switcher
/// contracts, so every importer sees the same list and selection.
/// </summary>
[Export(typeof(IRightHeaderItem))]
[Name("TenantSwitchViewModel")]
[Order("", "UpdatesIconViewModel")]
[PartCreationPolicy(CreationPolicy.Shared)]
[Export(typeof(TenantSwitchViewModel))]
[Export(typeof(ITenantListProvider))]
[Export(typeof(ITenantSwitcher))]
public class TenantSwitchViewModel : Screen, IRightHeaderItem, ITenantListProvider, ITenantSwitcher, ICommand, IHandle<TenantAdded>,
    IHandle<TenantRemoved>
{
    /// <summary>
    /// Used only by GenerateReport to log a failed file write.
    /// </summary>
    private static readonly global::Common.Logging.ILog Log =
        global::Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly Lazy<ISolutionCenterView> _solutionCenterView;
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IDeepLinkProvider<DeepLinkArgs> _deepLinkProvider;
    private readonly IEventAggregator _eventAggregator;
    private readonly IProductionStatus _status;
    private readonly IBlobCache _cache;
    private readonly INotificationService _notificationService;
    private readonly IWebViewVisibilityManager _webViewVisibilityManager;
    private readonly ArcFmServices _arcFm;
    /// <summary>
    /// Starts as the user's own tenant, and the SelectedTenant setter ignores null, so this field
    /// is never null.
    /// </summary>
    private TenantViewModel _selectedTenant;
    private Visibility _visibility = Visibility.Collapsed;
    /// <summary>
    /// Backing list for the Tenants view. RefreshListAsync and UpdateFromTenantListProvider clear
    /// and refill it, and the two message handlers add or remove single items.
    /// </summary>
    private readonly BindableCollection<TenantViewModel> _tenantViewModels;
    private BindableCollection<KnownProductViewModel> _products;
    private readonly NotifyTask _initialization;
    private ListCollectionView _tenants;
    private bool _isDropDownOpen;
    /// <summary>
    /// Stays true until IsDropDownOpen first changes. Execute reads it to add a focus clear and a
    /// short delay on the first open only.
    /// </summary>
    private bool _neverOpened = true;
    private string _suggestionText;
    private bool _filterProduction;
    private bool _displayAllProducts;
    /// <summary>
    /// Decides whether DisplayAllProducts=false clears every product. UpdateFilterByProduct sets it
    /// to false first, so unchecking a single product keeps the others checked.
    /// </summary>
    private bool _deselectAllProducts;
    private Views.Header.TenantSwitchView _view;
    /// <summary>
    /// Pending while the drop-down is open. Web views stay hidden until closing completes it.
    /// </summary>
    private TaskCompletionSource<bool> _tcs;
    private Visibility _advancedOptions;

    [ImportingConstructor]
    public TenantSwitchViewModel(Lazy<ISolutionCenterView> solutionCenterView, IUserInfoProvider userInfoProvider, IInputManager inputManager,
        IDeepLinkProvider<DeepLinkArgs> deepLinkProvider, IEventAggregator eventAggregator, IProductionStatus status, IBlobCache cache,
        INotificationService notificationService, IWebViewVisibilityManager webViewVisibilityManager, ArcFmServices arcFm)
    {
        _solutionCenterView = solutionCenterView;
        _userInfoProvider = userInfoProvider;
        _deepLinkProvider = deepLinkProvider;
        _eventAggregator = eventAggregator;
        _status = status;
        _cache = cache;
        _notificationService = notificationService;
        _webViewVisibilityManager = webViewVisibilityManager;
        _arcFm = arcFm;
        // Needed for the TenantAdded and TenantRemoved handlers to run.
        eventAggregator.SubscribeOnPublishedThread(this);
        ConfirmationDialog = new ConfirmingActionPanelViewModel(notificationService);
        _selectedTenant = new TenantViewModel(userInfoProvider.User.TenantInfo, _eventAggregator);
        _tenantViewModels = new BindableCollection<TenantViewModel>();
        // When the switcher is hidden (not a pelsavik user and at most one distinct tenant), the
        // constructor only publishes the user's own tenant and returns. In that case Tenants,
        // UpdateFilterCommand and _initialization stay null, and the F4 shortcut is never
        // registered.
        if (!DetermineVisibility())
        {
            // The hidden path still announces the user's own tenant, using the same true flag that
            // SelectTenant uses.
            NotifyOfPropertyChange(() => SelectedTenant);
            RaiseTenantChanged(new SelectedTenantChanged(_selectedTenant.Resource, true));
            return;
        }

        // F4 calls Execute through this class's ICommand implementation, and CanExecute allows it
        // only while the switcher is visible.
        inputManager.SetGlobalShortcut(new KeyGesture(Key.F4), this);

        UpdateFilterCommand = new DelegateCommand(UpdateFilterByProduct);
        Tenants = CreateTenantsCollectionView();

        // Initialize runs without being awaited. NotifyTask captures its outcome, and callers can
        // wait on it through Initialized.
        _initialization = NotifyTask.Create(Initialize());
    }

    public ConfirmingActionPanelViewModel ConfirmationDialog { get; }
    /// <summary>
    /// Completes at once when the switcher is hidden, because _initialization is then null.
    /// </summary>
    public Task Initialized => _initialization?.Task ?? Task.CompletedTask;

    public bool FilterProduction
    {
        get => _filterProduction;
        set
        {
            Set(ref _filterProduction, value);
            Tenants.Refresh();

            // Saves the setting in the blob cache under "FilterProduction" without waiting.
            // Initialize reads it back on the next start.
            NotifyTask.Create(new Func<Task<Unit>>(async () => await _cache.InsertObject("FilterProduction",
                _filterProduction)));
        }
    }

    public bool DisplayAllProducts
    {
        get => _displayAllProducts;
        set
        {
            // Set returns true only when the value actually changes, so repeating the same value
            // leaves products and the view alone.
            if (Set(ref _displayAllProducts, value))
            {
                if (value)
                {
                    _products.Apply(p => p.Include = true);
                }
                else
                {
                    // For example, unchecking the "all" option directly, with the flag true,
                    // clears every product. When UpdateFilterByProduct reacts to one unchecked
                    // product, the flag is false and the other products stay included.
                    if (!value && _deselectAllProducts)
                    {
                        _products.Apply(p => p.Include = false);
                    }
                }

                // Resets the flag so the next direct toggle clears products again.
                _deselectAllProducts = true;

                // Marshalled to the UI thread because Initialize sets this property after
                // ConfigureAwait(false).
                this.OnUIThread(() => Tenants.Refresh());
            }
        }
    }

    public string SuggestionText
    {
        get => _suggestionText;
        set
        {
            if (Set(ref _suggestionText, value))
            {
                Tenants.Refresh();
            }
        }
    }

    public Visibility Visibility
    {
        get => _visibility;
        set => Set(ref _visibility, value);
    }

    public Visibility AdvancedOptions
    {
        get => _advancedOptions;
        set => Set(ref _advancedOptions, value);
    }

    public bool IsDropDownOpen
    {
        get => _isDropDownOpen;
        set
        {
            if (Set(ref _isDropDownOpen, value))
            {
                _neverOpened = false;

                if (value)
                {
                    // Moves the view's current item and the list selection to the selected tenant.
                    // This needs _view, which is set in OnViewLoaded.
                    Tenants.MoveCurrentTo(SelectedTenant);
                    _view.TenantList.SelectedIndex = Tenants.CurrentPosition;

                    _tcs = new TaskCompletionSource<bool>();
                    _webViewVisibilityManager.HideWhile(_tcs.Task);
                }
                else


                {
                    // Completes the task passed to HideWhile when the drop-down opened, which lets
                    // the web views show again.
                    _tcs.SetResult(true);
                }
            }
        }
    }

    public ListCollectionView Tenants
    {
        get => _tenants;
        private set
        {
            if (Set(ref _tenants, value))
            {
                // Replacing the view closes the drop-down.
                IsDropDownOpen = false;
            }
        }
    }

    public async Task RefreshListAsync()
    {
        await ConfirmationDialog.ExecuteAction(async () =>
        {
            // pelsavik users load every tenant. Other users load public info for each distinct
            // tenant id they belong to, fetched in parallel and added as each call completes. Ids
            // that return NotFound are skipped.
            if (IsPelsavikUser)
            {
                CollectionResponseResource<TenantInfoResource> response = await _arcFm.Tenancy(_userInfoProvider.User.TenantId)
                    .Tenants.GetAllAsync();

                // Cleared only after the request succeeds, so a failed call leaves the old list in
                // place.
                _tenantViewModels.Clear();

                _tenantViewModels.AddRange(response.Values.Select(t => new TenantViewModel(t, _eventAggregator)));
            }
            else
            {
                if (UserTenantList.Any())
                {
                    _tenantViewModels.Clear();

                    // Each tenant is added when its own call finishes, so insertion order varies.
                    // The view's alias sort still orders what is shown.
                    await UserTenantList.ParallelForEach(async t =>
                    {
                        TenantInfoResource tenantResource;

                        try
                        {
                            tenantResource = await _arcFm.Tenancy(_userInfoProvider.User.TenantId).Tenants.GetPublicAsync(t);
                        }
                        catch (DetailedHttpRequestException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            return;
                        }

                        _tenantViewModels.Add(new TenantViewModel(tenantResource, _eventAggregator));
                    });
                }
            }
        });
    }

    public TenantInfoResource ActiveTenant => SelectedTenant.Resource;

    public Brush Background
    {
        get
        {
            // Default green brush, parsed from its hex string on each read.
            Brush background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3DCD58");

            // Red is used only for production, and then only for pelsavik or a production tenant.
            if (_status.IsProduction)
            {
                if (_status.IsPelsaVik || _status.IsProductionTenant)
                {
                    background = Brushes.Red;
                }
            }

            return background;
        }
    }

    public TenantViewModel SelectedTenant
    {
        get => _selectedTenant;
        set
        {
            // A null value leaves the selection as it is. SearchBoxEnterPressed on an empty
            // filtered view therefore re-sends the previous tenant.
            if (value == null)
            {
                return;
            }

            Set(ref _selectedTenant, value);
        }
    }

    public BindableCollection<KnownProductViewModel> Products
    {
        get => _products;
        set => Set(ref _products, value);
    }

    private async Task GetKnownApps()
    {
        // Reads the known products from key-value storage for the user's tenant. They feed
        // Products and the product filter in Filter.
        IEnumerable<Models.KnownProductDocument> response = await _arcFm
            .KvStorageOperations(_userInfoProvider.User.TenantId, _notificationService)
            .GetKnownProducts();
        Products = new BindableCollection<KnownProductViewModel>(response.Select(x => new KnownProductViewModel(x)));
    }

    private async Task RaiseTenantChanged(SelectedTenantChanged message)
    {
        try
        {
            // The internal message goes out before the public one. Any exception becomes an error
            // notification and is not rethrown to the caller.
            await _eventAggregator.PublishOnUIThreadAsync(new InternalSelectedTenantChanged(message));

            await _eventAggregator.PublishOnUIThreadAsync(message);
        }
        catch (Exception e)
        {
            _notificationService.AddMessage(new ErrorNotificationMessage(e, nameof(RaiseTenantChanged)));
        }
    }


    public async Task SelectTenantFromUi(TenantViewModel selectedTenant, bool? setSelectTenant)
    {
        // A null or true flag assigns the tenant. False keeps SelectedTenant, for callers that set
        // it already.
        if (!setSelectTenant.HasValue || setSelectTenant.Value)
        {
            SelectedTenant = selectedTenant;
        }

        IsDropDownOpen = false;

        SelectedTenantChanged message = new(_selectedTenant.Resource, false);

        // The main view is told about the change before either aggregator message is published.
        await _solutionCenterView.Value.TenantChanged(message);

        await RaiseTenantChanged(message);
    }

    public async Task<bool> SelectTenant(string tenantId)
    {
        // Matches the id case-insensitively using the current culture. It returns false when the
        // list has no such tenant.
        TenantViewModel t = _tenantViewModels?.FirstOrDefault(t =>
            string.Equals(t.TenantId, tenantId, StringComparison.CurrentCultureIgnoreCase));
        if (t == null)
        {
            return false;
        }

        // The property change is always raised, but the change messages go out only when the
        // tenant differs from the current selection.
        bool changed = t != SelectedTenant;
        _selectedTenant = t;
        NotifyOfPropertyChange(() => SelectedTenant);

        if (changed)
        {
            await RaiseTenantChanged(new SelectedTenantChanged(_selectedTenant.Resource, true));
        }

        return true;
    }

    /// <summary>
    /// Runs after product checkboxes change. For example, with three products and one unchecked,
    /// Any is true, the flag is cleared and DisplayAllProducts becomes false, so the other two stay
    /// included.
    /// </summary>
    public void UpdateFilterByProduct()
    {
        Tenants.Refresh();

        if (_products.Any(p => !p.Include))
        {
            _deselectAllProducts = false;
            DisplayAllProducts = false;
        }
        else if (_products.All(p => p.Include))
        {
            DisplayAllProducts = true;
        }
    }

    public ICommand UpdateFilterCommand { get; }

    private async Task Initialize()
    {
        // Waits until the main view is initialized. Because of ConfigureAwait(false), the rest may
        // run off the UI thread, which is why the refreshes go through OnUIThread.
        await _solutionCenterView.Value.Initialized.ConfigureAwait(false);

        // Products load before tenants so the list filter has them when the view first refreshes.
        await GetKnownApps().ConfigureAwait(false);

        IInternalTenantListProvider config = (IInternalTenantListProvider)_arcFm.Config.TenantInfoProvider;

        _tenantViewModels.AddRange(config.ListTenantResources().Select(tenant =>
            new TenantViewModel(tenant, _eventAggregator)));

        // A deep-link tenant id wins when a deep link was requested and carries a non-null id.
        // Otherwise the user's own tenant is used.
        string tenantId = _deepLinkProvider.DeepLinkRequested && _deepLinkProvider.DeepLinkArgs.RequestedTenantId != null
            ? _deepLinkProvider.DeepLinkArgs.RequestedTenantId
            : _userInfoProvider.User.TenantId;

        // Falls back to the user's tenant when the requested id is not in the loaded list.
        if (!await SelectTenant(tenantId))
        {
            await SelectTenant(_userInfoProvider.User.TenantId);
        }

        // Writes the field directly so the setter does not save the value again or refresh the
        // view before it is ready.
        _filterProduction = await _cache.GetOrCreateObject("FilterProduction", () => false);
        NotifyOfPropertyChange(() => FilterProduction);

        _deselectAllProducts = true;
        // The field starts false, so this always goes through the setter's change path and
        // includes every product.
        DisplayAllProducts = true;

        OnUIThread(() => Tenants.Refresh());

        // Runs forever on the thread pool, reloading the list every five minutes. The task is
        // discarded.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                await Task.Delay(TimeSpan.FromMinutes(5));

                UpdateFromTenantListProvider();
            }
        });
    }

    /// <summary>
    /// Replaces the whole list from the configured tenant provider. The current selection is not
    /// touched.
    /// </summary>
    internal void UpdateFromTenantListProvider()
    {
        IInternalTenantListProvider config = (IInternalTenantListProvider)_arcFm.Config.TenantInfoProvider;

        _tenantViewModels.Clear();

        _tenantViewModels.AddRange(config.ListTenantResources().Select(tenant =>
            new TenantViewModel(tenant, _eventAggregator)));

        this.OnUIThread(() => Tenants.Refresh());
    }

    private bool IsPelsavikUser => string.Equals(_userInfoProvider.User.TenantInfo.TenantId, "pelsavik",
        StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Removes duplicate tenant ids, and is rebuilt on every access.
    /// </summary>
    private ICollection<string> UserTenantList => _userInfoProvider.User.Tenants.Distinct().ToList();

    private bool DetermineVisibility()
    {
        // Visible for pelsavik users, or when the user belongs to more than one distinct tenant.
        Visibility = IsPelsavikUser || UserTenantList.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        // Advanced options are shown only for the user matched by IsPelsavikUser.
        AdvancedOptions = IsPelsavikUser ? Visibility.Visible : Visibility.Collapsed;

        return IsPelsavikUser || UserTenantList.Count > 1;
    }

    private ListCollectionView CreateTenantsCollectionView()
    {
        // Wraps the backing list in a CollectionViewSource. For a list source like this, its View
        // is expected to be a ListCollectionView.
        CollectionViewSource view = new() { Source = _tenantViewModels };

        if (view.View is not ListCollectionView listView)
        {
            throw new InvalidOperationException("The CollectionViewSource is not of the expected type.");
        }

        listView.SortDescriptions.Add(new SortDescription("TenantAlias", ListSortDirection.Ascending));
        // A tenant must pass the product filter, then the production-only filter, then the text
        // match. The search text is trimmed and lowercased, so " EU" matches a first region id
        // such as "westeurope", as well as aliases, ids and Auth0 domains.
        listView.Filter = o =>
        {
            if (o is TenantViewModel tenantViewModel && Filter(tenantViewModel.Resource))
            {
                if (FilterProduction && !tenantViewModel.Resource.IsProductionTenant)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(SuggestionText))
                {
                    return true;
                }

                string what = SuggestionText.ToLower().Trim();
                return tenantViewModel.TenantAlias.ToLower().Contains(what) ||
                       tenantViewModel.TenantId.ToLower().Contains(what) ||
                       tenantViewModel.Resource.Auth0Domain.ToLower().Contains(what) ||
                       (tenantViewModel.Resource.Regions.Any() && tenantViewModel.Resource.Regions.First().RegionId
                           .ToLower().Contains(what));
            }

            return false;
        };
        // With live sorting on, the view re-sorts when an item's TenantAlias changes.
        listView.IsLiveSorting = true;

        ((INotifyCollectionChanged)listView).CollectionChanged += (s, e) =>
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            if (listView.CurrentItem == null)
            {
                listView.MoveCurrentToNext();
            }
        };

        return listView;
    }

    private bool Filter(TenantInfoResource tenantViewModel)
    {
        // An empty product list passes every tenant, because All is true for no items. A null
        // list, before GetKnownApps finishes, passes none.
        if (_products?.All(x => x.Include) ?? false)
        {
            return true;
        }

        IEnumerable<string> includedProducts = _products?.Where(x => x.Include).Select(x => x.SearchString);

        // A tenant passes when any of its Auth0 app names equals the SearchString of an included
        // product.
        return tenantViewModel.Auth0Apps.Any(auth0App => includedProducts?.Contains(auth0App.Name) ?? false);
    }

    /// <summary>
    /// These report helpers use exact, case-sensitive name matches against fixed app and service
    /// names.
    /// </summary>
    private bool HasMobile(TenantInfoResource resource) =>
        resource.Auth0Apps.Any(a => a.Name.Equals("ArcFM Mobile (OIDC)"));

    private bool HasDhfc(TenantInfoResource resource) =>
        resource.Auth0Apps.Any(a => a.Name.Equals("DHFC (OIDC)"));

    private bool HasDesigner(TenantInfoResource resource) =>
        resource.Auth0Apps.Any(a => a.Name.Equals("Designer (OIDC)"));

    private bool HasEditor(TenantInfoResource resource) =>
        resource.Auth0Apps.Any(a => a.Name.Equals("Editor (OIDC)"));

    private bool HasGdbm(TenantInfoResource resource) =>
        resource.Services.Any(s => s.Name.Equals("GeodatabaseManager"));

    public void GenerateReport()
    {
        var builder = new StringBuilder();

        // The header columns are in the same order as the values on each row.
        builder.AppendLine("TenantId,TenantAlias,IsProductionTenant,Active,Auth0Domain,Mobile,Designer,Editor,DHFC,GDBM,Region,ResourceGroup");

        // Exports the full backing list, not the filtered view.
        foreach (TenantViewModel tenant in _tenantViewModels)
        {
            builder.AppendLine($"{tenant.TenantId},{tenant.TenantAlias},{tenant.Resource.IsProductionTenant},{tenant.Resource.IsTenantActive},{tenant.Resource.Auth0Domain}," +
                               $"{HasMobile(tenant.Resource)},{HasDesigner(tenant.Resource)},{HasEditor(tenant.Resource)},{HasDhfc(tenant.Resource)},{HasGdbm(tenant.Resource)}," +
                               $"{tenant.Resource.Regions.FirstOrDefault()?.RegionId},{tenant.Resource.ResourceGroup}");
        }

        DateTime now = DateTime.Now;

        // Builds a timestamped file name in the user's temp folder with the format
        // yyyyMMdd-hh.mm.ss.
        string path = Path.Combine(Path.GetTempPath(), "Export" + now.ToString("yyyyMMdd-hh.mm.ss") + ".csv");
        try
        {
            File.WriteAllText(path, builder.ToString());
        }
        catch (Exception ex)
        {
            // A failed write is logged, and no file is opened.
            Log.Error(ex);
            return;
        }
        // Opens the CSV with the shell's default program for that extension.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path)
        {
            UseShellExecute = true,
        });
    }


    /// <summary>
    /// Returns tenants straight from the configured provider, bypassing the view model list and its
    /// filters.
    /// </summary>
    IEnumerable<TenantInfoResource> ITenantListProvider.Tenants =>
        ((IInternalTenantListProvider)_arcFm.Config.TenantInfoProvider).ListTenantResources();

    public async Task HandleAsync(TenantAdded message, CancellationToken cancellation)
    {
        TenantViewModel added = new(message.TenantInfo, _eventAggregator);
        _tenantViewModels.Add(added);
        // A newly added tenant becomes the selection at once.
        await SelectTenant(added.TenantId);
    }

    public async Task HandleAsync(TenantRemoved message, CancellationToken cancellation)
    {
        TenantViewModel tenantToRemove = _tenantViewModels.FirstOrDefault(t => t.TenantId == message.TenantInfo.TenantId);
        // Moves the selection to the user's own tenant before removing the item, so the selection
        // never points at a removed tenant.
        await SelectTenant(_userInfoProvider.User.TenantId);
        _tenantViewModels.Remove(tenantToRemove);
    }

    protected override void OnViewLoaded(object view)
    {
        // The view supplies the TenantList and TenantSearchBox controls that the drop-down and key
        // handlers use.
        _view = view as TenantSwitchView;

        base.OnViewLoaded(view);
    }

    public bool CanExecute(object parameter) => Visibility == Visibility.Visible;

    /// <summary>
    /// This is async void because ICommand.Execute returns nothing, so exceptions are not seen by
    /// the caller.
    /// </summary>
    public async void Execute(object parameter)
    {
        bool neverOpened = _neverOpened;

        if (neverOpened)
        {
            // On the first open, focus is cleared at Render priority before the drop-down opens.
            await Dispatcher.CurrentDispatcher.InvokeAsync(Keyboard.ClearFocus, DispatcherPriority.Render);
        }

        IsDropDownOpen = true;

        if (neverOpened)
        {
            // Gives the newly opened drop-down 50 ms before its search box is focused.
            await Task.Delay(50);
        }

        SuggestionTextBox textbox = _view.TenantSearchBox;

        FocusManager.SetFocusedElement(Application.Current.MainWindow, textbox);

        // Sets logical focus first, then keyboard focus at Render priority.
        await Dispatcher.CurrentDispatcher.InvokeAsync(() => Keyboard.Focus(textbox), DispatcherPriority.Render);
    }

    public Task SearchBoxEnterPressed()
    {
        // Takes the first item of the sorted, filtered view.
        Tenants.MoveCurrentToFirst();

        SelectedTenant = Tenants.CurrentItem as TenantViewModel;

        // Passes false because SelectedTenant was already assigned just above.
        return SelectTenantFromUi(SelectedTenant, false);
    }

    public async Task ListBoxKeyDown(KeyEventArgs keyArgs)
    {
        switch (keyArgs.Key)
        {
            case Key.Enter:
                // True makes SelectTenantFromUi assign the highlighted list item before
                // publishing.
                await SelectTenantFromUi(_view.TenantList.SelectedItem as TenantViewModel, true);
                break;
            case Key.Escape:
                IsDropDownOpen = false;
                keyArgs.Handled = true;
                break;
        }
    }

    public void SearchBoxKeyDown(KeyEventArgs keyArgs)
    {
        switch (keyArgs.Key)
        {
            case Key.Enter:
                // Enter selects a tenant only when exactly one matches the search. It changes the
                // selection without publishing it or closing the drop-down.
                if (Tenants.Count == 1)
                {
                    Tenants.MoveCurrentToFirst();

                    SelectedTenant = Tenants.CurrentItem as TenantViewModel;
                }

                keyArgs.Handled = true;
                break;
            case Key.Down:
                // Down moves keyboard focus into the list and highlights the first item.
                ListBoxItem item = _view.TenantList.ItemContainerGenerator
                    .ContainerFromIndex(0) as ListBoxItem;
                item?.Focus();

                _view.TenantList.SelectedIndex = 0;

                keyArgs.Handled = true;
                break;
            case Key.Escape:
                IsDropDownOpen = false;
                keyArgs.Handled = true;
                break;
        }
    }

    public event EventHandler CanExecuteChanged;
}
