/*
 * Attribute holding one version string, stored as given with no parsing or checks.
 */
using System;

namespace MELSALIO.ArcGIS.Driver
{
    public sealed class ArcGisVersionAttribute : Attribute
    {
        public ArcGisVersionAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}
