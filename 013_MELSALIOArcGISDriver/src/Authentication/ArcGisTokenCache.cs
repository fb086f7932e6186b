/*
 * Keeps one token fetch task per ArcGIS site, keyed by the site URI that GetArcGisSiteUri derives,
 * so URLs under one site share an entry. GetAsync only reads the cache, while FetchAsync stores a
 * new fetch.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.Authentication
{
    internal class ArcGisTokenCache
    {
        /// <summary>
        /// Holding the task rather than the token lets callers await a fetch that is still in
        /// flight.
        /// </summary>
        private readonly ConcurrentDictionary<Uri, Task<AuthenticationToken>> _tokens = new ConcurrentDictionary<Uri, Task<AuthenticationToken>>();

        public async Task<AuthenticationToken> GetAsync(Uri uri)
        {
            var siteUri = uri.GetArcGisSiteUri();

            _tokens.TryGetValue(siteUri, out var tokenTask);

            return tokenTask == null ? null : await tokenTask.ConfigureAwait(false);
        }

        public async Task<AuthenticationToken> FetchAsync(Uri uri, Func<Uri, Task<AuthenticationToken>> fetch)
        {
            var siteUri = uri.GetArcGisSiteUri();

            // An existing entry is replaced by a fresh fetch, not reused.
            var t = _tokens.AddOrUpdate(siteUri, fetch, (u, existing) => fetch(u));
            return t == null ? null : await t.ConfigureAwait(false);
        }
    }
}
