/*
 * Collects parameters for updating a raster in an image service. These name which raster or items
 * to touch and how to process them, and carry any new footprint, attributes or geodata transforms,
 * each stored in the inherited Parameters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.ImageService
{
    public class UpdateRasterRequest : Request
    {
        /// <summary>
        /// ItemIds (Service Keys) created by this service
        /// </summary>
        public void ItemIds(params string[] itemIds)
        {
            // Ids are joined into one comma-separated string: ("a", "b") becomes "a,b" and no ids
            // give an empty string.
            Parameters.Set("itemIds", string.Join(",", itemIds));
        }

        public void RasterId(int rasterId)
        {
            Parameters.Set("rasterId", rasterId);
        }

        public void RasterType(RasterType rasterType)
        {
            Parameters.Set("rasterType", rasterType);
        }

        public void ServiceUrl(Uri serviceUrl)
        {
            // A null Uri stores null; otherwise the text is kept exactly as the caller wrote it,
            // without normalization.
            Parameters.Set("serviceUrl", serviceUrl?.OriginalString);
        }

        public void ComputeStatistics(bool computeStatistics)
        {
            Parameters.Set("computeStatistics", computeStatistics);
        }

        public void BuildPyramids(bool buildPyramids)
        {
            Parameters.Set("buildPyramids", buildPyramids);
        }

        public void BuildThumbnail(bool buildThumbnail)
        {
            Parameters.Set("buildThumbnail", buildThumbnail);
        }

        /// <summary>
        /// Cell size factors are stored as given; no range is enforced here.
        /// </summary>
        public void MinimumCellSizeFactor(double minimumCellSizeFactor)
        {
            Parameters.Set("minimumCellSizeFactor", minimumCellSizeFactor);
        }

        public void MaximumCellSizeFactor(double maximumCellSizeFactor)
        {
            Parameters.Set("maximumCellSizeFactor", maximumCellSizeFactor);
        }

        public void Footprint(JObject polygon)
        {
            // The footprint JSON object is passed through unchanged.
            Parameters.Set("footprint", polygon);
        }

        public void Attributes(IDictionary<string, object> attributes)
        {
            Parameters.Set("attributes", attributes);
        }

        public void GeodataTransforms(params GeodataTransform[] transforms)
        {
            // Transforms are stored as the array itself; calling with no arguments stores an empty
            // array.
            Parameters.Set("geodataTransforms", transforms);
        }

        public void GeodataTransformApplyMethod(GeodataTransformApplyMethod transformApplyMethod)
        {
            Parameters.Set("geodataTransformApplyMethod", transformApplyMethod);
        }
    }
}
