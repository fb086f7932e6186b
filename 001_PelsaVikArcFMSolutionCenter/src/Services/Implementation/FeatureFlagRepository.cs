/*
 * Makes the base feature flag repository available through MEF composition, adding no behavior of
 * its own.
 */
using System.ComponentModel.Composition;
using PelsaVik.Client.Auth;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.FeatureFlags;
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.KvStorage.Contracts;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using Serilog;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    /// <summary>
    /// Importers of IFeatureFlagRepository receive this type.
    /// </summary>
    [Export(typeof(IFeatureFlagRepository))]
    public class FeatureFlagRepository : CachingKvStorageFeatureFlagRepository
    {
        /// <summary>
        /// MEF resolves both arguments from its container.
        /// </summary>
        [ImportingConstructor]
        public FeatureFlagRepository(ArcFmServices arcFm, IUserInfoProvider user) : base(arcFm, user)
        {
        }
    }
}
