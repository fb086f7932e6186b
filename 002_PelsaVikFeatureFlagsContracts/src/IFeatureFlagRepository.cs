/*
 * Asynchronously answers whether the feature flag with a given key is enabled.
 */
using System.Threading.Tasks;

namespace PelsaVik.FeatureFlags.Contracts
{
  public interface IFeatureFlagRepository
  {
    Task<bool> IsFeatureEnabledAsync(string featureFlagKey);    
  }
}
