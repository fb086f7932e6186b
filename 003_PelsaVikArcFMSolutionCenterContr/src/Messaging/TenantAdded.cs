/*
 * Message whose get-only property holds the tenant info passed in for an added tenant.
 */
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;

public class TenantAdded
{
    public TenantInfoResource TenantInfo { get; }

    public TenantAdded(TenantInfoResource newTenantInfo)
    {
        TenantInfo = newTenantInfo;
    }
}
