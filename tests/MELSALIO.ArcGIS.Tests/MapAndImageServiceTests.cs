/*
 * Tests the ArcGisClient map-service and image-service calls against the Network map service and
 * the Imagery image service on the StubServer. Map-service tests build a new signed-in client each
 * through MapClient, while the image-service tests use a client with no credentials. The tests
 * cover service metadata, paged and filtered queries, an export bounding box written the same in
 * any culture, and raster upload, add, update and delete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using PelsaVik.Tests;
using Xunit;

namespace MELSALIO.ArcGIS.Tests
{
    public class MapAndImageServiceTests : StubServerTests
    {
        public MapAndImageServiceTests(StubServer stub) : base(stub)
        {
        }

        // The map service is secured: each client signs in with the portal user of the seed.
        private ArcGisClient MapClient() => new ArcGisClient().UsePortalCredentials(new NetworkCredential("gisadmin", "GisPassw0rd!"));

        private Uri MapService => Stub.Url("arcgis/rest/services/Network/MapServer");

        private Uri ImageService => Stub.Url("arcgis/rest/services/Imagery/ImageServer");

        [Fact]
        public async Task Map_service_information_and_layers_are_read()
        {
            var arcgis = MapClient();

            var info = await arcgis.MapService.GetServiceInfoAsync(MapService);
            var layer = await arcgis.MapService.GetLayerAsync(MapService, 0);

            Assert.Equal("Network", info.MapName);
            Assert.Equal("Poles", Assert.Single(info.Layers).Name);
            Assert.Equal(GeometryType.Point, layer.GeometryType);
            Assert.Equal(FieldType.Float64, layer.Fields.Single(f => f.Name == "Height").Type);
        }

        [Fact]
        public async Task Query_pages_through_a_layer_with_chosen_fields_and_without_geometry()
        {
            var arcgis = MapClient();

            // Offset 2 and count 2 over all rows give the third and fourth poles, P-003 and P-004,
            // with only PoleId and no geometry; ExceededTransferLimit is true because more rows
            // follow the page.
            var page = await arcgis.MapService.QueryLayerAsync(MapService, 0, req =>
            {
                req.Where("1=1");
                req.OutFields("PoleId");
                req.ReturnGeometry(false);
                req.ResultOffset(2);
                req.ResultRecordCount(2);
            });
            // The where clause and the object ids are combined: of ids 3, 4 and 5 only 3 and 5 are
            // Wood in the seed, and geometry comes back by default.
            var wood = await arcgis.MapService.QueryLayerAsync(MapService, 0, req => { req.Where("Material='Wood'"); req.ObjectIds(3, 4, 5); });

            Assert.Equal(new object[] { "P-003", "P-004" }, page.Features.Select(f => f.Attributes["PoleId"]));
            Assert.Equal(new[] { "PoleId" }, page.Features[0].Attributes.Keys);
            Assert.Null(page.Features[0].Geometry);
            Assert.True(page.ExceededTransferLimit);
            Assert.Equal(new object[] { 3L, 5L }, wood.Features.Select(f => f.Attributes["OBJECTID"]));
            Assert.NotNull(wood.Features[0].Geometry);
            Assert.False(wood.ExceededTransferLimit);
        }

        [Fact]
        public async Task Export_sends_its_bounding_box_whatever_the_culture()
        {
            // RecordingHandler captures the requests the client sends, so the test can read the
            // query string of the last one.
            var recorder = new RecordingHandler();
            var arcgis = new ArcGisClient(new HttpClient(recorder)).UsePortalCredentials(new NetworkCredential("gisadmin", "GisPassw0rd!"));
            var culture = CultureInfo.CurrentCulture;
            // The de-DE culture writes 0.5 as "0,5", so any number formatted with the current
            // culture would break the expected bbox; the finally block restores the culture even
            // when an assertion fails.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var image = await arcgis.MapService.ExportAsImageAsync(MapService, req => req.BoundingBox(0.5, 0.5, 4000.5, 2000.5));

                // The query is unescaped first because the commas in the bbox may be
                // percent-encoded.
                Assert.Contains("bbox=0.5,0.5,4000.5,2000.5", Uri.UnescapeDataString(recorder.Requests.Last().RequestUri.Query));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task Rasters_are_added_from_an_uploaded_item_and_from_a_service_url()
        {
            var arcgis = new ArcGisClient();
            // A unique temp name keeps parallel or repeated runs from clashing; the four bytes are
            // only there as file content to upload.
            var file = Path.Combine(Path.GetTempPath(), $"tile-{Guid.NewGuid():N}.tif");
            await File.WriteAllBytesAsync(file, new byte[] { 73, 73, 42, 0 });
            var uploaded = await arcgis.ImageService.UploadFileAsync(ImageService, req => { req.File(file); req.Description("Orthophoto tile"); });
            File.Delete(file);

            // Rasters are added two ways, from the uploaded item id as a raster dataset and from a
            // service URL as an image service, and each is expected to get its own raster id.
            var fromItem = await arcgis.ImageService.AddRastersAsync(ImageService, req => { req.ItemIds(uploaded.Item.ItemId); req.RasterType(RasterType.RasterDataset); });
            var fromService = await arcgis.ImageService.AddRastersAsync(ImageService, req => { req.ServiceUrl(MapService); req.RasterType(RasterType.ArcGisImageService); });

            Assert.True(uploaded.Success);
            // The uploaded item is expected to keep the temp file's name and the description sent
            // with it.
            Assert.Equal((Path.GetFileName(file), "Orthophoto tile"), (uploaded.Item.ItemName, uploaded.Item.Description));
            Assert.True(Assert.Single(fromItem.AddResults).Success);
            Assert.True(Assert.Single(fromService.AddResults).Success);
            Assert.NotEqual(fromItem.AddResults[0].RasterId, fromService.AddResults[0].RasterId);
        }

        [Fact]
        public async Task A_raster_is_updated_then_deleted_once()
        {
            var arcgis = new ArcGisClient();
            // The test adds its own raster first, so it updates and deletes an id no other test
            // uses.
            var rasterId = (await arcgis.ImageService.AddRastersAsync(ImageService, req => { req.ServiceUrl(MapService); req.RasterType(RasterType.ArcGisImageService); })).AddResults[0].RasterId;

            var updated = await arcgis.ImageService.UpdateRasterAsync(ImageService, req =>
            {
                req.RasterId(rasterId);
                req.ServiceUrl(ImageService);
                req.Attributes(new Dictionary<string, object> { ["Name"] = "Tile 7" });
            });
            // The same id is deleted twice: the first delete succeeds, and the second reports
            // error code 1019 in its result rather than throwing.
            var deleted = await arcgis.ImageService.DeleteRastersAsync(ImageService, req => req.RasterIds(rasterId.ToString()));
            var deletedAgain = await arcgis.ImageService.DeleteRastersAsync(ImageService, req => req.RasterIds(rasterId.ToString()));

            Assert.True(Assert.Single(updated.UpdateResults).Success);
            Assert.True(Assert.Single(deleted.DeleteResults).Success);
            Assert.Equal(1019, Assert.Single(deletedAgain.DeleteResults).Error.Code);
        }
    }
}
