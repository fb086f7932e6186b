namespace MELSALIO.ArcGIS.Driver.ImageService
{
    /// <seealso cref="MELSALIO.ArcGIS.Driver.Request" />
    public class DeleteRastersRequest : Request
    {
        /// <summary>
        /// Sets the raster ids.
        /// </summary>
        /// <param name="rasterIds">The raster ids.</param>
        public void RasterIds(params string[] rasterIds)
        {
            // Ids are sent as one comma separated value.
            Parameters.Set("rasterIds", string.Join(",", rasterIds));
        }
    }
}
