using System;
using System.Linq;
using System.Threading.Tasks;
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
        /// Redlining: a redline type, a redline with a transaction of edits and a field assignment on it,
        /// which is assigned, started and completed; then the completed assignments of the redline are listed.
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
            var redline = await redlining.Redlines.CreateAsync(new CreateRedlineParameters { RedlineTypeId = type.Id });
            var transaction = await redlining.Redlines.CreateTransactionAsync(redline.Id, new CreateRedlineTransactionParameters
            {
                FeatureServiceUri = featureService,
                Edits = new FeatureEditResource[]
                {
                    new FeatureEditResource.Insert { Id = Guid.NewGuid(), LayerId = 0, Geometry = JToken.Parse("{\"x\":10.75,\"y\":59.91}"), Attributes = { ["NAME"] = "New pole" } },
                    new FeatureEditResource.Delete { Id = Guid.NewGuid(), LayerId = 0 }
                }
            });
            Console.WriteLine($"Redline {redline.Id} ({type.DisplayName}): transaction {transaction.Id} with {transaction.Edits.Count} edits");

            var assignment = await redlining.Assignments.CreateAsync(new CreateAssignmentParameters
            {
                Title = "Replace pole", AssignmentType = AssignmentType.FieldAssignment, AssociatedRedline = redline.Id, DueOn = DateTimeOffset.UtcNow.AddDays(7)
            });
            assignment = await redlining.Assignments.AssignAsync(assignment, "auth0|user1");
            assignment = await redlining.Assignments.StartAsync(assignment);
            assignment = await redlining.Assignments.CompleteAsync(assignment);
            Console.WriteLine($"Assignment {assignment.Title}: {assignment.Status} by {assignment.CompletedBy} at {assignment.CompletedOn:O}");

            var page = await redlining.Assignments.GetAllAsync($"associatedRedline eq '{redline.Id}' AND status eq 'Completed'", "createdOn desc");
            Console.WriteLine("Completed on this redline: " + string.Join(", ", page.Values.Select(a => a.Title)));
        }
    }
}
