/*
 * Exposes the known tenants and the currently active one.
 */
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface ITenantListProvider
{
    IEnumerable<TenantInfoResource> Tenants { get; }

    TenantInfoResource ActiveTenant { get; }
}
