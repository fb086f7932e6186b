/*
 * Wraps the service's assignment endpoints on top of one RedliningServiceClient, borrowing its
 * HttpClient and formatters for every call. Listing, fetching and creating build fixed
 * api/v1/assignments paths. Update, delete and the lifecycle actions instead follow hypermedia
 * links carried on an AssignmentResource already returned by the service. Each of these
 * link-driven methods finds its link by Rel name and throws ArgumentException when the link is
 * absent. It then sends the link's own verb to the link's HRef, and returns null (false for
 * delete) when the link has no HRef. A locally built resource without Links therefore cannot be
 * updated, deleted or moved through its lifecycle.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK.Extensions;
using System.Net;

namespace PelsaVik.Redlining.SDK.Operations
{
    public class AssignmentOperations
    {
        private readonly RedliningServiceClient _client;

        public AssignmentOperations(RedliningServiceClient client)
        {
            _client = client;
        }

        public async Task<PageableCollectionResponse<AssignmentResource>> GetAllAsync(string filter = "", string orderBy = "", int pageSize = 10, string continuationToken = null)
        {
            // Values are encoded, so a filter or token holding '&', '#' or '+' arrives whole. Empty
            // defaults send empty parameters; a null continuation token becomes an empty value.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/assignments?filter={WebUtility.UrlEncode(filter)}&pageSize={pageSize}&continuationToken={WebUtility.UrlEncode(continuationToken)}&orderBy={WebUtility.UrlEncode(orderBy)}");
            // The response is awaited first, then ReadContentAsync deserializes it using the
            // client's one-element formatter list.
            var response = await _client.Client.SendAsync(request).ConfigureAwait(false);
            return await response.ReadContentAsync<PageableCollectionResponse<AssignmentResource>>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<AssignmentResource> GetAsync(Guid assignmentId)
        {
            // The Guid is interpolated in its default hyphenated form.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/assignments/{assignmentId}");
            var response = await _client.Client.SendAsync(request).ConfigureAwait(false);
            return await response.ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<AssignmentResource> CreateAsync(CreateAssignmentParameters assignmentParameters)
        {
            // The body is serialized with the client's current Formatter, JSON by default, so
            // replacing Formatter on the client changes what every later create sends.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/assignments")
            {
                Content = new ObjectContent<CreateAssignmentParameters>(assignmentParameters, _client.Formatter)
            };

            // ReadContentAsync is chained straight onto the pending send task instead of onto an
            // awaited response.
            return await _client.Client.SendAsync(request).ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<bool> DeleteAsync(AssignmentResource resource)
        {
            // The match is an ordinal string compare, so Rel must be exactly "Delete"; "delete" is
            // not found, and with duplicate links the first one wins.
            var deleteLink = resource.Links.FirstOrDefault(p => p.Rel == "Delete");
            if (deleteLink == null) throw new ArgumentException($"Resource cannot be deleted. Missing the delete link.");

            var uri = deleteLink.HRef;
            // A Delete link without an HRef is not treated as an error: nothing is sent and the
            // method falls through to false.
            if (uri != null)
            {
                // The HTTP method comes from the link's Verb rather than HttpMethod.Delete, so the
                // service decides which verb performs the delete.
                var method = new HttpMethod(deleteLink.Verb.ToString());
                var deleteRequest = new HttpRequestMessage(method, uri);
                var response = await _client.Client.SendAsync(deleteRequest).ConfigureAwait(false);
                // A non-success status also yields false, and the response body is never read.
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<AssignmentResource> UpdateAsync(AssignmentResource updatedResource)
        {
            // Stays null when the Update link has no HRef, and that null is what the caller gets
            // back.
            AssignmentResource resource = null;

            var updateLink = updatedResource.Links.FirstOrDefault(p => p.Rel == "Update");
            if (updateLink == null) throw new ArgumentException($"Resource cannot be updated. Missing the update link.");

            var uri = updateLink.HRef;
            if (uri != null)
            {
                var method = new HttpMethod(updateLink.Verb.ToString());
                // The whole resource, including its Links collection, is sent as the request body.
                var updateRequest = new HttpRequestMessage(method, uri)
                {
                    Content = new ObjectContent<AssignmentResource>(updatedResource, _client.Formatter)
                };

                // The returned object is deserialized from the reply; the updatedResource argument
                // itself is not changed.
                resource = await _client.Client.SendAsync(updateRequest).ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
            }

            return resource;
        }

        public async Task<AssignmentResource> AssignAsync(AssignmentResource resource, string to)
        {
            AssignmentResource result = null;

            var assignLink = resource.Links.FirstOrDefault(p => p.Rel == "Assign");
            if (assignLink == null) throw new ArgumentException($"Resource cannot be assigned. Missing the assign link.");

            var uri = assignLink.HRef;
            if (uri != null)
            {
                // The HRef is URL-decoded first, so an escaped placeholder such as %7Buser%7D
                // becomes {user}. Then every brace-enclosed placeholder, together with one
                // optional space before it, is replaced by to. For example,
                // api/v1/assignments/a1/assign/{user} with to = "u42" becomes
                // api/v1/assignments/a1/assign/u42. The lazy .*? keeps two placeholders on one
                // path separate instead of swallowing the text between them.
                uri = Regex.Replace(WebUtility.UrlDecode(uri), @" ?\{.*?\}", to);
                var method = new HttpMethod(assignLink.Verb.ToString());
                var request = new HttpRequestMessage(method, uri);
                result = await _client.Client.SendAsync(request).ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<AssignmentResource> DeclineAsync(AssignmentResource resource)
        {
            AssignmentResource result = null;

            var declineLink = resource.Links.FirstOrDefault(p => p.Rel == "Decline");
            if (declineLink == null) throw new ArgumentException($"Resource cannot be declined. Missing the decline link.");

            var uri = declineLink.HRef;
            if (uri != null)
            {
                // Decline, start, complete, close and archive send no body; the link's HRef and
                // verb alone tell the service which action to apply.
                var method = new HttpMethod(declineLink.Verb.ToString());
                var request = new HttpRequestMessage(method, uri);
                result = await _client.Client.SendAsync(request).ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<AssignmentResource> StartAsync(AssignmentResource resource)
        {
            AssignmentResource result = null;

            // As with the other actions, Rel must match "Start" exactly, including case.
            var startLink = resource.Links.FirstOrDefault(p => p.Rel == "Start");
            if (startLink == null) throw new ArgumentException($"Resource cannot be started. Missing the start link.");

            var uri = startLink.HRef;
            if (uri != null)
            {
                var method = new HttpMethod(startLink.Verb.ToString());
                var request = new HttpRequestMessage(method, uri);
                result = await _client.Client.SendAsync(request).ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<AssignmentResource> CompleteAsync(AssignmentResource resource)
        {
            AssignmentResource result = null;

            var completeLink = resource.Links.FirstOrDefault(p => p.Rel == "Complete");
            if (completeLink == null) throw new ArgumentException($"Resource cannot be completed. Missing the complete link.");

            var uri = completeLink.HRef;
            if (uri != null)
            {
                var method = new HttpMethod(completeLink.Verb.ToString());
                var request = new HttpRequestMessage(method, uri);
                result = await _client.Client.SendAsync(request).ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<AssignmentResource> CloseAsync(AssignmentResource resource)
        {
            AssignmentResource result = null;

            var closeLink = resource.Links.FirstOrDefault(p => p.Rel == "Close");
            if (closeLink == null) throw new ArgumentException($"Resource cannot be closed. Missing the close link.");

            var uri = closeLink.HRef;
            if (uri != null)
            {
                var method = new HttpMethod(closeLink.Verb.ToString());
                var request = new HttpRequestMessage(method, uri);
                result = await _client.Client.SendAsync(request).ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<AssignmentResource> ArchiveAsync(AssignmentResource resource)
        {
            AssignmentResource result = null;

            var archiveLink = resource.Links.FirstOrDefault(p => p.Rel == "Archive");
            if (archiveLink == null) throw new ArgumentException($"Resource cannot be archived. Missing the archive link.");

            var uri = archiveLink.HRef;
            if (uri != null)
            {
                var method = new HttpMethod(archiveLink.Verb.ToString());
                var request = new HttpRequestMessage(method, uri);
                // The result is a fresh resource read from the reply. The resource argument keeps
                // its old Links, so later actions should use the returned object.
                result = await _client.Client.SendAsync(request).ReadContentAsync<AssignmentResource>(_client.Formatters).ConfigureAwait(false);
            }

            return result;
        }
    }
}
