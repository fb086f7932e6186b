/*
 * Orders access levels from deny through read to write; serialized by lowercase names.
 */
namespace PelsaVik.KvStorage.Contracts
{
    using System.Runtime.Serialization;

    public enum AclPrivilege
    {
        [EnumMember(Value = "deny")]  Deny = 0,
        [EnumMember(Value = "read")]  Read = 1,
        [EnumMember(Value = "write")] Write = 2,
    }
}
