/*
 * Keeps a process-wide cache of roles fetched from the Access service of the fixed "pelsavik"
 * tenant, and answers scope queries from that cache with no HTTP call. The constructor starts a
 * background loop and blocks until the loop's first pass ends. A failed first pass rethrows from
 * the constructor, while later failures are swallowed and retried after Delay. Each pass calls
 * UpdateRoles, which writes and prunes cache entries in place. GetScopesAsync merges each matching
 * role's tenant-specific or wildcard scopes with those of the "_Everyone" role.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Common.Security
{
    public class CacheAsideRoleMapper : IRoleMapper
    {
        /// <summary>
        /// Static, so every instance shares one cache and each instance's loop writes into it. Keys
        /// ignore case, so "admin" and "Admin" are one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, RoleResource> Roles =
                new ConcurrentDictionary<string, RoleResource>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Signalled once, at the end of the first pass whether it succeeded or failed. The
        /// constructor waits on it.
        /// </summary>
        private readonly ManualResetEvent _firstRunCompleted = new ManualResetEvent(false);
        private readonly HttpClient _client;

        /// <summary>
        /// Set only when the first pass fails, and before the event is signalled, so the
        /// constructor sees it after waking.
        /// </summary>
        private volatile bool _firstRunFaulted;
        /// <summary>
        /// Pause after every pass, including the first. Cancelling the token during this pause
        /// throws OperationCanceledException and ends the loop.
        /// </summary>
        public TimeSpan Delay { get; set; } = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Number of fetch tries in the first pass. With zero or less, the first pass loads nothing
        /// but still counts as completed.
        /// </summary>
        public int StartUpAttempts { get; set; } = 6;

        public CacheAsideRoleMapper(IAuthenticator authenticator, ITenantInfoProvider tenantInfoProvider, HttpClient client = null, CancellationToken? token = null)
        {
            if (authenticator == null)
            {
                throw new ArgumentNullException(nameof(authenticator));
            }

            if (tenantInfoProvider == null)
            {
                throw new ArgumentNullException(nameof(tenantInfoProvider));
            }
            _client = client ?? new HttpClient();
            // Without a token the loop uses CancellationToken.None and runs for the life of the
            // process.
            var runner = Task.Run(() => CacheAsideScopes(token ?? CancellationToken.None, authenticator, tenantInfoProvider));
            // Blocks the calling thread until the first pass has finished, successfully or not.
            _firstRunCompleted.WaitOne();
            if (_firstRunFaulted)
            {
                // The task has faulted, so GetResult rethrows its original exception here rather
                // than an AggregateException.
                runner.GetAwaiter().GetResult();
            }
        }

        private async Task CacheAsideScopes(CancellationToken token, IAuthenticator authenticator, ITenantInfoProvider tenantInfo)
        {
            bool runOnce = false;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // The lookup runs inside the try, so its failure reaches the finally that
                    // ends the constructor's wait, and a later one does not end the refresh loop.
                    var pelsaVikTenant = tenantInfo.GetTenantInfo("pelsavik");

                    // The match is exact and case-sensitive. No match throws from First and is
                    // handled like any other pass failure.
                    var accessService = pelsaVikTenant.Services.First(s => s.Name == "Access");
                    if (accessService == null)
                    {
                        throw new Exception("Access is missing from Service Discovery");
                    }
                    if (!runOnce)
                    {
                        // After failed attempt i the loop waits i*i seconds. With 6 attempts the
                        // waits are 0, 1, 4, 9 and 16 seconds, and the sixth failure is rethrown.
                        for (var i = 0; i < StartUpAttempts; i++) // try to get the roles

                        {
                            try
                            {
                                await UpdateRoles(token, authenticator, accessService);
                                break;
                            }
                            catch (Exception)
                            {
                                if (i >= StartUpAttempts - 1)
                                {
                                    throw;
                                }
                                await Task.Delay(TimeSpan.FromSeconds(i*i), token);
                            }
                        }
                    }
                    else
                    {
                        // Later passes try once. A failure is swallowed below, and the cache keeps
                        // its old contents until the next pass.
                        await UpdateRoles(token, authenticator, accessService);
                    }
                    
                }
                catch (Exception)
                {
                    // Only a first-pass failure escapes. It marks the fault and ends the loop, so
                    // no refresh follows.
                    if (!runOnce)
                    {
                        _firstRunFaulted = true;
                        throw;
                    }
                }
                finally
                {
                    // Runs on success or failure of the first pass, so a throwing first pass still
                    // releases the constructor.
                    if (!runOnce)
                    {
                        _firstRunCompleted.Set();
                        runOnce = true;
                    }
                }

                await Task.Delay(Delay, token);
            }
        }

        private async Task UpdateRoles(CancellationToken token, IAuthenticator authenticator, ServiceResource accessService)
        {
            var message = new HttpRequestMessage(HttpMethod.Get, new Uri(accessService.Url, "api/v1/roles"))
            {
                Headers =
                {
                    Authorization =
                            AuthenticationHeaderValue.Parse(await authenticator.AuthenticateAsync())
                }
            };
            var result = await _client.SendAsync(message, token);
            // A non-success status throws here, before the cache is touched.
            result.EnsureSuccessStatusCode();

            var roles = JsonConvert.DeserializeObject<CollectionResponseResource<RoleResource>>(
                                   await result.Content.ReadAsStringAsync());
            // Entries are written first and names missing from the response are removed
            // afterwards, so readers never see an emptied cache mid-refresh.
            foreach (var r in roles.Values)
            {
                Roles[r.Name] = r;
            }

            foreach (var r in Roles.Where(p => roles.Values.All(r => r.Name != p.Key)))
            {
                Roles.TryRemove(r.Key, out _);
            }
        }

        public Task<ScopeResource> GetScopesAsync(ClaimsPrincipal user,
                                                  ITenantInfo tenantInfo,
                                                  AuthenticationHeaderValue authorizationHeader)
        {
            // Selects cached roles whose names match the user's role names, ignoring case. Names
            // missing from the cache contribute nothing.
            var usersRoleNames = user.Claims.GetRoleNames();
            var usersRoles = Roles.Where(r => usersRoleNames.Contains(r.Key, StringComparer.OrdinalIgnoreCase));
            var result = new ScopeResource();
            var scopes = new List<string>();
            foreach (var role in usersRoles)
            {
                // A tenant-specific entry wins over the "*" wildcard. For ScopeMap {"t1": ["a"],
                // "*": ["b"]}: tenant t1 gets ["a"], or ["a","b"] if t1 is listed in
                // ScopeMapInheritance, and any other tenant gets ["b"].
                if (role.Value.ScopeMap.TryGetValue(tenantInfo.TenantId, out var theseScopes))
                {
                    scopes.AddRange(theseScopes);

                    // Most specific mapping has been applied.
                    //  Check if a generic mapping exists
                    //    inherit the _* scopes if tenant is registered to inherit.
                    if (role.Value.ScopeMapInheritance?.Contains(tenantInfo.TenantId, StringComparer.OrdinalIgnoreCase) == true &&
                        role.Value.ScopeMap.TryGetValue("*", out theseScopes))
                    {
                        scopes.AddRange(theseScopes);
                    }
                }
                else if (role.Value.ScopeMap.TryGetValue("*", out theseScopes))
                {
                    scopes.AddRange(theseScopes);
                }
            }

            // there is a special "_everyone" role that exists in the service that gets all scopes for all roles that a user gets
            // essentially, the _everyone role is the combination of all role name mapped scopes - this role is a role orphan
            // as we don't let you add scopes to _everyone and no roles (besides _everyone) can map scopes to this role.
            if (Roles.ContainsKey("_Everyone"))
            {
                // "_Everyone" applies to every user, held or not. It adds both its tenant-specific
                // and wildcard scopes, unlike the either-or rule used for other roles.
                if (Roles["_Everyone"].ScopeMap.TryGetValue(tenantInfo.TenantId, out var theseScopes))
                {
                    scopes.AddRange(theseScopes);
                }
                if (Roles["_Everyone"].ScopeMap.TryGetValue("*", out theseScopes))
                {
                    scopes.AddRange(theseScopes);
                }
            }

            // The set removes duplicates from overlapping roles, comparing scope strings ordinally
            // and case-sensitively.
            result.Scopes = new HashSet<string>(scopes);

            // Computed synchronously from the cache and wrapped in a completed task.
            return Task.FromResult(result);
        }

        /// <summary>
        /// One role as returned by the Access service. ScopeMap keys are tenant ids or "*", and
        /// tenants listed in ScopeMapInheritance also receive the "*" scopes.
        /// </summary>
        private class RoleResource : HypermediaResource
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("scopeMap")]
            public IDictionary<string, IEnumerable<string>> ScopeMap { get; set; }
            [JsonProperty("scopeMapInheritance")]
            public IEnumerable<string> ScopeMapInheritance { get; set; }
            [JsonProperty("category")]
            public string Category { get; set; }
            public override string LinkId => Name;
        }

    }
}
