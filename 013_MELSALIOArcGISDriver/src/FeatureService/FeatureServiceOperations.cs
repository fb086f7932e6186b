using System;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver.MapService;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.FeatureService
{
    /// <summary>
    /// Provides access to ArcGIS feature services: their information, layers and edits.
    /// </summary>
    /// <seealso cref="MELSALIO.ArcGIS.Driver.ServiceOperations" />
    public class FeatureServiceOperations : ServiceOperations
    {
        public FeatureServiceOperations(ArcGisClient client) : base(client)
        {
        }

        /// <summary>
        /// Gets the feature service information (GET {fs}).
        /// </summary>
        public virtual async Task<FeatureServiceInfo> GetServiceInfoAsync(Uri fsUri, Action<GetFeatureServiceInfoRequest> req = null)
        {
            var jo = await GetAsync(fsUri, req).ConfigureAwait(false);
            return jo.ToObject<FeatureServiceInfo>();
        }

        /// <summary>
        /// Gets a layer or table of the feature service (GET {fs}/{layer}).
        /// </summary>
        public virtual async Task<FeatureServiceLayer> GetLayerAsync(Uri fsUri, int layer, Action<GetLayerRequest> req = null)
        {
            var jo = await GetAsync(CreateUri(fsUri, layer), req).ConfigureAwait(false);
            return jo.ToObject<FeatureServiceLayer>();
        }

        /// <summary>
        /// Adds features to a layer (POST {fs}/{layer}/addFeatures).
        /// </summary>
        public virtual async Task<AddFeaturesResponse> AddFeaturesAsync(Uri fsUri, int layer, Action<AddFeaturesRequest> req)
        {
            var jo = await PostAsync(CreateUri(fsUri, layer, "addFeatures"), req).ConfigureAwait(false);
            return jo.ToObject<AddFeaturesResponse>();
        }

        /// <summary>
        /// Deletes the features of a layer chosen by object ids or a where clause
        /// (POST {fs}/{layer}/deleteFeatures).
        /// </summary>
        public virtual async Task<DeleteFeaturesResponse> DeleteFeaturesAsync(Uri fsUri, int layer, Action<DeleteFeaturesRequest> req)
        {
            var jo = await PostAsync(CreateUri(fsUri, layer, "deleteFeatures"), req).ConfigureAwait(false);
            return jo.ToObject<DeleteFeaturesResponse>();
        }

        /// <summary>
        /// Applies adds, updates and deletes to several layers in one call (POST {fs}/applyEdits);
        /// one result set per layer.
        /// </summary>
        public virtual async Task<LayerEditResultSet[]> ApplyEdits(Uri fsUri, Action<ApplyEditsRequest> req)
        {
            var jo = await PostAsync(CreateUri(fsUri, "applyEdits"), req).ConfigureAwait(false);
            return jo.ToObject<LayerEditResultSet[]>();
        }
    }
}
