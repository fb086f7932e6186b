/*
 * Runs the redlining service end to end against the in-process stub server. Each test rewrites the
 * service's appSettings to point at the stub, starts and stops the service through its Topshelf
 * entry points, and drives it by creating redlines and completing assignments through the
 * redlining SDK. Results are read back from the stub over HTTP: the feature service's query
 * endpoint, the monitoring status list, and the bus's subscription and dead-letter lists. Reads
 * are polled with EventuallyAsync because the service reacts to published events asynchronously.
 * RunningAsync wraps a test body between a start and a stop in finally.
 */
using System;
using System.Configuration;
using System.Net;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Redlining.WinService;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.Contracts.Parameters;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Tests;
using Topshelf;
using Xunit;

namespace PelsaVik.Redlining.Service.Tests
{
    /// <summary>
    /// The service started as its host starts it, on settings pointing at the in-process stub server;
    /// completing assignments in the redlining stub publishes the events the service handles.
    /// </summary>
    public class RedliningServiceTests : StubServerTests
    {
        /// <summary>
        /// This is the bus stub's path to the service's subscription. Tests append /deadletters to
        /// it, and its part before the first slash is where a raw message gets posted.
        /// </summary>
        private const string Subscription = "pelsavik.redlining.messages.events.assignmentcompletedevent/subscriptions/redlining.winsvc";
        private static readonly HttpClient Http = new HttpClient();

        public RedliningServiceTests(StubServer stub) : base(stub)
        {
            // Joined with a dot, these two variables give the server name that the status report
            // test expects.
            Environment.SetEnvironmentVariable("COMPUTERNAME", "host");
            Environment.SetEnvironmentVariable("USERDNSDOMAIN", "pelsavik.example");
        }

        private sealed class Host : HostControl
        {
        }

        /// <summary>Writes the service's settings (as in its App.config, on the stub's port), with one changed.</summary>
        private void Configure(string key = null, string value = null)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            // Clearing first keeps settings from an earlier test or run out, so every call starts
            // from exactly this list.
            settings.Clear();
            settings.Add("OrganizationName", "pelsavik");
            settings.Add("TenancyServiceUrl", Stub.BaseUrl + "/tenancy/");
            settings.Add("Redlining.ClientId", "service-client");
            settings.Add("Redlining.ClientSecret", "service-secret");
            settings.Add("ArcGISServer.User.Username", "gisadmin");
            settings.Add("ArcGISServer.User.Password", "GisPassw0rd!");
            settings.Add("Microsoft.ServiceBus.ConnectionString", $"Endpoint={Stub.BaseUrl}/bus/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=stub-key");
            settings.Add("Microsoft.ServiceBus.ConnectivityMode", "Http");
            if (key != null)
            {
                // Remove comes before Add because Add on a key that is already present joins the
                // new value to the old one with a comma instead of replacing it.
                settings.Remove(key);
                settings.Add(key, value);
            }
            // Saving writes the test host's config file. RefreshSection drops the cached section,
            // so the service's next read of AppSettings sees these values.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private async Task RunningAsync(Func<Task> test)
        {
            Configure();
            var service = new RedliningService();
            // A failed start ends the test here, before the body runs.
            Assert.True(service.Start(new Host()));
            try
            {
                await test();
            }
            finally
            {
                // Stop runs in finally, so the service is stopped even when the body fails. If
                // this assertion also fails, its exception replaces the body's exception.
                Assert.True(service.Stop(new Host()));
            }
        }

        private RedliningServiceClient Redlining()
        {
            var client = new RedliningServiceClient(new Config { BaseUrl = Stub.BaseUrl + "/redlining/" });
            // The client authenticates as a service client of the stub for the redlining API's
            // identifier.
            client.UseAuthenticator(Stub.ServiceClient("https://redlining.api.example/api/v1/"));
            return client;
        }

        private Uri FeatureService => Stub.Url("arcgis/rest/services/Redlines/FeatureServer");

