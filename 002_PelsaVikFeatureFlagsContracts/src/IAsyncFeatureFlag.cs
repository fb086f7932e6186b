using System.Threading.Tasks;

namespace PelsaVik.FeatureFlags.Contracts
{
    /// <summary>
    /// Callers should await Initialization before reading FeatureEnabled; this interface does not
    /// say what reading it earlier returns.
    /// </summary>
    public interface IAsyncFeatureFlag
    {
        Task Initialization { get; } // Represents the task of initializing the feature flag

        bool FeatureEnabled { get; } // Represents whether the feature is considered "enabled" under the current conditions
    }

    
}
