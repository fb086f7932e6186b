/*
 * Reads, writes and deletes schemas kept under the relative path api/v1/kv/_schema. Each method
 * builds its target from that base and the key with the inherited CreateUri. It then sends the
 * request through the inherited GetAsync, PutAsync or DeleteAsync and passes on the caller's cfg
 * callback, so options can be set on the matching request type. JSON replies are turned into
 * result objects with ToObject.
 */
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.Services.Common.SDK;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class KeyValueSchemaOperations : ServiceOperations
    {
        public KeyValueSchemaOperations(KvStorageClient client) : base(client)
        {
        }

        public async Task<KeyValueSchemaResource> GetSchemaAsync(string key, Action<GetSchemaRequest> cfg = null)
        {
            var target = CreateUri(new Uri("api/v1/kv/_schema", UriKind.Relative), key);
            // Because of the ?. operator, a null result from GetAsync gives a null schema instead
            // of throwing.
            return (await GetAsync(target, cfg).ConfigureAwait(false))?.ToObject<KeyValueSchemaResource>();
        }

        public async Task<CollectionResponseResource<string>> GetSchemaKeysAsync(Action<GetSchemaKeysRequest> cfg = null)
        {
            // The trailing slash and the missing key address the _schema path itself;
            // GetSchemaKeysRequest adds returnSchemaKeys set to true.
            var target = CreateUri(new Uri("api/v1/kv/_schema/", UriKind.Relative));

            return (await GetAsync(target, cfg).ConfigureAwait(false))?.ToObject<CollectionResponseResource<string>>();
        }

        public Task<KeyValueSchemaResource> PutSchemaAsync(string key, string value,
            Action<PutSchemaRequest> cfg = null)
        {
            // JObject.Parse throws if the text is not valid JSON or its root is not an object, so
            // in that case no request is sent.
            var schema = JObject.Parse(value);
            return PutSchemaAsync(key, schema, cfg);
        }

        public async Task<KeyValueSchemaResource> PutSchemaAsync(string key, JObject value,
            Action<PutSchemaRequest> cfg = null)
        {
            var target = CreateUri(new Uri("api/v1/kv/_schema", UriKind.Relative), key);
            return (await PutAsync(target, value, cfg).ConfigureAwait(false)).ToObject<KeyValueSchemaResource>();
        }

        public async Task<bool> DeleteSchemaAsync(string key, Action<DeleteSchemaRequest> cfg = null)
        {
            var target = CreateUri(new Uri("api/v1/kv/_schema", UriKind.Relative), key);
            return await DeleteAsync(target, cfg).ConfigureAwait(false);
        }
    }
}
