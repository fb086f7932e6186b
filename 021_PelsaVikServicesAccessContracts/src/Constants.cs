/*
 * Holds the default audience URL as one shared compile-time constant.
 */
namespace PelsaVik.Services.Access.Contracts
{
    public class Constants
    {
        public const string DefaultAudience = "https://platform.example/api/v1/";
    }
}
