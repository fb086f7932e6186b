/*
 * Conducts the incident cards shown in the login window. The constructor builds the status and
 * severity filter options and a StartDate-sorted view over Items, then starts InitializeAsync
 * without waiting for it. InitializeAsync looks up the monitoring service address through the
 * tenancy service. If that lookup throws, it falls back to a fixed address chosen by the
 * production flag. It then creates the HttpClient and starts a loop that calls RefreshList every
 * RefreshInterval minutes. RefreshList turns the selected options into a query with GetFilter,
 * fetches the filtered incidents and the active incidents, and replaces Items and ActiveIncidents.
 * Closing either options dropdown refreshes only when the query differs from _lastFilter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Nito.Mvvm;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident.ResourceObjects;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Desktop.Common;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Desktop.Common.ViewModels.EditSelections;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Authentication;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident;

public class IncidentListViewModel : Conductor<IncidentCardViewModel>.Collection.OneActive
{
    public ConfirmingActionPanelViewModel ConfirmingActionPanel { get; }

    public ICollectionView? Incidents { get; set; }
    /// <summary>
    /// Filled by a separate query in RefreshList, independent of the user's status and severity
    /// filters.
    /// </summary>
    public BindableCollection<LoginWindow.Incident.IncidentCardViewModel> ActiveIncidents { get; set; } = new();

    public IncidentListViewModel(IAuthenticationSettingsStorage authenticationSettingsStorage, IProductionStatus productionStatus)
    {
        _authenticationSettingsStorage = authenticationSettingsStorage;
        _productionStatus = productionStatus;
        // Active is left out of the status choices; active incidents come from their own query in
        // RefreshList.
        IncidentStatusOptions = Enum.GetValues(typeof(ResourceObjects.IncidentStatus)).Cast<ResourceObjects.IncidentStatus>().Where(s => s != ResourceObjects.IncidentStatus.Active).Select(s => new SelectionOption(s.ToString())).ToList();
        IncidentSeverityOptions = Enum.GetValues(typeof(ResourceObjects.IncidentSeverity)).Cast<ResourceObjects.IncidentSeverity>().Select(s => new SelectionOption(s.ToString())).ToList();
        IncidentStatusOptions.ForEach(s =>
                                      {
                                          if(s.DisplayName.Equals(nameof(ResourceObjects.IncidentStatus.Active), StringComparison.OrdinalIgnoreCase))
                                          {
                                              s.IsSelected =  true;
                                          }
                                      });
        ConfirmingActionPanel = new ConfirmingActionPanelViewModel();
        // Created once over Items; RefreshList clears and refills Items instead of replacing it,
        // so this view and its sort stay attached.
        Incidents = CreateIncidentsView();
        // Not awaited: the constructor returns before _client exists, so RefreshList depends on
        // InitializeAsync having set it first.
        NotifyTask.Create(InitializeAsync);
    }

    public string? LastRefresh
    {
        get => _lastRefresh; set => Set(ref _lastRefresh, value);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => Set(ref _isVisible, value);
    }

    public bool IncidentStatusOptionsOpen
    {
        get => _incidentStatusOptionsOpen;
        set
        {
            // Acts only when the value actually changes and the dropdown is closing, not while the
            // user is still ticking options.
            if(Set(ref _incidentStatusOptionsOpen, value))
            {
                if(!value)
                {
                    NotifyTask.Create(async () =>
                                      {
                                          var newFilter = GetFilter();
                                          // Comparing the query text avoids a request when the
                                          // selection ended up the same as at the last refresh.
                                          if(!newFilter.Equals(_lastFilter))
                                          {
                                              await RefreshList();
                                          }
                                      });
                }
            }
        }
    }

    public bool IncidentSeverityOptionsOpen
    {
        get => _incidentSeverityOptionsOpen;
        set
        {
            if(Set(ref _incidentSeverityOptionsOpen, value))
            {
                if(!value)
                {
                    NotifyTask.Create(async () =>
                                      {
                                          var newFilter = GetFilter();
                                          if(!newFilter.Equals(_lastFilter))
                                          {
                                              await RefreshList();
                                          }
                                      });
                }
            }
        }
    }

    private ICollectionView CreateIncidentsView()
    {
        // Same construction as the comment view in IncidentCardViewModel, here sorted by card
        // StartDate, newest first.
        var view = (ListCollectionView?)new CollectionViewSource
        {
            Source = Items
        }.View ?? throw new InvalidOperationException("The CollectionViewSource is not of the expected type.");
        view.SortDescriptions.Add(new SortDescription(nameof(IncidentCardViewModel.StartDate), ListSortDirection.Descending));
        view.IsLiveSorting = true;
        ((INotifyCollectionChanged)view).CollectionChanged += (s, e) =>
                                                              {
                                                                  if(e.Action != NotifyCollectionChangedAction.Remove) return;
                                                                  if(view.CurrentItem == null) view.MoveCurrentToNext();
                                                              };
        return view;
    }

    public async Task RefreshList()
    {
        await ConfirmingActionPanel.ExecuteAction(async () =>
                                                  {
                                                      // The selection is cleared before its card is
                                                      // discarded by the Items refill.
                                                      SelectedIncident = null;
                                                      // Recorded before the requests, so a failed request
                                                      // still counts as the last used filter for the
                                                      // dropdown comparison.
                                                      _lastFilter = GetFilter();
                                                      var incidentsUrl = new Uri($"api/v1/incident?q={_lastFilter}", UriKind.Relative);
                                                      var activeIncidentsUrl = new Uri($"api/v1/incident?q=select * from c where c.status = 'Active'", UriKind.Relative);
                                                      // Both responses are read before any list is
                                                      // cleared, so an exception from either request
                                                      // leaves the current cards in place.
                                                      var incidents = await _client.GetAsync(incidentsUrl).ReadContentAsync<CollectionResponseResource<IncidentResource>>();
                                                      var activeIncidents = await _client.GetAsync(activeIncidentsUrl).ReadContentAsync<CollectionResponseResource<IncidentResource>>();
                                                      Items.Clear();
                                                      Items.AddRange(incidents.Values.Select(s => new IncidentCardViewModel(s)));
                                                      this.ActiveIncidents.Clear();
                                                      this.ActiveIncidents.AddRange(activeIncidents.Values.Select(s => new IncidentCardViewModel(s)));
                                                      // The "T" pattern gives the long time of day in the
                                                      // current culture.
                                                      LastRefresh = DateTimeOffset.Now.ToLocalTime().ToString("T");
                                                  });
    }

    /// <summary>
    /// Builds a query from the selected options, e.g. only status Closed selected gives "select *
    /// from c where c.status in('Closed')". A severity selection is joined on with " and c.severity
    /// in(...)". With nothing selected the result is "select * from c " with a trailing space.
    /// </summary>
    private string GetFilter()
    {
        var filter = string.Empty;
        if(IncidentStatusOptions.Any(s => s.IsSelected))
        {
            List<string> selectedOptions = new List<string>();
            selectedOptions.AddRange(IncidentStatusOptions.Where(s => s.IsSelected).Select(s => s.DisplayName));
            filter += $"c.status in('{string.Join("','", selectedOptions)}')";
        }

        if(IncidentSeverityOptions.Any(s => s.IsSelected))
        {
            List<string> selectedOptions = new List<string>();
            selectedOptions.AddRange(IncidentSeverityOptions.Where(s => s.IsSelected).Select(s => s.DisplayName));
            // The severity clause needs "and" only when a status clause came first.
            if(string.IsNullOrEmpty(filter))
            {
                filter = $"c.severity in('{string.Join("','", selectedOptions)}')";
            }
            else
            {
                filter += $" and c.severity in('{string.Join("','", selectedOptions)}')";
            }
        }

        return "select * from c " + (string.IsNullOrEmpty(filter) ? "" : $"where {filter}");
    }

    public object? SelectedIncident
    {
        get => _selectedIncident;
        set => Set(ref _selectedIncident, value);
    }

    public List<SelectionOption> IncidentStatusOptions { get; }

    public List<SelectionOption> IncidentSeverityOptions { get; }

    private readonly IAuthenticationSettingsStorage                           _authenticationSettingsStorage;
    private readonly IProductionStatus                                        _productionStatus;
    private          object?                                                  _selectedIncident;

    /// <summary>
    /// Any exception during the tenancy lookup falls to the catch and uses the fixed address. A
    /// tenant without a "Monitoring" service does not throw: it hides the panel and returns without
    /// a client or timer.
    /// </summary>
    private async Task InitializeAsync()
    {
        Uri         baseAddress;
        try
        {
            string tenancyServiceUrl = await _authenticationSettingsStorage.GetTenancyServiceUri();
            TenancyServiceClient tenancyServiceClient = new TenancyServiceClient(null, new PelsaVik.Services.Common.SDK.Config
            {
                BaseUrl = tenancyServiceUrl
            });
            tenancyServiceClient.UseAnonymous();
            TenantInfoResource publicTenant = await tenancyServiceClient.Tenants.GetPublicAsync("pelsavik");
            _monitoringService = publicTenant.ServiceResource("Monitoring");
            if(_monitoringService == null)
            {
                // Stops any loop from an earlier run, since no client will be built for it.
                _cancellationTokenSource?.Cancel();
                IsVisible = false;
                return;
            }
            // The null-forgiving operator assumes a found service always carries a Url.
            baseAddress = _monitoringService.Url!;
        }
        catch
        {
            // The fallback depends only on whether this is a production install.
            baseAddress = new Uri(_productionStatus.IsProduction
                                      ? "https://incidents-prod.example"
                                      : "https://incidents-test.example");
        }
        // A new client is created on each initialization, with request URIs in RefreshList taken
        // as relative to this base address.
        _client = new HttpClient
        {
            BaseAddress = baseAddress
        };
        IsVisible = true;
        // Cancelling the previous source before replacing it keeps a single refresh loop running.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = new CancellationTokenSource();
        NotifyTask.Create(StartRefreshTimer(_cancellationTokenSource.Token));
    }

    /// <summary>
    /// Refreshes first and then waits, so the list loads immediately. A failed refresh is logged
    /// and the loop goes on. Cancellation during the delay is swallowed, and the while condition
    /// then ends the loop.
    /// </summary>
    private async Task StartRefreshTimer(CancellationToken token)
    {
        while(!token.IsCancellationRequested)
        {
            try
            {
                await RefreshList();
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to refresh incidents", ex);
            }

            try
            {
                await Task.Delay(TimeSpan.FromMinutes(RefreshInterval), token);
            }
            catch (OperationCanceledException){}
        }
    }

    private HttpClient? _client;

    private ServiceResource? _monitoringService;

    private bool _isVisible;

    private string? _lastRefresh;

    private CancellationTokenSource? _cancellationTokenSource;

    private bool                    _incidentStatusOptionsOpen;

    private bool _incidentSeverityOptionsOpen;

    private string? _lastFilter;

    /// <summary>
    /// In minutes, as used by TimeSpan.FromMinutes in StartRefreshTimer.
    /// </summary>
    private const int RefreshInterval = 15;

    /// <summary>
    /// The logger is named after the declaring type, IncidentListViewModel.
    /// </summary>
    private static readonly Common.Logging.ILog Log = Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
}
