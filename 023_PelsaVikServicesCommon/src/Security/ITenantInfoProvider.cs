/*
 * Looks up a tenant's settings from its id.
 */
namespace PelsaVik.Services.Common.Security
{
    public interface ITenantInfoProvider
    {
        ITenantInfo GetTenantInfo(string tenantId);
    }
}
