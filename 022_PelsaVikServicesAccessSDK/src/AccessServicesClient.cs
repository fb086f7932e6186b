using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.Security;


namespace PelsaVik.Services.Access.SDK
{
    /// <summary>
    /// Entry point for the Access service; each resource area is exposed as an operations object
    /// that sends its requests through this client.
    /// </summary>
    public class AccessServicesClient : ServiceClientBase
    {
        /// <summary>
        /// Name used to find this service's resource in the tenant info, as done by the Access
        /// extension method below.
        /// </summary>
        public const string ServiceName = "Access";
        
        public ActionsOperations Actions { get; private set; }
        public ApiKeyOperations ApiKeys { get; private set; }
        public Auth0LogsOperations Auth0Logs { get; private set; }
        public ClientOperations Clients { get; private set; }
        public ClientGrantOperations ClientGrants { get; private set; }
        public ConnectionsOperations Connections { get; private set; }
        public DeviceCredentialOperations DeviceCredentials { get; private set; }
        public GroupMappingOperations GroupMapping { get; private set; }
        public InvitationOperations Invitations { get; private set; }
        public ReportingOperations Reporting { get; private set; }
        public ResourceServerOperations ResourceServers { get; private set; }
        public UserOperations Users { get; private set; }
        public RolesOperations Roles { get; private set; }
        public RulesOperations Rules { get; private set; }
        public HooksOperations Hooks { get; private set; }

        /// <summary>
        /// Create a client using the provided config object, and use a private HttpClient instance.
        /// </summary>
        /// <param name="config">Config info. Contains the tenant info provider and credentials provider</param>
        public AccessServicesClient(Config config) : this((HttpClientHandler) null, config)
        {
        }

        /// <summary>
        /// Create a client using the provided config object, and use the specified injected HttpClient instance.
        /// </summary>
        /// <param name="innerHandler">Optional. Inner message handler.</param>
        /// <param name="config">Config info. Contains the tenant info provider and credentials provider</param>
        public AccessServicesClient(HttpClientHandler innerHandler, Config config)  : this((HttpMessageHandler) innerHandler, config)
        {
        }

        /// <summary>
        /// Create a client using the provided config object, and use the specified injected HttpClient instance.
        /// </summary>
        /// <param name="handler">Optional. Inner message handler.</param>
        /// <param name="config">Config info. Contains the tenant info provider and credentials provider</param>
        public AccessServicesClient(HttpMessageHandler handler, Config config) : base(handler, config)
        {
            // Operations objects are built after the base constructor so that each one holds a
            // client whose pipeline and config are already set.
            InitializeOperations();
        }

        /// <summary>
        /// Specify the client to use for HTTP requests.
        /// </summary>
        /// <param name="client">The ArcFmServices client that contains the request pipeline and config info</param>
        /// <param name="serviceResource">The service resource object containing the Href of the service</param>
        /// <param name="tenantInfo">The tenant information of the owning tenant</param>
        public AccessServicesClient(ArcFmServices client, ServiceResource serviceResource, ITenantInfo tenantInfo) : base(client, serviceResource, tenantInfo)
        {
            // Both construction paths must run this, or every operations property stays null.
            InitializeOperations();
        }

        private void InitializeOperations()
        {
            Users = new UserOperations(this);
            DeviceCredentials = new DeviceCredentialOperations(this);
            Invitations = new InvitationOperations(this);
            Clients = new ClientOperations(this);
            ClientGrants = new ClientGrantOperations(this);
            ResourceServers = new ResourceServerOperations(this);
            ApiKeys = new ApiKeyOperations(this);
            Roles = new RolesOperations(this);
            Reporting = new ReportingOperations(this);
            Connections = new ConnectionsOperations(this);
            Rules = new RulesOperations(this);
            Hooks = new HooksOperations(this);
            Auth0Logs = new Auth0LogsOperations(this);
            Actions = new ActionsOperations(this);
            GroupMapping = new GroupMappingOperations(this);
        }

        /// <summary>
        /// This method attempts to retrieve a user by ID, as either an API key or Access user (in that order)
        /// </summary>
        /// <param name="userId">User ID to request</param>
        /// <returns>Access user or API key (the only interface properties used are consistent betwen methods)</returns>
        public async Task<UserResource> UserOrApiKeyAsync(string userId)
        {
            // A null ID is not treated as an API key and falls through to the user lookup.
            if (IsOidcApiKey(userId))
            {
                // The API key is reshaped into a user so callers get one result type whichever
                // lookup ran.
                return ApiKeyAsUser(
                    await OidcApiKeyAsync(userId)
                        .ConfigureAwait(false)
                );
            }

            // Any ID without the "@clients" suffix is looked up as a user, so a mistyped suffix
            // yields a user lookup, not a key lookup.
            return await UserAsync(userId).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks up an Access user by ID.
        /// </summary>
        /// <param name="userId">User ID.</param>
        /// <returns>User information.</returns>
        private async Task<UserResource> UserAsync(string userId)
        {
            return await Users.GetAsync(userId).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns a user ID to an API key and attempts to look it up.
        /// </summary>
        /// <param name="userId">User ID. Must end in @clients</param>
        /// <returns>API key information.</returns>
        private async Task<ApiKeyResource> OidcApiKeyAsync(string userId)
        {
            // Only a trailing "@clients" is stripped, in any letter case, so "abc@Clients" becomes
            // "abc" while an "@clients" earlier in the string is kept.
            var clientId = System.Text.RegularExpressions.Regex.Replace(
                userId,
                "@clients$",
                string.Empty,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline
            );

            return await ApiKeys.GetAsync(clientId).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same case-insensitive suffix test as the stripping regex, so every ID routed
        /// here has a suffix to remove.
        /// </summary>
        private static bool IsOidcApiKey(string userId)
        {
            return userId?.EndsWith("@clients", StringComparison.OrdinalIgnoreCase) ?? false;
        }

        private static UserResource ApiKeyAsUser(ApiKeyResource apiKey)
        {
            // Name fills both Username and Name; Roles is copied to an array, so a null Roles on
            // the key throws here.
            return new UserResource
            {
                TenantId = apiKey.TenantId,
                Id = apiKey.ClientId + "@clients",
                Alias = null,
                Username = apiKey.Name,
                Name = apiKey.Name,
                Roles = apiKey.Roles.ToArray()
            };
        }
    }

    /// <summary>
    /// Builds an Access client for a tenant from a shared ArcFmServices instance.
    /// </summary>
    public static class ServiceClientExtensions
    {
        /// <summary>
        /// Creates an Access Service client.
        /// </summary>
        /// <param name="arcFm">The Service client with the pipeline and config info</param>
        /// <param name="tenantId">The tenantId to use for finding the access service</param>
        /// <returns></returns>
        public static AccessServicesClient Access(this ArcFmServices arcFm, string tenantId)
        {
            // Tenant lookup comes first because the service address is resolved per tenant.
            var tenantInfo = arcFm.Config.TenantInfoProvider.GetTenantInfo(tenantId);
            // RequiredServiceResource is expected to fail when the tenant has no Access service,
            // rather than return an unusable client.
            var serviceResource = tenantInfo.RequiredServiceResource(AccessServicesClient.ServiceName);

            return new AccessServicesClient(arcFm, serviceResource, tenantInfo);
        }
    }
}
