/*
 * Defines the permission scope strings for the service, each the "KvStorage:" prefix plus an
 * operation name, grouped into per-key, global, ACL and caller-own ("My") operations. AllScopes
 * gathers these constants by reflection when the class initializes, so adding another public const
 * string here puts it in that list with no further edit.
 */
namespace PelsaVik.KvStorage.Contracts.Security
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class KvStorageScopes
    {
        /// <summary>
        /// ServiceName is also a public const string, so AllScopes has to exclude it by name; it
        /// matches the prefix of each scope but is not a scope itself.
        /// </summary>
        public const string ServiceName = "KvStorage";

        public const string ReadKeyValue           = "KvStorage:ReadKeyValue";
        public const string WriteKeyValue          = "KvStorage:WriteKeyValue";
        public const string DeleteKeyValue         = "KvStorage:DeleteKeyValue";
        public const string ReadKeySchemaValue     = "KvStorage:ReadKeySchemaValue";
        public const string WriteKeySchemaValue    = "KvStorage:WriteKeySchemaValue";
        public const string DeleteKeySchemaValue   = "KvStorage:DeleteKeySchemaValue";

        public const string ReadGlobalValue        = "KvStorage:ReadGlobalValue";
        public const string WriteGlobalValue       = "KvStorage:WriteGlobalValue";
        public const string DeleteGlobalValue      = "KvStorage:DeleteGlobalValue";
        public const string ReadGlobalSchemaValue  = "KvStorage:ReadGlobalSchemaValue";
        public const string WriteGlobalSchemaValue = "KvStorage:WriteGlobalSchemaValue";
        public const string DeleteGlobalSchemaValue= "KvStorage:DeleteGlobalSchemaValue";

        public const string GetAllAcls             = "KvStorage:GetAllAcls";

        public const string GetAcl                 = "KvStorage:GetAcl";
        public const string UpdateAcl              = "KvStorage:UpdateAcl";
        public const string DeleteAcl              = "KvStorage:DeleteAcl";
        public const string GetAclDefault          = "KvStorage:GetAclDefault";
        public const string GetAclEffective        = "KvStorage:GetAclEffective";
        public const string GetAclMyEffective      = "KvStorage:GetAclMyEffective";

        public const string ReadMyValue            = "KvStorage:ReadMyValue";
        public const string WriteMyValue           = "KvStorage:WriteMyValue";
        public const string DeleteMyValue          = "KvStorage:DeleteMyValue";
        public const string ReadMySchemaValue      = "KvStorage:ReadMySchemaValue";
        public const string WriteMySchemaValue     = "KvStorage:WriteMySchemaValue";
        public const string DeleteMySchemaValue    = "KvStorage:DeleteMySchemaValue";

        public const string RequestTenantId        = "KvStorage:RequestTenantId";

        /// <summary>
        /// Keeps only compile-time string constants (IsLiteral and not IsInitOnly), so a static
        /// readonly field would be skipped. It reads their literal values and sorts them with the
        /// default string comparer, giving 26 entries from the constants declared above. The list
        /// is built once and the same instance is returned on every access.
        /// </summary>
        public static List<string> AllScopes { get; } = typeof(KvStorageScopes)
            .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(string)
                         && fi.Name != nameof(ServiceName))
            .Select(x => (string)x.GetRawConstantValue())
            .OrderBy(s => s)
            .ToList();
    }
}
