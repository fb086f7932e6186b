/*
 * Exercises the redlining service client against the shared stub server, creating redline types,
 * redlines, their transactions and assignments through the SDK and then reading, listing, changing
 * or deleting them. Each test builds its own client through Client(), which authenticates as the
 * service client, so the stamps the service writes (CreatedBy, AssignedBy, DeclinedBy,
 * CompletedBy) are expected to equal Caller. Fresh Guids for redline and type ids keep each test's
 * records apart wherever it reads by id or filters by redline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Redlining.Tests
{
    public class RedliningTests : StubServerTests
    {
        /// <summary>
        /// The caller identity the stamps are compared with; it must match the identity the service
        /// client's token carries.
        /// </summary>
        private const string Caller = "service-client@clients";

        public RedliningTests(StubServer stub) : base(stub)
        {
        }

        private RedliningServiceClient Client()
        {
            // The client gets a fresh authenticator for the redlining audience on every call, so
            // no token or state is shared between tests.
            var client = new RedliningServiceClient(new Config { BaseUrl = Stub.BaseUrl + "/redlining/" });
            client.UseAuthenticator(Stub.ServiceClient("https://redlining.api.example/api/v1/"));
            return client;
        }

        /// <summary>
        /// The stub's feature service address is used both as a type's default settings and as a
        /// transaction's target, and is compared by value after each round trip.
        /// </summary>
        private Uri FeatureService => Stub.Url("arcgis/rest/services/Redlines/FeatureServer");

        [Fact]
        public async Task Redline_types_are_listed_read_created_updated_and_deleted()
        {
            var client = Client();
            // DefaultSettings are set only here, so that the update below, which leaves them out,
            // can show they survive a partial update.
            var created = await client.RedlineTypes.CreateAsync(new ModifyRedlineTypeParameters
            {
                DisplayName = "Pole", DefaultSettings = new RedlineTypeServiceSettings { RedlineServiceUri = FeatureService }
            });
            Assert.Contains((await client.RedlineTypes.GetAllAsync()).Values, t => t.Id == created.Id);

            // Only DisplayName is passed; the assertion on updated.DefaultSettings expects a field
            // left null in the parameters to be kept rather than cleared.
            var updated = await client.RedlineTypes.UpdateAsync(created, new ModifyRedlineTypeParameters { DisplayName = "Pole change" });
            Assert.Equal("Pole change", (await client.RedlineTypes.GetAsync(created.Id)).DisplayName);
            Assert.Equal(FeatureService, updated.DefaultSettings.RedlineServiceUri);

            // DeleteAsync reports success as true, and the listing that follows confirms the type
            // is gone.
            Assert.True(await client.RedlineTypes.DeleteAsync(updated));
            Assert.DoesNotContain((await client.RedlineTypes.GetAllAsync()).Values, t => t.Id == created.Id);
        }

        [Fact]
        public async Task Redlines_keep_their_custom_attributes_and_are_deleted()
        {
            var client = Client();
            var typeId = Guid.NewGuid();
            // The type id was never created as a redline type, yet the create is expected to
            // succeed.
            var created = await client.Redlines.CreateAsync(new CreateRedlineParameters
            {
                RedlineTypeId = typeId, CustomAttributes = new Dictionary<string, object> { ["workOrder"] = "WO-17", ["crew"] = 4 }
            });

            var read = await client.Redlines.GetAsync(created.Id);
            // The crew value is expected as 4L because JSON integers come back as long through
            // Newtonsoft, so an int 4 would not compare equal.
            Assert.Equal((typeId, Caller, "WO-17", 4L), (read.RedlineTypeId, read.CreatedBy, read.CustomAttributes["workOrder"], read.CustomAttributes["crew"]));

            Assert.True(await client.Redlines.DeleteAsync(read));
            // After deletion a read does not return null; it throws DetailedHttpRequestException,
            // whose StatusCode carries the 404.
            var gone = await Assert.ThrowsAsync<DetailedHttpRequestException>(() => client.Redlines.GetAsync(created.Id));
            Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
        }

        [Fact]
        public async Task Transactions_are_created_listed_and_read_with_their_edits_by_type()
        {
            var client = Client();
            var redline = await client.Redlines.CreateAsync(new CreateRedlineParameters { RedlineTypeId = Guid.NewGuid() });
            // There is one edit of each kind. The insert stores its key as NAME and the update
            // stores name, and the reads below use the opposite case, so attribute keys must match
            // without regard to case.
            var edits = new List<FeatureEditResource>
            {
                new FeatureEditResource.Insert { Id = Guid.NewGuid(), LayerId = 2, Geometry = JToken.Parse("{\"x\":1.5,\"y\":2}"), Attributes = { ["NAME"] = "new pole" } },
                new FeatureEditResource.Update { Id = Guid.NewGuid(), LayerId = 2, Attributes = { ["name"] = "moved" } },
                new FeatureEditResource.Delete { Id = Guid.NewGuid(), LayerId = 3 }
            };

            var created = await client.Redlines.CreateTransactionAsync(redline.Id, new CreateRedlineTransactionParameters { FeatureServiceUri = FeatureService, Edits = edits });
            var listed = await client.Redlines.GetTransactionsAsync(redline);
            // Assert.Single both requires exactly one transaction for the redline and returns it
            // for the id check.
            Assert.Equal(created.Id, Assert.Single(listed.Values).Id);

            var read = await client.Redlines.GetTransactionAsync(redline.Id, created.Id);
            Assert.Equal(FeatureService, read.FeatureServiceUri);
            // Runtime type, id and layer are compared in order, so the edit list must come back as
            // the same Insert, Update and Delete subclasses in the same positions.
            Assert.Equal(edits.Select(e => (e.GetType(), e.Id, e.LayerId)), read.Edits.Select(e => (e.GetType(), e.Id, e.LayerId)));
            var insert = (FeatureEditResource.Insert)read.Edits[0];
            // The geometry stays a JToken whose x is cast to double (1.5), and the attribute
            // stored as NAME is read here as name.
            Assert.Equal((1.5, "new pole"), ((double)insert.Geometry["x"], insert.Attributes["name"]));
            Assert.Equal("moved", ((FeatureEditResource.Update)read.Edits[1]).Attributes["NAME"]);
        }

        [Fact]
        public async Task Assignments_are_filtered_ordered_and_paged_with_continuation_tokens()
        {
            var client = Client();
            var redlineId = Guid.NewGuid();
            // Three FieldAssignments B, C and A and one EnterpriseAssignment D are created. The
            // filter drops D, "title desc" orders the rest as C, B, A, and a page size of 2 splits
            // them into [C, B] and then [A].
            foreach (var (title, type) in new[] { ("B", AssignmentType.FieldAssignment), ("C", AssignmentType.FieldAssignment), ("A", AssignmentType.FieldAssignment), ("D", AssignmentType.EnterpriseAssignment) })
            {
                await client.Assignments.CreateAsync(new CreateAssignmentParameters { Title = title, AssignmentType = type, AssociatedRedline = redlineId });
            }
            // The filter pins the redline id, so assignments made by other tests cannot enter
            // these pages.
            var filter = $"associatedRedline eq '{redlineId}' AND assignmentType eq 'FieldAssignment'";

            var first = await client.Assignments.GetAllAsync(filter, "title desc", 2);
            Assert.Equal(new[] { "C", "B" }, first.Values.Select(a => a.Title));
            // The service's tokens hold '+', '#' and '&', which reach it only when encoded.
            var second = await client.Assignments.GetAllAsync(filter, "title desc", 2, first.ContinuationToken);
            Assert.Equal(new[] { "A" }, second.Values.Select(a => a.Title));
            // Once the last page is reached, no continuation token is returned.
            Assert.Null(second.ContinuationToken);
        }

        [Fact]
        public async Task Assignments_move_through_their_lifecycle_links_with_stamps()
        {
            var client = Client();
            // The path traced is Available, Assigned, back to Available on decline, Assigned,
            // InProgress, Completed, Closed and Archived, with each move made through the resource
            // returned by the one before.
            var created = await client.Assignments.CreateAsync(new CreateAssignmentParameters { Title = "Survey", AssignmentType = AssignmentType.FieldAssignment, AssociatedRedline = Guid.NewGuid() });
            Assert.Equal((AssignmentStatus.Available, Caller), (created.Status, created.CreatedBy));
            // Unlike a redline type update, UpdateAsync here takes the changed resource itself
            // rather than separate parameters.
            created.Title = "Survey poles";
            Assert.Equal("Survey poles", (await client.Assignments.UpdateAsync(created)).Title);

            var assigned = await client.Assignments.AssignAsync(created, "auth0|user1");
            Assert.Equal((AssignmentStatus.Assigned, "auth0|user1", Caller), (assigned.Status, assigned.AssignedTo, assigned.AssignedBy));
            var declined = await client.Assignments.DeclineAsync(assigned);
            // Declining clears AssignedTo and returns the assignment to Available while recording
            // who declined.
            Assert.Equal((AssignmentStatus.Available, null, Caller), (declined.Status, declined.AssignedTo, declined.DeclinedBy));

            // After a decline the assignment has to be assigned again before it can be started.
            var started = await client.Assignments.StartAsync(await client.Assignments.AssignAsync(declined, "auth0|user1"));
            Assert.Equal(AssignmentStatus.InProgress, started.Status);
            var completed = await client.Assignments.CompleteAsync(started);
            Assert.Equal((AssignmentStatus.Completed, Caller), (completed.Status, completed.CompletedBy));
            // CompletedOn is expected with a zero offset, that is in UTC.
            Assert.Equal(TimeSpan.Zero, completed.CompletedOn.Value.Offset);

            var archived = await client.Assignments.ArchiveAsync(await client.Assignments.CloseAsync(completed));
            var read = await client.Assignments.GetAsync(created.Id);
            Assert.Equal((AssignmentStatus.Archived, true, true), (read.Status, read.ClosedOn.HasValue, read.ArchivedOn.HasValue));
            // Once archived, the assignment offers no further moves, so its Links list is empty.
            Assert.Empty(archived.Links);
        }

        [Fact]
        public async Task A_move_whose_link_is_absent_is_refused_before_any_call()
        {
            var client = Client();
            var created = await client.Assignments.CreateAsync(new CreateAssignmentParameters { Title = "Not yet", AssignmentType = AssignmentType.FieldAssignment });

            // A freshly created assignment has no start or complete link, so the SDK throws
            // ArgumentException itself, before any request is sent.
            await Assert.ThrowsAsync<ArgumentException>(() => client.Assignments.StartAsync(created));
            await Assert.ThrowsAsync<ArgumentException>(() => client.Assignments.CompleteAsync(created));
        }

        [Fact]
        public async Task An_unknown_id_is_a_404()
        {
            // An unknown Guid gives a DetailedHttpRequestException with 404 rather than a null
            // result.
            var missing = await Assert.ThrowsAsync<DetailedHttpRequestException>(() => Client().Assignments.GetAsync(Guid.NewGuid()));
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }
    }
}
