/*
 * Exercises an ArcGIS REST feature service through the driver client: it reads the service's layer
 * list, then sends two edit sets to layer 0, first an add and then an update of the same feature.
 * Both edits have global ids turned on, so the update is matched to the added feature by its
 * GlobalID. A local function builds both edits and captures one GlobalID and one RedlineId, so
 * only the Comment differs between them. The RedlineId then goes into a where clause, which is
 * used to query the feature back and then to delete it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace PelsaVik.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// ArcGIS driver: reads the stub server's Redlines feature service, adds a point and updates
        /// it by GlobalID, queries it back and deletes it by a where clause.
        /// </summary>
        private static async Task RunArcGisAsync(string server)
        {
            var arcgis = new ArcGisClient();
            var featureService = new Uri(server + "/arcgis/rest/services/Redlines/FeatureServer");
            var info = await arcgis.FeatureService.GetServiceInfoAsync(featureService);
            Console.WriteLine($"{featureService}: layers {string.Join(", ", info.Layers.Select(l => $"{l.Id} {l.Name}"))}");

            // Both ids stay fixed for the whole run, so the add and the update carry the same
            // GlobalID and the same RedlineId.
            var (globalId, redlineId) = (Guid.NewGuid(), Guid.NewGuid());
            Feature Point(string comment) => new Feature
            {
                Attributes = new Dictionary<string, object> { ["GlobalID"] = globalId, ["RedlineId"] = redlineId, ["Comment"] = comment, ["Status"] = 1 },
                Geometry = Newtonsoft.Json.Linq.JToken.Parse("{\"x\":1200.0,\"y\":2200.0}")
            };
            // The two edit sets are sent one call at a time, so the add has completed before the
            // update is applied.
            foreach (var edit in new[] { new LayerEditSet { LayerId = 0, Adds = new[] { Point("New pole") } }, new LayerEditSet { LayerId = 0, Updates = new[] { Point("New pole, checked") } } })
            {
                var results = await arcgis.FeatureService.ApplyEdits(featureService, req => { req.Edits(new[] { edit }); req.UseGlobalIds(true); });
                // Each call sends one layer edit set holding one feature, so the answer should be
                // one layer result with a single add or update result; Single throws if the
                // service answers with any other count.
                var result = results.Single().AddResults.Concat(results.Single().UpdateResults).Single();
                Console.WriteLine($"  {(edit.Adds != null ? "added" : "updated")} object {result.ObjectId} {result.GlobalId:B}: {result.Success}");
            }

            // The B format writes the GUID in braces with hyphens, lower case; the same clause
            // picks the feature for both the query and the delete.
            var where = $"RedlineId='{redlineId:B}'";
            // Asks for every field so that OBJECTID and Comment can be printed below.
            var found = await arcgis.MapService.QueryLayerAsync(featureService, 0, req => { req.Where(where); req.AllOutFields(); });
            Console.WriteLine($"  {where}: {string.Join("; ", found.Features.Select(f => $"{f.Attributes["OBJECTID"]} {f.Attributes["Comment"]}"))}");
            var deleted = await arcgis.FeatureService.DeleteFeaturesAsync(featureService, 0, req => req.Where(where));
            Console.WriteLine($"  deleted {deleted.DeleteResults.Length} feature(s)");
        }
    }
}
