using System;
using System.Linq;

namespace PelsaVik.Redlining.ArcGisDesktop.Extensions
{
    internal static class UriExtensions
    {
        /// <summary>
        /// The service's name with its folder, e.g. "Folder/Redlines" for
        /// https://host/arcgis/rest/services/Folder/Redlines/FeatureServer.
        /// </summary>
        public static string GetArcGisServiceName(this Uri serviceUri)
        {
            var segments = serviceUri.AbsolutePath.Trim('/').Split('/');
            var start = Array.FindIndex(segments, s => s.Equals("services", StringComparison.OrdinalIgnoreCase)) + 1;
            return string.Join("/", segments.Skip(start).Take(segments.Length - start - 1));
        }

        /// <summary>
        /// The server's catalog the service is listed in, e.g. https://host/arcgis/rest/services.
        /// </summary>
        public static Uri GetArcGisServerCatalogUri(this Uri serviceUri)
        {
            var path = serviceUri.AbsolutePath;
            var index = path.IndexOf("/services", StringComparison.OrdinalIgnoreCase);
            return new Uri(serviceUri, path.Substring(0, index + "/services".Length));
        }
    }
}
