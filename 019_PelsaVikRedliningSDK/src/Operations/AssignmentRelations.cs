/*
 * Holds six public string constants for assignment relations, each equal to its own name, so
 * callers compare against shared values rather than literals.
 */
namespace PelsaVik.Redlining.SDK.Operations
{
    public static class AssignmentRelations
    {
        public const string Assign = "Assign";
        public const string Start = "Start";
        public const string Decline = "Decline";
        public const string Complete = "Complete";
        public const string Close = "Close";
        public const string Archive = "Archive";
    }
}
