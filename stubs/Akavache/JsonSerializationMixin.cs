// Stand-in for Akavache's object extensions on IBlobCache (package not served): objects are
// stored as their Newtonsoft JSON text.
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            return blobCache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), absoluteExpiration);
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data)));
        }

        /// <summary>
        /// A key that is missing (or expired) is filled with the created value, which is returned.
        /// </summary>
        public static IObservable<T> GetOrCreateObject<T>(this IBlobCache blobCache, string key, Func<T> create, DateTimeOffset? absoluteExpiration = null)
        {
            return blobCache.GetOrFetchObject(key, () => Task.FromResult(create()), absoluteExpiration);
        }

        /// <summary>
        /// A key that is missing (or expired) is filled with the fetched value, which is returned;
        /// a failed fetch stores nothing and its error is passed on.
        /// </summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetch, DateTimeOffset? absoluteExpiration = null)
        {
            return GetOrFetch(blobCache, key, fetch, absoluteExpiration).ToObservable();
        }

        private static async Task<T> GetOrFetch<T>(IBlobCache blobCache, string key, Func<Task<T>> fetch, DateTimeOffset? absoluteExpiration)
        {
            try
            {
                return await blobCache.GetObject<T>(key);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
            }

            var value = await fetch().ConfigureAwait(false);
            await blobCache.InsertObject(key, value, absoluteExpiration);
            return value;
        }
    }
}
