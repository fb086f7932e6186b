/*
 * Resolves a single boolean flag once, at construction, by reading the key FeatureFlags/<key> from
 * the caller's own storage, then from the tenant scope, then optionally from the global scope, and
 * taking the first value found. The lookup runs as the Initialization task, which callers must
 * await before reading FeatureEnabled. A key found nowhere gives false, and errors from the tenant
 * or global lookups go to the supplied fallback delegate.
 */
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK;
using System;
using System.Threading.Tasks;

namespace PelsaVik.FeatureFlags
{
    public class KvStorageFeatureFlag : IAsyncFeatureFlag
    {
        private readonly KvStorageClient _client;
        private readonly string _tenantId;
        private readonly bool _checkGlobal;
        private readonly string _featureFlagKey;
        /// <summary>
        /// Called with the caught exception; its result becomes the flag value, and if the delegate
        /// itself throws the flag becomes false.
        /// </summary>
        private readonly Func<Exception, Task<bool>> _fallbackValue;

        private bool _featureEnabled;

        /// <summary>
        /// Both shorter overloads forward to the full constructor with checkGlobal set to true, so
        /// the global scope is read unless it is turned off explicitly.
        /// </summary>
        public KvStorageFeatureFlag(string featureFlagKey, Func<Exception, Task<bool>> fallbackValue, KvStorageClient client, string tenantId = null) : this(featureFlagKey, fallbackValue, client, tenantId, true) 
        {
        }

        public KvStorageFeatureFlag(string featureFlagKey, Func<Exception, Task<bool>> fallbackValue, KvStorageClient client) : this(featureFlagKey, fallbackValue, client, null, true)
        {
        }

        public KvStorageFeatureFlag(string featureFlagKey, Func<Exception, Task<bool>> fallbackValue, KvStorageClient client, string tenantId = null, bool checkGlobal = true)
        {
            _client = client;
            _tenantId = tenantId;
            _checkGlobal = checkGlobal;
            _featureFlagKey = featureFlagKey;
            _fallbackValue = fallbackValue;

            // The lookup starts here without being awaited; its task is kept so readers can wait
            // for it.
            Initialization = Initialize();
        }

        public Task Initialization { get; }
        public bool FeatureEnabled
        {
            get
            {
                // The statuses below RanToCompletion are the not-yet-finished states, so a read
                // before the lookup completes throws instead of quietly returning the default
                // false.
                if (Initialization.Status < TaskStatus.RanToCompletion)
                    throw new NotReadyYetException("Make sure to await the Initialization property before accessing FeatureEnabled");
                return _featureEnabled;
            }

            private set => _featureEnabled = value;
        }

        private async Task Initialize()
        {
            try
            {
                KeyValueResource data;
                try
                {
                    // Get the key from the caller's own storage
                    data = await _client.My.GetKeyAsync($"FeatureFlags/{_featureFlagKey}")
                                          .ConfigureAwait(continueOnCapturedContext: false);
                }
                catch // The caller may not have access to its own keys
                {
                    // Any failure reading own storage counts as not found, so the tenant and
                    // global scopes still get a chance.
                    data = null;
                }

                if (data == null)
                {
                    // If the key we're looking at doesn't exist (due to permissions or because it's just not set)
                    // Then check for a tenant flag
                    data = await _client.Kv.GetKeyOrNullAsync($"FeatureFlags/{_featureFlagKey}", 
                        cfg => {
                            // Without a tenant id the request is left unconfigured, so no tenant
                            // is set on it.
                            if (!string.IsNullOrEmpty(_tenantId))
                            {
                            cfg.TenantId(_tenantId);
                            }
                             })
                                      .ConfigureAwait(continueOnCapturedContext: false);
                }
                // The global scope is read only when nothing was found yet and checkGlobal is on.
                if (data == null && _checkGlobal)
                {
                    data = await _client.Global.GetKeyOrNullAsync($"FeatureFlags/{_featureFlagKey}")
                                              .ConfigureAwait(continueOnCapturedContext: false);

                }

                if (data == null)
                {
                    // If the key doesn't exist anywhere, disable the feature
                    FeatureEnabled = false;
                    return;
                }


                // If converting the stored value to bool throws, the catch below handles it like a
                // lookup failure.
                FeatureEnabled = data.Value.ToObject<bool>();
            }
            catch (Exception Ex)
            {
                // Use the provided fallback delegate to see if we should use a fallback value
                try
                {
                    // Errors from the tenant or global lookups or from the conversion arrive here,
                    // so a fallback returning true keeps the feature on when storage can't be
                    // reached.
                    FeatureEnabled = await _fallbackValue(Ex);
                }
                // If the Delegate fails, just disable the feature flag
                catch
                {
                    FeatureEnabled = false;
                }
            }

        }
    }
}
