/*
 * Message whose get-only property holds the tenant info passed in for an updated tenant.
 */
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;

public class TenantUpdated
{
    public TenantInfoResource TenantInfo { get; }

    public TenantUpdated(TenantInfoResource updatedTenantInfo)
    {
        TenantInfo = updatedTenantInfo;
    }
}
