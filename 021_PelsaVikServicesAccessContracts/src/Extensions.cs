/*
 * Turns fetched resources into update parameter objects, so callers can edit a resource they read
 * and send it back. Each method copies only the fields its parameters type carries. Collections
 * are assigned by reference, so the new parameters share list and dictionary instances with the
 * source resource.
 */
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;

namespace PelsaVik.Services.Access.Contracts
{
    public static class Extensions
    {
        /// <summary>
        /// Id, Status, timestamps, deployed version and supported triggers are not carried over.
        /// Dependencies and Secrets stay the same list objects as the action's, so changing one
        /// side's lists changes the other.
        /// </summary>
        public static UpdateActionParameters ForUpdate(this ActionResource action)
        {
            return new UpdateActionParameters()
            {
                Name = action.Name,
                Code = action.Code,
                Dependencies = action.Dependencies,
                Runtime = action.Runtime,
                Secrets = action.Secrets
            };
        }

        /// <summary>
        /// Name (the mapping's LinkId) is not copied. RoleMapping, TenantIds and Roles are the same
        /// collection instances as on the source mapping.
        /// </summary>
        public static UpdateGroupMappingParameters ForUpdate(this GroupMappingResource action)
        {
            return new UpdateGroupMappingParameters()
            {
                UseStarTenantIdMapping = action.UseStarTenantIdMapping,
                RoleMapping = action.RoleMapping,
                TenantIds = action.TenantIds,
                Roles = action.Roles,
                CustomGroupId = action.CustomGroupId,
                UseTenantIdFromMetadata = action.UseTenantIdFromMetadata
            };
        }
    }
}
