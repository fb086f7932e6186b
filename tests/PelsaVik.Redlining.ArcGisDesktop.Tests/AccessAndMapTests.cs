using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Akavache.Sqlite3;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;
using PelsaVik.Redlining.ArcGisDesktop.ViewModels;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Access.SDK.Authentication;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Redlining.ArcGisDesktop.Tests
{
    [Collection(StubServerCollection.Name)]
    public class AccessAndMapTests
    {
        private readonly StubServer _stub;

        public AccessAndMapTests(StubServer stub)
        {
            _stub = stub;
        }

        [Fact]
        public async Task Users_and_api_keys_are_fetched_once_and_then_read_from_the_cache()
        {
            var addIn = await AddIn.SignedIn(_stub);
            var config = new Config { BaseUrl = _stub.BaseUrl + "/access/" };
            var client = new AccessServicesClient(null, config);
            client.UseJWT(addIn.User.GetToken("Access").AccessToken);
            var cache = new SQLitePersistentBlobCache(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));

            var user = await new AccessService(client, cache).UserOrApiKeyAsync("auth0|user1");
            var apiKey = await new AccessService(client, cache).UserOrApiKeyAsync("service-client@clients");

            Assert.Equal(("auth0|user1", "ada@acme.example"), (user.Id, user.Username));
            Assert.Equal(("service-client@clients", "Service client", "pelsavik"), (apiKey.Id, apiKey.Username, apiKey.TenantId));
            Assert.Equal(new[] { "Admin" }, apiKey.Roles);
            // A client without a token would be refused: both come from the cache.
            var cached = new AccessService(new AccessServicesClient(null, config), cache);
            Assert.Equal("ada@acme.example", (await cached.UserOrApiKeyAsync("auth0|user1")).Username);
            Assert.Equal("Service client", (await cached.UserOrApiKeyAsync("service-client@clients")).Username);
        }

        [Fact]
        public void Navigation_finds_the_redlines_features_by_its_where_clause_and_unions_their_extents()
        {
            // ZoomToAsync and PanToAsync pump WinForms messages (not here) around this step.
            var service = new Uri(_stub.BaseUrl + "/arcgis/rest/services/Redlines/FeatureServer");
            var redlineId = Guid.NewGuid();
            var esriId = redlineId.ToString("B").ToUpperInvariant();
            var document = (IMxDocument)new ApplicationClass().Document;
            var map = document.ActiveView.FocusMap;
            IEnvelope Box(double xMin, double yMin, double xMax, double yMax) => new EnvelopeClass { XMin = xMin, YMin = yMin, XMax = xMax, YMax = yMax };
            var points = new MemoryFeatureClass(service.ToString(), "RedlineId");
            points.AddFeature(Box(0, 0, 10, 10), esriId);
            points.AddFeature(Box(100, 100, 110, 110), Guid.NewGuid().ToString("B").ToUpperInvariant());
            var lines = new MemoryFeatureClass(service.ToString(), "RedlineId");
            lines.AddFeature(Box(20, 5, 30, 20), esriId);
            var elsewhere = new MemoryFeatureClass(_stub.BaseUrl + "/arcgis/rest/services/Other/FeatureServer", "RedlineId");
            elsewhere.AddFeature(Box(500, 500, 510, 510), esriId);
            foreach (var featureClass in new[] { points, lines, elsewhere, new MemoryFeatureClass(service.ToString(), "Name") })
            {
                map.AddLayer(new FeatureLayerClass(featureClass));
            }

            var extent = (IEnvelope)typeof(AssignmentNavigator).GetMethod("GetRedlineEnvelope", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { map, service, redlineId });

            Assert.Equal((0d, 0d, 30d, 20d), (extent.XMin, extent.YMin, extent.XMax, extent.YMax));
        }
    }
}
