/*
 * Hosts the redlining Windows service. On start it builds a Unity container, creates clients for
 * other services from tenancy service discovery, sets the Service Bus connectivity mode, starts a
 * status monitor and then starts a Nimbus message bus with retries. The order matters: the
 * MonitoringServiceClient registered during security setup is needed when the container builds
 * ServiceStatusMonitor, and the bus is built last so its resolver sees every earlier registration.
 * The bus and monitor are held in static fields so that StopAsync can stop the monitor first and
 * then the bus.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using EnsureThat;
using Unity;
using Unity.Lifetime;
using Microsoft.ServiceBus;
using Nimbus;
using Nimbus.Configuration;
using Nimbus.Infrastructure;
using Nimbus.Interceptors;
using Nimbus.Unity.Configuration;
using Polly;
using MELSALIO.ArcGIS.Driver;
using PelsaVik.Redlining.SDK;
using PelsaVik.Redlining.SDK.Authentication;
using PelsaVik.Redlining.WinService.Infrastructure;
using PelsaVik.Redlining.WinService.Security;
using PelsaVik.Redlining.WinService.Settings;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Authentication;
using PelsaVik.Services.Monitoring.SDK;
using PelsaVik.Services.Monitoring.SDK.Authentication;
using MELSALIO.Nimbus.Contrib.Interceptors;
using MELSALIO.Nimbus.Contrib.LargeMessages;
using Serilog;
using Topshelf;

namespace PelsaVik.Redlining.WinService
{
    /// <summary>
    /// State lives in static fields, so every instance of this class shares one bus and one
    /// monitor.
    /// </summary>
    public class RedliningService : AsyncServiceControl
    {
        private static readonly ILog Log = LogManager.GetLogger("PelsaVik.Redlining.WinService");

        /// <summary>
        /// Null until InitializeMessageBusAsync builds it; ShutdownMessageBusAsync skips the stop
        /// while it is null.
        /// </summary>
        private static Bus _bus;
        /// <summary>
        /// Null until InitializeServiceStatusMonitor runs, which is why StopAsync uses a
        /// null-conditional call.
        /// </summary>
        private static ServiceStatusMonitor _serviceStatusMonitor;

        protected override async Task<bool> StartAsync(HostControl hostControl)
        {
            Log.Info("Service starting");

            // The container is not kept in a field; it is handed to the bus's Unity resolver in
            // InitializeMessageBusAsync.
            var container = new UnityContainer();
            container.RegisterInstance(Log);
            container.RegisterType<IConfigReader, AppConfigReader>();
            container.RegisterType<IEnvironmentReader, EnvironmentReader>();

            // Http client provides gold plated support for Http stuff. It is expensive to construct
            // so it should be treated as a singleton and reused. 
            container.RegisterInstance(new HttpClient(new HttpClientHandler {UseDefaultCredentials = true}), new ContainerControlledLifetimeManager());

            // As a container singleton, the ArcGisClient that gets portal credentials at the end
            // of InitializeSecurityInfrastructure is the same instance resolved later.
            container.RegisterType<ArcGisClient>(new ContainerControlledLifetimeManager());

            // Security setup must come before the monitor, whose constructor needs the
            // MonitoringServiceClient registered there; the synchronous steps throw straight out
            // of StartAsync on missing configuration.
            InitializeSecurityInfrastructure(container);
            InitializeServiceBusEnvironment();
            InitializeServiceStatusMonitor(container);

            await InitializeMessageBusAsync(container);
            return true;
        }

        protected override async Task<bool> StopAsync(HostControl hostControl)
        {
            Log.Info("Service stopping");

            // The monitor is stopped before the bus is awaited, so no further status reports are
            // scheduled during shutdown.
            _serviceStatusMonitor?.Stop();
            await ShutdownMessageBusAsync();
            return true;
        }

        /// <summary>
        /// Fetches the organization's tenant info without credentials, then uses its Auth0 domain
        /// and service discovery entries to build client-credential clients for monitoring and
        /// redlining, registers them, and sets ArcGIS portal credentials when configured.
        /// </summary>
        private static void InitializeSecurityInfrastructure(IUnityContainer container)
        {
            var organizationName = ConfigurationManager.AppSettings["OrganizationName"];

            // Start fails with an exception if OrganizationName is missing, empty or whitespace.
            Ensure.That(organizationName, "OrganizationName").IsNotNullOrWhiteSpace();

            TenancyServiceClient tenancyServiceClient = new TenancyServiceClient(null, new Config
            {
                BaseUrl = ConfigurationManager.AppSettings["TenancyServiceUrl"] ?? "https://tenancy.example"
            });
            // No credentials are used for the tenancy call; the Auth0 domain needed for client
            // credentials only becomes known from its response.
            tenancyServiceClient.UseAnonymous();
            Log.Debug($"Using tenancy service: {tenancyServiceClient.Client.BaseAddress}");

            var tenantInfoProvider = new CacheAsideTenantInfoProvider(CancellationToken.None, tenancyServiceClient, organizationName);

            // These are not validated here; the same pair is given to both the monitoring and the
            // redlining client.
            var clientId = ConfigurationManager.AppSettings["Redlining.ClientId"];
            var clientSecret = ConfigurationManager.AppSettings["Redlining.ClientSecret"];

            var tenancyInfoArcFm = tenantInfoProvider.GetTenantInfo(organizationName);
            var auth0DomainArcFm = tenancyInfoArcFm.Auth0Domain;
            // SingleOrDefault gives null when no entry is named Monitoring and throws when there
            // is more than one.
            var monitoringServiceInfo = tenancyInfoArcFm.Services.SingleOrDefault(s => s.Name == "Monitoring");
            var monitoringServiceUri = monitoringServiceInfo?.Url.ToString();
            // Start fails here when there is no Monitoring entry or its URL is empty.
            Ensure.That(monitoringServiceUri, "").IsNotNullOrWhiteSpace();

            MonitoringServiceClient monitoringServiceClient = new MonitoringServiceClient(null, new Config {BaseUrl = monitoringServiceUri});

            // When the discovery entry has no Auth0 API identifier, the fixed fallback audience is
            // used instead.
            monitoringServiceClient.UseClientCredentials(clientId, clientSecret, monitoringServiceInfo?.Auth0ApiIdentifier ?? "https://services.example/api/v1/", auth0DomainArcFm);
            Log.Debug($"Using monitoring service: {monitoringServiceClient.Client.BaseAddress}");

            container.RegisterInstance<ITenantInfoProvider>(tenantInfoProvider);
            container.RegisterInstance(monitoringServiceClient);


            var redliningServiceInfo = tenancyInfoArcFm.Services.SingleOrDefault(s => s.Name == "Redlining");
            var redliningServiceUri = redliningServiceInfo?.Url.ToString();

            // Like the monitoring check, this fails start, but the exception also names the
            // missing 'Redlining' discovery entry.
            Ensure.That(redliningServiceUri, nameof(redliningServiceUri)).WithExtraMessageOf(() => "Missing service discovery entry for 'Redlining'")
                .IsNotNullOrWhiteSpace();
            var redliningServiceClient = new RedliningServiceClient(new Config {BaseUrl = redliningServiceUri});
            redliningServiceClient.UseClientCredentials(clientId, clientSecret, redliningServiceInfo?.Auth0ApiIdentifier ?? "https://services.example/api/v1/", auth0DomainArcFm);
            Log.Debug($"Using redlining service: {redliningServiceClient.Client.BaseAddress}");
            // Registered as a singleton, so every resolve returns this instance with its
            // credentials already set.
            container.RegisterInstance(redliningServiceClient, new ContainerControlledLifetimeManager());

            var esGisClient = container.Resolve<ArcGisClient>();
            // NOTE: If these are supplied then we use the portal authentication options.
            string username = ConfigurationManager.AppSettings["ArcGISServer.User.Username"];
            string password = ConfigurationManager.AppSettings["ArcGISServer.User.Password"];
            // Portal credentials are set only when a username is configured; the password goes
            // through as read, even when it is null.
            if (!string.IsNullOrWhiteSpace(username))
            {
                esGisClient.UsePortalCredentials(new NetworkCredential(username, password));
            }
        }

        /// <summary>
        /// Sets the process-wide Service Bus connectivity mode from configuration, keeping TCP when
        /// the setting is absent.
        /// </summary>
        private static void InitializeServiceBusEnvironment()
        {
            var connectivityMode = ConnectivityMode.Tcp;
            var connectivityModeSetting = ConfigurationManager.AppSettings["Microsoft.ServiceBus.ConnectivityMode"];
            // Enum.TryParse is case-sensitive, so "Http" parses but "http" does not; on failure it
            // writes default(ConnectivityMode) into connectivityMode, which replaces the TCP
            // value.
            if (connectivityModeSetting != null && !Enum.TryParse(connectivityModeSetting, out connectivityMode))
            {
                Log.Warn($"Microsoft.ServiceBus.ConnectivityMode {connectivityModeSetting} is not a valid mode. Defaulting to Http");
            }
            // This static setting affects every Service Bus client in the process; it is set here
            // before the message bus is built.
            ServiceBusEnvironment.SystemConnectivity.Mode = connectivityMode;
        }

        private static void InitializeServiceStatusMonitor(IUnityContainer container)
        {
            // Resolved through the container so the constructor gets the registered ILog, an
            // EnvironmentReader and the MonitoringServiceClient.
            _serviceStatusMonitor = container.Resolve<ServiceStatusMonitor>();
            _serviceStatusMonitor.Start();
        }

        /// <summary>
        /// Configures logging and timeouts, builds the Nimbus bus over the container, and starts it
        /// with retries.
        /// </summary>
        private static async Task InitializeMessageBusAsync(IUnityContainer container)
        {
            // Resolved once below so that the store instance can be passed into the large-message
            // configuration.
            container.RegisterType<ILargeMessageBodyStore, OnSiteAzureBlobStorageLargeMessageBodyStore>();

            var connectionString = ConfigurationManager.AppSettings["Microsoft.ServiceBus.ConnectionString"];

            // Assembly.Load throws if the PelsaVik.Redlining.Messages assembly cannot be found
            // next to the service.
            var typeProvider = new AssemblyScanningTypeProvider(Assembly.GetExecutingAssembly(), Assembly.Load("PelsaVik.Redlining.Messages"));

            // Relative paths, such as any that the Serilog appSettings configuration below
            // contains, now resolve against the executable's folder and not the directory the
            // service host started in.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Serilog.Log.Logger = new LoggerConfiguration()
                .ReadFrom.AppSettings()
                .CreateLogger();

            // 10 seconds normally; 5 minutes only when a debugger is attached at the moment of
            // startup.
            var defaultTimeout = Debugger.IsAttached
                ? TimeSpan.FromMinutes(5) // More generous timeout when debugging
                : TimeSpan.FromSeconds(10);
            Log.DebugFormat("DefaultTimeout={0:g}", defaultTimeout);

            // Message lock duration, 30 seconds normally, chosen the same way as the timeout
            // above.
            var defaultLockTimeout = Debugger.IsAttached
                ? TimeSpan.FromMinutes(5) // More generous timeout when debugging
                : TimeSpan.FromSeconds(30);
            Log.DebugFormat("DefaultLockTimeout={0:g}", defaultLockTimeout);

            // These run for every inbound message.
            var globalInboundInterceptorTypes = new[]
            {
                typeof (UnhandledExceptionInterceptor),
                typeof (PollingExpirationAssigner),
                typeof (LargeMessageBodyCleanupInterceptor)
            };

            var globalOutboundInterceptorTypes = new[]
            {
                typeof (LoggingOutboundInterceptor)
            };

            // The bus name joins the fixed application name with the machine name; both
            // large-message limits are 1024*1024*256 = 268,435,456 bytes (256 MiB).
            _bus = new BusBuilder().Configure()
                .WithConnectionString(connectionString)
                .WithNames("redlining.winsvc", Environment.MachineName)
                .WithTypesFrom(typeProvider)
                .WithDefaultTimeout(defaultTimeout)
                .WithDefaultMessageLockDuration(defaultLockTimeout)
                .WithUnityDependencyResolver(typeProvider, container)
                .WithSerilogLogger(Serilog.Log.Logger)
                .WithGlobalInboundInterceptorTypes(globalInboundInterceptorTypes)
                .WithGlobalOutboundInterceptorTypes(globalOutboundInterceptorTypes)
                .WithLargeMessageStorage(c => c
                    .WithLargeMessageBodyStore(container.Resolve<ILargeMessageBodyStore>())
                    .WithMaxSmallMessageSize((1024*1024)*256)
                    .WithMaxLargeMessageSize((1024*1024)*256))
                .Build();

            // Registered after Build so that handlers resolving Bus receive this instance.
            container.RegisterInstance(_bus);

            Log.Debug("Message bus starting...");
            // With 5 retries waiting 2^attempt seconds, the waits are 2, 4, 8, 16 and 32 seconds
            // (62 in total) before a sixth failure propagates out of StartAsync.
            await CreateRetryPolicyForStartingMessageBus().ExecuteAsync(() => _bus.Start());
            Log.Debug("Message bus started.");
        }

        private async Task ShutdownMessageBusAsync()
        {
            // Null when start failed before the bus was built.
            if (_bus != null)
            {
                Log.Debug("Message bus stopping...");
                await _bus.Stop();
                Log.Debug("Message bus stopped.");
            }
        }

        /// <summary>
        /// A service hiccup can break the service startup. So wrap it in a retry loop.
        /// </summary>
        private static Policy CreateRetryPolicyForStartingMessageBus()
        {
            // Every exception type triggers a retry.
            return Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(
                    retryCount: 5,
                    sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                    onRetry: (exception, timeSpan) =>
                    {
                        // timeSpan is the wait before the next attempt.
                        string warning = $"Message bus failed to start (retry in {timeSpan})";
                        Log.Warn(warning, exception);
                    });
        }
    }
}
