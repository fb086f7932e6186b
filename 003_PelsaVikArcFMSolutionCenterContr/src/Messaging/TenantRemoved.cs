/*
 * Message whose get-only property holds the tenant info passed in for a removed tenant.
 */
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;

public class TenantRemoved
{
    public TenantInfoResource TenantInfo { get; }

    public TenantRemoved(TenantInfoResource removedTenantInfo)
    {
        TenantInfo = removedTenantInfo;
    }
}
