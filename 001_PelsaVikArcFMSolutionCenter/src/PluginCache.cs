/*
 * Stores and reads plugin data as serialized objects in an Akavache blob cache supplied by the
 * caller, keyed by string.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;

namespace PelsaVik.ArcFMSolutionCenter
{
    public class PluginCache : IPluginCache
    {
        private readonly IBlobCache _blobCache;

        public PluginCache(IBlobCache blobCache)
        {
            _blobCache = blobCache;
        }

        public async Task Insert<T>(string key, T latestVersions)
        {
            await _blobCache.InsertObject(key, latestVersions);
        }

        public async Task<T> Get<T>(string key)
        {
            // A missing key yields default(T), null for reference types, and GetOrCreateObject
            // also stores that value under the key.
            return await _blobCache.GetOrCreateObject(key, () => default(T));
        }
    }
}
