using System;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Akavache;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK;

namespace PelsaVik.Redlining.ArcGisDesktop.ViewModels
{
	public class AccessService
	{
		private readonly AccessServicesClient _access;
        private readonly IBlobCache _cache;

        public AccessService(AccessServicesClient access, IBlobCache cache)
		{
			_access = access;
            _cache = cache;
        }

        /// <summary>
        /// Forwards the call to appropriate get/fetch methods based on whether
        /// the userId passed is an OIDC API Key or not.
        /// </summary>
        /// <param name="userId">The user id string.</param>
        /// <returns></returns>
        public async Task<UserResource> UserOrApiKeyAsync(string userId)
        {
            UserResource resourceToReturn;
            // Ids ending in "@clients" are looked up as API keys and reshaped into users; all
            // others are looked up as users.
            if (IsOidcApiKey(userId))
            {
                resourceToReturn = ApiKeyAsUser(await OidcApiKeyAsync(userId));
            }
            else
            {
                resourceToReturn = await UserAsync(userId);
            }

            return resourceToReturn;
        }

		
		public async Task<UserResource> UserAsync(string userId)
        {
            //Expire all user objects in the cache after this time.
            //After this time, we will re-fetch from the server.
            var expirationTime = DateTimeOffset.Now + TimeSpan.FromHours(1);

            // Users and API keys are cached under separate key prefixes, so the same id can hold
            // one entry of each kind.
            return await _cache.GetOrFetchObject(
                    $"User:{userId}",
                    () => _access.Users.GetAsync(userId),
                    expirationTime)
                .ToTask();
        }

        /// <summary>
        /// Gets an OIDC API from the cache.  If it doesn't exist, will fetch an API from the server.
        /// </summary>
        /// <param name="userId">The user id string.</param>
        /// <returns>An API Key</returns>
        public async Task<ApiKeyResource> OidcApiKeyAsync(string userId)
        {
            //Expire all user objects in the cache after this time.
            //After this time, we will re-fetch from the server.
            var expirationTime = DateTimeOffset.Now + TimeSpan.FromHours(1);

            // The cache key keeps the full id with its suffix, while the server lookup uses the id
            // without it.
            return await _cache.GetOrFetchObject(
                    $"ApiKey:{userId}",
                    () =>
                    {
                        //Remove and postfix of '@clients' from our username for the api fetch.  The api does a like query, so
                        //search results would include all API Keys if we passed the username as is.
                        var apiKeyName = Regex.Replace(userId, @"@clients$", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        
                        return _access.ApiKeys.GetAsync(apiKeyName);
                    },
                    expirationTime)
                .ToTask();
        }
        
        /// <summary>
        /// Determines if this specific user id string is an OIDC API Key or not.
        /// Note:  This implementation assumes that the API Key string ends with '@clients'.
        /// </summary>
        /// <param name="name">The user id string.</param>
        /// <returns>True if it is an OIDC API Key, false if not.</returns>
        public static bool IsOidcApiKey(string name)
        {
            // A null name is treated as not being an API key rather than throwing.
            return name?.EndsWith("@clients", StringComparison.OrdinalIgnoreCase) ?? false;
        }
        
        /// <summary>
        /// Translates an API Key resource to a User resource.
        /// </summary>
        /// <param name="apikey">The ApiKeyResource.</param>
        /// <returns>A UserResource</returns>
        private UserResource ApiKeyAsUser(ApiKeyResource apikey)
        {
            // The id is rebuilt from the client id plus "@clients", so it can differ from the id
            // that was requested when the client id and key name differ.
            return new UserResource
            {
                TenantId = apikey.TenantId,
                Id = $"{apikey.ClientId}@clients",
                Alias = null,
                Username = apikey.Name,
                Name = apikey.Name,
                Roles = apikey.Roles.ToArray()
            };
        }


	}
}
