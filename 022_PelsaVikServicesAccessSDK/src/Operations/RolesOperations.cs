/*
 * Lists, reads, creates, updates and deletes roles in the access service, and reads the myscopes
 * resource under the roles path. Options are built by RequestOptionsBase.ConfiguredBy from only a
 * cancellation delegate. So, unlike the resource server and reporting operations, no client or
 * tenant goes into option setup. Gets and creates address paths under api/v1/roles, while updates
 * and deletes follow the links carried on a RoleResource, and each shortcut overload passes a null
 * delegate to its full form.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.SDK.Extensions;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using PelsaVik.Services.Access.SDK.Operations.Options;

namespace PelsaVik.Services.Access.SDK.Operations
{
    public class RolesOperations
    {
        private readonly AccessServicesClient _client;
        private const string Api = "api/v1/roles";

        public RolesOperations(AccessServicesClient client)
        {
            _client = client;
        }

        #region Get

        public Task<CollectionResponseResource<RoleResource>> GetAllAsync()
        {
            // Here null binds to the Action<CancellationOptions> overload, since it is the only
            // one-parameter GetAllAsync.
            return GetAllAsync(null);
        }

        public async Task<CollectionResponseResource<RoleResource>> GetAllAsync(Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            // The client is still handed to RequestUri, even though ConfiguredBy was not given it.
            var request = new HttpRequestMessage(HttpMethod.Get, options.RequestUri(_client, Api));     
            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<CollectionResponseResource<RoleResource>>().ConfigureAwait(false);
        }

        public Task<RoleResource> GetAsync(string roleName)
        {
            return GetAsync(roleName, null);
        }

        public async Task<RoleResource> GetAsync(string roleName, Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            // roleName is placed directly after the roles path, so a role named Admin gives
            // api/v1/roles/Admin.
            var request = new HttpRequestMessage(HttpMethod.Get, options.RequestUri(_client, $"{Api}/{roleName}"));     
            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<RoleResource>().ConfigureAwait(false);
        }

        public Task<ScopeResource> GetMyScopesAsync()
        {
            return GetMyScopesAsync(null);
        }

        public async Task<ScopeResource> GetMyScopesAsync(Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            // This uses the fixed myscopes segment under the roles path, and the response is read
            // as a single ScopeResource, not a collection.
            var request = new HttpRequestMessage(HttpMethod.Get, options.RequestUri(_client, $"{Api}/myscopes"));     
            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ScopeResource>().ConfigureAwait(false);
        }

        #endregion Get

        #region Update
        public Task<RoleResource> UpdateAsync(RoleResource resource, UpdateRoleParameters updateParams)
        {
            return UpdateAsync(resource, updateParams, null);
        }

        public async Task<RoleResource> UpdateAsync(RoleResource resource, UpdateRoleParameters updateParams, Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            var updateLink = resource.GetUpdateLink();            

            // A missing link or a blank HRef stops the update with an ArgumentException before any
            // request is made. Only updateParams goes into the body; the RoleResource is used just
            // for its link.
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {                
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            var content = new StringContent(JsonConvert.SerializeObject(updateParams), System.Text.Encoding.UTF8, "application/json");
            var request = updateLink.CreateRequest(content);            
            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<RoleResource>().ConfigureAwait(false);
        }
        #endregion Update

        #region Create

        /// <summary>        
        /// Create Role
        /// </summary>
        public Task<RoleResource> CreateAsync(CreateRoleParameters role)
        {
            return CreateAsync(role, null);
        }

        public async Task<RoleResource> CreateAsync(CreateRoleParameters role, Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            var requestUri = options.RequestUri(_client, Api);
                        
            // role is serialized as JSON and posted to the roles collection path, and the response
            // body is read as a RoleResource.
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(role), System.Text.Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<RoleResource>().ConfigureAwait(false);
        }
        #endregion Create    
    
    
        #region Delete

        /// <summary>
        /// Delete Role
        /// <para>Returns true if succeeds</para>
        /// </summary>
        public Task<bool> DeleteAsync(RoleResource role)
        {
            return DeleteAsync(role, null);
        }

        public async Task<bool> DeleteAsync(RoleResource role, Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            var deleteLink = role.GetDeleteLink();            

            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {                
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            // No body is attached here, unlike the resource server delete, which sends the
            // serialized resource. The link alone supplies the method and URI.
            var request = deleteLink.CreateRequest();            
            var response = await _client.SendAsync(request, options.CancellationToken).ConfigureAwait(false);

            // A 404 is treated as already deleted and returns true. Any other failure status
            // throws DetailedHttpRequestException, so this method never returns false.
            if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound)
            {
                return true;
            }            
            throw new DetailedHttpRequestException(response);            
        }
        #endregion Delete

    }
}
