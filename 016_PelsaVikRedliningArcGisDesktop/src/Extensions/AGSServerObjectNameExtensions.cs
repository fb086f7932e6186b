/*
 * Builds a single ArcMap layer for an ArcGIS Server object name, choosing the layer factory from
 * the object's Type string. Only "FeatureServer" and "MapServer" are supported; any other type, or
 * a null argument, throws before a factory is created. The factory is a COM object and is released
 * in a finally block, so it is freed whether Create succeeds or throws.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GISClient;
using JetBrains.Annotations;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;

namespace PelsaVik.Redlining.ArcGisDesktop.Extensions
{
    internal static class AGSServerObjectNameExtensions
    {
        public static ILayer CreateLayer([NotNull] this IAGSServerObjectName serverObjectName)
        {
            if (serverObjectName == null)
            {
                throw new ArgumentNullException("serverObjectName");
            }

            ILayerFactory layerFactory;
            
            switch (serverObjectName.Type)
            {
                case "FeatureServer":
                    layerFactory = new FeatureServerLayerFactoryClass();
                    break;
                
                case "MapServer":
                    layerFactory = new MapServerLayerFactoryClass();
                    break;

                default:
                    throw new NotSupportedException(string.Format("Cannot create ILayer instance for type {0}", serverObjectName.Type));
            }

            try
            {
                /* Only a single result should be returned. */
                return layerFactory.Create(serverObjectName).AsEnumerable().SingleOrDefault();
            }
            finally
            {
                if (layerFactory != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(layerFactory);
                }
            }
        }
    }
}
