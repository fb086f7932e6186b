/*
 * Resolves the scopes a user holds for a tenant. Implementations use either a cached role table or
 * a call to the Access service.
 */
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Common.Security
{
    public interface IRoleMapper
    {
        Task<ScopeResource> GetScopesAsync(ClaimsPrincipal user, ITenantInfo tenantInfo, AuthenticationHeaderValue authorizationHeader);
    }
}
