using System;
using System.IO;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.FeatureService;
using MELSALIO.ArcGIS.Driver.ImageService;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Shared.ResourceObjects;
using Driver = MELSALIO.ArcGIS.Driver;
using ServerResourceObjects = MELSALIO.ArcGIS.Driver.ResourceObjects;


namespace MELSALIO.ArcGIS.Driver.MapService
{
	/// <summary>
	/// Provides access to ArcGIS dynamic, tiled, and vector map services'
	/// information and data.
	/// </summary>
	/// <seealso cref="MELSALIO.ArcGIS.Driver.ServiceOperations" />
	public class MapServiceOperations : ServiceOperations
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MapServiceOperations"/> class.
		/// </summary>
		/// <param name="client">The client.</param>
		public MapServiceOperations(ArcGisClient client) : base(client)
		{
		}

		/// <summary>
		/// Gets the ArcGIS MapServer folder information.
		/// </summary>
		/// <param name="msUri">The ArcGIS MapServer URI.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		public virtual async Task<MapServiceInfo> GetServiceInfoAsync(Uri msUri, Action<GetMapServiceInfoRequest> req = null)
		{
		    var jo = await GetAsync(msUri, req).ConfigureAwait(false);
		    return jo.ToObject<MapServiceInfo>();
		}

		/// <summary>
		/// Gets information about a layer/table resource in this Map Service.
		/// </summary>
		/// <param name="msUri">The MapServer uri.</param>
		/// <param name="layer">The 0-based ID of a layer in the Map Service.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		public virtual async Task<MapServiceLayer> GetLayerAsync(Uri msUri, int layer, Action<GetLayerRequest> req = null)
		{
            // The layer id is appended as a path segment.
            var uri = this.CreateUri(msUri, layer);
		    var jo = await GetAsync(uri, req).ConfigureAwait(false);
		    return jo.ToObject<MapServiceLayer>();
		}

		/// <summary>
		/// Queries a layer/table resource's features, objectIds, or statistics used by a
		/// feature server or AGS image server (use QueryLayerRequest.Footprints() for a
		/// feature server's "Footprint" Mosaic Dataset layer).
		/// </summary>
		/// <param name="msUri">The Feature/ImageServer uri.</param>
		/// <param name="layerId">The 0-based ID of a layer in the Server.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		public virtual async Task<QueryLayerResult> QueryLayerAsync(Uri msUri, int layerId, Action<QueryLayerRequest> req = null)
		{
            // The query is POSTed so long where clauses and geometries are not limited by the
            // address length.
            var uri = this.CreateUri(msUri, layerId, "query");
		    var jo = await PostAsync(uri, req).ConfigureAwait(false);
		    // The layer id is not read from the response, so it is copied in here.
		    var qlr = jo.ToObject<QueryLayerResult>();
		    qlr.LayerId = layerId;
		    return qlr;
		}

		/// <summary>
		/// Exports an image for the bounding box(extent) parameters and size width and height parameters.
		/// </summary>
		/// <param name="msUri">The ArcGIS MapServer URI.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		public virtual async Task<Stream> ExportAsImageAsync(Uri msUri, Action<ExportRequest> req = null)
		{
            var uri = this.CreateUri(msUri, "export");
		    // The image response format is applied after the caller's action, so it always wins.
		    return await GetStreamAsync(uri, req.Then(@override => @override.ResponseFormat(ResponseFormat.Image))).ConfigureAwait(false);
		}
	}
}
