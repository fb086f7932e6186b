/*
 * Lists and deletes folder paths in three key spaces, chosen by relative path: api/v1/kv, the
 * caller's own api/v1/my and the shared api/v1/global. Each internal listing method fetches the
 * root of its space with a GetFolderListRequest, which sets returnFolder and recursive. The
 * matching public Get*PathAsync method then turns that flat collection into a PathTree with
 * Convert. Delete methods send a DeleteFolderRequest, which sets deleteFolder, to the folder's
 * URI. Every URI passes through RemoveTrailingWhack before the call. Two older methods and one
 * request type are marked obsolete with the error flag set, so any use of them fails to compile.
 */
using Newtonsoft.Json.Linq;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK.BlobManagement;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class FolderOperations : ServiceOperations
    {

        public FolderOperations(KvStorageClient client) : base(client)
        {
        }

        /// <summary>
        /// Because the Obsolete error flag is true, any call site fails to compile; the body
        /// fetches a single key with returnFolder set.
        /// </summary>
        [Obsolete("GetFolderAsync is obsolete there is no replacement", true)]
        public async Task<KeyValueResource> GetFolderAsync(string key, Action<GetFolderRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/kv", UriKind.Relative), key);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            var jToken = await this.GetAsync<GetFolderRequest>(uri, cfg).ConfigureAwait(false);

            return jToken?.ToObject<KeyValueResource>();
        }

        [Obsolete("GetFolderRequest is obsolete", true)]
        public class GetFolderRequest : Request
        {
            public GetFolderRequest()
            {
                this.Parameters.Add("returnFolder", true);
            }

            public void TenantId(string tenantId)
            {
                this.Parameters.Add("tenantId", tenantId);
            }
        }

        /// <summary>
        /// Also a compile error on use; GetPathAsync covers the whole-space listing through the
        /// internal overload further down.
        /// </summary>
        [Obsolete("ListFoldersAsync is obsolete use GetPathAsync with no key", true)]
        public async Task<CollectionResponseResource<KeyValueResource>> ListFoldersAsync(string key, Action<GetFolderListRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/kv", UriKind.Relative), key);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            var jToken = await this.GetAsync<GetFolderListRequest>(uri, cfg).ConfigureAwait(false);

            return jToken?.ToObject<CollectionResponseResource<KeyValueResource>>();
        }

        public async Task<PathTree> GetPathAsync(Action<GetFolderListRequest> cfg = null)
        {
            // The only argument is an Action, so overload resolution picks the internal
            // ListFoldersAsync rather than the obsolete one, whose first parameter is a string
            // key.
            return (await ListFoldersAsync(cfg)).Convert();
        }

        public async Task<bool> DeletePathAsync(string folder, Action<DeleteFolderRequest> cfg = null)
        {
            // The folder is passed as the key, so the delete targets that folder's URI inside
            // api/v1/kv.
            var uri = this.CreateUri(new Uri("api/v1/kv", UriKind.Relative), folder);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            return await this.DeleteAsync<DeleteFolderRequest>(uri, cfg).ConfigureAwait(false);
        }

        internal async Task<CollectionResponseResource<KeyValueResource>> ListFoldersAsync(Action<GetFolderListRequest> cfg = null)
        {
            // An empty key makes the request target the root of api/v1/kv; with recursive set, the
            // listing covers the whole space rather than one folder.
            var uri = this.CreateUri(new Uri("api/v1/kv", UriKind.Relative), string.Empty);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            var jToken = await this.GetAsync<GetFolderListRequest>(uri, cfg).ConfigureAwait(false);

            return jToken?.ToObject<CollectionResponseResource<KeyValueResource>>();
        }

        /// <summary>
        /// Request type for the folder listings. The constructor sets returnFolder and recursive on
        /// every instance, and TenantId adds a tenant id when the caller's cfg calls it.
        /// </summary>
        public class GetFolderListRequest : Request
        {
            public GetFolderListRequest()
            {
                this.Parameters.Add("returnFolder", true);
                this.Parameters.Add("recursive", true);
            }

            public void TenantId(string tenantId)
            {
                this.Parameters.Add("tenantId", tenantId);
            }
        }

        public async Task<PathTree> GetMyPathAsync()
        {
            return (await ListMyFoldersAsync()).Convert();
        }

        public async Task<bool> DeleteMyPathAsync(string folder, Action<DeleteFolderRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/my", UriKind.Relative), folder);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            return await this.DeleteAsync<DeleteFolderRequest>(uri, cfg).ConfigureAwait(false);
        }

        internal async Task<CollectionResponseResource<KeyValueResource>> ListMyFoldersAsync()
        {
            var uri = this.CreateUri(new Uri("api/v1/my", UriKind.Relative), string.Empty);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            // cfg is null here and GetMyPathAsync takes none, so callers cannot add a tenant id or
            // any other parameter to this listing.
            var jToken = await this.GetAsync<GetFolderListRequest>(uri, null).ConfigureAwait(false);

            return jToken?.ToObject<CollectionResponseResource<KeyValueResource>>();
        }

        public async Task<PathTree> GetGlobalPathAsync()
        {
            return (await ListGlobalFoldersAsync()).Convert();
        }

        public async Task<bool> DeleteGlobalPathAsync(string folder, Action<DeleteFolderRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global", UriKind.Relative), folder);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            return await this.DeleteAsync<DeleteFolderRequest>(uri, cfg).ConfigureAwait(false);
        }

        internal async Task<CollectionResponseResource<KeyValueResource>> ListGlobalFoldersAsync()
        {
            // Same root listing as ListMyFoldersAsync but under api/v1/global; again no cfg is
            // passed, so the request keeps only the constructor's parameters.
            var uri = this.CreateUri(new Uri("api/v1/global", UriKind.Relative), string.Empty);

            uri = ServiceOperations.RemoveTrailingWhack(uri);

            var jToken = await this.GetAsync<GetFolderListRequest>(uri, null).ConfigureAwait(false);

            return jToken?.ToObject<CollectionResponseResource<KeyValueResource>>();
        }

        /// <summary>
        /// Request type used by all three delete methods. deleteFolder is set on every instance,
        /// and TenantId adds a tenant id when the caller's cfg calls it.
        /// </summary>
        public class DeleteFolderRequest : Request
        {
            public DeleteFolderRequest()
            {
                this.Parameters.Add("deleteFolder", true);
            }

            public void TenantId(string tenantId)
            {
                this.Parameters.Add("tenantId", tenantId);
            }
        }
    }
}
