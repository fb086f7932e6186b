using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GISClient;

namespace PelsaVik.Redlining.ArcGisDesktop.Extensions
{
    internal static class ArcObjectsExtensions
    {
        /// <summary>
        /// The form ArcObjects writes GUIDs in (UID values, GUID fields): "{UPPER-CASE}".
        /// </summary>
        public static string ToEsriString(this Guid guid) => guid.ToString("B").ToUpperInvariant();

        public static string Describe(this IPoint point) => $"{point.X}, {point.Y}";

        public static string Describe(this IEnvelope envelope) => $"{envelope.XMin}, {envelope.YMin}, {envelope.XMax}, {envelope.YMax}";

        public static IEnumerable<ILayer> AsEnumerable(this IEnumLayer layers)
        {
            layers.Reset();
            for (var layer = layers.Next(); layer != null; layer = layers.Next())
            {
                yield return layer;
            }
        }

        /// <summary>
        /// The cursor's features; the cursor is released once they are read when asked to.
        /// </summary>
        public static IEnumerable<IFeature> AsEnumerable(this IFeatureCursor cursor, bool releaseCursor)
        {
            try
            {
                for (var feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
                {
                    yield return feature;
                }
            }
            finally
            {
                if (releaseCursor && Marshal.IsComObject(cursor))
                {
                    Marshal.ReleaseComObject(cursor);
                }
            }
        }

        public static bool ContainsField(this ITableFields fields, string name, StringComparison comparison)
        {
            return Enumerable.Range(0, fields.FieldCount).Any(i => string.Equals(fields.Field[i].Name, name, comparison));
        }

        /// <summary>
        /// Moves the view, keeping its scale, so the point is at its centre.
        /// </summary>
        public static void PanTo(this IActiveView view, IPoint center)
        {
            var extent = view.Extent;
            extent.CenterAt(center);
            view.Extent = extent;
            view.Refresh();
        }

        public static void ZoomTo(this IActiveView view, IEnvelope extent)
        {
            view.Extent = extent;
            view.Refresh();
        }

        /// <summary>
        /// The server object of that name (folder included, any case) and type, or null.
        /// </summary>
        public static IAGSServerObjectName Find(this IAGSEnumServerObjectName names, string name, string type)
        {
            names.Reset();
            for (var candidate = names.Next(); candidate != null; candidate = names.Next())
            {
                if (string.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase) && candidate.Type == type)
                {
                    return candidate;
                }
            }
            return null;
        }

        public static void SetUrl(this IPropertySet properties, Uri url) => properties.SetProperty("URL", url.ToString());
    }
}
