/*
 * Shows and edits a list of early-access package entries, stored per package under one key prefix
 * in the tenant's key-value storage, and only when a feature flag is on. InitializeAsync reads the
 * stored entries, and UpdateFromResources turns them into sorted row view models on the UI thread.
 * Row edits, removals and AddNew mark the pane as changed. Save compares the rows with the last
 * loaded entries, writes or deletes keys, then reloads from storage and rebuilds the rows. Cancel
 * rebuilds the rows from the last loaded entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Nito.Mvvm;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.ViewModels;
using static PelsaVik.Desktop.Common.ViewModels.SaveEditDialog;
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;

using PelsaVik.ArcFMSolutionCenter.Properties;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings.EarlyAccess
{
    /// <summary>
    /// Exported as ISettingsViewModel for composition, with Order placing this pane before the one
    /// named FeedbackViewModel.
    /// </summary>
    [Export(typeof(ISettingsViewModel))]
    [Name("EarlyAccessViewModel")]
    [Order(Before = "FeedbackViewModel")]
    public class EarlyAccessViewModel : NoDelete, ISettingsViewModel, IHaveDeepLinkName
    {
        public string DeepLinkName { get; } = "EarlyAccess";
        public string Category { get; } = "Early Access";
        private readonly ArcFmServices _arcFm;
        private readonly IFeatureFlagRepository _featureFlagRepository;
        private readonly IUserInfoProvider _userInfoProvider;
        private bool _isVisible;
        public TextHeaderViewModel Header { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        [ImportingConstructor]
        public EarlyAccessViewModel(ArcFmServices arcFm, IFeatureFlagRepository featureFlagRepository, 
            IEventAggregator eventAggregator, INotificationService notificationService, IUserInfoProvider userInfoProvider) : base(notificationService)
        {
            _arcFm = arcFm;
            _featureFlagRepository = featureFlagRepository;
            _userInfoProvider = userInfoProvider;
            eventAggregator.SubscribeOnPublishedThread(this);
            Header = new TextHeaderViewModel(Resources.Settings_EarlyAccess);
            // The load starts here without being awaited; OnActivateAsync can start it once more.
            NotifyTask.Create(InitializeAsync);
        }

        private List<EarlyAccessResource> _earlyAccessKeyResources = new List<EarlyAccessResource>();

        [ChangeTrackedProperty]
        public BindableCollection<EarlyAccessKeyViewModel> EarlyAccessKeys
        {
            get => _earlyAccessKeys;
            set => Set(ref _earlyAccessKeys, value);
        }

        private BindableCollection<EarlyAccessKeyViewModel> _earlyAccessKeys = new BindableCollection<EarlyAccessKeyViewModel>();
        private const string EarlyAccessKvKeyPrefix = "SolutionCenter/Plugins/EarlyAccess";
        /// <summary>
        /// Starts at 0, and the first activation sets it to 1 so that later activations skip the
        /// reload; nothing shown resets it.
        /// </summary>
        private int _activating;

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // CompareExchange returns the old value, so only the call that finds 0 starts a load,
            // even if activations overlap.
            if (Interlocked.CompareExchange(ref _activating, 1, 0) == 0)
            {
                NotifyTask.Create(InitializeAsync);
            }
        }

        public async Task InitializeAsync()
        {
            IsVisible = await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/EarlyAccess")
                .ConfigureAwait(false);

            // With the flag off, nothing is loaded and the row list keeps its previous contents.
            if (!IsVisible)
            {
                return;
            }

            var pluginDisabledKeys = await _arcFm.KvStorage(_userInfoProvider.User.TenantId)
                .My.ListKeysAsync(EarlyAccessKvKeyPrefix, cfg => cfg.Recursive(true));

            // Rows are rebuilt through Execute.OnUIThread because the awaits above may resume on
            // another thread.
            Execute.OnUIThread(() =>
            {
                _earlyAccessKeyResources = pluginDisabledKeys.Values.Select(v => v.Value.ToObject<EarlyAccessResource>()).ToList();
                UpdateFromResources();
            });
        }

        public void UpdateFromResources()
        {
            // Old rows are disconnected before they are cleared, and Aggregator is reconnected to
            // this pane only after all new rows exist.
            Aggregator.DisconnectAll();
            EarlyAccessKeys.Clear();
            // Sorts the stored list in place by PackageId, ordinal and ignoring case, so "alpha"
            // comes before "Beta".
            _earlyAccessKeyResources.Sort((u1, u2) => string.Compare(u1.PackageId, u2.PackageId, StringComparison.OrdinalIgnoreCase));
            foreach (var keyResource in _earlyAccessKeyResources)
            {
                // Each row's remove callback drops the row and passes an empty name to
                // StateChanged to mark an unsaved change.
                EarlyAccessKeys.Add(new EarlyAccessKeyViewModel(keyResource, key =>
                {
                    EarlyAccessKeys.Remove(key);
                    StateChanged(string.Empty);
                }, Aggregator));
            }

            Aggregator.Connect(this);

            Initialize();
        }

        public override async Task Save()
        {
            // Only PackageId and Enabled are carried from each row into the resources that are
            // saved.
            var newResources = EarlyAccessKeys.Select(f => new EarlyAccessResource{PackageId = f.PackageId, Enabled = f.Enabled}).ToList();

            var oldResources = _earlyAccessKeyResources;
            var comparer = new EarlyAccessDetailEquator();
            // The sets come from EarlyAccessDetailEquator's equality and are evaluated lazily in
            // the loops below. For example, if old is {A, B} and the rows are {B, C}, then B is
            // updated, C is added and A is deleted.
            var toAdd = newResources.Except(oldResources, comparer);
            var toDelete = oldResources.Except(newResources, comparer);
            var toUpdate = newResources.Intersect(oldResources, comparer);

            // Kept and added entries are both written, so every current row is put to storage
            // again.
            foreach (var resource in toUpdate.Concat(toAdd))
            {
                // Each entry's key is the prefix plus its PackageId, for example
                // "SolutionCenter/Plugins/EarlyAccess/pkg".
                var resourcePath = $"{EarlyAccessKvKeyPrefix}/{resource.PackageId}";
                await _arcFm.KvStorage(_userInfoProvider.User.TenantId)
                    .My.PutKeyAsync(resourcePath, resource).ConfigureAwait(false);
            }

            foreach (var resource in toDelete)
            {
                var resourcePath = $"{EarlyAccessKvKeyPrefix}/{resource.PackageId}";
                await _arcFm.KvStorage(_userInfoProvider.User.TenantId)
                    .My.DeleteKeyAsync(resourcePath).ConfigureAwait(false);
            }

            // Entries are re-read after the writes so that the rebuilt rows show what storage
            // holds, not the local edits.
            var pluginDisabledKeys = await _arcFm.KvStorage(_userInfoProvider.User.TenantId)
                .My.ListKeysAsync(EarlyAccessKvKeyPrefix, cfg => cfg.Recursive(true)).ConfigureAwait(false);

            Execute.OnUIThread(() =>
            {
                _earlyAccessKeyResources = pluginDisabledKeys.Values.Select(v => v.Value.ToObject<EarlyAccessResource>()).ToList();
                UpdateFromResources();
            });
        }

        /// <summary>
        /// Drops unsaved edits by rebuilding the rows from the last loaded entries.
        /// </summary>
        public override Task Cancel()
        {
            UpdateFromResources();
            return Task.CompletedTask;
        }

        public void AddNew()
        {
            // New rows start enabled with no PackageId set and use the same remove callback as
            // loaded rows.
            EarlyAccessKeys.Add(new EarlyAccessKeyViewModel(new EarlyAccessResource {Enabled = true}, flag =>
            {
                EarlyAccessKeys.Remove(flag);
                StateChanged(string.Empty);
            }, Aggregator));
            StateChanged(string.Empty);
        }
    }
}
