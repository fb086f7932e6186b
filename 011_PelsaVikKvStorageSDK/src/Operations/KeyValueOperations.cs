using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK.BlobManagement;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;

namespace PelsaVik.KvStorage.SDK.Operations
{
    /// <summary>
    /// Operations on the shared key space under "api/v1/kv"; tenant-scoped calls go through the
    /// TenantId option on each request type.
    /// </summary>
    public class KeyValueOperations : ServiceOperations
    {
        /// <summary>
        /// Schema calls for the same key space, built from the same client.
        /// </summary>
        public KeyValueSchemaOperations Schema { get; }

        public KeyValueOperations(KvStorageClient client) : base(client)
        {
            Schema = new KeyValueSchemaOperations(client);
        }

        /// <summary>
        /// Get the supplied key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<KeyValueResource> GetKeyAsync(string key, Action<GetKeyRequest> cfg = null)
        {
            // A key addresses one resource, so any trailing slash is removed; listing does the
            // opposite.
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/kv", UriKind.Relative), key));
            // The null-conditional lets a null body from GetAsync come back as a null resource
            // instead of throwing.
            return (await GetAsync(target, cfg).ConfigureAwait(false))?.ToObject<KeyValueResource>();
        }

        /// <summary>
        /// Same as GetKeyAsync, but a 404 becomes null; every other failure, including other HTTP
        /// statuses, is rethrown.
        /// </summary>
        public async Task<KeyValueResource> GetKeyOrNullAsync(string key, Action<GetKeyRequest> cfg = null)
        {
            try
            {
                // Not ConfigureAwait(false), unlike the other calls here, so the continuation
                // resumes on the caller's context.
                return await GetKeyAsync(key, cfg);
            }
            catch (DetailedHttpRequestException e)
            {
                if (e.StatusCode == HttpStatusCode.NotFound)
                    return null;
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// List the keys under folder 'folder'
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<CollectionResponseResource<KeyValueResource>> ListKeysAsync(string folder,
            Action<ListKeysRequest> cfg = null)
        {
            // A folder is listed with a trailing slash, so "a/b" becomes "a/b/" and targets the
            // folder's contents rather than a key named "b".
            var target = AppendTrailingWhack(CreateUri(new Uri("api/v1/kv", UriKind.Relative), folder));
            // No null check here: a null body from GetAsync throws instead of returning null.
            return (await GetAsync(target, cfg).ConfigureAwait(false)).ToObject<CollectionResponseResource<KeyValueResource>>();
        }

        /// <summary>
        /// Download attachment associated to the supplied key
        /// </summary>
        /// <param name="key">the name of the key</param>
        /// <param name="streamFactory"></param>
        /// <param name="cfg"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="progress"></param>
        /// <returns>
        /// a stream containing the attachment associated to key. 
        /// IMPORTANT: DONT IGNORE THE RETURN VALUE! 
        /// If the value >>is not null<< AND >>disposeStream is false<< you need to call <see cref="DownloadStreamResponse.ResponseMessage.Dispose"/>
        /// on this object when <see cref="DownloadStreamResponse.Status"/> is <see cref="HttpStatusCode.NotModified"/>
        /// so that the associated HttpClient can be reused.
        /// </returns>
        public Task<DownloadStreamResponse> DownloadAttachmentAsync(string key, Func<Stream> streamFactory,
            Action<DownloadAttachmentRequest> cfg = null, CancellationToken? cancellationToken = null,
            IProgress<long> progress = null)
        {
            // This overload always disposes the response message, so the caller has nothing to
            // release.
            return DownloadAttachmentAsync(key, streamFactory, true, cfg, cancellationToken, progress);
        }

        /// <summary>
        /// Download attachment associated to the supplied key
        /// </summary>
        /// <param name="key">the name of the key</param>
        /// <param name="streamFactory"></param>
        /// <param name="disposeStream">If true the ResponseMessage will be disposed, else you are responsible for disposing disposeStream</param>
        /// <param name="cfg"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="progress"></param>
        /// <returns>
        /// a stream containing the attachment associated to key. 
        /// IMPORTANT: DONT IGNORE THE RETURN VALUE! 
        /// If the value >>is not null<< AND >>disposeStream is false<< you need to call <see cref="DownloadStreamResponse.ResponseMessage.Dispose"/>
        /// on this object when <see cref="DownloadStreamResponse.Status"/> is <see cref="HttpStatusCode.NotModified"/>
        /// so that the associated HttpClient can be reused.
        /// </returns>
        public Task<DownloadStreamResponse> DownloadAttachmentAsync(string key, Func<Stream> streamFactory,
            bool disposeStream,
            Action<DownloadAttachmentRequest> cfg = null, CancellationToken? cancellationToken = null,
            IProgress<long> progress = null)
        {
            // Attachments live under the "_attachment" segment of the same key path.
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/kv/_attachment", UriKind.Relative), key));
            return DownloadAttachmentAsync(target, streamFactory, cfg, cancellationToken, progress, disposeStream);
        }

        /// <summary>
        /// Create/update a new key without attachment
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public Task<KeyValueResource> PutKeyAsync(string key, object value, Action<PutKeyRequest> cfg = null)
        {
            // The object is serialized with Newtonsoft's default settings, and a null value throws
            // here before any request is sent.
            var json = JToken.FromObject(value);
            return PutKeyAsync(key, json, cfg);
        }

        /// <summary>
        /// Create/update a new key without attachment
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<KeyValueResource> PutKeyAsync(string key, JToken value, Action<PutKeyRequest> cfg = null)
        {
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/kv", UriKind.Relative), key));
            // No null check; an empty response body throws rather than yielding null.
            return (await PutAsync(target, value, cfg).ConfigureAwait(false)).ToObject<KeyValueResource>();
        }

        /// <summary>
        /// Create/update a new key with attachment
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="attachment"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public Task<KeyValueResource> PutKeyWithAttachmentAsync(string key, object value, AttachmentResource attachment,
            Action<PutKeyRequest> cfg = null)
        {
            // Same conversion as the plain put; the attachment is passed through unchanged.
            var json = JToken.FromObject(value);
            return PutKeyWithAttachmentAsync(key, json, attachment, cfg);
        }

        /// <summary>
        /// Create/update a new key with attachment
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="attachment"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<KeyValueResource> PutKeyWithAttachmentAsync(string key, JToken value,
            AttachmentResource attachment,
            Action<PutKeyRequest> cfg = null)
        {
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/kv", UriKind.Relative), key));
            return (await PutWithAttachmentAsync(target, value, attachment, cfg).ConfigureAwait(false)).ToObject<KeyValueResource>();
        }


        /// <summary>
        /// Create/update an attachment for 
        /// </summary>
        /// <param name="key">The name of the key under which the attachment will be stored</param>
        /// <param name="attachmentResource"></param>
        /// <param name="cfg"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public async Task<PutAttachmentResponse<KeyValueResource>> PutAttachmentAsync(string key,
            AttachmentResource attachmentResource,
            Action<PutAttachmentRequest> cfg = null,
            CancellationToken? cancellationToken = null,
            IProgress<BlobTransferProgressChangedEventArgs> progress = null)
        {
            // The upload target and the "accessKey" location share the key path and differ only in
            // their last segment.
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/kv/_attachment", UriKind.Relative), key));
            var location = RemoveTrailingWhack(
                CreateUri(new Uri("api/v1/kv/_attachment/accessKey", UriKind.Relative), key));
            // Not ConfigureAwait(false), unlike the other calls in this class.
            var response =
                await PutAttachmentAsync<PutAttachmentRequest>(target, location, attachmentResource, cfg,
                    cancellationToken, progress);
            // Response headers and status are carried over as they are, and only the body is
            // mapped to a KeyValueResource.
            return new PutAttachmentResponse<KeyValueResource>(response.Headers, response.ContentHeaders,
                response.StatusCode, response.Content.ToObject<KeyValueResource>());
        }

        /// <summary>
        /// Delete the supplied key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<bool> DeleteKeyAsync(string key, Action<DeleteKeyRequest> cfg = null)
        {
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/kv", UriKind.Relative), key));
            // Returns the bool from DeleteAsync as it is.
            return await DeleteAsync(target, cfg).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete the attachment associated with the supplied key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<bool> DeleteAttachmentAsync(string key, Action<DeleteKeyRequest> cfg = null)
        {
            // Uses DeleteKeyRequest options, so TenantId is also available when deleting an
            // attachment.
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/kv/_attachment", UriKind.Relative), key));
            return await DeleteAsync(target, cfg).ConfigureAwait(false);
        }
    }
}
