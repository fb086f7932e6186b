/*
 * Holds the KvStorage, Access and Tenancy HTTP clients for the selected tenant and rebuilds them
 * whenever that tenant changes. The constructor subscribes to the event aggregator, then builds
 * the clients from the signed-in user's tenant info. An InternalSelectedTenantChanged message runs
 * the same Initialize with the new tenant. Every client shares the first HttpClientHandler in the
 * ArcFmServices handler chain and authenticates as the current user.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Framework;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Client.Auth;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Common.Extensions;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    [Export(typeof(ICoreServiceClients))]
    [Export(typeof(IModule))]
    [Name("ServiceClients")]
    [Order("", "")]
    internal class ServiceClients : ModuleBase, ICoreServiceClients, IHandle<InternalSelectedTenantChanged>
    {
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IProductionStatus _status;
        private readonly ArcFmServices _arcFm;

        public KvStorageClient KvStorage { get; private set; }

        public AccessServicesClient Access { get; private set; }

        public TenancyServiceClient Tenancy { get; private set; }

        /// <summary>
        /// Looked up again on each access. First throws if the chain holds no HttpClientHandler.
        /// </summary>
        public HttpClientHandler InnerHandler => _arcFm.Config.Handler.AsEnumerable().OfType<HttpClientHandler>().First();

        [ImportingConstructor]
        public ServiceClients(IEventAggregator aggregator, INotificationService notificationService, IUserInfoProvider userInfoProvider, IBlobCache cache, IProductionStatus status, ArcFmServices arcFm)
        {
            _userInfoProvider = userInfoProvider;
            _status = status;
            _arcFm = arcFm;
            aggregator.SubscribeOnPublishedThread(this);
            Initialize(userInfoProvider.User.TenantInfo);
        }

        /// <summary>
        /// Replaces all three client properties. Code that kept a reference to an earlier client
        /// keeps talking to the previous tenant's endpoint.
        /// </summary>
        public void Initialize(TenantInfoResource tenantInfoResource)
        {
            // KvStorage and Access are looked up as required resources, while Tenancy is looked up
            // as optional.
            var kvStorageResource = tenantInfoResource.RequiredServiceResource("KvStorage");
            var accessResource = tenantInfoResource.RequiredServiceResource("Access");
            // Falls back to the signed-in user's own tenant; both lookups may still give null.
            var tenancyResource = tenantInfoResource.ServiceResource("Tenancy") ?? _userInfoProvider.User.TenantInfo.ServiceResource("Tenancy");

            KvStorage = new KvStorageClient(InnerHandler, kvStorageResource.CreateDefaultConfig());
            KvStorage.UseUserAuthenticator(_userInfoProvider, kvStorageResource);

            Access = new AccessServicesClient(InnerHandler, accessResource.CreateDefaultConfig());
            Access.UseUserAuthenticator(_userInfoProvider, accessResource);

            // When no tenancy resource or URL is found, a fixed base URL is used, chosen by
            // IsProduction between a production host and a development host.
            Tenancy = new TenancyServiceClient(InnerHandler, tenancyResource?.Url == null ? new Config { BaseUrl = _status.IsProduction ? "https://tenancy.service.example" : "https://tenancy-dev.service.example" } : tenancyResource.CreateDefaultConfig());
            Tenancy.UseUserAuthenticator(_userInfoProvider, tenancyResource);
        }

        public Task HandleAsync(InternalSelectedTenantChanged message, CancellationToken cancellation)
        {
            // Rebuilds the clients synchronously, then returns an already completed task.
            Initialize(message.Message.TenantInfo);
            return Task.CompletedTask;
        }
    }
}
