/*
 * Gives KeyValueOperations and MyValueOperations synchronous GetKey, ListKeys, PutKey and
 * DeleteKey calls. Each call passes its arguments unchanged to the matching async method through
 * Synchronously.Invoke and returns that result. The two classes differ only in the operations type
 * they extend, the request types their cfg delegates configure, and the value type PutKey accepts.
 */
using System;
using Newtonsoft.Json.Linq;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;

namespace PelsaVik.KvStorage.SDK.Operations
{
    /// <summary>
    /// Extends KeyValueOperations; each cfg configures GetKeyRequest, ListKeysRequest,
    /// PutKeyRequest or DeleteKeyRequest and is forwarded as given.
    /// </summary>
    public static class KeyValueOperationsExtensions
    {
        public static KeyValueResource GetKey(this KeyValueOperations ops, string key, Action<GetKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.GetKeyAsync(key, cfg));
        }

        public static CollectionResponseResource<KeyValueResource> ListKeys(this KeyValueOperations ops, string folder, Action<ListKeysRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.ListKeysAsync(folder, cfg));
        }

        public static KeyValueResource PutKey(this KeyValueOperations ops, string key, object value, Action<PutKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.PutKeyAsync(key, value, cfg));
        }

        public static bool DeleteKey(this KeyValueOperations ops, string key, Action<DeleteKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.DeleteKeyAsync(key, cfg));
        }
    }

    /// <summary>
    /// Same four blocking calls as KeyValueOperationsExtensions, for the caller's own keys.
    /// </summary>
    public static class MyValueOperationsExtensions
    {
        public static KeyValueResource GetKey(this MyValueOperations ops, string key, Action<MyGetKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.GetKeyAsync(key, cfg));
        }

        public static CollectionResponseResource<KeyValueResource> ListKeys(this MyValueOperations ops, string folder, Action<MyListKeysRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.ListKeysAsync(folder, cfg));
        }

        /// <summary>
        /// Unlike KeyValueOperationsExtensions.PutKey, this takes a JToken rather than an object,
        /// so callers serialize plain objects themselves, for example with JToken.FromObject.
        /// </summary>
        public static KeyValueResource PutKey(this MyValueOperations ops, string key, JToken value, Action<MyPutKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.PutKeyAsync(key, value, cfg));
        }

        public static bool DeleteKey(this MyValueOperations ops, string key, Action<MyDeleteKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.DeleteKeyAsync(key, cfg));
        }
    }
}
