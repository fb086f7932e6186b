using System.Diagnostics.CodeAnalysis;
using System.Reactive.Subjects;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Events;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Extentions;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Utilities
{
    /// <summary>
    /// Builds the list of plugins this tenant may use by merging tenant and global feeds, choosing
    /// one version per feed and falling back to the local cache when the service fails.
    /// </summary>
    internal class KvStoragePluginConfiguration : IKvStoragePluginConfiguration
    {
        private readonly KvStorageClient _client;
        private readonly IPluginCache _cache;
        private readonly ReplaySubject<PluginNotificationMessage> _notifications;
        private readonly bool _isProduction;
        private readonly string _tenantId;
        private readonly IEnumerable<Auth0AppInfoResource> _auth0Apps;
        private const string pluginVersionsKey = "SolutionCenter";
        private const string earlyAccessKey = "SolutionCenter/Plugins/EarlyAccess/";

        public KvStoragePluginConfiguration(KvStorageClient client, IPluginCache cache, ReplaySubject<PluginNotificationMessage> notifications, bool isProduction, string tenantId, IEnumerable<Auth0AppInfoResource> auth0Apps)
        {
            _auth0Apps = auth0Apps ?? throw new ArgumentNullException(nameof(auth0Apps));
            _client = client;
            _cache = cache;
            _notifications = notifications;
            _isProduction = isProduction;
            _tenantId = tenantId;
        }

        /// <summary>
        /// Tenant feeds are merged before global feeds. When both hold the same Id and Version, the
        /// global entry is kept, so that package is then downloaded from the global store.
        /// </summary>
        public async Task<List<PluginMetadata>> Versions()
        {
            var results = new Dictionary<string, FeedVersionsResource>();
            try
            {
                var tenantPluginVersions = await _client.Kv.ListKeysAsync(pluginVersionsKey, cfg => cfg.TenantId(_tenantId)).ConfigureAwait(false);
                foreach (var tenantFeedVersionsResource in tenantPluginVersions.Values)
                {
                    Transform(tenantFeedVersionsResource,results,false);
                }
                
                var globalPluginVersions = await _client.Global.ListKeysAsync(pluginVersionsKey).ConfigureAwait(false);
                foreach (var globalFeedVersionsResource in globalPluginVersions.Values)
                {
                    Transform(globalFeedVersionsResource,results,true);
                }

                // The cache is only written after both lists load. Any failure replaces the whole
                // result with the cached copy, so partial results are never returned.
                await _cache.Insert(pluginVersionsKey,results );
                
            }
            catch (Exception e)
            {
                Log.Error(e);
                _notifications?.OnNext(new PluginNotificationMessage { Exception = e });
                results = await _cache.Get<Dictionary<string, FeedVersionsResource>>(pluginVersionsKey);
            }
            // Runs after the feed fallback, so early-access data is loaded or read from cache even
            // when the feeds came from cache.
            var earlyAccessResources = await EarlyAccess();
            var availableVersions = new List<PluginMetadata>();
            foreach (var item in results)
            {
                // Availability uses the Auth0Apps of the first feed merged under this Id.
                if (IsAvailableForCurrentTenant(item.Value))
                {
                    var applicableVersion = item.Value.Plugins.GetApplicableVersion(_isProduction, earlyAccessResources);
                    if (applicableVersion != null)
                    {
                        availableVersions.Add(applicableVersion);
                    }
                }
            }

            return availableVersions;
        }

        /// <summary>
        /// Only the exception from a failed entry is written to the console. The other entries
        /// still load.
        /// </summary>
        private static void Transform(KeyValueResource tenantFeedVersionsResource, Dictionary<string, FeedVersionsResource> results, bool isGlobal)
        {
            try
            {
                var feedVersionsResource = tenantFeedVersionsResource.Value.ToObject<FeedVersionsResource>();
                // The last key segment becomes the feed Id, e.g. "SolutionCenter/Foo" gives "Foo".
                // This replaces any id in the JSON.
                feedVersionsResource.Id = tenantFeedVersionsResource.Key.Split('/').Last();
                // Every plugin takes the feed Id, so early-access and comparer lookups match on
                // the feed key.
                feedVersionsResource.Plugins.Apply(p => p.Id = feedVersionsResource.Id);
                feedVersionsResource.Plugins.Apply(p=>p.IsGlobalPlugin=isGlobal);
                feedVersionsResource.Plugins.Apply(p=>p.Auth0Apps = feedVersionsResource.Auth0Apps);
                if (results.ContainsKey(feedVersionsResource.Id))
                {
                    // Union yields the new feed's plugins first, and Distinct keeps the first of
                    // each Id and Version, so the later feed wins.
                    results[feedVersionsResource.Id].Plugins =
                        feedVersionsResource.Plugins.Union(results[feedVersionsResource.Id].Plugins).Distinct(new PluginComparer()).ToList();
                }
                else
                {
                    results[feedVersionsResource.Id] = feedVersionsResource;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private ICollection<EarlyAccessResource> _earlyAccess { get; set; }
        /// <summary>
        /// Only successful loads are memoised. After a failure the cached copy is returned without
        /// setting the field, so the next call asks the service again.
        /// </summary>
        public async Task<ICollection<EarlyAccessResource>> EarlyAccess()
        {
            if (_earlyAccess != null)
            {
                return _earlyAccess;
            }

            try
            {
                var myEarlyAccess = await _client.My.ListKeysAsync(earlyAccessKey).ConfigureAwait(false);
                var globalEarlyAccess = await _client.Kv.ListKeysAsync(earlyAccessKey, cfg => cfg.TenantId(_tenantId)).ConfigureAwait(false);
                _earlyAccess = globalEarlyAccess.Values.Select(v => v.Value.ToObject<EarlyAccessResource>()).ToList();
                // Entries from My override Enabled for a PackageId already in the Kv list. Unknown
                // PackageIds are appended.
                foreach (var earlyAccess in myEarlyAccess.Values.Select(v => v.Value.ToObject<EarlyAccessResource>()))
                {
                    if (earlyAccess != null)
                    {
                        var res = _earlyAccess.FirstOrDefault(p => p.PackageId == earlyAccess.PackageId);
                        if (res != null)
                        {
                            res.Enabled = earlyAccess.Enabled;
                        }
                        else
                        {
                            _earlyAccess.Add(earlyAccess);
                        }
                    }
                }

                await _cache.Insert(earlyAccessKey, _earlyAccess);
                return _earlyAccess;
            }
            catch (Exception e)
            {
                Log.Error(e);
                _notifications?.OnNext(new PluginNotificationMessage { Exception = e });
                return await _cache.Get<ICollection<EarlyAccessResource>>(earlyAccessKey);
            }
        }

        private bool IsAvailableForCurrentTenant(FeedVersionsResource pluginMetadata)
        {
            // One fixed tenant id sees every feed. Any other tenant needs at least one of its
            // Auth0 app names in the feed's auth0Apps.
            return _tenantId == "pelsavik" || _auth0Apps.Select(x => x.Name).Intersect(pluginMetadata.Auth0Apps).Any();
        }

        [SuppressMessage("Performance", "CA1802:Use literals where appropriate")]
        private static readonly Common.Logging.ILog Log =
        Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// Plugins are equal when Id and Version match as exact strings, so "1.0" and "1.0.0" differ.
    /// The hash uses the same two fields.
    /// </summary>
    internal class PluginComparer : IEqualityComparer<PluginMetadata>
    {
        public bool Equals(PluginMetadata x, PluginMetadata y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            // A subclass instance never equals a base instance.
            if (x.GetType() != y.GetType()) return false;
            return x.Id  == y.Id && x.Version == y.Version ;
        }

        public int GetHashCode(PluginMetadata obj)
        {
            return HashCode.Combine(obj.Id,obj.Version);
        }
    }
}
