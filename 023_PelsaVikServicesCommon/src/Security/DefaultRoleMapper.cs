/*
 * Asks a tenant's Access service for the caller's scopes, forwarding the caller's authorization
 * header and deserializing the JSON reply into a ScopeResource.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Common.Security
{
    public class DefaultRoleMapper : IRoleMapper
    {
        readonly HttpClient _client;

        public DefaultRoleMapper(HttpClient client)
        {
            _client = client;
        }

        public async Task<ScopeResource> GetScopesAsync(ClaimsPrincipal user, ITenantInfo tenantInfo, AuthenticationHeaderValue authorizationHeader)
        {
            //retrieve Services resource
            var target = tenantInfo.Services.First(s => s.Name == "Access");

            // First throws InvalidOperationException when no service is named exactly "Access".
            var message = new HttpRequestMessage();
            message.Headers.Authorization = authorizationHeader;
            // Relative resolution drops a base path's last segment unless it ends in a slash: a
            // base of h/access yields h/api/v1/roles/myscopes, and h/access/ yields
            // h/access/api/v1/roles/myscopes.
            message.RequestUri = new Uri(target.Url, "api/v1/roles/myscopes");
            message.Method = HttpMethod.Get;

            var response = await _client.SendAsync(message);
            
            // Any non-2xx status becomes an HttpRequestException, and the response body is not
            // read.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("Could not retrieve scope mapping");
            }

            var scope = JsonConvert.DeserializeObject<ScopeResource>(await response.Content.ReadAsStringAsync());

            return scope;
        }
    }
}
