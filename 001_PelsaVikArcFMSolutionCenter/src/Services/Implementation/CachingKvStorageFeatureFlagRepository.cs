/*
 * Reads feature flags from the tenant's key-value store and copies each answer into Akavache's
 * encrypted cache. A later lookup can then still answer from the last stored value when the remote
 * read fails.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using PelsaVik.FeatureFlags;
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Client.Auth.Contracts;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    /// <summary>
    /// Retrieve feature flag data from the host's KV store
    /// </summary>
    public class CachingKvStorageFeatureFlagRepository : IFeatureFlagRepository
    {
        private readonly IBlobCache _cache;
        private readonly KvStorageFeatureFlagRepository _repo;
        public CachingKvStorageFeatureFlagRepository(ArcFmServices arcFm, IUserInfoProvider user)
        {
            _cache = BlobCache.Secure;
            _repo = new KvStorageFeatureFlagRepository("SolutionCenter", true, arcFm.KvStorage(user.User.TenantId), user.User.TenantId);
        }

        public async Task<bool> IsFeatureEnabledAsync(string featureFlagKey)
        {
            try
            {
                var bValue = await _repo.IsFeatureEnabledAsync(featureFlagKey);
                // If this cache write throws, control also reaches the catch block, which then
                // serves whatever value the cache already held for the key.
                await _cache.InsertObject(featureFlagKey, bValue);
                return bValue;
            }
            catch
            {
                var allKeys = await _cache.GetAllKeys();
                if (allKeys.Any(k => k.Equals(featureFlagKey)))
                {
                    return await _cache.GetObject<bool>(featureFlagKey);
                }
                else
                {
                    // With no cached copy, the original failure is rethrown to the caller.
                    throw;
                }
            }
        }
    }
}
