using System;

namespace PelsaVik.Services.Common
{
    /// <summary>
    /// Thrown when a tenant does not list a service that the caller requires.
    /// </summary>
    public class ServiceDiscoveryException : Exception
    {
        public ServiceDiscoveryException(string message) : base(message)
        {
        }
    }
}
