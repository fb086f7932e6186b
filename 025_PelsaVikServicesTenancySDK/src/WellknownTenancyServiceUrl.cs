/*
 * Maps a deployment environment to a fixed tenancy service base URL.
 */
using System;

namespace PelsaVik.Services.Tenancy.SDK
{
    public static class WellknownTenancyServiceUrl
    {
        public const string Production = "https://directory.example";
        public const string Development = "https://directory-dev.example";

        public static string For(DeploymentEnvironment environment)
        {
            switch (environment)
            {
                case DeploymentEnvironment.Dev:
                    return Development;
                case DeploymentEnvironment.Prod:
                    return Production;
                // The aliases share values with Dev and Prod, so only values outside the enum,
                // such as (DeploymentEnvironment)5, reach this throw.
                default:
                    throw new ArgumentOutOfRangeException(nameof(environment), environment, null);
            }
        }
    }
}
