/*
 * Adds a case-insensitive check for a field name to FeatureServiceLayer.
 */
using System;
using System.Linq;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace PelsaVik.Redlining.WinService.Extensions
{
    internal static class LayerExtensions
    {
        public static bool ContainsField(this FeatureServiceLayer layer, string fieldName)
        {
            bool IsEqualFieldName(Field f) => string.Equals(
                f.Name,
                fieldName,
                StringComparison.OrdinalIgnoreCase);

            // Any throws if the layer's Fields is null, rather than returning false.
            return layer.Fields.Any(f => IsEqualFieldName(f));
        }
    }
}
