/*
 * Loads every flag under FeatureFlags/<folder> from the caller's own storage, the tenant scope and
 * optionally the global scope in one concurrent pass started at construction, then answers lookups
 * from those snapshots. Each scope fills its own case-insensitive dictionary keyed by the path
 * with the FeatureFlags/ prefix removed. Queries wait for that load, then prefer own, then tenant,
 * then global values, and default to false. Values changed in storage after the load are not seen.
 */
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.ResourceObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelsaVik.FeatureFlags
{
    public class KvStorageFeatureFlagRepository : IFeatureFlagRepository
    {
        private readonly KvStorageClient _client;
        private readonly string _tenantId;
        private readonly bool _checkGlobal;
        private readonly string _folder;
        private readonly bool _recursive;
        /// <summary>
        /// One snapshot per scope, compared ignoring case, so "Beta/X" and "beta/x" find the same
        /// entry.
        /// </summary>
        private readonly Dictionary<string, bool> _myFeatureFlags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, bool> _kvFeatureFlags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, bool> _globalFeatureFlags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public KvStorageFeatureFlagRepository(string folder, bool recursive, KvStorageClient client, string tenantId = null) : this(folder, recursive, client, tenantId, true)
        {
        }

        public KvStorageFeatureFlagRepository(string folder, bool recursive,  KvStorageClient client) : this(folder, recursive, client, null, true)
        {
        }

        /// <summary>
        /// The shorter constructors forward here with checkGlobal true; the load starts immediately
        /// and is not awaited.
        /// </summary>
        public KvStorageFeatureFlagRepository(string folder, bool recursive, KvStorageClient client, string tenantId = null, bool checkGlobal = true)
        {
            _folder = folder;
            _recursive = recursive;
            _client = client;
            _tenantId = tenantId;
            _checkGlobal = checkGlobal;

            Initialization = Initialize();
        }

        private Task Initialization { get; }

        public async Task<bool> IsFeatureEnabledAsync(string featureFlagKey)
        {
            // Every call waits on the one shared load; if that load failed, awaiting rethrows its
            // exception on each call.
            await Initialization;
            var featureEnabled = false;

            // The first scope holding the key wins, so own storage overrides tenant and tenant
            // overrides global; a key found in no scope returns false.
            if (_myFeatureFlags.ContainsKey(featureFlagKey))
            {
                featureEnabled = _myFeatureFlags[featureFlagKey];
            }
            else if (_kvFeatureFlags.ContainsKey(featureFlagKey))
            {
                featureEnabled = _kvFeatureFlags[featureFlagKey];
            }
            else if (_globalFeatureFlags.ContainsKey(featureFlagKey))
            {
                featureEnabled = _globalFeatureFlags[featureFlagKey];
            }

            return featureEnabled;
        }

        private async Task Initialize()
        {
            // All three listings start before any await so they run concurrently.
            var myFlagsTask = _client.My.ListKeysAsync($"FeatureFlags/{_folder}", cfg => cfg.Recursive(_recursive));
            
            var kvFlagsTask = _client.Kv.ListKeysAsync($"FeatureFlags/{_folder}", cfg =>
            {
                cfg.Recursive(_recursive);
                cfg.TenantId(_tenantId);
            });


            // Start off with an empty enumerable for global flags
            var globalFlagsTask = Task.FromResult(new CollectionResponseResource<KeyValueResource> { Values = Enumerable.Empty<KeyValueResource>() });
            // With global checking off, an already-completed empty result is used, so WhenAll and
            // the loop below need no separate case.
            if (_checkGlobal)
            {
                globalFlagsTask = _client.Global.ListKeysAsync($"FeatureFlags/{_folder}", cfg => cfg.Recursive(_recursive));
            }

            // If any listing fails, this await throws and none of the dictionaries is filled.
            await Task.WhenAll(myFlagsTask, kvFlagsTask, globalFlagsTask)
                                .ConfigureAwait(continueOnCapturedContext: false);

            // Put all of the flags in the folder into a dictionary
            var myFlags = myFlagsTask.Result;
            // The tasks have all finished by now, so reading Result does not block.
            var kvFlags = kvFlagsTask.Result;
            var globalFlags = globalFlagsTask.Result;

            foreach (var flag in myFlags.Values)
            {
                // Replace removes every occurrence of "FeatureFlags/", e.g.
                // "FeatureFlags/beta/search" is stored as "beta/search"; two keys that become
                // equal after stripping or differ only by case leave the later value.
                _myFeatureFlags[flag.Key.Replace("FeatureFlags/", "")] = flag.Value.ToObject<bool>();
            }
            foreach (var flag in kvFlags.Values)
            {
                _kvFeatureFlags[flag.Key.Replace("FeatureFlags/", "")] = flag.Value.ToObject<bool>();
            }
            foreach (var flag in globalFlags.Values)
            {
                _globalFeatureFlags[flag.Key.Replace("FeatureFlags/", "")] = flag.Value.ToObject<bool>();
            }

        }
    }
}
