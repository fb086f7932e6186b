/*
 * Relation names for LinkResource.Rel, which compares them case-sensitively.
 */
namespace PelsaVik.Services.Common
{
    public static class StandardRelations
    {
        public const string Self = "Self";
        public const string Update = "Update";
        public const string Patch = "Patch";
        public const string Delete = "Delete";
    }
}
