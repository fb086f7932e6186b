/*
 * Holds one string constant, GetTransactions, equal to its own name.
 */
namespace PelsaVik.Redlining.SDK
{
    public static class RedliningRelations
    {
        public const string GetTransactions = "GetTransactions";
    }
}
