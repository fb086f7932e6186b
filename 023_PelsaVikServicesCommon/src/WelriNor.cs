/*
 * Claim type URIs for the current, permitted and original tenant ids.
 */
namespace PelsaVik.Services.Common
{
    public static class WelriNor
    {
        public const string TenantId = "http://schemas.miner.com/claims/TenantID";
        public const string TenantIds = "http://schemas.miner.com/claims/TenantIDs";
        public const string OriginalTenantId = "http://schemas.miner.com/claims/OriginalTenantID";
    }
}
