/*
 * Wraps invitation endpoints under api/v1/invitations to list, fetch by user id, create, update
 * and delete. Listing and fetching take either an AccessOptions delegate or a tenant id. Overloads
 * copy that tenant id into the options' TenantId before the URI is built. Create, update and
 * delete accept only cancellation options, and update and delete act through the links on an
 * invitation returned earlier. Every call goes through the client given to the constructor.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations.Options;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.SDK.Extensions;
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.SDK.Operations
{
    public class InvitationOperations
    {
        private const string Api = "api/v1/invitations";
        private readonly AccessServicesClient _client;

        public InvitationOperations(AccessServicesClient client)
        {
            _client = client;
        }

        public Task<CollectionResponseResource<InvitationResource>> GetAllAsync(string tenantId = null)
        {
            // The lambda writes tenantId into the options, even when it is null, and those options
            // then feed RequestUri.
            return GetAllAsync(cfg => { cfg.TenantId = tenantId; });
        }

        public Task<CollectionResponseResource<InvitationResource>> GetAllAsync()
        {
            // The cast selects the delegate overload, because a bare null would match both this
            // and the string overload and fail to compile as ambiguous.
            return GetAllAsync((Action<AccessOptions>)null);
        }

        public async Task<CollectionResponseResource<InvitationResource>> GetAllAsync(
            Action<AccessOptions> configure)
        {
            var cfg = RequestOptions.ConfiguredBy(configure, _client);
            var target = cfg.RequestUri(_client, Api);
            var request = new HttpRequestMessage(HttpMethod.Get, target);

            return
                await
                    _client.SendAsync(request, cfg.CancellationToken)
                        .ReadContentAsync<CollectionResponseResource<InvitationResource>>()
                        .ConfigureAwait(false);
        }

        public Task<InvitationResource> GetAsync(string userId, string tenantId = null)
        {
            // As with listing, tenantId is placed on the options, and the user id is then appended
            // to the path.
            return GetAsync(userId, cfg => { cfg.TenantId = tenantId; });
        }

        public Task<InvitationResource> GetAsync(string userId)
        {
            // Same cast, for the same overload ambiguity with the string tenantId form.
            return GetAsync(userId, (Action<AccessOptions>)null);
        }

        public async Task<InvitationResource> GetAsync(string userId, Action<AccessOptions> configure)
        {
            var cfg = RequestOptions.ConfiguredBy(configure, _client);
            // The user id is the final segment: "u1" yields api/v1/invitations/u1.
            var target = cfg.RequestUri(_client, $"{Api}/{userId}");
            var request = new HttpRequestMessage(HttpMethod.Get, target);

            return
                await _client.SendAsync(request, cfg.CancellationToken).ReadContentAsync<InvitationResource>().ConfigureAwait(false);
        }

        /// <summary>
        /// The Obsolete attribute with error set to true makes any call to this overload a compile
        /// error.
        /// </summary>
        [Obsolete("Use CreateAsync with no tenantId", true)]
        public async Task<InvitationResource> CreateAsync(CreateInvitationParameters createParams, string tenantId)
        {
            var cfg = RequestOptions.ConfiguredBy((Action<AccessOptions>)null, _client);

            var target = cfg.RequestUri(_client, Api);

            var request = new HttpRequestMessage(HttpMethod.Post, target)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams),
                    Encoding.UTF8,
                    "application/json")
            };

            return await _client.SendAsync(request).ReadContentAsync<InvitationResource>().ConfigureAwait(false);
        }

        public Task<InvitationResource> CreateAsync(CreateInvitationParameters createParams)
        {
            // The cast selects the CancellationOptions overload over the obsolete string one,
            // which a bare null would also match.
            return CreateAsync(createParams, (Action<CancellationOptions>)null);
        }

        public async Task<InvitationResource> CreateAsync(CreateInvitationParameters createParams,
            Action<CancellationOptions> configure)
        {
            // Unlike list and get, the options are built without the client and only cancellation
            // can be set; RequestUri still receives the client to form the target.
            var cfg = RequestOptionsBase.ConfiguredBy(configure);

            var target = cfg.RequestUri(_client, Api);

            var request = new HttpRequestMessage(HttpMethod.Post, target)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams),
                    Encoding.UTF8,
                    "application/json")
            };

            return await _client.SendAsync(request, cfg.CancellationToken)
                .ReadContentAsync<InvitationResource>()
                .ConfigureAwait(false);
        }

        public Task<InvitationResource> UpdateAsync(InvitationResource invitation,
            CreateInvitationParameters updateParams)
        {
            return UpdateAsync(invitation, updateParams, null);
        }

        public async Task<InvitationResource> UpdateAsync(InvitationResource invitation,
            CreateInvitationParameters updateParams, Action<CancellationOptions> configure)
        {
            var cfg = RequestOptionsBase.ConfiguredBy(configure);
            var updateLink = invitation.GetUpdateLink();
            // Invitations whose update link is absent or blank are rejected before any request is
            // sent.
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            // Here the link receives ready-made StringContent holding UTF-8 JSON of the
            // parameters, which are typed as CreateInvitationParameters.
            var request = updateLink.CreateRequest(new StringContent(JsonConvert.SerializeObject(updateParams),
                Encoding.UTF8,
                "application/json"));

            return await _client.SendAsync(request, cfg.CancellationToken)
                .ReadContentAsync<InvitationResource>()
                .ConfigureAwait(false);
        }

        public Task<bool> DeleteAsync(InvitationResource invitation)
        {
            return DeleteAsync(invitation, null);
        }

        public async Task<bool> DeleteAsync(InvitationResource invitation,
            Action<CancellationOptions> configure)
        {
            var cfg = RequestOptionsBase.ConfiguredBy(configure);
            var deleteLink = invitation.GetDeleteLink();
            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            // The delete request also carries the whole invitation, serialized as JSON, in its
            // body.
            var request = deleteLink.CreateRequest(new StringContent(JsonConvert.SerializeObject(invitation),
                Encoding.UTF8,
                "application/json"));

            var response = await _client.SendAsync(request, cfg.CancellationToken).ConfigureAwait(false);

            // A 404 means the invitation is already gone and returns true; any other failure
            // throws DetailedHttpRequestException, so false is never returned.
            if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound)
            {
                return true;
            }

            throw new DetailedHttpRequestException(response);
        }
    }
}
