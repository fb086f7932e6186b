/*
 * Lowercase string codes for four application kinds, shared so every caller uses the same
 * spelling.
 */
namespace PelsaVik.Services.Access.Contracts
{
    public class ApplicationTypes
    {
        public const string SPA = "spa";
        public const string NonInteractive = "non_interactive";
        public const string RegularWeb = "regular_web";
        public const string Native = "native";
    }
}
