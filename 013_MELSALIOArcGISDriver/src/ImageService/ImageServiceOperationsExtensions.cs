/*
 * Offers blocking counterparts of the image service operations, each running the matching async
 * method through Synchronously.Invoke and returning its response.
 */
using System;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Utilities;

namespace MELSALIO.ArcGIS.Driver.ImageService
{
    public static class ImageServiceOperationsExtensions
    {
        /// <summary>
        /// Arguments pass straight through, so a null configure action behaves as it does in
        /// AddRastersAsync.
        /// </summary>
        public static AddRastersResponse AddRasters(
            this ImageServiceOperations operations,
            Uri imageService,
            Action<AddRastersRequest> req = default(Action<AddRastersRequest>)
        )
        {
            return Synchronously.Invoke(() => operations.AddRastersAsync(imageService, req));
        }

        public static UpdateRasterResponse UpdateRaster(
            this ImageServiceOperations operations,
            Uri imageService,
            Action<UpdateRasterRequest> req = default(Action<UpdateRasterRequest>)
        )
        {
            return Synchronously.Invoke(() => operations.UpdateRasterAsync(imageService, req));
        }

        public static DeleteRastersResponse DeleteRasters(
            this ImageServiceOperations operations,
            Uri imageService,
            Action<DeleteRastersRequest> req = default(Action<DeleteRastersRequest>)
        )
        {
            return Synchronously.Invoke(() => operations.DeleteRastersAsync(imageService, req));
        }

        /// <summary>
        /// Unlike the other three wrappers, the configure action has no default here, so callers
        /// must pass one, even if it is null.
        /// </summary>
        public static UploadResponse UploadFile(
            this ImageServiceOperations operations,
            Uri imageService,
            Action<UploadFileRequest> req
        )
        {
            return Synchronously.Invoke(() => operations.UploadFileAsync(imageService, req));
        }
    }
}
