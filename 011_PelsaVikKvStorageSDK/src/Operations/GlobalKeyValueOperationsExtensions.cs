using System;
using Newtonsoft.Json.Linq;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;

namespace PelsaVik.KvStorage.SDK.Operations
{
    /// <summary>
    /// This class contains all the methods for getting and setting values on the global space.
    /// Must not be used by bundled services. Only by external clients.
    /// </summary>
    public static class GlobalKeyValueOperationsExtensions
    {
        /// <summary>
        /// Blocking form of GetKeyAsync; returns null when the service answers with no body.
        /// </summary>
        public static KeyValueResource GetKey(this GlobalValueOperations ops, string key, Action<GlobalGetKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.GetKeyAsync(key, cfg));
        }

        /// <summary>
        /// folder is sent with a trailing slash by ListKeysAsync, which marks it as a listing
        /// rather than a single key.
        /// </summary>
        public static CollectionResponseResource<KeyValueResource> ListKeys(this GlobalValueOperations ops, string folder, Action<GlobalListKeysRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.ListKeysAsync(folder, cfg));
        }

        /// <summary>
        /// value is turned into JSON with JToken.FromObject before sending, so it must be
        /// serialisable by Newtonsoft.Json.
        /// </summary>
        public static KeyValueResource PutKey(this GlobalValueOperations ops, string key, object value, Action<GlobalPutKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.PutKeyAsync(key, value, cfg));
        }

        /// <summary>
        /// Returns the flag reported by DeleteKeyAsync without further checks.
        /// </summary>
        public static bool DeleteKey(this GlobalValueOperations ops, string key, Action<GlobalDeleteKeyRequest> cfg = null)
        {
            return Synchronously.Invoke(() => ops.DeleteKeyAsync(key, cfg));
        }
    }
}
