/*
 * Gets scopes by forwarding the caller's authorization header to the Access service's
 * "api/v1/roles/myscopes" endpoint and returning the response body as a ScopeResource. Nothing is
 * cached, so every call makes one request.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Common.Security
{
    public class OnPremDefaultRoleMapper : IRoleMapper
    {
        private readonly HttpClient _client;
        private readonly ITenantInfo _tenantInfo;

        public OnPremDefaultRoleMapper(HttpClient client, ITenantInfo tenantInfo)
        {
            _client = client;
            _tenantInfo = tenantInfo;
        }

        public async Task<ScopeResource> GetScopesAsync(ClaimsPrincipal user, ITenantInfo tenantInfo, AuthenticationHeaderValue authorizationHeader)
        {

            // The Access service comes from the tenant info given to the constructor. It must be
            // named exactly "Access", or First throws InvalidOperationException.
            ServiceResource svc = _tenantInfo.Services.First(s => s.Name == "Access");


            var request = new HttpRequestMessage();
            request.Headers.Authorization = authorizationHeader;
            request.RequestUri = new Uri(svc.Url, $"api/v1/roles/myscopes");
            request.Method = HttpMethod.Get;
            var response = await _client.SendAsync(request);
            // Any non-success status becomes one generic HttpRequestException that carries no
            // status code.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("Could not retrieve scope mapping");
            }

            var scopes =
                JsonConvert.DeserializeObject<ScopeResource>(await response.Content.ReadAsStringAsync());
            return scopes;
        }
    }
}
