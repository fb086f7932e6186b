/*
 * Manages the JSON schemas kept for global keys under api/v1/global/_schema: fetching one, listing
 * the keys that have one, storing and deleting. Unlike the value calls in GlobalValueOperations,
 * these URIs are sent as CreateUri builds them, without RemoveTrailingWhack. The string
 * PutSchemaAsync overload parses its text into a JObject and forwards to the JObject overload,
 * which makes the call.
 */
using Newtonsoft.Json.Linq;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using System;
using System.Buffers;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace PelsaVik.KvStorage.SDK.Operations
{
    public class GlobalValueSchemaOperations : ServiceOperations
    {

        public GlobalValueSchemaOperations(KvStorageClient client) : base(client)
        {
        }

        public async Task<KeyValueSchemaResource> GetSchemaAsync(string key, Action<GlobalGetSchemaRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global/_schema", UriKind.Relative), key);

            var jToken = await this.GetAsync<GlobalGetSchemaRequest>(uri, cfg).ConfigureAwait(false);

            return jToken?.ToObject<KeyValueSchemaResource>();
        }

        public async Task<CollectionResponseResource<string>> GetSchemaKeysAsync(Action<GlobalGetSchemaKeysRequest> cfg = null)
        {
            // The trailing slash and absent key target the schema collection itself, whose body
            // maps to a collection of key-name strings.
            var uri = this.CreateUri(new Uri("api/v1/global/_schema/", UriKind.Relative));

            var jToken = await this.GetAsync<GlobalGetSchemaKeysRequest>(uri, cfg).ConfigureAwait(false);

            return jToken?.ToObject<CollectionResponseResource<string>>();
        }

        public Task<KeyValueSchemaResource> PutSchemaAsync(string key, string value, Action<GlobalPutSchemaRequest> cfg = null)
        {
            // JObject.Parse throws before any request if value is not valid JSON or is not a JSON
            // object; an array such as [1] fails too. This method is not async, so the exception
            // reaches the caller directly.
            var jToken = JObject.Parse(value);

            return this.PutSchemaAsync(key, jToken, cfg);
        }

        public async Task<KeyValueSchemaResource> PutSchemaAsync(string key, JObject value, Action<GlobalPutSchemaRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global/_schema", UriKind.Relative), key);

            var jToken = await this.PutAsync<GlobalPutSchemaRequest>(uri, value, cfg).ConfigureAwait(false);

            return jToken.ToObject<KeyValueSchemaResource>();
        }

        public async Task<bool> DeleteSchemaAsync(string key, Action<GlobalDeleteSchemaRequest> cfg = null)
        {
            var uri = this.CreateUri(new Uri("api/v1/global/_schema", UriKind.Relative), key);

            return await this.DeleteAsync<GlobalDeleteSchemaRequest>(uri, cfg).ConfigureAwait(false);
        }
    }
}
