/*
 * Defines the permission scope strings for the Access service and collects them into one sorted
 * list. Each scope is a compile-time constant built as ServiceName + ":" + action, so GetUser is
 * "Access:GetUser". AllScopes finds them by reflection instead of a hand-kept list, so a new
 * public const string here is picked up automatically. The constants are compile-time literals, so
 * the static initializer can read them without any ordering concern.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PelsaVik.Services.Access.Contracts.Security
{
    public static class AccessScopes
    {
        /// <summary>
        /// This prefix is part of every scope below, and AllScopes skips it by name because it is
        /// not a scope itself. Changing it renames every scope string.
        /// </summary>
        public const string ServiceName = "Access";

        /// <summary>
        /// The scopes are grouped by the resource they guard. The groups do not all carry the same
        /// operations: mappings add the tenant id operations, connections and rules have no GetAll,
        /// and logs only Get.
        /// </summary>
        public const string GetAllUsers = ServiceName + ":GetAllUsers";
        public const string GetUser = ServiceName + ":GetUser";
        public const string GetSelf = ServiceName + ":GetSelf";
        public const string CreateUser = ServiceName + ":CreateUser";
        public const string UpdateUser = ServiceName + ":UpdateUser";
        public const string DeleteUser = ServiceName + ":DeleteUser";
        public const string RequestTenantId = ServiceName + ":RequestTenantId";
        public const string InviteMSUser = ServiceName + ":InviteMSUser";

        public const string GetInvitations = ServiceName + ":GetInvitations";
        public const string DeleteInvitation = ServiceName + ":DeleteInvitation";

        public const string GetDeviceCredentials = ServiceName + ":GetDeviceCredentials";
        public const string DeleteDeviceCredential = ServiceName + ":DeleteDeviceCredential";

        public const string GetAllRoles = ServiceName + ":GetAllRoles";
        public const string GetRole = ServiceName + ":GetRole";
        public const string CreateRole = ServiceName + ":CreateRole";
        public const string UpdateRole = ServiceName + ":UpdateRole";
        public const string DeleteRole = ServiceName + ":DeleteRole";

        public const string GetAllClients = ServiceName + ":GetAllClients";
        public const string GetClient = ServiceName + ":GetClient";
        public const string UpdateClient = ServiceName + ":UpdateClient";
        public const string CreateClient = ServiceName + ":CreateClient";
        public const string DeleteClient = ServiceName + ":DeleteClient";

        public const string GetAllActions = ServiceName + ":GetAllActions";
        public const string GetAction = ServiceName + ":GetAction";
        public const string UpdateAction = ServiceName + ":UpdateAction";
        public const string CreateAction = ServiceName + ":CreateAction";
        public const string DeleteAction = ServiceName + ":DeleteAction";

        public const string GetAllMappings = ServiceName + ":GetAllMappings";
        public const string UpdateMapping = ServiceName + ":UpdateMapping";
        public const string CreateMapping = ServiceName + ":CreateMapping";
        public const string DeleteMapping = ServiceName + ":DeleteMapping";
        public const string GetMappingTenantIds = ServiceName + ":GetMappingTenantIds";
        public const string UpdateMappingTenantIds = ServiceName + ":UpdateMappingTenantIds";
        
        public const string GetAllClientGrants = ServiceName + ":GetAllClientGrants";
        public const string GetClientGrant = ServiceName + ":GetClientGrant";
        public const string UpdateClientGrant = ServiceName + ":UpdateClientGrant";
        public const string CreateClientGrant = ServiceName + ":CreateClientGrant";
        public const string DeleteClientGrant = ServiceName + ":DeleteClientGrant";

        public const string GetAllResourceServers = ServiceName + ":GetAllResourceServers";
        public const string GetResourceServer = ServiceName + ":GetResourceServer";
        public const string UpdateResourceServer = ServiceName + ":UpdateResourceServer";
        public const string CreateResourceServer = ServiceName + ":CreateResourceServer";
        public const string DeleteResourceServer = ServiceName + ":DeleteResourceServer";

        public const string GetAllApiKeys = ServiceName + ":GetAllApiKeys";
        public const string GetApiKey = ServiceName + ":GetApiKey";
        public const string UpdateApiKey = ServiceName + ":UpdateApiKey";
        public const string CreateApiKey = ServiceName + ":CreateApiKey";
        public const string DeleteApiKey = ServiceName + ":DeleteApiKey";

        public const string GetConnections = ServiceName + ":GetConnections";
        public const string UpdateConnections = ServiceName + ":UpdateConnections";
        public const string CreateConnections = ServiceName + ":CreateConnections";
        public const string DeleteConnections = ServiceName + ":DeleteConnections";

        public const string GetAuth0Logs = ServiceName + ":GetAuth0Logs";
        
        public const string GetRule = ServiceName + ":GetRule";
        public const string UpdateRule = ServiceName + ":UpdateRule";
        public const string CreateRule = ServiceName + ":CreateRule";
        public const string DeleteRule = ServiceName + ":DeleteRule";
        /// <summary>
        /// Reading a stored secret has its own scope, apart from GetApiKey and GetClient.
        /// </summary>
        public const string RetrieveApiKeyClientSecret = ServiceName + ":RetrieveApiKeyClientSecret";
        public const string RetrieveClientSecret = ServiceName + ":RetrieveClientSecret";

        public const string GetUserReports = ServiceName + ":GetUserReports";
        public const string GetUserReportDetails = ServiceName + ":GetUserReportDetails";

        /// <summary>
        /// Keeps a field only if it is literal (a const), not readonly, of type string, and not
        /// named ServiceName. It then reads each literal's value and sorts with the default string
        /// comparer. With the constants above, this yields 61 entries. A static readonly string or
        /// a non-string const would be left out. The list is built once, when the type is first
        /// used, and the same List instance is returned on every read, so anything added to it is
        /// seen by all readers.
        /// </summary>
        public static List<string> AllScopes { get; } = typeof(AccessScopes)
            .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Where(fi =>
                fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(string) && fi.Name != "ServiceName")
            .Select(x => (string)x.GetRawConstantValue())
            .OrderBy(s => s)
            .ToList();
    }
}
