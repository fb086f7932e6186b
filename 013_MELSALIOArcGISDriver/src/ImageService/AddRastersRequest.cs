using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.ImageService
{
	/// <seealso cref="MELSALIO.ArcGIS.Driver.Request" />
	public class AddRastersRequest : Request
	{
		/// <summary>
		/// Sets the item ids.
		/// </summary>
		/// <param name="itemIds">The item ids.</param>
		public void ItemIds(params string[] itemIds)
		{
			// Ids are sent as one comma separated value.
			Parameters.Set("itemIds", string.Join(",", itemIds));
		}

		/// <summary>
		/// Sets the type of the raster.
		/// </summary>
		/// <param name="rasterType">Type of the raster.</param>
		public void RasterType(RasterType rasterType)
		{
			Parameters.Set("rasterType", rasterType);
		}

		/// <summary>
		/// Sets the service URL.
		/// </summary>
		/// <param name="serviceUrl">The service URL.</param>
		public void ServiceUrl(Uri serviceUrl)
		{
			Parameters.Set("serviceUrl", serviceUrl?.OriginalString);
		}

		/// <summary>
		/// Sets a flag indicating whether we should compute statistics.
		/// </summary>
		/// <param name="computeStatistics">The new compute statistics value.</param>
		public void ComputeStatistics(bool computeStatistics)
		{
			Parameters.Set("computeStatistics", computeStatistics);
		}

		/// <summary>
		/// Sets a flag indicating whether we should build pyramids.
		/// </summary>
		/// <param name="buildPyramids">The new build pyramids value.</param>
		public void BuildPyramids(bool buildPyramids)
		{
			Parameters.Set("buildPyramids", buildPyramids);
		}

		/// <summary>
		/// Sets a flag indicating whether we should build thumbnails.
		/// </summary>
		/// <param name="buildThumbnail">The new build thumbnail value.</param>
		public void BuildThumbnail(bool buildThumbnail)
		{
			Parameters.Set("buildThumbnail", buildThumbnail);
		}

		/// <summary>
		/// Sets the minimum cell size factor.
		/// </summary>
		/// <param name="minimumCellSizeFactor">The new minimum cell size factor value.</param>
		public void MinimumCellSizeFactor(double minimumCellSizeFactor)
		{
			Parameters.Set("minimumCellSizeFactor", minimumCellSizeFactor);
		}

		/// <summary>
		/// Sets the maximum cell size factor.
		/// </summary>
		/// <param name="maximumCellSizeFactor">The new maximum cell size factor value.</param>
		public void MaximumCellSizeFactor(double maximumCellSizeFactor)
		{
			Parameters.Set("maximumCellSizeFactor", maximumCellSizeFactor);
		}

		/// <summary>
		/// Sets the attributes.
		/// </summary>
		/// <param name="attributes">The attributes.</param>
		public void Attributes(IDictionary<string, object> attributes)
		{
			Parameters.Set("attributes", attributes);
		}

		/// <summary>
		/// Sets the geodata transforms.
		/// </summary>
		/// <param name="transforms">The transforms.</param>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
		public void GeodataTransforms(params GeodataTransform[] transforms)
		{
			// The whole array is stored under one key; its serialized form depends on the
			// parameter collection.
			Parameters.Set("geodataTransforms", transforms);
		}

		/// <summary>
		/// Sets the geodata transform apply method.
		/// </summary>
		/// <param name="transformApplyMethod">The transform apply method.</param>
		public void GeodataTransformApplyMethod(GeodataTransformApplyMethod transformApplyMethod)
		{
			Parameters.Set("geodataTransformApplyMethod", transformApplyMethod);
		}
	}
}
