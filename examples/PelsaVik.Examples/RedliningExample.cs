/*
 * Drives the redlining service end to end. It creates a redline type and a redline, both bound to
 * the feature service found beside the redlining service's URL, and records two transactions of
 * edits on the redline. It then takes a field assignment through assign, start and complete; each
 * call returns the updated assignment, which replaces the local one so the next call starts from
 * the current state. Next it lists this redline's completed assignments with a filter string.
 * Finally it polls for an enterprise assignment for up to about ten seconds and, once one appears,
 * queries layer 0 for the features that carry the redline's id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver;
using Newtonsoft.Json.Linq;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Redlining.SDK.Authentication;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// Redlining: a redline type, a redline on the stub's feature service with two transactions of edits and a field
        /// assignment on it, which is assigned, started and completed; then the completed assignments of the redline are
        /// listed, and what the redlining service wrote for it is read back.
        /// </summary>
        private static async Task RunRedliningAsync(TenantInfoResource tenant)
        {
            var service = tenant.ServiceResource("Redlining");
            var redlining = new RedliningServiceClient(new Config { BaseUrl = service.Url.ToString() });
            redlining.UseClientCredentials("service-client", "service-secret", tenant.GetAudience("Redlining"), tenant.Auth0Domain);
            var featureService = new Uri(service.Url, "../arcgis/rest/services/Redlines/FeatureServer");

            var type = await redlining.RedlineTypes.CreateAsync(new ModifyRedlineTypeParameters
            {
                DisplayName = "Pole changes", DefaultSettings = new RedlineTypeServiceSettings { RedlineServiceUri = featureService }
            });
            var redline = await redlining.Redlines.CreateAsync(new CreateRedlineParameters { RedlineTypeId = type.Id, FeatureServiceUri = featureService });
            // These client-side ids link the second transaction's update and delete to the points
            // inserted by the first transaction.
            Guid pole = Guid.NewGuid(), dropped = Guid.NewGuid();
            // The transactions are created in this order: the first inserts two points, and the
            // second sets the first point's Status to 2 and deletes the other, so the net edit is
            // one pole with Status 2.
            foreach (var edits in new[]
            {
                new FeatureEditResource[]
                {
                    new FeatureEditResource.Insert { Id = pole, LayerId = 0, Geometry = JToken.Parse("{\"x\":1100.0,\"y\":2100.0}"), Attributes = { ["Comment"] = "New pole", ["Status"] = 1 } },
                    new FeatureEditResource.Insert { Id = dropped, LayerId = 0, Geometry = JToken.Parse("{\"x\":1150.0,\"y\":2150.0}"), Attributes = { ["Comment"] = "Dropped" } }
                },
                new FeatureEditResource[]
                {
                    new FeatureEditResource.Update { Id = pole, LayerId = 0, Attributes = { ["Status"] = 2 } },
                    new FeatureEditResource.Delete { Id = dropped, LayerId = 0 }
                }
            })
            {
                var transaction = await redlining.Redlines.CreateTransactionAsync(redline.Id, new CreateRedlineTransactionParameters { FeatureServiceUri = featureService, Edits = edits });
                Console.WriteLine($"Redline {redline.Id} ({type.DisplayName}): transaction {transaction.Id} with {transaction.Edits.Count} edits");
            }

            var assignment = await redlining.Assignments.CreateAsync(new CreateAssignmentParameters
            {
                Title = "Replace pole", AssignmentType = AssignmentType.FieldAssignment, AssociatedRedline = redline.Id, DueOn = DateTimeOffset.UtcNow.AddDays(7)
            });
            assignment = await redlining.Assignments.AssignAsync(assignment, "auth0|user1");
            assignment = await redlining.Assignments.StartAsync(assignment);
            assignment = await redlining.Assignments.CompleteAsync(assignment);
            // The O format prints CompletedOn as a round-trip ISO 8601 timestamp with its offset.
            Console.WriteLine($"Assignment {assignment.Title}: {assignment.Status} by {assignment.CompletedBy} at {assignment.CompletedOn:O}");

            // The first string filters to this redline's assignments with status Completed; the
            // second sorts them newest-created first.
            var page = await redlining.Assignments.GetAllAsync($"associatedRedline eq '{redline.Id}' AND status eq 'Completed'", "createdOn desc");
            Console.WriteLine("Completed on this redline: " + string.Join(", ", page.Values.Select(a => a.Title)));

            // The redlining service (020), where it runs, writes the redline's net edits to the feature service and opens an enterprise assignment.
            AssignmentResource enterprise = null;
            // There are at most 20 tries, each after a 500 ms wait, about 10 seconds in all as the
            // message below says; the loop stops at the first match.
            for (var attempt = 0; attempt < 20 && enterprise == null; attempt++)
            {
                await Task.Delay(500);
                enterprise = (await redlining.Assignments.GetAllAsync($"associatedRedline eq '{redline.Id}' AND assignmentType eq 'EnterpriseAssignment'")).Values.FirstOrDefault();
            }
            if (enterprise == null)
            {
                Console.WriteLine("No enterprise assignment after 10 s: is the redlining service running?");
                return;
            }
            // The B format gives the id in braces and lower case, and ToUpperInvariant then turns
            // it to upper case, unlike the lower-case form used in the ArcGIS example's where
            // clause.
            var written = await new ArcGisClient().MapService.QueryLayerAsync(featureService, 0, req => { req.Where($"RedlineId='{redline.Id.ToString("B").ToUpperInvariant()}'"); req.AllOutFields(); });
            Console.WriteLine($"Enterprise assignment {enterprise.Title}; the redline in layer 0: " +
                string.Join("; ", written.Features.Select(f => $"{f.Attributes["OBJECTID"]} {f.Attributes["GlobalID"]} {f.Attributes["Comment"]}, status {f.Attributes["Status"]}")));
        }
    }
}
