/*
 * Settings pane listing the user's favorite deep links. Each favorite is a FavoriteResource stored
 * under the SolutionCenter/Favorites prefix in per-tenant key-value storage. InitializeAsync
 * checks a feature flag of the same name, loads every entry, registers their global shortcuts and
 * rebuilds the FavoriteViewModel rows on the UI thread. Save compares the rows with the last
 * loaded list, writes new and kept entries, deletes removed ones and reloads. A FavoriteAdded
 * message stores a new favorite at once and rebuilds the rows, and Cancel rebuilds from the last
 * loaded list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Nito.Mvvm;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.ViewModels;
using static PelsaVik.Desktop.Common.ViewModels.SaveEditDialog;
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using IUserInfoProvider = PelsaVik.Client.Auth.Contracts.IUserInfoProvider;


namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings.Favorites
{
    [Export(typeof(ISettingsViewModel))]
    [Name(nameof(FavoritesViewModel))]
    [Order]
    public class FavoritesViewModel : NoDelete, ISettingsViewModel, IHaveDeepLinkName, IHandle<Messaging.FavoriteAdded>
    {
        private readonly ArcFmServices _arcFm;

        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IFeatureFlagRepository _featureFlagRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IInputManager _inputManager;
        private readonly IDialogService _dialogService;
        private readonly KeyGestureConverter _keyGestureConverter = new KeyGestureConverter();

        private readonly Converters.DeepLinkToPluginName _deepLinkToPluginName = new Converters.DeepLinkToPluginName();

        private bool _isVisible;

        /// <summary>
        /// The last loaded or stored state: the baseline that Save compares against and that
        /// UpdateFromResources rebuilds rows from.
        /// </summary>
        private List<FavoriteResource> _favoriteResources = new List<FavoriteResource>();

        /// <summary>
        /// Starts at 0 and is set to 1 by the first activation, so activation triggers only one
        /// extra load beyond the constructor's.
        /// </summary>
        private int _activating;

        private TextHeaderViewModel _header;

        private BindableCollection<FavoriteViewModel> _favorites = new BindableCollection<FavoriteViewModel>();

        public string DeepLinkName { get; } = "Favorites";

        public TextHeaderViewModel Header => _header;

        public string Category { get; } = "Favorites";

        private const string FavoritesKvKeyPrefix = "SolutionCenter/Favorites";

        [ImportingConstructor]
        public FavoritesViewModel(ArcFmServices arcFm, IUserInfoProvider userInfoProvider,
            IFeatureFlagRepository featureFlagRepository, IEventAggregator eventAggregator,
            IInputManager inputManager, IDialogService dialogService, INotificationService notificationService) : base(notificationService)
        {
            _arcFm = arcFm;
            _userInfoProvider = userInfoProvider;
            _featureFlagRepository = featureFlagRepository;
            _eventAggregator = eventAggregator;
            _inputManager = inputManager;
            _dialogService = dialogService;

            eventAggregator.SubscribeOnPublishedThread(this);

            _header = new TextHeaderViewModel(Resources.Settings_Favorites);

            NotifyTask.Create(InitializeAsync);
        }

        public async Task InitializeAsync()
        {
            // The favorites prefix doubles as the feature flag name. When the flag is off,
            // IsVisible stays false and nothing is loaded.
            IsVisible = await _featureFlagRepository.IsFeatureEnabledAsync(FavoritesKvKeyPrefix).ConfigureAwait(false);
            if (!IsVisible)
                return;

            // A recursive listing returns every key below the prefix, and Save writes those keys
            // as prefix/Id.
            var kvValues = await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.ListKeysAsync(FavoritesKvKeyPrefix, cfg =>
            {
                cfg.Recursive(true);
            }).ConfigureAwait(false);

            // After ConfigureAwait(false) the code may run on a pool thread, so the list, shortcut
            // and row updates are marshalled to the UI thread.
            Execute.OnUIThread(() =>
            {
                _favoriteResources = kvValues.Values.Select(v =>
                    v.Value.ToObject<FavoriteResource>()).ToList();
                SetShortcutKeys();
                UpdateFromResources();
            });
        }

        private void SetShortcutKeys()
        {
            foreach (FavoriteResource favorite in _favoriteResources)
            {
                try
                {
                    // Each stored ShortcutKey string is converted back to a KeyGesture. If that
                    // conversion or the registration throws NotSupportedException, the favorite
                    // simply gets no shortcut.
                    _inputManager.SetGlobalShortcut((KeyGesture)_keyGestureConverter.ConvertFromString(favorite.ShortcutKey), new AsyncCommand(()=> ExecuteDeepLink(favorite.DeepLink)));
                }
                catch (NotSupportedException)
                {
                    //Just ignore keys not supported.
                }
            }
        }

        public async Task ExecuteDeepLink(string deepLink)
        {
            // Uses a fresh provider for each call and publishes only when parsing reports that a
            // deep link was requested.
            var deepLinkProvider = new Desktop.Common.DeepLinking.DeepLinkProvider<DeepLinkArgs>();
            deepLinkProvider.ProcessDeepLinkArgs(new[] { "", deepLink });
            if (deepLinkProvider.DeepLinkRequested)
                await _eventAggregator.PublishOnUIThreadAsync(new ReprocessDeepLink<DeepLinkArgs>(deepLinkProvider.DeepLinkArgs));
        }

        public void UpdateFromResources()
        {
            // Rows are rebuilt from scratch. Old rows leave the aggregator before the list is
            // cleared, then new rows are created in title order ignoring case, so "alpha" comes
            // before "Beta".
            Aggregator.DisconnectAll();
            Favorites.Clear();
            _favoriteResources.Sort((u1, u2) => string.Compare(u1.Title, u2.Title, StringComparison.OrdinalIgnoreCase));
            foreach (var resource in _favoriteResources)
            {
                // The removal callback only drops the row from Favorites. Storage changes on Save,
                // when the rows are compared against _favoriteResources.
                Favorites.Add(new FavoriteViewModel(resource, _eventAggregator, _inputManager, _dialogService, key =>
                {
                    Favorites.Remove(key);
                    StateChanged();
                }, Aggregator));
            }

            // The pane reconnects itself and calls the base Initialize only after every row
            // exists.
            Aggregator.Connect(this);
            Initialize();
        }

        [ChangeTrackedProperty]
        public BindableCollection<FavoriteViewModel> Favorites
        {
            get => _favorites;
            set => Set(ref _favorites, value);
        }


        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // CompareExchange atomically moves _activating from 0 to 1. The first activation sees
            // 0 and starts InitializeAsync, and later activations see 1 and skip it.
            if (Interlocked.CompareExchange(ref _activating, 1, 0) == 0)
                NotifyTask.Create(InitializeAsync);
        }

        public override async Task Save()
        {
            // Snapshots the rows as resources. ShortcutKey takes GestureText, which may be the
            // no-binding placeholder.
            var packages = Favorites.Select(f => new FavoriteResource
            {
                Id = f.Id,
                DeepLink = f.DeepLinkUri,
                ShortcutKey = f.GestureText,
                Title = f.Title
            }).ToList();

            var equator = new FavoriteDetailEquator();
            // Set differences by the equator: entries found only in the rows are added, entries
            // found only in the baseline are deleted, and shared entries are rewritten. Intersect
            // yields items from packages, so the rewritten values come from the rows.
            var toAdd = packages.Except(_favoriteResources, equator);
            var toDelete = _favoriteResources.Except(packages, equator);
            var toUpdate = packages.Intersect(_favoriteResources, equator);

            foreach (var package in toUpdate.Concat(toAdd))
            {
                // Keys are prefix/Id, so an update writes to the same key used when that favorite
                // was first stored.
                var key = $"{FavoritesKvKeyPrefix}/{package.Id}";
                await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.PutKeyAsync(key, package).ConfigureAwait(false);
            }
            foreach (var package in toDelete)
            {
                var key = $"{FavoritesKvKeyPrefix}/{package.Id}";
                await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.DeleteKeyAsync(key).ConfigureAwait(false);
            }
            // Reloads after writing so the baseline matches storage, then rebuilds the rows on the
            // UI thread.
            var kvValues = await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.ListKeysAsync(FavoritesKvKeyPrefix, cfg =>
            {
                cfg.Recursive(true);
            }).ConfigureAwait(false);

            Execute.OnUIThread(() =>
            {
                _favoriteResources = kvValues.Values.Select(v =>
                    v.Value.ToObject<FavoriteResource>()).ToList();
                UpdateFromResources();
            });
        }

        public override Task Cancel()
        {
            // Discards unsaved row edits by rebuilding from the last loaded list.
            UpdateFromResources();
            return Task.CompletedTask;
        }

        public async Task HandleAsync(Messaging.FavoriteAdded message, CancellationToken cancellation)
        {
            Desktop.Common.DeepLinking.DeepLinkProvider<DeepLinkArgs> deepLinkProvider =
                new Desktop.Common.DeepLinking.DeepLinkProvider<DeepLinkArgs>();
            deepLinkProvider.ProcessDeepLinkArgs(new[] { "", message.DeepLinkUri });
            if (deepLinkProvider.DeepLinkRequested)
            {
                var deepLinkArgs = deepLinkProvider.DeepLinkArgs;
                // The title falls back to the plugin name from the converter when the link carries
                // no title of its own.
                var pluginName = _deepLinkToPluginName.Convert(deepLinkArgs, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture)?.ToString();
                var favoriteResource = new FavoriteResource
                {
                    Id = Guid.NewGuid(),
                    DeepLink = deepLinkArgs.RawUri.ToString(),
                    Title = string.IsNullOrWhiteSpace(deepLinkArgs.DeepLinkTitle) ? pluginName : deepLinkArgs.DeepLinkTitle
                };

                var key = $"{FavoritesKvKeyPrefix}/{favoriteResource.Id}";
                // The value returned by PutKeyAsync replaces the local object before it joins the
                // baseline. The favorite is therefore stored before any Save, and rebuilding the
                // rows shows it immediately.
                favoriteResource =
                    (await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.PutKeyAsync(key, favoriteResource)).Value
                    .ToObject<FavoriteResource>();
                _favoriteResources.Add(favoriteResource);
                UpdateFromResources();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }
    }
}
