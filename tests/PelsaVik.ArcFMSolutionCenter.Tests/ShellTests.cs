/*
 * Covers the shell parts that load without WPF. It checks that ServiceClients rebuilds its service
 * clients when the selected tenant changes, and that DeepLinkProcessorModule selects the tenant
 * and pane and reports the link processed. It also checks that the Monitoring service answers the
 * incident board's queries, and that MEF gives the Updates icon the same stage the shell hosts.
 * The first two tests work through a Caliburn EventAggregator. PublishOnCurrentThreadAsync awaits
 * the handlers, so assertions can follow directly. Recorders from Fake<T>.Create capture calls
 * made on the interfaces.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.Modules;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Stages;
using PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident.ResourceObjects;
using PelsaVik.Desktop.Common.DeepLinking;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Update;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.ArcFMSolutionCenter.Tests
{
    /// <summary>
    /// The shell's non-WPF parts: service clients per tenant, deep-link processing, the incident
    /// query and the Updates stage. The tenant switcher (its list, product filter and CSV report)
    /// and the incident list view model hold WPF types (Visibility, ListCollectionView), so they
    /// don't load here.
    /// </summary>
    public class ShellTests : StubServerTests
    {
        public ShellTests(StubServer stub) : base(stub)
        {
        }

        [Fact]
        public async Task The_service_clients_are_rebuilt_for_the_selected_tenant()
        {
            // The user belongs to acme and holds tokens for the key-value storage audience and the
            // access and tenancy APIs.
            var user = new TestUser(TestServices.Tenant(Stub, "acme"));
            await user.AddTokens(Stub, KvStorageClients.Audience, "https://access.api.example/api/v1/", "https://tenancy.api.example/api/v1/");
            var events = new EventAggregator();
            // IProductionStatus is only a constructor argument here; its call recorder is not
            // needed.
            var (status, _) = Fake<IProductionStatus>.Create();
            var clients = new ServiceClients(events, null, user, null, status, TestServices.ArcFm(Stub));
            // Kept so the test can see that the KvStorage client is replaced rather than
            // reconfigured.
            var before = clients.KvStorage;
            var selected = TestServices.Tenant(Stub, "pelsavik");
            // Removing Tenancy from the selected tenant shows which tenancy client is used when
            // the new tenant offers none.
            selected.Services = selected.Services.Where(s => s.Name != "Tenancy").ToList();

            // The internal message wraps the tenant change. Publishing on the current thread
            // awaits the handlers, so the rebuild is done when this returns.
            await events.PublishOnCurrentThreadAsync(new InternalSelectedTenantChanged(new SelectedTenantChanged(selected)));

            Assert.NotSame(before, clients.KvStorage);
            // The new client points at the KvStorage URL of the selected tenant.
            Assert.Equal(selected.ServiceResource("KvStorage").Url, clients.KvStorage.Client.BaseAddress);
            var key = TestServices.NewId("switch/");
            await clients.KvStorage.Kv.PutKeyAsync(key, "north");
            // A value written through the rebuilt client is read back through a pelsavik client,
            // so the write landed in that tenant's store.
            Assert.Equal("north", (string)(await KvStorageClients.Client(Stub).Kv.GetKeyAsync(key)).Value);
            // The selected tenant has no tenancy service: the user's own is used.
            Assert.Equal(user.User.TenantInfo.ServiceResource("Tenancy").Url, clients.Tenancy.Client.BaseAddress);
        }

        /// <summary>
        /// Collects the DeepLinkArgs of every DeepLinkProcessed message the module publishes.
        /// </summary>
        private sealed class Processed : IHandle<DeepLinkProcessed<DeepLinkArgs>>
        {
            public List<DeepLinkArgs> Links { get; } = new List<DeepLinkArgs>();

            public Task HandleAsync(DeepLinkProcessed<DeepLinkArgs> message, CancellationToken cancellationToken)
            {
                Links.Add(message.DeepLinkArgs);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task A_reprocessed_deep_link_selects_its_tenant_and_pane_and_is_reported_processed()
        {
            var events = new EventAggregator();
            var (switcher, switches) = Fake<ITenantSwitcher>.Create();
            // Initialized answers with a completed task, so the module's wait for the view
            // finishes at once.
            var (view, navigation) = Fake<ISolutionCenterView>.Create(("Initialized", Task.CompletedTask));
            var module = new DeepLinkProcessorModule(new DeepLinkProvider<DeepLinkArgs>(), events,
                new Lazy<ITenantSwitcher>(() => switcher), new Lazy<ISolutionCenterView>(() => view),
                new Lazy<SearchViewModel>(() => throw new InvalidOperationException("no search term, no search")));
            var processed = new Processed();
            events.SubscribeOnPublishedThread(processed);
            var link = new DeepLinkArgs { RequestedTenantId = "acme", PluginName = "Home" };

            // Reprocessing makes the module run the link again through the tenant switcher and the
            // view.
            await events.PublishOnCurrentThreadAsync(new ReprocessDeepLink<DeepLinkArgs>(link));

            // SelectTenant is called once, with the link's tenant id.
            Assert.Equal(new object[] { "acme" }, switches.Calls.Single(c => c.Name == nameof(ITenantSwitcher.SelectTenant)).Args);
            Assert.Contains(navigation.Calls, c => c.Name == nameof(ISolutionCenterView.ShowPaneSelection));
            // The same link object comes back in a single processed message.
            Assert.Same(link, Assert.Single(processed.Links));
        }

        /// <summary>
        /// The queries IncidentListViewModel.RefreshList sends (GetFilter for Closed and High/Critical, then the
        /// active ones) to the Monitoring service of the public "pelsavik" tenant, read as it reads them.
        /// </summary>
        [Fact]
        public async Task The_incident_board_reads_the_filtered_and_the_active_incidents()
        {
            // Talks straight to the pelsavik tenant's Monitoring service, with no tokens.
            using var client = new HttpClient { BaseAddress = TestServices.Tenant(Stub, "pelsavik").ServiceResource("Monitoring").Url };
            // Sends the filter as the q query parameter on api/v1/incident, relative to the base,
            // and takes Values from the collection response.
            async Task<IncidentResource[]> Read(string filter) =>
                (await client.GetAsync(new Uri($"api/v1/incident?q={filter}", UriKind.Relative)).ReadContentAsync<CollectionResponseResource<IncidentResource>>()).Values.ToArray();

            var closed = await Read("select * from c where c.status in('Closed') and c.severity in('High','Critical')");
            var active = await Read("select * from c where c.status = 'Active'");

            // Only one incident is closed with high or critical severity, and it is the critical
            // "Storage outage".
            Assert.Equal((IncidentStatus.Closed, IncidentSeverity.Critical, "Storage outage"), (closed.Single().Status, closed.Single().Severity, closed.Single().Title));
            Assert.Equal(IncidentSeverity.High, active.Single().Severity);
            // The unfiltered query returns all three incidents the server holds.
            Assert.Equal(3, (await Read("select * from c ")).Length);
        }

        /// <summary>
        /// The header's Updates icon imports the stage by its name; the shell's stage manager, which
        /// hosts the stages, imports every stage with its name. Both must get one stage.
        /// </summary>
        [Fact]
        public void The_updates_icon_opens_the_stage_the_shell_hosts()
        {
            // The catalog holds only the stage type. Its IAppUpdate import is met by a Fake proxy,
            // so the composition can finish.
            var container = new CompositionContainer(new TypeCatalog(typeof(UpdateStageViewModel)));
            container.ComposeExportedValue(Fake<IAppUpdate>.Create().Proxy);

            // The shell's kind of import: every IStage with INamed metadata, chosen by the stage's
            // name.
            var hosted = container.GetExports<IStage, INamed>().Single(s => s.Metadata.Name == UpdateStageViewModel.UpdateStageName).Value;

            // The icon's kind of import, by contract name, must return the very same instance, so
            // both imports share one export.
            Assert.Same(hosted, container.GetExport<IStage>(UpdateStageViewModel.UpdateStageName).Value);
        }
    }
}