        private static async Task<AssignmentResource> CompleteAsync(RedliningServiceClient client, AssignmentResource assignment)
        {
            // Assign, start and complete run in this order, each call taking the resource the
            // previous one returned. Completion is the step that publishes the event the service
            // handles.
            assignment = await client.Assignments.AssignAsync(assignment, "auth0|user1");
            assignment = await client.Assignments.StartAsync(assignment);
            return await client.Assignments.CompleteAsync(assignment);
        }

        private async Task<AssignmentResource> CompleteFieldAssignmentAsync(RedliningServiceClient client, Guid redlineId) =>
            await CompleteAsync(client, await client.Assignments.CreateAsync(new CreateAssignmentParameters
            {
                Title = "Replace pole", AssignmentType = AssignmentType.FieldAssignment, AssociatedRedline = redlineId, Instructions = "Check the span"
            }));

        /// <summary>Reads until done holds, for up to ten seconds.</summary>
        private static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            // Attempts 0 through 100 give up to 101 reads, 100 ms apart, or about ten seconds. The
            // last value is returned whether or not done holds, so the caller's own assertion
            // reports any failure.
            for (var attempt = 0; ; attempt++)
            {
                var value = await read();
                if (done(value) || attempt == 100)
                {
                    return value;
                }
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// An empty array after the wait lets Assert.Single fail on the count instead of on a
        /// timeout.
        /// </summary>
        private Task<AssignmentResource[]> EnterpriseAssignmentsAsync(RedliningServiceClient client, Guid redlineId) => EventuallyAsync(
            async () => (await client.Assignments.GetAllAsync($"assignmentType eq 'EnterpriseAssignment' AND associatedRedline eq '{redlineId}'")).Values.ToArray(),
            found => found.Length > 0);

        /// <summary>
        /// Queries one layer of the stub's feature service with the where clause escaped, asking
        /// for all fields in JSON, and returns the objects of the features array.
        /// </summary>
        private async Task<JObject[]> FeaturesAsync(int layer, string where) =>
            JObject.Parse(await Http.GetStringAsync($"{FeatureService}/{layer}/query?where={Uri.EscapeDataString(where)}&outFields=*&f=json"))["features"]
                .Children<JObject>().ToArray();

        private async Task<JObject> StatusReportsAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Stub.Url("monitoring/api/v1/serviceStatus"));
            // Parse needs the scheme as well as the token, so the string from AuthenticateAsync
            // serves as the whole Authorization header value.
            request.Headers.Authorization = AuthenticationHeaderValue.Parse(await Stub.ServiceClient("https://monitoring.api.example/api/v1/").AuthenticateAsync());
            return JObject.Parse(await (await Http.SendAsync(request)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task The_service_starts_on_its_tenant_and_joins_the_bus_then_stops()
        {
            Configure();
            var service = new RedliningService();

            Assert.True(service.Start(new Host()));
            // After the service has started, a PUT on its subscription path is expected to answer
            // OK. The status is checked only after Stop, so a wrong status does not leave the
            // service running.
            var subscription = await Http.PutAsync($"{Stub.BaseUrl}/bus/{Subscription}", null);
            Assert.True(service.Stop(new Host()));

            Assert.Equal(HttpStatusCode.OK, subscription.StatusCode);
        }

        [Fact]
        public async Task The_start_stops_without_an_organization_or_a_redlining_service_entry()
        {
            // A single space counts as no organization, and Start throws an ArgumentException that
            // names the setting.
            Configure("OrganizationName", " ");
            Assert.Equal("OrganizationName", Assert.ThrowsAny<ArgumentException>(() => new RedliningService().Start(new Host())).ParamName);

            var tenancy = new TenancyServiceClient(new Config { BaseUrl = Stub.BaseUrl + "/tenancy/" });
            tenancy.UseAuthenticator(Stub.ServiceClient("https://tenancy.api.example/api/v1/"));
            // A fresh tenant id on each run keeps the create call from meeting a tenant left over
            // from an earlier run.
            var tenantId = "no-redlining-" + Guid.NewGuid().ToString("N");
            await tenancy.Tenants.CreateAsync(new CreateTenantInfoParameters
            {
                TenantId = tenantId, TenantAlias = "No redlining", Auth0Domain = Stub.BaseUrl + "/auth/",
                Services = new[] { new ServiceResource { Name = "Monitoring", Url = Stub.Url("monitoring/"), Auth0ApiIdentifier = "https://monitoring.api.example/api/v1/" } }
            });
            // This tenant lists only a monitoring service, so starting on it fails for lack of a
            // Redlining entry.
            Configure("OrganizationName", tenantId);
            Assert.Contains("Missing service discovery entry for 'Redlining'", Assert.ThrowsAny<ArgumentException>(() => new RedliningService().Start(new Host())).Message);
        }

        [Fact]
        public Task A_status_report_reaches_the_monitoring_service_at_start() => RunningAsync(async () =>
        {
            // Waits for at least one report, then takes the last one in the list.
            var report = (await EventuallyAsync(StatusReportsAsync, reports => reports["values"].Any()))["values"].Last;

            // The tenant comes from OrganizationName, the server name from the two environment
            // variables, and the bus connection name from the connection string's endpoint.
            Assert.Equal(("pelsavik", "PelsaVik.Redlining.WinService", "host.pelsavik.example", Stub.BaseUrl + "/bus/"),
                ((string)report["tenantId"], (string)report["serviceName"], (string)report["serverName"], (string)report["properties"]["serviceBusConnectionName"]));
        });

        [Fact]
        public Task A_completed_field_assignment_writes_its_redline_and_opens_an_enterprise_assignment() => RunningAsync(async () =>
        {
            var client = Redlining();
            var redline = await client.Redlines.CreateAsync(new CreateRedlineParameters { RedlineTypeId = Guid.NewGuid(), FeatureServiceUri = FeatureService });
            Guid pole = Guid.NewGuid(), dropped = Guid.NewGuid(), span = Guid.NewGuid();
            // The first transaction inserts a pole and a feature that will be dropped on layer 0,
            // with Status given as the string "1", plus a span on layer 1. The second transaction
            // updates the pole's Status to 2 and deletes the dropped feature, so only the pole and
            // the span should reach the feature service.
            await client.Redlines.CreateTransactionAsync(redline.Id, new CreateRedlineTransactionParameters
            {
                FeatureServiceUri = FeatureService,
                Edits = new FeatureEditResource[]
                {
                    new FeatureEditResource.Insert { Id = pole, LayerId = 0, Geometry = JToken.Parse("{\"x\":1,\"y\":2}"), Attributes = { ["Comment"] = "New pole", ["Status"] = "1" } },
                    new FeatureEditResource.Insert { Id = dropped, LayerId = 0, Attributes = { ["Comment"] = "Dropped" } },
                    new FeatureEditResource.Insert { Id = span, LayerId = 1, Attributes = { ["Comment"] = "New span", ["Length"] = "12.5" } }
                }
            });
            await client.Redlines.CreateTransactionAsync(redline.Id, new CreateRedlineTransactionParameters
            {
                FeatureServiceUri = FeatureService,
                Edits = new FeatureEditResource[]
                {
                    new FeatureEditResource.Update { Id = pole, LayerId = 0, Attributes = { ["Status"] = 2 } },
                    new FeatureEditResource.Delete { Id = dropped, LayerId = 0 }
                }
            });

            var field = await CompleteFieldAssignmentAsync(client, redline.Id);
            var enterprise = Assert.Single(await EnterpriseAssignmentsAsync(client, redline.Id));

            // The new assignment points back at the field assignment, copies its instructions, and
            // takes as its title who completed it and the local completion time.
            Assert.Equal((field.HRef, "Check the span", $"{field.CompletedBy}: {field.CompletedOn?.LocalDateTime}"), (enterprise.Parent.HRef, enterprise.Instructions, enterprise.Title));
            // Exactly one layer-0 feature carries the redline id, braced and upper-cased, which
            // shows the dropped insert was never written. The pole's Status comes back from JSON
            // as the long 2.
            var added = Assert.Single(await FeaturesAsync(0, $"RedlineId='{redline.Id.ToString("B").ToUpperInvariant()}'"));
            Assert.Equal(("New pole", 2L, pole.ToString("B").ToUpperInvariant()), ((string)added["attributes"]["Comment"], (long)added["attributes"]["Status"], (string)added["attributes"]["GlobalID"]));
            Assert.Equal(12.5, (double)Assert.Single(await FeaturesAsync(1, $"GlobalID='{span.ToString("B").ToUpperInvariant()}'"))["attributes"]["Length"]);
        });

        [Fact]
        public Task A_completed_enterprise_assignment_deletes_the_redline_features_and_closes_the_field_assignment() => RunningAsync(async () =>
        {
            var client = Redlining();
            var redline = await client.Redlines.CreateAsync(new CreateRedlineParameters { RedlineTypeId = Guid.NewGuid(), FeatureServiceUri = FeatureService });
            await client.Redlines.CreateTransactionAsync(redline.Id, new CreateRedlineTransactionParameters
            {
                FeatureServiceUri = FeatureService,
                Edits = new FeatureEditResource[] { new FeatureEditResource.Insert { Id = Guid.NewGuid(), LayerId = 0, Attributes = { ["Comment"] = "Temporary" } } }
            });
            var field = await CompleteFieldAssignmentAsync(client, redline.Id);
            var enterprise = Assert.Single(await EnterpriseAssignmentsAsync(client, redline.Id));
            // Features that were added carry the redline id in this form. The same filter finds
            // them before the enterprise assignment completes but not after.
            var where = $"RedlineId='{redline.Id.ToString("B").ToUpperInvariant()}'";
            Assert.Single(await FeaturesAsync(0, where));

            await CompleteAsync(client, enterprise);

            // The test polls for the field assignment to close. By the time it has closed, the
            // redline's features must already be gone.
            Assert.Equal(AssignmentStatus.Closed, (await EventuallyAsync(() => client.Assignments.GetAsync(field.Id), a => a.Status == AssignmentStatus.Closed)).Status);
            Assert.Empty(await FeaturesAsync(0, where));
        });

        [Fact]
        public Task A_failing_handler_or_an_unreadable_message_is_retried_then_dead_lettered_with_its_exception() => RunningAsync(async () =>
        {
            var client = Redlining();
            // The redline points at a feature service path that differs from the one the other
            // tests write to, and handling its completed assignment is expected to fail.
            var redline = await client.Redlines.CreateAsync(new CreateRedlineParameters
            {
                RedlineTypeId = Guid.NewGuid(), FeatureServiceUri = Stub.Url("arcgis/rest/services/Missing/FeatureServer")
            });
            var field = await CompleteFieldAssignmentAsync(client, redline.Id);
            var unreadable = "not JSON " + Guid.NewGuid();
            // Posts a body that is not JSON straight onto the topic, beside the real event.
            await Http.PostAsync($"{Stub.BaseUrl}/bus/{Subscription.Split('/')[0]}/messages", new StringContent(new JObject { ["body"] = unreadable }.ToString(), Encoding.UTF8, "application/json"));

            // Finds a dead letter by some text in its body. The failed event is matched by its
            // field assignment id and the raw message by its unique text.
            Task<JToken> DeadLetterAsync(string bodyPart) => EventuallyAsync(
                async () => JObject.Parse(await Http.GetStringAsync($"{Stub.BaseUrl}/bus/{Subscription}/deadletters"))["values"]
                    .FirstOrDefault(m => ((string)m["body"]).Contains(bodyPart)),
                found => found != null);
            var failed = await DeadLetterAsync(field.Id.ToString());
            var unread = await DeadLetterAsync(unreadable);

            // Both messages were delivered five times before being dead-lettered. Each one records
            // the type of the exception that failed it.
            Assert.Equal((5, 5), ((int)failed["deliveryCount"], (int)unread["deliveryCount"]));
            Assert.False(string.IsNullOrEmpty((string)failed["properties"]["ExceptionType"]));
            Assert.Equal(typeof(Newtonsoft.Json.JsonReaderException).FullName, (string)unread["properties"]["ExceptionType"]);
            // The failing handler opened no enterprise assignment for the redline.
            Assert.Empty((await client.Assignments.GetAllAsync($"associatedRedline eq '{redline.Id}' AND assignmentType eq 'EnterpriseAssignment'")).Values);
        });
    }
}
