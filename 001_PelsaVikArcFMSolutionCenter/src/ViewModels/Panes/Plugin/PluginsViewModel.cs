/*
 * Pane that hosts one PackageInfoViewModel per available plugin in Items and shows them through a
 * ListCollectionView sorted by Title and filtered. Initialize waits for the plugin manager, loads
 * the tenant's shortcut bindings document, and rebuilds Items, passing each item the shared
 * services. The filter combines a tenant restriction with search text; SearchOn, ClearSearch,
 * FilterPlugins and a tenant change all refresh the view so the filter runs again. An out-of-date
 * event from any item turns on the header's updates indicator. When advanced debugging is enabled,
 * AddNew loads a plugin dll chosen from disk.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using Microsoft.Win32;
using Nito.Mvvm;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.About;
using PelsaVik.Services.Common.SDK;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Plugin
{
    [Export(typeof(ISolutionCenterPaneViewModel))]
    [Name(nameof(PluginsViewModel))]
    [Order("", nameof(AboutBackstageViewModel))]
    public class PluginsViewModel : Conductor<PackageInfoViewModel>,
        ISolutionCenterPaneViewModel,
        ISearchProvider,
        IProvidePluginIcon,
        IHaveDeepLinkName,
        IProvideNavigation,
        IHandle<PluginOutOfDateEvent>,
        IHandle<SelectedTenantChanged>
    {
        private readonly IProductionStatus _productionStatus;
        private readonly IPluginManager _plugins;
        private readonly IEventAggregator _events;
        private readonly INotificationService _notificationService;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly Lazy<ITenantListProvider> _tenantListProvider;
        private readonly ArcFmServices _arcFm;
        private readonly PluginManagerConfiguration _pluginConfig;

        /// <summary>
        /// Source for ItemsList; Initialize rebuilds it in full.
        /// </summary>
        public BindableCollection<PackageInfoViewModel> Items { get; } = new BindableCollection<PackageInfoViewModel>();

        public string DeepLinkName { get; } = "Plugins";

        [ImportingConstructor]
        public PluginsViewModel(IProductionStatus productionStatus, IPluginManager plugins, IInputManager inputManager,
            IEventAggregator events, INotificationService notificationService, IAdvancedDebugging advancedDebugging,
            IUserInfoProvider userInfoProvider, Lazy<ITenantListProvider> tenantListProvider, ArcFmServices arcFm, PluginManagerConfiguration pluginConfig)
        {
            events.SubscribeOnPublishedThread(this);
            ShowOnlyTenantPlugins = false;
            _header = new PluginHeaderLabelViewModel(Properties.Resources.Plugins_Tab_Name);
            this.Header = _header;
            _productionStatus = productionStatus;
            _plugins = plugins;
            _events = events;
            _notificationService = notificationService;
            _userInfoProvider = userInfoProvider;
            _tenantListProvider = tenantListProvider;
            _arcFm = arcFm;
            _pluginConfig = pluginConfig;
            // Read once at construction; it gates both AddNewIsVisible and IsVisible.
            _advancedDebugFeatures = advancedDebugging.IsEnabled;

            if (_advancedDebugFeatures)
            {
                AddNewIsVisible = _advancedDebugFeatures;
            }

            ConfirmDialog = new ConfirmingActionPanelViewModel(notificationService);

            // Built once over Items; later changes to Items flow into this view.
            ItemsList = CreateCollectionView();

            // Fire-and-forget initial load, so Items fills in after construction.
            NotifyTask.Create(Initialize);
        }

        public ListCollectionView ItemsList { get; }

        public ConfirmingActionPanelViewModel ConfirmDialog { get; }
        public TextHeaderViewModel Header { get; }
        private readonly PluginHeaderLabelViewModel _header;
        public bool IsVisible { get; set; }
        public bool IsRefreshing { get; set; }
        public bool ShowOnlyTenantPlugins { get; set; }


        /// <summary>
        /// IsRefreshing is reset in finally, even on failure. The visibility check here is repeated
        /// by Initialize, which requires both advanced debugging and the plugin manager scope.
        /// </summary>
        public async Task RefreshList()
        {
            try
            {
                IsRefreshing = true;
                await ConfirmDialog.ExecuteAction(async () =>
                {
                    await _plugins.InitializationNotifier.ConfigureAwait(false);
                    IsVisible = _advancedDebugFeatures;
                    if (!_userInfoProvider.User.HasScope("Application:SolutionCenter:PluginManager"))
                    {
                        IsVisible = false;
                    }
                    await _plugins.RefreshAvailablePlugins().ConfigureAwait(false);
                    await Initialize().ConfigureAwait(false);
                }).ConfigureAwait(false);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private async Task Initialize()
        {
            await _plugins.InitializationNotifier.ConfigureAwait(false);
            IsVisible = _advancedDebugFeatures && _userInfoProvider.User.HasScope("Application:SolutionCenter:PluginManager");

            // Fetched once per rebuild for the current user's tenant and shared by every item.
            var shortcutKeyBindingsDocument = await _arcFm.KvStorageOperations(_userInfoProvider.User.TenantId, _notificationService).GetShortcutKeyBindingsAsync().ConfigureAwait(false);

            // Every item is recreated, so per-item state such as a capture in progress or the
            // uninstalled flag is discarded.
            Items.Clear();
            foreach (var plugin in _plugins.AvailablePlugins)
            {
                Items.Add(new PackageInfoViewModel(plugin, shortcutKeyBindingsDocument, _productionStatus, _plugins, _notificationService, _events, _pluginConfig));
            }
        }
        public bool AddNewIsVisible { get; set; }
        private readonly bool _advancedDebugFeatures;

        /// <summary>
        /// The dialog filter offers files ending in SolutionCenter.dll or any dll, but only file
        /// names ending in ".dll" are loaded. IsRefreshing is reset in finally.
        /// </summary>
        public async Task AddNew()
        {
            var openFileDialog = new OpenFileDialog { Filter = "SolutionCenter|*SolutionCenter.dll|dll|*.dll" };
            try
            {
                if (openFileDialog.ShowDialog() == true &&
                    openFileDialog.FileName.EndsWith(".dll"))
                {
                    using (new PreventAppClose(_notificationService))
                    {
                        // The continuation turns a faulted load into a notification, so awaiting
                        // it completes normally instead of throwing into the catch below.
                        await _plugins.LoadPlugin(openFileDialog.FileName, true).ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                _notificationService.AddMessage(new ErrorNotificationViewModel("Could not load " + openFileDialog.FileName, t.Exception, "AddNew"));
                            }                           
                        });
                    }
                }
            }
            catch (Exception e)
            {
                _notificationService.AddMessage(new ErrorNotificationViewModel("Could not load " + openFileDialog.FileName, e, "AddNew"));
            }
            finally
            {
                IsRefreshing = false;
            }
        }


        public void FilterPlugins()
        {
            ItemsList.Refresh();
        }

        /// <summary>
        /// Wraps Items in a CollectionViewSource; because Items is a list, the view is a
        /// ListCollectionView, and anything else throws.
        /// </summary>
        private ListCollectionView CreateCollectionView()
        {
            // Note that this target of the binding is the association of instances of CollectionViewSource with instances of DependencyObject.
            // When this markup extension is evaluated, the CollectionView is instantiated per collection that has the binding applied.
            // For subsequent requests for the same collection view (for example, when the ItemsSource property for another control is set),
            // the existing collection view is returned (as opposed to creating a new one).
            // This collection view is discarded and new one created only when the underlying collection changes.
            var collectionViewSource = new CollectionViewSource { Source = Items };

            if (!(collectionViewSource.View is ListCollectionView collectionView))
            {
                throw new InvalidOperationException("The CollectionViewSource is not of the expected type.");
            }

            //sort
            collectionView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Title", System.ComponentModel.ListSortDirection.Ascending));
            // Sorted by Title ascending, with live sorting turned on for that sort.
            collectionView.IsLiveSorting = true;

            // An item passes unless a restriction rejects it; objects that are not
            // PackageInfoViewModel always pass. The tenant restriction needs at least one app name
            // shared by the active tenant and the plugin's metadata. The search is a
            // case-insensitive substring match on Title or Description; for example, "map" matches
            // the title "Mapping tools". The filter runs only on Refresh or when the collection
            // changes.
            collectionView.Filter = o =>
            {
                bool visible = true;
                if (o is PackageInfoViewModel packageInfoViewModel)
                {
                  
                    if (ShowOnlyTenantPlugins)
                        visible = visible && _tenantListProvider.Value.ActiveTenant.Auth0Apps.Select(x => x.Name)
                            .Intersect(packageInfoViewModel.Plugin.Metadata.Auth0Apps).Any();

                    //search filter
                    if (CurrentSearch != null)
                    {
                        string searchText = CurrentSearch.ToLower();

                        visible = visible && (packageInfoViewModel.Title.ToLower().Contains(searchText) ||
                                    packageInfoViewModel.Description.ToLower().Contains(searchText));
                    }
                }

                return visible;
            };

            ((System.Collections.Specialized.INotifyCollectionChanged)collectionView).CollectionChanged += (s, e) =>
            {
                if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    return;
                }

                if (collectionView.CurrentItem == null)
                {
                    collectionView.MoveCurrentToNext();
                }
            };

            return collectionView;
        }
        
        /// <summary>
        /// Any item's out-of-date event shows the updates indicator; nothing here hides it again.
        /// </summary>
        public Task HandleAsync(PluginOutOfDateEvent message, CancellationToken cancellation)
        {
            _header.UpdatesVisable = true;

            return Task.CompletedTask;
        }

        #region ISearchProvider

        public void SearchOn(string newString)
        {
            CurrentSearch = newString;

            ItemsList.Refresh();
        }

        public void ClearSearch()
        {
            CurrentSearch = null;

            ItemsList.Refresh();
        }

        public string CurrentSearch { get; set; }
        
        /// <summary>
        /// Asks the search host to search on every text change rather than on submit.
        /// </summary>
        public bool SearchOnTextChange => true;

        #endregion ISearchProvider

        #region IProvidePluginIcon Members

        /// <summary>
        /// Returns null if the application resources have no "PluginPath" entry.
        /// </summary>
        public object PluginIcon => Application.Current.Resources["PluginPath"];

        #endregion

        protected override async Task OnActivateAsync(CancellationToken cancellation)
        {
            await base.OnActivateAsync(cancellation).ConfigureAwait(false);
            // Publishes this pane's deep-link name so navigation knows the pane is active.
            await _events.PublishOnUIThreadAsync(new ActiveItemChanged(new DeepLinkArgs { PluginName = DeepLinkName }), cancellation).ConfigureAwait(false);
        }

        /// <summary>
        /// The tenant filter reads ActiveTenant while it runs, so a refresh is enough to apply the
        /// new tenant.
        /// </summary>
        public Task HandleAsync(SelectedTenantChanged message, CancellationToken cancellationToken)
        {
            ItemsList.Refresh();
            return Task.CompletedTask;
        }
    }
}
