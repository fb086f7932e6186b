/*
 * Tests deep links: DeepLinkUrlCreator builds a custom-scheme link and an HTTP launch link from
 * the active tenant, the production status and the link arguments, and DeepLinkProvider parses the
 * custom link back as start-up arguments. A second test checks that the header's copy-link view
 * model publishes a FavoriteAdded carrying the current link. Collaborators are Fake proxies that
 * return preset property values and defaults for everything else.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.DeepLinking;
using PelsaVik.Desktop.JsonEditor.Services;
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.ArcFMSolutionCenter.Tests
{
    /// <summary>
    /// A deep link made by DeepLinkUrlCreator and read back as the app reads its start-up arguments.
    /// (The instance name is taken from it in App, a WPF Application, so that step doesn't run here.)
    /// </summary>
    public class DeepLinkTests : StubServerTests
    {
        public DeepLinkTests(StubServer stub) : base(stub)
        {
        }

        [Fact]
        public void A_link_carries_the_active_tenant_pane_and_extra_parameters_and_reads_back()
        {
            // The tenant is given a single region so the HTTP launch link has a known host to
            // expect at 607.
            var tenant = TestServices.Tenant(Stub, "acme");
            tenant.Regions = new List<Region> { new Region { RegionId = "eastus", AppGateWay = "gateway-eastus-01" } };
            // Fake.Create maps "ActiveTenant" to the getter get_ActiveTenant, so reading the
            // property returns the tenant.
            var (tenants, _) = Fake<ITenantListProvider>.Create(("ActiveTenant", tenant));
            // IsProduction is false, and the read-back at 613 expects UseDevTenancyService to be
            // true.
            var (status, _) = Fake<IProductionStatus>.Create(("IsProduction", false));
            // The search header builds WPF key gestures when constructed; its search text is all the creator reads.
            var search = new Lazy<SearchViewModel>(() => (SearchViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SearchViewModel)));
            var creator = new DeepLinkUrlCreator(search, tenants, status);
            var args = new DeepLinkArgs { PluginName = "Plugins", InstanceName = "second", DeepLinkTitle = "Plugins", ExtraParameters = { ["layer"] = "roads" } };

            // With httpBasedLink false the link uses the custom scheme; by default the creator
            // builds the HTTPS launch URL that names the scheme in its path.
            var link = creator.CreateDeepLinkUri(args, httpBasedLink: false);
            Assert.StartsWith("arcfmsolutioncenter-tests://?", link);
            Assert.StartsWith("https://eastus-01.geoplatform.example/functions/api/LaunchCustomUriScheme/arcfmsolutioncenter-tests?", creator.CreateDeepLinkUri(args));

            var provider = new DeepLinkProvider<DeepLinkArgs>();
            // The array matches the layout of command-line arguments: the executable path first
            // and then the link.
            provider.ProcessDeepLinkArgs(new[] { "SolutionCenter.exe", link });
            var read = provider.DeepLinkArgs;
            Assert.True(provider.DeepLinkRequested);
            // The tuple compares plugin, title, tenant id, dev-tenancy flag and the extra "layer"
            // parameter all in one assertion.
            Assert.Equal(("Plugins", "Plugins", "acme", true, "roads"),
                (read.PluginName, read.DeepLinkTitle, read.RequestedTenantId, read.UseDevTenancyService, read.ExtraParameters["layer"].ToString()));
            Assert.Equal("second", provider.DeepLinkArgs.InstanceName);
        }

        /// <summary>
        /// Collects the link of each FavoriteAdded it handles, so the test can check that exactly
        /// one was published.
        /// </summary>
        private sealed class Favorites : IHandle<FavoriteAdded>
        {
            public List<string> Links { get; } = new List<string>();

            public Task HandleAsync(FavoriteAdded message, CancellationToken cancellationToken)
            {
                Links.Add(message.DeepLinkUri);
                return Task.CompletedTask;
            }
        }

        /// <summary>The header's copy-link drop-down: opening it takes the screen's link, which Add favourite publishes.</summary>
        [Fact]
        public async Task Add_favourite_publishes_the_link_of_the_screen_the_drop_down_opened_on()
        {
            var (tenants, _) = Fake<ITenantListProvider>.Create(("ActiveTenant", TestServices.Tenant(Stub, "acme")));
            var (status, _) = Fake<IProductionStatus>.Create(("IsProduction", false));
            var search = new Lazy<SearchViewModel>(() => (SearchViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SearchViewModel)));
            var (view, _) = Fake<ISolutionCenterView>.Create(("ActiveDeepLink", new DeepLinkArgs { PluginName = "Plugins" }));
            var links = new ActiveScreenLinkProvider(new Lazy<ISolutionCenterView>(() => view), new Lazy<DeepLinkUrlCreator>(() => new DeepLinkUrlCreator(search, tenants, status)));
            var events = new EventAggregator();
            var favorites = new Favorites();
            // Subscribing on the published thread runs HandleAsync on the thread that publishes,
            // so no UI dispatcher is needed.
            events.SubscribeOnPublishedThread(favorites);
            var header = new CopyDeepLinkViewModel(view, links, Fake<INotificationService>.Create().Proxy, Fake<IFeatureFlagRepository>.Create().Proxy,
                status, events, Fake<IWebViewVisibilityManager>.Create().Proxy);

            // The drop-down is opened before AddFavorite, so CurrentDeepLink is set when the
            // favourite is published; 650 expects adding it to close the drop-down.
            header.IsDropDownOpen = true;
            await header.AddFavorite();

            // The parts take pluginName from the view's ActiveDeepLink and tenantId from the
            // active tenant.
            Assert.Contains(new KeyValuePair<string, string>("pluginName", "Plugins"), header.CurrentDeepLinkParts);
            Assert.Contains(new KeyValuePair<string, string>("tenantId", "acme"), header.CurrentDeepLinkParts);
            Assert.Equal(header.CurrentDeepLink, Assert.Single(favorites.Links));
            Assert.False(header.IsDropDownOpen);
        }
    }
}
