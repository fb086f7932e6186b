/*
 * Immutable message holding a tenant info resource and a Programmatic flag, both fixed at
 * construction and exposed through get-only properties.
 */
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.ArcFMSolutionCenter.Contracts.Messaging
{
    public class SelectedTenantChanged
    {
        public TenantInfoResource TenantInfo { get; }
        public bool Programmatic { get; }

        public SelectedTenantChanged(TenantInfoResource newTenantInfo) : this(newTenantInfo, false)
        {
            //Programmatic defaults to false
        }

        public SelectedTenantChanged(TenantInfoResource newTenantInfo, bool programmatic)
        {
            // Stored exactly as passed, with no null check, so TenantInfo can be null.
            TenantInfo = newTenantInfo;
            Programmatic = programmatic;
        }
    }
}
