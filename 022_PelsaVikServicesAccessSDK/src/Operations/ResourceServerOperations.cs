/*
 * Creates, reads, updates and deletes resource servers in the access service. Reads and creates
 * build their URI from the resourceservers path through options configured with the client,
 * optionally scoped to a tenant. Updates and deletes instead take a ResourceServerResource and
 * send to the update or delete link that resource carries. Each shortcut overload forwards to one
 * taking a configure delegate, passing null when it has nothing to set, and request bodies are
 * UTF-8 JSON produced by Json.NET.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations.Options;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.SDK.Extensions;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;



namespace PelsaVik.Services.Access.SDK.Operations
{
    public class ResourceServerOperations
    {
        /// <summary>
        /// Collection path used for listing and creating. The single-server paths repeat the same
        /// prefix as literal strings instead of using this constant.
        /// </summary>
        private const string Api = "api/v1/resourceservers";
        private readonly AccessServicesClient _client;

        public ResourceServerOperations(AccessServicesClient client)
        {
            _client = client;
        }

        #region GetAll

        /// <summary>
        /// Get All Resource Servers with the specified tenant
        /// </summary>
        public Task<CollectionResponseResource<ResourceServerResource>> GetAllAsync(string tenantId)
        {
            return GetAllAsync(cfg =>
            {
                // Only TenantId is set here; every other option keeps whatever value ConfiguredBy
                // gives it.
                cfg.TenantId = tenantId;
            });
        }

        /// <summary>
        /// Get All Resource Servers
        /// </summary>
        public Task<CollectionResponseResource<ResourceServerResource>> GetAllAsync()
        {
            // The cast selects the Action<AccessOptions> overload. A bare null would be ambiguous
            // between GetAllAsync(string) and GetAllAsync(Action<AccessOptions>).
            return GetAllAsync((Action<AccessOptions>)null);
        }

        public async Task<CollectionResponseResource<ResourceServerResource>> GetAllAsync(Action<AccessOptions> configure)
        {
            var options = PelsaVik.Services.Common.SDK.RequestOptions.ConfiguredBy(configure, _client);
            var requestUri = options.RequestUri(_client, Api);
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<CollectionResponseResource<ResourceServerResource>>().ConfigureAwait(false);
        }

        #endregion

        #region Get

        /// <summary>
        /// Get a Resource Server in a tenant.
        /// </summary>
        public Task<ResourceServerResource> GetAsync(string resourceServerId, string tenantId)
        {
            return GetAsync(resourceServerId, cfg =>
            {
                cfg.TenantId = tenantId;
            });
        }

        /// <summary>
        /// Get the Resource Resource Server
        /// </summary>
        public Task<ResourceServerResource> GetAsync(string resourceServerId)
        {
            return GetAsync(resourceServerId, (Action<AccessOptions>)null);
        }


        public async Task<ResourceServerResource> GetAsync(string resourceServerId, Action<AccessOptions> configure)
        {
            var options = PelsaVik.Services.Common.SDK.RequestOptions.ConfiguredBy(configure, _client); 
            // resourceServerId becomes the last path segment, so an id of abc yields
            // api/v1/resourceservers/abc before RequestUri turns it into the full request URI.
            var requestUri = options.RequestUri(_client, $"api/v1/resourceservers/{resourceServerId}");            
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ResourceServerResource>().ConfigureAwait(false);
        }
        #endregion Get

        #region Create

        /// <summary>
        /// Create Resource Server
        ///</summary>
        public Task<ResourceServerResource> CreateAsync(CreateResourceServerParameters createParams, string tenantId)
        {
            return CreateAsync(createParams, cfg => 
            {
                cfg.TenantId = tenantId;
            });
        }

        /// <summary>
        /// Create Resource Server
        ///</summary>
        public Task<ResourceServerResource> CreateAsync(CreateResourceServerParameters createParams)
        {
            return CreateAsync(createParams, (Action<AccessOptions>)null);
        }

        public async Task<ResourceServerResource> CreateAsync(CreateResourceServerParameters createParams, Action<AccessOptions> configure)
        {
            var options = PelsaVik.Services.Common.SDK.RequestOptions.ConfiguredBy(configure, _client);
            var requestUri = options.RequestUri(_client, Api);

            // createParams is serialized with Json.NET defaults and posted to the collection path,
            // and the response body is read back as a ResourceServerResource.
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams), System.Text.Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ResourceServerResource>().ConfigureAwait(false);
        }

        #endregion Create

        #region Update

        /// <summary>
        /// Update Resource Server
        /// </summary>
        public Task<ResourceServerResource> UpdateAsync(ResourceServerResource resource, UpdateResourceServerParameters updateParams)
        {
            return UpdateAsync(resource, updateParams, null);
        }

        /// <summary>
        /// Options here are CancellationOptions built without the client, so no tenant can be set.
        /// The target comes only from the resource's update link, so a resource that lacks that
        /// link cannot be updated through this method.
        /// </summary>
        public async Task<ResourceServerResource> UpdateAsync(ResourceServerResource resource, UpdateResourceServerParameters updateParams, Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var updateLink = resource.GetUpdateLink();
            // A missing link and a link with a blank HRef are both rejected before anything is
            // sent. The caller therefore gets an ArgumentException rather than an HTTP failure.
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {                 
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            var content = new StringContent(JsonConvert.SerializeObject(updateParams), System.Text.Encoding.UTF8, "application/json");
            // CreateRequest on the link supplies the HTTP method and URI; only the JSON body of
            // updateParams is supplied here.
            var request = updateLink.CreateRequest(content);

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ResourceServerResource>().ConfigureAwait(false);
        }
		
        /// <summary>
        /// Updates a resourceServer
        /// </summary>
        /// <param name="resourceServerId">ID of the Resource Server</param>
        /// <param name="updateParams">See the docs for UpdateResourceServerParameters for details on what can be updated</param>
        /// <param name="tenantId">(Optional) Tenant Id</param>
        [Obsolete("Use UpdateAsync with ResourceServerResource", true)]
        public async Task<ResourceServerResource> UpdateAsync(string resourceServerId, UpdateResourceServerParameters updateParams, string tenantId)
        {
            // Because this overload is marked obsolete with the error flag set, any call to it
            // fails to compile. It builds the URI from the id itself and sends PATCH without a
            // cancellation token.
            var requestUri = PelsaVik.Services.Common.SDK.RequestOptions.ConfiguredBy<AccessOptions>(null, _client).RequestUri(_client, $"api/v1/resourceservers/{resourceServerId}");           

            var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(updateParams), System.Text.Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request).ReadContentAsync<ResourceServerResource>();
        }
        #endregion Update

        #region Delete
        /// <summary>
        /// Delete Resource Server
        /// <para>Returns true if succeeds.</para>
        /// </summary>
        public Task<bool> DeleteAsync(ResourceServerResource resource)
        {
            return DeleteAsync(resource, null);
        }


        public async Task<bool> DeleteAsync(ResourceServerResource resource, Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            var deleteLink = resource.GetDeleteLink();

            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            // The body of the delete request is the whole serialized resource, not a parameter
            // object.
            var content = new StringContent(JsonConvert.SerializeObject(resource), System.Text.Encoding.UTF8, "application/json");
            var request = deleteLink.CreateRequest(content);
            var response = await _client.SendAsync(request, options.CancellationToken).ConfigureAwait(false);

            // A 404 counts as success, so deleting a server that is already gone returns true.
            // This method either returns true or throws DetailedHttpRequestException; it never
            // returns false.
            if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound)
            {
                return true;
            }
            throw new DetailedHttpRequestException(response);            
        }


        /// <summary>
        /// Delete Resource Server
        /// </summary>
        [Obsolete("Use DeleteAsync with ResourceServerResource", true)]
        public async Task<bool> DeleteAsync(string resourceServerId, string tenantId)
        {
            var requestUri = PelsaVik.Services.Common.SDK.RequestOptions.ConfiguredBy<AccessOptions>(null, _client).RequestUri(_client, "api/v1/resourceservers/" + resourceServerId);
            var request = new HttpRequestMessage(HttpMethod.Delete, requestUri);
            var response = await _client.SendAsync(request);
            // Unlike the resource-based overload, this one returns false for a 404, as it does for
            // any other non-success status.
            return response.IsSuccessStatusCode;
        }        

        #endregion Delete
    }
}
