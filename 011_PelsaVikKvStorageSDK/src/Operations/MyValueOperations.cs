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
    /// Per-user counterpart of KeyValueOperations under "api/v1/my"; its request types have no
    /// TenantId.
    /// </summary>
    public class MyValueOperations : ServiceOperations
    {
        /// <summary>
        /// Per-user schema calls built from the same client.
        /// </summary>
        public MyValueSchemaOperations Schema { get; }

        public MyValueOperations(KvStorageClient client) : base(client)
        {
            Schema = new MyValueSchemaOperations(client);
        }

        /// <summary>
        /// Get the supplied key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<KeyValueResource> GetKeyAsync(string key, Action<MyGetKeyRequest> cfg = null)
        {
            // Trailing slash removed so the path names a single key.
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/my", UriKind.Relative), key));
            return (await GetAsync(target, cfg).ConfigureAwait(false))?.ToObject<KeyValueResource>();
        }

        /// <summary>
        /// A 404 becomes null; any other failure is rethrown with its original stack.
        /// </summary>
        public async Task<KeyValueResource> GetKeyOrNullAsync(string key, Action<MyGetKeyRequest> cfg = null)
        {
            try
            {
                // Not ConfigureAwait(false), so the continuation resumes on the caller's context.
                return await GetKeyAsync(key, cfg);
            }
            catch (DetailedHttpRequestException e)
            {
                if (e.StatusCode == HttpStatusCode.NotFound)
                    return null;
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
            Action<MyListKeysRequest> cfg = null)
        {
            // Trailing slash added so the path names a folder to list.
            var target = AppendTrailingWhack(CreateUri(new Uri("api/v1/my", UriKind.Relative), folder));
            // No null check; a null body throws instead of returning null.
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
        /// If the value >>is not null<< AND >>disposeStream is false<< (the default) you need to call <see cref="DownloadStreamResponse.ResponseMessage.Dispose"/>
        /// on this object when <see cref="DownloadStreamResponse.Status"/> is <see cref="HttpStatusCode.NotModified"/>
        /// so that the associated HttpClient can be reused.
        /// </returns>
        public Task<DownloadStreamResponse> DownloadAttachmentAsync(string key, Func<Stream> streamFactory,
            Action<MyDownloadAttachmentRequest> cfg = null, CancellationToken? cancellationToken = null,
            IProgress<long> progress = null)
        {
            // No disposeStream argument is passed, so disposal follows the base method's default,
            // which the doc above gives as false.
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/my/_attachment", UriKind.Relative), key));
            return DownloadAttachmentAsync(target, streamFactory, cfg, cancellationToken, progress);
        }

        /// <summary>
        /// Create/update a new key without attachment
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public Task<KeyValueResource> PutKeyAsync(string key, object value, Action<MyPutKeyRequest> cfg = null)
        {
            // A null value throws here before any request is sent.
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
        public async Task<KeyValueResource> PutKeyAsync(string key, JToken value, Action<MyPutKeyRequest> cfg = null)
        {
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/my", UriKind.Relative), key));
            // No null check; an empty body throws.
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
            Action<MyPutKeyRequest> cfg = null)
        {
            // Serialized with Newtonsoft defaults; the attachment is passed through unchanged.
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
            Action<MyPutKeyRequest> cfg = null)
        {
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/my", UriKind.Relative), key));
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
            Action<MyPutAttachmentRequest> cfg = null,
            CancellationToken? cancellationToken = null,
            IProgress<BlobTransferProgressChangedEventArgs> progress = null)
        {
            // The upload target and the "accessKey" location share the key path.
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/my/_attachment", UriKind.Relative), key));
            var location = RemoveTrailingWhack(
                CreateUri(new Uri("api/v1/my/_attachment/accessKey", UriKind.Relative), key));
            // Not ConfigureAwait(false), unlike the other calls in this class.
            var response =
                await PutAttachmentAsync<MyPutAttachmentRequest>(target, location, attachmentResource, cfg,
                    cancellationToken, progress);
            // Only the body is mapped; headers and status are copied as they are.
            return new PutAttachmentResponse<KeyValueResource>(response.Headers, response.ContentHeaders,
                response.StatusCode, response.Content.ToObject<KeyValueResource>());
        }

        /// <summary>
        /// Delete the supplied key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<bool> DeleteKeyAsync(string key, Action<MyDeleteKeyRequest> cfg = null)
        {
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/my", UriKind.Relative), key));
            return await DeleteAsync(target, cfg).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete the attachment associated with the supplied key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public async Task<bool> DeleteAttachmentAsync(string key, Action<MyDeleteKeyRequest> cfg = null)
        {
            // Uses MyDeleteKeyRequest options for the attachment path too.
            var target = RemoveTrailingWhack(CreateUri(new Uri("api/v1/my/_attachment", UriKind.Relative), key));
            return await DeleteAsync(target, cfg).ConfigureAwait(false);
        }
    }
}
