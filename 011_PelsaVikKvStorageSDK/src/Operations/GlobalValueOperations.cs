/*
 * Reads, writes, lists and deletes values in the shared global space under api/v1/global, and
 * moves attachments through the api/v1/global/_attachment paths. Each call builds a URI from the
 * relative path and the key and normalises it with RemoveTrailingWhack, or with
 * AppendTrailingWhack for folder listings. It then hands the URI to a ServiceOperations base
 * method and maps the returned JSON to a KeyValueResource or a collection of them. Overloads
 * taking an object serialize it with JToken.FromObject and forward to the JToken overload, so each
 * HTTP call is made in one place. Schema calls go through the Schema property, a
 * GlobalValueSchemaOperations built on the same client.
 */
using Newtonsoft.Json.Linq;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK.BlobManagement;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class GlobalValueOperations : ServiceOperations
    {
        public GlobalValueSchemaOperations Schema { get; }

        public GlobalValueOperations(KvStorageClient client) : base(client)
        {
            // Created once per instance from the same client, so schema calls go through the same
            // KvStorageClient as value calls.
            this.Schema = new GlobalValueSchemaOperations(client);
        }

        public async Task<KeyValueResource> GetKeyAsync(string key, Action<GlobalGetKeyRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global", UriKind.Relative), key);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            var jToken = await this.GetAsync<GlobalGetKeyRequest>(uri, cfg).ConfigureAwait(false);

            return jToken?.ToObject<KeyValueResource>();
        }

        /// <summary>
        /// Turns a 404 into a null result; the exception filter lets other status codes, and other
        /// exception types, reach the caller unchanged.
        /// </summary>
        public async Task<KeyValueResource> GetKeyOrNullAsync(string key, Action<GlobalGetKeyRequest> cfg = null)
        {
            try
            {
                return await this.GetKeyAsync(key, cfg);
            }
            catch (Services.Common.SDK.Exceptions.DetailedHttpRequestException ex)
            when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public async Task<CollectionResponseResource<KeyValueResource>> ListKeysAsync(string folder, Action<GlobalListKeysRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global", UriKind.Relative), folder);

            // Listing is the only call in this class that appends the trailing whack; every key
            // URI here has it removed instead.
            uri = ServiceOperations.AppendTrailingWhack(uri);

            var jToken = await this.GetAsync<GlobalListKeysRequest>(uri, cfg).ConfigureAwait(false);
            return jToken.ToObject<CollectionResponseResource<KeyValueResource>>();
        }

        public Task<DownloadStreamResponse> DownloadAttachmentAsync(string key, Func<Stream> streamFactory, Action<GlobalDownloadAttachmentRequest> cfg = null, CancellationToken? cancellationToken = null, IProgress<long> progress = null)
        {
            // Convenience overload that passes true for disposeStream and otherwise forwards every
            // argument unchanged.
            return this.DownloadAttachmentAsync(key, streamFactory, true, cfg, cancellationToken, progress);
        }

        public Task<DownloadStreamResponse> DownloadAttachmentAsync(string key, Func<Stream> streamFactory, bool disposeStream, Action<GlobalDownloadAttachmentRequest> cfg = null, CancellationToken? cancellationToken = null, IProgress<long> progress = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global/_attachment", UriKind.Relative), key);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            // streamFactory, cancellationToken, progress and disposeStream are forwarded as given
            // to the base download; only the URI is built here.
            return this.DownloadAttachmentAsync<GlobalDownloadAttachmentRequest>(uri, streamFactory, cfg, cancellationToken, progress, disposeStream);
        }

        public Task<KeyValueResource> PutKeyAsync(string key, object value, Action<GlobalPutKeyRequest> cfg = null)
        {
            // This overload is not async, so a serialization exception from FromObject is thrown
            // directly to the caller instead of being stored in the returned task, and no request
            // is made.
            var jToken = JToken.FromObject(value);

            return this.PutKeyAsync(key, jToken, cfg);
        }

        public async Task<KeyValueResource> PutKeyAsync(string key, JToken value, Action<GlobalPutKeyRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global", UriKind.Relative), key);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            var jToken = await this.PutAsync<GlobalPutKeyRequest>(uri, value, cfg).ConfigureAwait(false);

            return jToken.ToObject<KeyValueResource>();
        }

        public Task<KeyValueResource> PutKeyWithAttachmentAsync(string key, object value, AttachmentResource attachment, Action<GlobalPutKeyRequest> cfg = null)
        {
            // Same serialize-then-forward step as the plain PutKeyAsync; a serialization error is
            // likewise thrown directly, before any request.
            var jToken = JToken.FromObject(value);

            return this.PutKeyWithAttachmentAsync(key, jToken, attachment, cfg);
        }

        public async Task<KeyValueResource> PutKeyWithAttachmentAsync(string key, JToken value, AttachmentResource attachment, Action<GlobalPutKeyRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global", UriKind.Relative), key);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            // Value and attachment go out in one call to PutWithAttachmentAsync, unlike
            // PutAttachmentAsync below, which uploads an attachment for a key on its own.
            var jToken = await this.PutWithAttachmentAsync<GlobalPutKeyRequest>(uri, value, attachment, cfg).ConfigureAwait(false);

            return jToken.ToObject<KeyValueResource>();
        }

        public async Task<PutAttachmentResponse<KeyValueResource>> PutAttachmentAsync(string key, AttachmentResource attachmentResource, Action<GlobalPutAttachmentRequest> cfg = null, CancellationToken? cancellationToken = null, IProgress<BlobTransferProgressChangedEventArgs> progress = null)
        {
            // Two URIs are needed: the attachment path for the key, and the accessKey path, which
            // the base PutAttachmentAsync receives as its scope URI.
            var pathUri = this.CreateUri(new Uri("api/v1/global/_attachment", UriKind.Relative), key);

            var scopeUri = this.CreateUri(new Uri("api/v1/global/_attachment/accessKey", UriKind.Relative), key);

            pathUri = ServiceOperations.RemoveTrailingWhack(pathUri);

            scopeUri = ServiceOperations.RemoveTrailingWhack(scopeUri);

            var response = await this.PutAttachmentAsync<GlobalPutAttachmentRequest>(pathUri, scopeUri, attachmentResource, cfg, cancellationToken, progress);

            // Rewraps the base response, keeping its headers, content headers and status code, and
            // maps only the JSON body to a KeyValueResource.
            return new PutAttachmentResponse<KeyValueResource>(response.Headers, response.ContentHeaders, response.StatusCode, response.Content.ToObject<KeyValueResource>());
        }

        public async Task<bool> DeleteKeyAsync(string key, Action<GlobalDeleteKeyRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global", UriKind.Relative), key);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            return await this.DeleteAsync<GlobalDeleteKeyRequest>(uri, cfg).ConfigureAwait(false);
        }

        public async Task<bool> DeleteAttachmentAsync(string key, Action<GlobalDeleteKeyRequest> cfg = null)
        {
            // Same request type and delete call as DeleteKeyAsync, but aimed at the _attachment
            // path for the key instead of the value path.
            var uri = this.CreateUri(new Uri("api/v1/global/_attachment", UriKind.Relative), key);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            return await this.DeleteAsync<GlobalDeleteKeyRequest>(uri, cfg).ConfigureAwait(false);
        }
    }
}
