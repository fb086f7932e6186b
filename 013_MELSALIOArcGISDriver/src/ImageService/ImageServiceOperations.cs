/*
 * Sends raster add, update and delete calls and file uploads to an image service through the
 * shared client. The first three build the operation URI, post the parameters produced by the
 * caller's configure action and deserialize the reply. The upload instead builds a multipart form
 * by hand from the configured parameters and checks the reply for a service error before reading
 * it.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.ImageService
{
    public class ImageServiceOperations : ServiceOperations
    {
        public ImageServiceOperations(ArcGisClient client) : base(client)
        {
        }

        public virtual async Task<AddRastersResponse> AddRastersAsync(
            Uri imageService,
            Action<AddRastersRequest> req = null
            )
        {
            var uri = CreateUri(imageService, "add");
            var response = await PostAsync(uri, req).ConfigureAwait(false);
            return response.ToObject<AddRastersResponse>();
        }

        public virtual async Task<UpdateRasterResponse> UpdateRasterAsync(
            Uri imageService,
            Action<UpdateRasterRequest> req = null
            )
        {
            var uri = CreateUri(imageService, "update");
            var response = await PostAsync(uri, req).ConfigureAwait(false);
            return response.ToObject<UpdateRasterResponse>();
        }

        public virtual async Task<DeleteRastersResponse> DeleteRastersAsync(
            Uri imageService,
            Action<DeleteRastersRequest> req = null
            )
        {
            var uri = CreateUri(imageService, "delete");
            var response = await PostAsync(uri, req).ConfigureAwait(false);
            return response.ToObject<DeleteRastersResponse>();
        }

        public virtual async Task<UploadResponse> UploadFileAsync(
            Uri imageService,
            Action<UploadFileRequest> req = null
            )
        {
            // The upload operation sits two segments below the service, under uploads then upload.
            var uri = CreateUri(imageService, "uploads", "upload");
            var request = ConfigureRequest(req);
            var parameters = request.GetParameters();

            var multipart = new MultipartFormDataContent();

            // Adds a form part only when the named parameter was set; a missing name is skipped
            // silently.
            Action<string, Action<string, string>> action =
                (name, a) =>
                {
                    if (parameters.TryGetValue(name, out var value))
                    {
                        a(name, value);
                    }
                };

            // Only f, file and description reach the form, in that order; any other parameter set
            // on the request is not sent.
            action("f", (n, v) => multipart.Add(new StringContent(v), n));
            // The file parameter is read as a local path: the file is opened for reading and only
            // its bare name is sent, so C:\data\a.tif goes as a.tif.
            action("file", (n, v) => multipart.Add(new StreamContent(File.OpenRead(v)), n, Path.GetFileName(v)));
            action("description", (n, v) => multipart.Add(new StringContent(v), n));

            var response = await Client.Http.PostAsync(uri, multipart).ConfigureAwait(false);
            var content = await response.ReadContentAsync<JObject>().ConfigureAwait(false);
            ThrowIfAgsErrorResponse(content, uri);

            var result = content.ToObject<UploadResponse>();
            return result;
        }
    }
}
