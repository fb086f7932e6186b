/*
 * Map helpers for ArcObjects. Layers lists every layer of a map, including those nested inside
 * group layers. AddFeatureServiceLayer takes a feature service URL, derives the server's catalog
 * URL and service name from it, and opens an ArcGIS Server connection. It then finds the matching
 * FeatureServer object, builds its layer through CreateLayer, and adds that layer to the map with
 * any group layer collapsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.GISClient;
using JetBrains.Annotations;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;

namespace PelsaVik.Redlining.ArcGisDesktop.Extensions
{
    internal static class MapExtensions
    {
        [NotNull]
        public static IEnumerable<ILayer> Layers([NotNull] this IMap map)
        {
            // A null UID asks for layers of every type, and true makes the listing recursive, so
            // layers inside group layers are included.
            return map.Layers[null, true].AsEnumerable();
        }

        public static void AddFeatureServiceLayer([NotNull] this IMap map, [NotNull] Uri featureServiceUri)
        {
            var arcGisServerConnection = OpenArcGisServerConnection(featureServiceUri);
            var serviceName = featureServiceUri.GetArcGisServiceName();
            var serverObjectName = arcGisServerConnection.ServerObjectNames
                                                          .Find(serviceName, "FeatureServer");
            if (serverObjectName == null)
            {
                // Raised when the server has no FeatureServer object of that service name; the
                // message holds both the name and the full URL.
                throw new Exception(string.Format("Server object {0} not found. ({1})", serviceName, featureServiceUri));
            }

            var layer = serverObjectName.CreateLayer();

            var groupLayer = layer as IGroupLayer;
            if (groupLayer != null)
            {
                // Only group layers have an expanded state; a single layer is added unchanged.
                groupLayer.Expanded = false; /* Collapse layer groups that are added. */
            }

            map.AddLayer(layer);
        }

        [NotNull]
        private static IAGSServerConnection OpenArcGisServerConnection([NotNull] Uri featureServerUri)
        {
            var arcGisCatalogUri = featureServerUri.GetArcGisServerCatalogUri();

            IPropertySet connectionProperties = new PropertySetClass();
            connectionProperties.SetUrl(arcGisCatalogUri);

            // Only the factory singleton is handed to the ComReleaser and released when the using
            // block ends; the returned connection is not, so it stays alive for the caller.
            using (var comReleaser = new ComReleaser())
            {
                var arcGisServerConnectionFactory =
                    ArcObjectsFactory.GetSingleton<IAGSServerConnectionFactory3>(ArcObjectsSingleton.AGSServerConnectionFactory);

                comReleaser.ManageLifetime(arcGisServerConnectionFactory);

                // The property set holds only the catalog URL, and 0 is passed as the window
                // handle argument.
                var arcGisServerConnection = arcGisServerConnectionFactory.Open(connectionProperties, 0);
                return arcGisServerConnection;
            }
        }
    }
}
