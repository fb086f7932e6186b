/*
 * Makes a Config whose BaseUrl is the service's URL as a string, setting nothing else.
 */
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    public static class ServiceResourceExtensions
    {
        public static Config CreateDefaultConfig(this ServiceResource service)
        {
            return new Config { BaseUrl = service.Url.ToString() };
        }
    }
}
