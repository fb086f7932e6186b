/*
 * Tests the redlining add-in's access-service cache, redline navigation and error display. The
 * access test fetches a user and an API key through a client holding a token, then reads both
 * again through a client without one, so they can only come from the shared SQLite blob cache. The
 * navigation test posts three point features to a feature service on the test server, adds that
 * service's feature layers to the focus map, and calls the private GetRedlineEnvelope by
 * reflection. The last test checks the status-bar text for an error with several causes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Akavache.Sqlite3;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GISClient;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;
using PelsaVik.Redlining.ArcGisDesktop.ViewModels;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Redlining.ArcGisDesktop.Tests
{
    public class AccessAndMapTests : StubServerTests
    {
        public AccessAndMapTests(StubServer stub) : base(stub)
        {
        }

        [Fact]
        public async Task Users_and_api_keys_are_fetched_once_and_then_read_from_the_cache()
        {
            var addIn = await AddIn.SignedIn(Stub);
            var config = new Config { BaseUrl = Stub.BaseUrl + "/access/" };
            var client = new AccessServicesClient(null, config);
            client.UseJWT(addIn.User.GetToken("Access").AccessToken);
            // A new cache file per run, so no entry from an earlier run answers the first lookups.
            var cache = new SQLitePersistentBlobCache(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));

            var user = await new AccessService(client, cache).UserOrApiKeyAsync("auth0|user1");
            var apiKey = await new AccessService(client, cache).UserOrApiKeyAsync("service-client@clients");

            Assert.Equal(("auth0|user1", "ada@acme.example"), (user.Id, user.Username));
            // The API key also carries a tenant and roles besides its id and name.
            Assert.Equal(("service-client@clients", "Service client", "pelsavik"), (apiKey.Id, apiKey.Username, apiKey.TenantId));
            Assert.Equal(new[] { "Admin" }, apiKey.Roles);
            // A client without a token would be refused: both come from the cache.
            var cached = new AccessService(new AccessServicesClient(null, config), cache);
            Assert.Equal("ada@acme.example", (await cached.UserOrApiKeyAsync("auth0|user1")).Username);
            Assert.Equal("Service client", (await cached.UserOrApiKeyAsync("service-client@clients")).Username);
        }

        [Fact]
        public async Task Navigation_finds_the_redlines_features_in_the_services_layers_and_unions_their_extents()
        {
            var service = Stub.Url("arcgis/rest/services/Redlines/FeatureServer");
            var redlineId = Guid.NewGuid();
            using (var http = new HttpClient())
            {
                // RedlineId is written as an upper-case braced GUID; two features share the
                // redline's id and a third, far away, belongs to another redline.
                string Point(Guid id, int x, int y) => $"{{\"attributes\":{{\"RedlineId\":\"{id.ToString("B").ToUpperInvariant()}\"}},\"geometry\":{{\"x\":{x},\"y\":{y}}}}}";
                var features = $"[{Point(redlineId, 100, 200)},{Point(redlineId, 300, 50)},{Point(Guid.NewGuid(), 5000, 5000)}]";
                (await http.PostAsync(service + "/0/addFeatures", new FormUrlEncodedContent(new Dictionary<string, string> { ["features"] = features, ["f"] = "json" }))).EnsureSuccessStatusCode();
            }
            // ArcObjectsFactory finds the connection factory by its ProgID only where COM registers it (Windows):
            // here the test adds the service's layers as MapExtensions.AddFeatureServiceLayer does, with the
            // stand-in's factory. ZoomToAsync and PanToAsync take this step inside the host's progress
            // animation, which pumps WinForms messages (not here).
            var map = ((IMxDocument)new ApplicationClass().Document).ActiveView.FocusMap;
            IPropertySet properties = new PropertySetClass();
            properties.SetProperty("URL", Stub.BaseUrl + "/arcgis/rest/services");
            var names = new AGSServerConnectionFactoryClass().Open(properties, 0).ServerObjectNames;
            // Only FeatureServer entries become layers, and the first layer from each factory
            // result is added to the map.
            for (var name = names.Next(); name != null; name = names.Next())
            {
                if (name.Type == "FeatureServer")
                {
                    map.AddLayer(new FeatureServerLayerFactoryClass().Create(name).Next());
                }
            }

            // Reflection is used because GetRedlineEnvelope is private and static; it takes the
            // map, the service address and the redline id.
            var extent = (IEnvelope)typeof(AssignmentNavigator).GetMethod("GetRedlineEnvelope", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { map, service, redlineId });

            // The union of (100,200) and (300,50) spans x 100 to 300 and y 50 to 200; the point at
            // (5000,5000) has another id and is left out.
            Assert.Equal((100d, 50d, 300d, 200d), (extent.XMin, extent.YMin, extent.XMax, extent.YMax));
        }

        [Fact]
        public void An_error_of_several_causes_shows_the_first_in_the_status_bar()
        {
            var app = new ApplicationClass();

            new AssignmentNavigator(app, null).SetErrorMessage("Zoom failed",
                new AggregateException(new InvalidOperationException("first"), new TimeoutException("second")));

            // Only the first inner exception's message is shown, joined to the text by " -- ";
            // Message[0] is the status bar's first pane.
            Assert.Equal("Zoom failed -- first", app.StatusBar.Message[0]);
        }
    }
}
