/*
 * Holds one tenant's named group and its set of privileges behind the shared ISecurityGroup
 * contract; values are set once in the constructor, as every setter is private.
 */
using System.Collections.Immutable;

using PelsaVik.Services.Common.Security;

namespace PelsaVik.Redlining.WinService.Security
{
    /// <summary>
    /// A local service security group that defines a set of privileges.
    /// </summary>
    public class SecurityGroup:
        PelsaVik.Services.Common.Security.ISecurityGroup
    {
        /// <summary>
        /// Stores each argument as given, with no null or empty checks.
        /// </summary>
        public SecurityGroup
            (
            string tenantId,
            string groupName,
            ImmutableHashSet<Privilege> privileges
            )
        {
            TenantId = tenantId;
            GroupName = groupName;
            Privileges = privileges;
        }

        public string TenantId
        {
            get;
            private set;
        }

        public string GroupName
        {
            get;
            private set;
        }

        /// <summary>
        /// Being immutable, the set cannot be changed through this property, and duplicate
        /// privileges are collapsed.
        /// </summary>
        public ImmutableHashSet<Privilege> Privileges
        {
            get;
            private set;
        }
    }    
}
