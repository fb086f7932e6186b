/*
 * Backs the header's deep-link drop-down. Opening it hides the web view and asks
 * ActiveScreenLinkProvider for the active screen's link. It then splits that link's query into
 * key/value pairs sorted by key for display. From the open drop-down the link can be copied to the
 * clipboard or published as a FavoriteAdded message. Either action closes the drop-down, which
 * lets the web view show again. Two feature flags read at construction decide whether the copy and
 * favorite options appear, and Background colors the control by production status.
 */
using Caliburn.Micro;
using NuGet;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Commands;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.JsonEditor.Services;
using PelsaVik.FeatureFlags.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Media;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    [Export(typeof(IRightHeaderItem)), Name("CopyDeepLinkViewModel"), Order(After="AlertsViewModel"), Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyDeepLinkViewModel : PropertyChangedBase, IRightHeaderItem
    {
        private readonly ActiveScreenLinkProvider _activeScreenLinkProvider;
        private readonly INotificationService _notificationService;
        private readonly IFeatureFlagRepository _featureFlagRepository;
        private readonly IProductionStatus _status;
        private readonly IEventAggregator _eventAggregator;
        private readonly IWebViewVisibilityManager _webViewVisibilityManager;
        private bool _showCopyLink;
        private bool _isDropDownOpen;
        /// <summary>
        /// Pending while the drop-down is open; completing it ends the HideWhile started on open.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Captured when the drop-down opens and kept until the next open, so the copy and favorite
        /// actions use that link.
        /// </summary>
        private string _currentDeepLink;
        private ObservableCollection<KeyValuePair<string, string>> _currentDeepLinkParts;
        private bool _showAddFavorite;

        [ImportingConstructor]
        public CopyDeepLinkViewModel(
             ISolutionCenterView solutionCenterView,
             ActiveScreenLinkProvider activeScreenLinkProvider,
             INotificationService notificationService,
             IFeatureFlagRepository featureFlags,
             IProductionStatus status,
             IEventAggregator eventAggregator,
             IWebViewVisibilityManager webViewVisibilityManager)
        {
            SolutionCenterViewModel = solutionCenterView;
            _activeScreenLinkProvider = activeScreenLinkProvider;
            _notificationService = notificationService;
            _featureFlagRepository = featureFlags;
            _status = status;
            _eventAggregator = eventAggregator;
            _webViewVisibilityManager = webViewVisibilityManager;
            Nito.Mvvm.NotifyTask.Create(InitializeAsync);
        }

        public ISolutionCenterView SolutionCenterViewModel { get; }

        public bool ShowCopyLink
        {
            get
            {
                return _showCopyLink;
            }

            set
            {
                Set(ref _showCopyLink, value);
            }
        }

        public bool ShowAddFavorite
        { 
            get
            {
                return _showAddFavorite;
            }

            set
            {
                Set(ref _showAddFavorite, value);
            }
        }

        public string CurrentDeepLink
        {
            get
            {
                return _currentDeepLink;
            }

            set
            {
                // Parts are rebuilt only when Set reports a real change, so reopening on the same
                // link keeps the existing collection.
                if (Set(ref _currentDeepLink, value))
                {
                    CurrentDeepLinkParts = new ObservableCollection<KeyValuePair<string, string>>(CalculateParts(CurrentDeepLink));
                }
            }
        }

        /// <summary>
        /// The link must be an absolute URI, since the Uri constructor throws otherwise.
        /// ParseQueryString decodes the query, and a key that repeats comes back once with its
        /// values joined by commas. For example, ?tab=2&amp;id=7&amp;tab=3 yields (id, 7) then
        /// (tab, 2,3).
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> CalculateParts(string deepLink)
        {
            var deepLinkUri = new Uri(deepLink);
            var queryParams = HttpUtility.ParseQueryString(deepLinkUri.Query);
            return queryParams.Cast<string>().ToDictionary(k => k, v => queryParams[v]).OrderBy(k => k.Key);
        }

        public ObservableCollection<KeyValuePair<string, string>> CurrentDeepLinkParts
        {
            get
            {
                return _currentDeepLinkParts;
            }

            set
            {
                Set(ref _currentDeepLinkParts, value);
            }
        }

        public Brush Background
        {
            get
            {
                // Green by default. The brush is red only in production, and only when
                // IsPelsaVik or IsProductionTenant also holds. A new brush is built on every
                // read.
                SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3DCD58");
                if (_status.IsProduction)
                {
                    if (_status.IsPelsaVik || _status.IsProductionTenant)
                    {
                        color = Brushes.Red;
                    }
                }

                return color;
            }
        }
        public bool IsDropDownOpen 
        { 
            get
            {
                return _isDropDownOpen;
            }
            set
            {
                // Side effects run only on an actual change, so setting the same value twice
                // neither creates a second task nor completes one twice.
                if (Set(ref _isDropDownOpen, value))
                {
                    if (_isDropDownOpen)
                    {
                        // The web view is hidden before the link is computed and stays hidden
                        // until the drop-down closes.
                        _tcs = new TaskCompletionSource<bool>();
                        _webViewVisibilityManager.HideWhile(_tcs.Task);
                        // Assigning through the property also refreshes CurrentDeepLinkParts.
                        CurrentDeepLink = _activeScreenLinkProvider.CreateDeepLinkUri();
                    } else
                    {
                        _tcs.SetResult(true);
                    }
                }
            }
        }

        /// <summary>
        /// The flags are read one after another, so ShowCopyLink can turn on before ShowAddFavorite
        /// is known.
        /// </summary>
        private async Task InitializeAsync()
        {
            var isVisible = await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/CopyDeepLink").ConfigureAwait(false);
            ShowCopyLink = isVisible;
            isVisible = await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/Favorites").ConfigureAwait(false);
            ShowAddFavorite = isVisible;
        }

        public void CopyDeepLinkToClipboard()
        {
            // Copies the link captured when the drop-down opened, not the link of whatever screen
            // is active now.
            var deeplink = CurrentDeepLink;
            var copyCommand = new CopyToClipboardCommand(_notificationService);
            copyCommand.Execute(deeplink);
            // Closing completes _tcs, which lets the web view show again.
            IsDropDownOpen = false;
        }

        public async Task AddFavorite()
        {
            // The link is sent as a message, not a direct call; handlers of FavoriteAdded get it
            // on the UI thread. The drop-down closes only after publishing completes.
            await _eventAggregator.PublishOnUIThreadAsync(new FavoriteAdded { DeepLinkUri = CurrentDeepLink });
            IsDropDownOpen = false;
        }

    }
}
