using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;
using PelsaVik.Services.Common.SDK.Exceptions;

namespace PelsaVik.Redlining.SDK.Operations
{
    /// <summary>
    /// Keeps the result of one GET per id for the life of the operations object; a resource the
    /// service does not find gives null, and a failed call is not kept, so it is tried again.
    /// </summary>
    internal class CachedLookup<T> where T : class
    {
        private readonly ConcurrentDictionary<Guid, Task<T>> _results = new ConcurrentDictionary<Guid, Task<T>>();

        public async Task<T> GetAsync(Guid id, Func<Guid, Task<T>> get)
        {
            var result = _results.GetOrAdd(id, key => GetOrNullAsync(key, get));
            try
            {
                return await result.ConfigureAwait(false);
            }
            catch
            {
                _results.TryRemove(id, out _);
                throw;
            }
        }

        private static async Task<T> GetOrNullAsync(Guid id, Func<Guid, Task<T>> get)
        {
            try
            {
                return await get(id).ConfigureAwait(false);
            }
            catch (DetailedHttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }
    }
}
