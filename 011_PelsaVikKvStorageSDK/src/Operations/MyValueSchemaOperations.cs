/*
 * Reads, writes and deletes schemas under the relative path api/v1/my/_schema. Each method joins
 * that base and the key with the inherited CreateUri. It then calls the inherited GetAsync,
 * PutAsync or DeleteAsync and passes on the caller's cfg callback, so options can be set on the
 * matching My request type. JSON replies become result objects through ToObject.
 */
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.Services.Common.SDK;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyValueSchemaOperations : ServiceOperations
    {
        public MyValueSchemaOperations(KvStorageClient client) : base(client)
        {
        }

        public async Task<KeyValueSchemaResource> GetSchemaAsync(string key, Action<MyGetSchemaRequest> cfg = null)
        {
            var target = CreateUri(new Uri("api/v1/my/_schema", UriKind.Relative), key);
            // Because of the ?. operator, a null result from GetAsync gives a null schema instead
            // of an exception.
            return (await GetAsync(target, cfg).ConfigureAwait(false))?.ToObject<KeyValueSchemaResource>();
        }

        public async Task<CollectionResponseResource<string>> GetSchemaKeysAsync(Action<MyGetSchemaKeysRequest> cfg = null)
        {
            // The trailing slash and the missing key address the _schema path itself;
            // MyGetSchemaKeysRequest adds returnSchemaKeys set to true.
            var target = CreateUri(new Uri("api/v1/my/_schema/", UriKind.Relative));

            return (await GetAsync(target, cfg).ConfigureAwait(false))?.ToObject<CollectionResponseResource<string>>();
        }

        public Task<KeyValueSchemaResource> PutSchemaAsync(string key, string value,
            Action<MyPutSchemaRequest> cfg = null)
        {
            // JObject.Parse throws on invalid JSON or a non-object root, so in that case the
            // request is never sent.
            var schema = JObject.Parse(value);
            return PutSchemaAsync(key, schema, cfg);
        }

        public async Task<KeyValueSchemaResource> PutSchemaAsync(string key, JObject value,
            Action<MyPutSchemaRequest> cfg = null)
        {
            var target = CreateUri(new Uri("api/v1/my/_schema", UriKind.Relative), key);
            return (await PutAsync(target, value, cfg).ConfigureAwait(false)).ToObject<KeyValueSchemaResource>();
        }

        public async Task<bool> DeleteSchemaAsync(string key, Action<MyDeleteSchemaRequest> cfg = null)
        {
            var target = CreateUri(new Uri("api/v1/my/_schema", UriKind.Relative), key);
            return await DeleteAsync(target, cfg).ConfigureAwait(false);
        }
    }
}
