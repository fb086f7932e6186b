/*
 * Wraps one access level and combines two levels by taking the higher or lower numeric value, so
 * write outranks read and read outranks deny.
 */
namespace PelsaVik.KvStorage.Contracts.Resources
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class KeyPolicy
    {
        /// <summary>
        /// Written as the lowercase EnumMember value, such as "read".
        /// </summary>
        [JsonProperty("privilege")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AclPrivilege Privilege { get; set; }

        /// <summary>
        /// Both arguments are required; the result is a new instance and the inputs are left
        /// unchanged.
        /// </summary>
        public static KeyPolicy MostPrivilege(KeyPolicy a, KeyPolicy b)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            if (b == null) throw new ArgumentNullException(nameof(b));
            return new KeyPolicy { Privilege = MostPrivilege(a.Privilege, b.Privilege) };
        }

        /// <summary>
        /// Example: Read (1) and Write (2) give Write; Deny (0) with any level gives that other
        /// level.
        /// </summary>
        public static AclPrivilege MostPrivilege(AclPrivilege a, AclPrivilege b)
        {
            return (AclPrivilege) Math.Max((int) a, (int) b);
        }

        public static KeyPolicy LeastPrivilege(KeyPolicy a, KeyPolicy b)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            if (b == null) throw new ArgumentNullException(nameof(b));
            return new KeyPolicy { Privilege = LeastPrivilege(a.Privilege, b.Privilege) };
        }

        /// <summary>
        /// Example: Read and Write give Read; Deny with any level gives Deny.
        /// </summary>
        public static AclPrivilege LeastPrivilege(AclPrivilege a, AclPrivilege b)
        {
            return (AclPrivilege) Math.Min((int) a, (int) b);
        }
    }
}
