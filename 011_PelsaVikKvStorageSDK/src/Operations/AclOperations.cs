/*
 * Wraps the service's role ACL endpoints under api/v1/acl. AclOperations issues the HTTP calls
 * through its ServiceOperations base and maps the returned JSON onto RoleAclResource types.
 * AclOperationsExtensions offers the same four calls with synchronous signatures, running each
 * async method through Synchronously.Invoke and returning its result. Every method builds its URI
 * from the same relative path, and the single-role calls add the role name as the key. The
 * optional cfg delegate lets the caller adjust the matching request object for that call.
 */
using PelsaVik.KvStorage.Contracts.Parameters;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class AclOperations : ServiceOperations
    {

        public AclOperations(KvStorageClient client) : base(client)
        {
        }

        /// <summary>
        /// Lists the ACLs of all roles; no key is passed to CreateUri, so the request targets the
        /// collection path itself.
        /// </summary>
        public async Task<CollectionResponseResource<RoleAclResource>> GetAllAclsAsync(Action<GetAllAclsRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/acl", UriKind.Relative));

            var jToken = await this.GetAsync<GetAllAclsRequest>(uri, cfg).ConfigureAwait(false);

            return jToken.ToObject<CollectionResponseResource<RoleAclResource>>();
        }

        public async Task<RoleAclResource> GetAclAsync(string roleName, Action<GetAclRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/acl", UriKind.Relative), roleName);

            var jToken = await this.GetAsync<GetAclRequest>(uri, cfg).ConfigureAwait(false);

            // The null-conditional makes this return null rather than throw when GetAsync yields
            // no token.
            return jToken?.ToObject<RoleAclResource>();
        }

        public async Task<RoleAclResource> PutAclAsync(RoleAclResource roleAclResource, Action<PutAclRequest> cfg = null)
        {
            // The role name travels only in the URI, and the body built next carries just
            // KeyPolicies, so no other field of roleAclResource is sent.
            var uri = this.CreateUri(new Uri("api/v1/acl", UriKind.Relative), roleAclResource.RoleName);

            var computeRequestResouce = new PutAclParameters() { KeyPolicies = roleAclResource.KeyPolicies };

            var jToken = await this.PutAsync<PutAclRequest>(uri, JToken.FromObject(computeRequestResouce), cfg).ConfigureAwait(false);
            return jToken.ToObject<RoleAclResource>();
        }

        public async Task<bool> DeleteAclAsync(string roleName, Action<DeleteAclRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/acl", UriKind.Relative), roleName);

            return await this.DeleteAsync<DeleteAclRequest>(uri, cfg).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Synchronous forms of the AclOperations calls; groupName and groupAclResource are passed
    /// through unchanged as the role name and the ACL resource.
    /// </summary>
    public static class AclOperationsExtensions
    {
        public static CollectionResponseResource<RoleAclResource> GetAllAcls(this AclOperations ops, Action<GetAllAclsRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.GetAllAclsAsync(cfg));
        }

        public static RoleAclResource GetAcl(this AclOperations ops, string groupName, Action<GetAclRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.GetAclAsync(groupName, cfg));
        }

        public static RoleAclResource PutAcl(this AclOperations ops, RoleAclResource groupAclResource, Action<PutAclRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.PutAclAsync(groupAclResource, cfg));
        }

        public static bool DeleteAcl(this AclOperations ops, string groupName, Action<DeleteAclRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.DeleteAclAsync(groupName, cfg));
        }
    }
}
