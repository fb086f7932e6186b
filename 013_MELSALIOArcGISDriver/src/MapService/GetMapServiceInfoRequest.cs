using MELSALIO.ArcGIS.Driver.Extensions;

namespace MELSALIO.ArcGIS.Driver.MapService
{
	/// <seealso cref="MELSALIO.ArcGIS.Driver.Request" />
	public class GetMapServiceInfoRequest : Request
	{
		/// <summary>
		/// Query a feature server's "Footprint" Mosaic Dataset layer; provides the footprint geometry 
		/// and attributes for the rasters managed by the query'ed feature server’s "Footprint" Mosaic Dataset
		/// (similar to an "Index" Mosaic Dataset layer in a legacy ArcGIS Image Server site) for client examination.
		/// </summary>
		/// <param name="spatialReferenceWkid">The output spatial reference WKID.</param>
		/// <param name="returnUpdates">If set to <c>true</c> return updates.</param>
		/// <param name="option">The option.</param>
		public void Footprints(int? spatialReferenceWkid, bool? returnUpdates, string option)
		{
			// The request always sends "footprints" under options, alongside a separate option
			// value from the caller.
			Parameters.Set("options", value: "footprints");
			// Spatial reference and update flags are sent only when given.
			if (spatialReferenceWkid.HasValue) { Parameters.Set("outSR", value: spatialReferenceWkid); }
			if (returnUpdates.HasValue) { Parameters.Set("returnUpdates", value: returnUpdates); }
			Parameters.Set("option", value: option);
		}
	}
}
