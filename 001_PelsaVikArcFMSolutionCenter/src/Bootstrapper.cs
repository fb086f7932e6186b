/*
 * Starts the WPF desktop application and runs its login and startup sequence. The constructor
 * wires update-library logging, SQLite and the local blob caches, HTTP diagnostic handlers and the
 * authentication manager, then calls Initialize, which lets Caliburn.Micro run Configure to build
 * a MEF container holding those shared instances. OnStartup then applies deep-link login settings,
 * shows the login window, checks for an application update, signs in, and adds the user, the
 * tenant provider, the service model and the plugin manager to the same static container in
 * separate batches before showing the shell. Caliburn IoC lookups of those later exports only
 * succeed after their batch is composed. A failure after sign-in logs out and restarts the
 * application, and an applied update also restarts it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Akavache;
using Akavache.Sqlite3;
using Caliburn.Micro;
using Common.Logging;
using LogManager = Common.Logging.LogManager;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Newtonsoft.Json;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Modules;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.ArcFMSolutionCenter.ViewModels;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Debugging;
using PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow;
using PelsaVik.Client.Auth;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Desktop;
using PelsaVik.Client.Auth.Desktop.ViewModels;
using PelsaVik.Client.Common;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.DeepLinking;
using PelsaVik.Desktop.Common;
using PelsaVik.Desktop.Common.DeepLinking;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.Services.Implementation;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.Desktop.JsonEditor.ViewModels;
using PelsaVik.Desktop.Update;
using PelsaVik.Metrics.Application;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Access.SDK;
using Serilog;
using WindowsPresentation = PelsaVik.WindowsPresentation;

namespace PelsaVik.ArcFMSolutionCenter
{
    /// <summary>
    /// Caliburn.Micro bootstrapper built with useApplication true, so the base class hooks
    /// OnStartup and OnExit to the WPF Application; IDisposable only disposes the shared container.
    /// </summary>
    public class Bootstrapper : BootstrapperBase, IDisposable
    {
        /// <summary>
        /// The same logger instance is exported into the container in BindServices, so parts
        /// importing ILog receive it.
        /// </summary>
        private readonly Common.Logging.ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string _uriSchemeName;
        private readonly AuthManager _authManager;

        /// <summary>
        /// Static and null until Configure runs; GetInstance, GetAllInstances, BuildUp and every
        /// later Compose call in OnStartup use this one container.
        /// </summary>
        internal static CompositionContainer Container;
        private readonly AuthenticationSettingsStorage _settingsStorage;
        private readonly DeepLinkProvider<DeepLinkArgs> _deepLinkProvider;
        private StartupEventArgs _priorStartupEventArgs;
        private ApplicationReady _applicationReady;
        private IBlobCache _userBlobCache;
        /// <summary>
        /// Created once per type with a persistence channel and shared by install validation, the
        /// diagnostic handlers, the container exports and the exception and metric tracking below.
        /// </summary>
        internal static TelemetryClient Client = new TelemetryClient(new TelemetryConfiguration(ApplicationInsightsApiKey.GetApiKey(), new PersistenceChannel()));
        private IModuleManager _moduleManager;
        private IPluginManager _pluginManager;
        private INotificationService _notificationService;
        private Task _validation;
        /// <summary>
        /// Volatile because OnStartup writes it while the background polling loop in
        /// CheckForAndApplyUpdates reads it on a pool thread; the loop exits on its first check
        /// after it becomes false.
        /// </summary>
        private volatile bool _checkingForUpdates = true;
        private readonly DiagnosticLoggingHandlerFactory _diagnosticLoggingHandlerFactory;

        /// <summary>
        /// Everything exported in BindServices (settings storage, auth manager, handler factory)
        /// must be assigned before the final Initialize call, because Initialize runs Configure.
        /// </summary>
        public Bootstrapper(Dispatcher dispatcher, DeepLinkProvider<DeepLinkArgs> deepLinkProvider, string instanceName)
            : base(true)
        {
            _deepLinkProvider = deepLinkProvider;
            _uriSchemeName = instanceName;

            // Each resolve of these update-library logging interfaces runs its lambda, so callers
            // get a new logger instance rather than a shared one.
            Squirrel.SimpleSplat.SquirrelLocator.CurrentMutable.Register(() => new Services.SquirrelLogManager(), typeof(Squirrel.SimpleSplat.ILogManager));
            Squirrel.SimpleSplat.SquirrelLocator.CurrentMutable.Register(() => new Services.SquirrelLogger(GetType()), typeof(Squirrel.SimpleSplat.ILogger));
            Squirrel.SimpleSplat.SquirrelLocator.CurrentMutable.Register(() => new Services.SquirrelLogger(GetType()), typeof(Squirrel.SimpleSplat.IFullLogger)); 
            // Started without awaiting so it runs during login and update checks; OnStartup awaits
            // it much later and then reads ApplicationValidation.IsValid.
            _validation = ApplicationValidation.ValidateInstall(Client);
            // Process-wide default for concurrent connections per endpoint for
            // ServicePointManager-based HTTP.
            ServicePointManager.DefaultConnectionLimit = 12;
            // Registers the SQLite-backed caches under the instance-specific name; the callback
            // initializes the SQLitePCL provider bundle first.
            Registrations.Start("PelsaVik." + instanceName, () =>
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Batteries_V2.Init()' is unsupported on: 'ios', 'tvos'
                SQLitePCL.Batteries_V2.Init();
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'Batteries_V2.Init()' is unsupported on: 'ios', 'tvos'
            });
            // Uses the same name as the registration above so all caches share one storage
            // location; the value is also passed to the plugin manager as ApplicationName.
            BlobCache.ApplicationName = "PelsaVik." + instanceName;
            _settingsStorage = new AuthenticationSettingsStorage(BlobCache.Secure, BlobCache.UserAccount);
            // One session id is shared by the diagnostic handlers and the auth manager so their
            // log entries can be correlated.
            var session = Guid.NewGuid();
            
            // TryParse leaves false when a setting is missing or not a boolean, so each of the
            // three logging options is off by default.
            bool.TryParse(ConfigurationManager.AppSettings["LogRequestContents"], out var logContent);
            bool.TryParse(ConfigurationManager.AppSettings["LogRequestsLocally"], out var logLocal);
            bool.TryParse(ConfigurationManager.AppSettings["LogRequestsRemotely"], out var logRemote);

            _diagnosticLoggingHandlerFactory = new DiagnosticLoggingHandlerFactory(new DiagnosticLoggingHandlerConfiguration()
            {
                SessionId = session,
                LogContent = logContent,
                LogRemotely = logRemote,
                LogLocally = logLocal,
                TelemetryClient = Client,
                OnDebug = message => Serilog.Log.Debug(message),
                OnError = (message, error) => Serilog.Log.Error(error, message)
            });

            // A factory rather than a handler is registered, so each service client gets a fresh
            // handler from Create.
            ServiceClientBase.AddDefaultPreHandler(() =>
            {
                return _diagnosticLoggingHandlerFactory.Create();
            });

            // The evaluator is built from a single scope string and handed to the auth manager
            // with the Access scope and the shared session id.
            var evaluator = new UserScopeEvaluator(new[] { "Application:SolutionCenter" });
            _authManager = new AuthManager("Solution Center (OIDC)", new[] { "Access" },
                _settingsStorage, evaluator, new WpfAuth0ClientFactory(), environmentInitializer: null, diagnosticLoggingHandler: _diagnosticLoggingHandlerFactory.Create(), sessionId: session);

            // Hooked before Initialize so assemblies requested during configuration can already be
            // resolved by this handler.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            Initialize();
        }

        /// <summary>
        /// Searches, in order, the application folder, the requesting assembly's folder, the active
        /// shell item's folder and each local plugin's folder, loading the first file found;
        /// returning null lets the runtime report its normal load failure.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                var asmName = new AssemblyName(args.Name).Name;
                // A null name also returns null because the null-conditional yields null and ??
                // turns it into true.
                if (asmName?.EndsWith(".resources") ?? true)
                    return null; // weird bug in CM?

                // A simple name such as Foo becomes Foo.dll; a name already ending in .dll in any
                // case is kept as is.
                if (!asmName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    asmName += ".dll";

                // Check app directory
                var dllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, asmName);
                if (File.Exists(dllPath))
                    return Load(asmName, dllPath, args);

                // Check referencing assembly directory
                if (args.RequestingAssembly != null && !args.RequestingAssembly.IsDynamic && !args.RequestingAssembly.FullName.StartsWith("ℛ*"))
                {
                    var path = args.RequestingAssembly.Location;
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        dllPath = Path.Combine(Path.GetDirectoryName(path), asmName);
                        if (File.Exists(dllPath))
                            return Load(asmName, dllPath, args);
                    }
                }

                // Try any other plugin locations
                var view = IoC.Get<ISolutionCenterView>(null);
                if (view?.ActiveItem != null)
                {
                    dllPath = Path.Combine(Path.GetDirectoryName(view.ActiveItem.GetType().Assembly.Location), asmName);
                    if (File.Exists(dllPath))
                        return Load(asmName, dllPath, args);
                }

                // A null view or plugin list gives an empty sequence, so this loop simply runs
                // zero times.
                var locals = view?.Plugins?.Where(p => p.IsLocalPlugin) ?? Enumerable.Empty<PluginCardViewModel>();
                foreach (var p in locals)
                {
                    dllPath = Path.Combine(Path.GetDirectoryName(p.Plugin.GetType().Assembly.Location), asmName);
                    if (File.Exists(dllPath))
                        return Load(asmName, dllPath, args);
                }

                Log.Debug("AssemblyResolve Failed : " + args.Name);
                return null;
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown from the event, so a failed search ends as an
                // ordinary unresolved assembly.
                Log.Warn("AssemblyResolve Failed", e);
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string for a null requester so the log line in Load still reads
        /// cleanly.
        /// </summary>
        private string Requested(Assembly asm)
        {
            if (asm == null)
                return string.Empty;

            return "RequestedBy:" + asm.GetName().Name;
        }

        /// <summary>
        /// Loads by file path with LoadFrom after logging the short name, requester, path and full
        /// requested name.
        /// </summary>
        private Assembly Load(string name, string assemblyPath, ResolveEventArgs args)
        {
            Log.Debug($"AssemblyResolve Loaded : {name} {Requested(args.RequestingAssembly)} From:{assemblyPath} Assembly:{args.Name}");
            return Assembly.LoadFrom(assemblyPath);
        }

        /// <summary>
        /// Parts come only from the entry assembly's catalog; everything else enters the container
        /// as exported values.
        /// </summary>
        protected override void Configure()
        {
            var catalog = new AggregateCatalog
            {
                Catalogs =
                {
                    new AssemblyCatalog(Assembly.GetEntryAssembly())
                }
            };

            var baseProvider = new CatalogExportProvider(catalog);
            Container = new CompositionContainer(baseProvider);
            // Pointing the catalog provider back at the container lets catalog parts import values
            // that are only added through batches, here and later in OnStartup.
            baseProvider.SourceProvider = Container;

            // All shared instances go into one batch so they are composed in a single step before
            // base.Configure runs.
            var batch = new CompositionBatch();

            BindServices(batch);

            // Add CatalogExportProvider as exported value, so that it can be injected to plugins associated module
            AttributedModelServices.AddExportedValue(batch, baseProvider);

            Container.Compose(batch);

            base.Configure();
        }

        /// <summary>
        /// Creates the ApplicationReady instance that OnStartup signals at the end and keeps the
        /// user cache that OnStartup and OnLogout reuse. Without a type argument the contract name
        /// comes from the argument's static type, so BlobCache.Secure is found as ISecureBlobCache
        /// and the user cache as IBlobCache.
        /// </summary>
        private void BindServices(CompositionBatch batch)
        {
            _applicationReady = new ApplicationReady();
            _userBlobCache = BlobCache.UserAccount;

            AttributedModelServices.AddExportedValue(batch, Serilog.Log.Logger);
            AttributedModelServices.AddExportedValue(batch, Client);
            AttributedModelServices.AddExportedValue<IApplicationReady>(batch, _applicationReady);
            AttributedModelServices.AddExportedValue<IWindowManager>(batch, new WindowManager());
            AttributedModelServices.AddExportedValue<IAuthenticationSettingsStorage>(batch, _settingsStorage);
            AttributedModelServices.AddExportedValue<IAuthManager>(batch, _authManager);
            AttributedModelServices.AddExportedValue<IEventAggregator>(batch, new EventAggregator());
            AttributedModelServices.AddExportedValue<IAdvancedDebugging>(batch, new AdvancedDebugging());
            AttributedModelServices.AddExportedValue(batch, BlobCache.Secure);
            AttributedModelServices.AddExportedValue(batch, _userBlobCache);
            AttributedModelServices.AddExportedValue<IDeepLinkProvider<DeepLinkArgs>>(batch, _deepLinkProvider);
            AttributedModelServices.AddExportedValue(batch, _diagnosticLoggingHandlerFactory);
            AttributedModelServices.AddExportedValue(batch, Log);
        }

        /// <summary>
        /// A non-empty key takes precedence over the service type as contract name; for example a
        /// null key with service IShell looks up the IShell contract. The first export is returned
        /// when several match, and an exception is thrown when none do.
        /// </summary>
        protected override object GetInstance(Type service, string key)
        {
            // MEF can't return null
            if (string.IsNullOrEmpty(key) && service == null)
                return null;

            var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            try
            {
                var exports = Container.GetExportedValues<object>(contract);

                if (exports.Any())
                    return exports.First();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Each loader exception is logged before rethrowing, since the outer exception
                // alone does not name the types that failed.
                foreach (var load in ex.LoaderExceptions)
                    Log.Warn(load);
                throw;
            }
            Log.Error("Could not locate any instances of contract " + contract + ".");
            throw new Exception("Could not locate any instances of contract " + contract + ".");
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            // Returns an empty sequence rather than throwing when nothing is exported for the
            // contract.
            return Container.GetExportedValues<object>(AttributedModelServices.GetContractName(service));
        }

        protected override void BuildUp(object instance)
        {
            // Satisfies imports once on an existing object; later compositions do not update it.
            AttributedModelServices.SatisfyImportsOnce(Container, instance);
        }

        /// <summary>
        /// Async void, so the final rethrow in the outer catch surfaces on the dispatcher after
        /// logging.
        /// </summary>
        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                UriSchemeRegister.CheckAndUpdateRegistry(_uriSchemeName);
                // Runs before the login window is shown so a requested tenancy address or
                // organization is already stored.
                await ProcessLoginRelatedDeepLinkParameters();

                // Display the login page
                var login = await ShowLogin();

                // While we're at the login center, check for and update the Solution Center 
                await CheckForAndApplyUpdates(login);

                // Now login...
                IUserInfoProvider result;
                // A login failure is shown to the user, tracked and rethrown, ending startup
                // through the outer catch.
                try
                {
                    result = await login.LoginAsync();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    MessageBox.Show(ex.Message, Properties.Resources.Error_Loging_in);
                    Client.TrackException(ex);
                    throw;
                }
                // After initial login, just show login splash screen while checking for updates and installing plugins
                await login.ShowLoadingProgress(Resources.Checking_Updates);

                // Things are now in a logged in state
                var authenticator = new UserAuthenticator(result, result.User.TenantInfo.RequiredServiceResource("Tenancy"));
                // The signed-in user and its authenticator become container exports only here, so
                // parts importing IUserInfoProvider or IAuthenticator cannot be created earlier.
                var batch = new CompositionBatch();
                AttributedModelServices.AddExportedValue<IUserInfoProvider>(batch, result);
                AttributedModelServices.AddExportedValue<IAuthenticator>(batch, authenticator);
                Container.Compose(batch);

                // One handler is shared by the tenant provider and the service model; it sends
                // Windows default credentials and accepts gzip and deflate responses.
                var clientHandler = new HttpClientHandler()
                {
                    UseDefaultCredentials = true,
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                };

                var status = IoC.Get<IProductionStatus>(null);
                ITenantInfoProvider tenantListProvider;
                try
                {
                    // Users of this one tenant id get a provider driven by the authenticator; all
                    // others get one built from the tenant list carried by the user. Both use the
                    // stored tenancy address and an environment chosen from the production status.
                    if (result.User.TenantInfo.TenantId == "pelsavik")
                    {
                        var environment = status.IsProduction ? DeploymentEnvironment.Production : DeploymentEnvironment.Development;
                        tenantListProvider = new ClientMultiTenantTenantInfoProvider(environment, authenticator, clientHandler, await _settingsStorage.GetTenancyServiceUri());
                    }
                    else
                    {
                        var environment = status.IsProduction ? DeploymentEnvironment.Production : DeploymentEnvironment.Development;
                        tenantListProvider = new ClientManyTenantTenantInfoProvider(environment, result.User.Tenants, clientHandler, await _settingsStorage.GetTenancyServiceUri());
                    }
                }
                catch (Exception)
                {
                    // If either provider cannot be built, the user is logged out and OnLogout
                    // restarts the application, so nothing after this point runs.
                    await result.LogoutAsync(); 
                    OnLogout(null, null); 
                    return;
                }

                try
                {
                    // Create the ServiceModel
                    var serviceModel = new ArcFmServices(new ArcFmServicesConfig(authenticator, tenantListProvider, clientHandler));

                    //Create a batch (to ensure notifications sent AFTER injection) as add to MEF.
                    batch = new CompositionBatch();
                    AttributedModelServices.AddExportedValue(batch, serviceModel);
                    Container.Compose(batch);

                    // Scopes are refreshed only once the service model exists; on failure the user
                    // keeps the scopes from login.
                    await UpdateUserScopes(serviceModel, result);

                    // Subscribed only after the service model is set up, so later logouts go
                    // through OnLogout and restart the application.
                    result.LoggedOut += OnLogout;

                    // Kept so the restarts in OnLogout and after an update can pass the original
                    // startup arguments.
                    _priorStartupEventArgs = e;

                    // Check if debug mode enabled
                    var advanceDebug = IoC.Get<IAdvancedDebugging>(null);

                    bool skipPluginLoad = false;
                    // Check for cmd line arguments.
                    var args = Environment.GetCommandLineArgs();
                    // Any argument starting with -skiploadingplugins, compared in lower case, sets
                    // the flag; for example -SkipLoadingPlugins=true matches.
                    if (args.Length > 1)
                    {
                        // First argument is just the path to the SC.
                        // Are we in command line mode?
                        skipPluginLoad = args.Any(arg => arg.ToLower().StartsWith("-skiploadingplugins"));
                    }

                    // Load and install plugins
                    _notificationService = IoC.Get<INotificationService>(null);

                    var tenants = ((IInternalTenantListProvider)tenantListProvider).ListTenantResources();
                    // Collects the apps of all tenants and keeps the first per name, so two
                    // tenants both listing an app named X yield one X taken from the earlier
                    // tenant. The query is deferred and runs whenever the plugin manager
                    // enumerates it.
                    var auth0Apps = from t in tenants
                        from x in t.Auth0Apps
                        group x by x.Name
                        into g
                        select g.First();

                    try
                    {
                        // Awaits the install validation started in the constructor; a negative
                        // result shows a message and shuts down, while an exception from the task
                        // is only logged and startup continues.
                        await _validation;
                        if (!ApplicationValidation.IsValid)
                        {
                            Log.Error("Validation Failed");
                            MessageBox.Show(Resources.SignatureValidationFailed);
                            Application.Current.Shutdown();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    // Plugin cache reuses the user blob cache, shared assemblies are named from
                    // the charting and NuGet versioning libraries, and CheckForCommandLinePlugins
                    // and the login window's status update are passed in as callbacks.
                    var config = new PluginManagerConfiguration()
                    {
                        ApplicationName = BlobCache.ApplicationName,
                        AssemblySource = new CaliburnAssemblySource(),
                        Cache = new PluginCache(_userBlobCache),
                        IsProduction = login.IsProduction,
                        IsDebugEnabled = advanceDebug.IsEnabled,
                        SkipLoadingPlugins = skipPluginLoad,
                        KvStorageClient = serviceModel.KvStorage(result.User.TenantId),
                        UserInfoProvider = result,
                        Auth0Apps = auth0Apps,
                        TenantId = result.User.TenantId,
                        SharedAssemblies = SharedTypesProvider.SharedAssemblyNames(
                            typeof(LiveCharts.Wpf.Axis).Assembly,
                            typeof(LiveCharts.AxisCore).Assembly,
                            typeof(NuGet.Versioning.SemanticVersion).Assembly
                        ),
                        PreInitializationAction = CheckForCommandLinePlugins,
                        StatusUpdate = login.UpdateStatus
                    };

                    await login.ShowLoadingProgress(Resources.Installing_Plugins);

                    // The plugin manager and its configuration are composed before the module
                    // manager is resolved on the next lines.
                    _pluginManager = new PluginManager(config);
                    // Now add the plugin manager to MEF
                    batch = new CompositionBatch();
                    AttributedModelServices.AddExportedValue(batch, _pluginManager);
                    AttributedModelServices.AddExportedValue(batch, config);
                    Container.Compose(batch);

                    _moduleManager = IoC.Get<IModuleManager>();
                    // Module startup is awaited before Setup runs.
                    await _moduleManager.OnStartup(e);
                    _moduleManager.Setup();
                    
                    // Now that we have completely configured the service (including plugins), we can
                    // create, set, and start up a named pipe to communicate incoming Deep Link Args.
                    DeepLinkNamedPipeFactory.StartNamedPipe(IoC.Get<DeepLinkProcessorModule>(), "SolutionCenter");

                    try
                    {
                        // Awaits plugin initialization and reports load time with its flags; any
                        // failure here is only logged and the shell is still shown.
                        var notification = await _pluginManager.InitializationNotifier;
                        await login.ShowLoadingProgress(Resources.Starting);
                        Client.TrackMetric(name: "InitializePlugins", value: notification.LoadTime, properties: new Dictionary<string, string>
                        {
                            { "Updates_Found", notification?.UpdatesFound.ToString() },
                            { "Skipped_Loading_Plugins", notification?.SkippedLoadingPlugins.ToString() },
                            { "NuGet_Client_Version", true.ToString() }
                        });
                    }
                    catch (Exception err)
                    {
                        Log.Error(err);
                    }

                    // The theme and saved window state are applied before the root view is
                    // displayed, and only when the shell is a ShellViewModel.
                    var theme = await GetConfiguredTheme();
                    if (IoC.Get<IShell>() is ShellViewModel shell)
                    {
                        shell.SetShellTheme(theme);
                        await shell.ReadWindowStateFromCache();
                    }
                    
                    // Show shell
                    await DisplayRootViewForAsync<IShell>();

                    // The login window closes only after the shell is on screen.
                    await login.Close();

                    _applicationReady.OnApplicationReady();
                }
                catch (Exception ex)
                {
                    // Any failure from service model creation to shell display logs out and
                    // restarts the application.
                    Log.Error(ex);
                    await result.LogoutAsync();
                    OnLogout(null, null);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Replaces the user's scopes with those the access service reports for the user's tenant;
        /// a failure only logs a warning.
        /// </summary>
        private async Task UpdateUserScopes(ArcFmServices arcFm, IUserInfoProvider results)
        {
            try
            {
                var scopesResult = await arcFm.Access(results.User.TenantId).Roles.GetMyScopesAsync();
                results.User.Scopes = scopesResult.Scopes.ToList();
            }
            catch (Exception e)
            {
                Log.Warn("Could not retrieve latest scope values: " + e.Message);
            }
        }

        /// <summary>
        /// Runs the update check while a background loop polls every 500 ms and, while an update is
        /// in progress, shows an update-found message on the login window. Stopping the flag ends
        /// the loop, and an applied update leads to a message, a two-second pause and a restart.
        /// </summary>
        private async Task CheckForAndApplyUpdates(LoginWindowViewModel login)
        {
            var appUpdate = IoC.Get<IAppUpdate>(null);

            _checkingForUpdates = true; // start async monitoring to popup a notification on login screen that an update has been found
#pragma warning disable 4014
            // Not awaited on purpose (warning 4014 is suppressed); the loop runs until
            // _checkingForUpdates is false.
            Task.Run(async () =>
            {
                while (true)
                {
                    if (_checkingForUpdates == false)
                        return;

                    if (appUpdate.IsUpdating)
                    {
                        // Marshalled to the UI thread because the login window view model is
                        // updated from this pool thread.
                        Application.Current.Dispatcher.Invoke(async () =>
                            {
                                await login.ShowLoadingProgress(Resources.UpdateFound_Label);
                            });
                    }

                    await Task.Delay(500);
                }
            });
#pragma warning restore 4014

            using (var timer = new MetricTimer("CheckForAppUpdate"))
            {
                var successful = true;
                // A failed check is recorded on the timer and shown as a warning notification
                // instead of stopping startup.
                try
                {
                    await appUpdate.CheckStatusAndUpdate();
                }
                catch (Exception e)
                {
                    timer.Properties.Add("ExceptionMessage", e.Message);
                    successful = false;
                    var notificationService = IoC.Get<INotificationService>(null);
                    notificationService?.AddMessage(new InfoNotificationViewModel(Resources.ErrorCheckingForAppUpdate, NotificationType.Warning), true);
                }

                timer.Properties.Add("UpdateFound", appUpdate.UpdateHasBeenApplied.ToString());
                // If we have found an update (and applied it), we are successful
                // We are also successful if updates were found and installed or not
                // We are unsuccessful if we are UNABLE to update the app
                timer.Properties.Add("Successful", (appUpdate.LastException == null && successful).ToString());
            }

            // The polling loop may run one more 500 ms tick before it sees this.
            _checkingForUpdates = false;
            
            if (appUpdate.UpdateHasBeenApplied)
            {
                await login.ShowLoadingProgress(Resources.UpdateAppliedRestarting_Label);
                await Task.Delay(2000);
                IoC.Get<IRestarter>(null).ShutdownAndRestartApplication(_priorStartupEventArgs);
            }

        }

        /// <summary>
        /// Applies deep-link values that affect login: the tenancy service address and the
        /// organization name.
        /// </summary>
        private async Task ProcessLoginRelatedDeepLinkParameters()
        {
            Log.Debug($"Processing login related deep link args: {JsonConvert.SerializeObject(_deepLinkProvider.DeepLinkArgs)}");
            if (_deepLinkProvider.DeepLinkRequested)
            {
                // Operator precedence makes this HasValue && ((stored address is not production) ^
                // UseDev); for example a production address with UseDev true gives false ^ true,
                // so the dev address is stored, while UseDev false gives false ^ false and nothing
                // changes.
                if (_deepLinkProvider.DeepLinkArgs.UseDevTenancyService.HasValue &&
                    await _settingsStorage.GetTenancyServiceUri() != "https://tenancy.company.example" ^ _deepLinkProvider.DeepLinkArgs.UseDevTenancyService.Value)
                {
                    await _settingsStorage.SetTenancyServiceUri(_deepLinkProvider.DeepLinkArgs.UseDevTenancyService.Value
                        ? "https://tenancy-dev.company.example"
                        : "https://tenancy.company.example");
                }

                // Without an organization name there is nothing more to apply.
                if (string.IsNullOrWhiteSpace(_deepLinkProvider.DeepLinkArgs.OrganizationName)) return;

                // For a different organization, each cached token's access-token expiration is set
                // to one day before now, then the user and the new organization name are stored.
                if (_deepLinkProvider.DeepLinkArgs.OrganizationName != await _settingsStorage.GetOrganizationNameAsync())
                {
                    var user = await _settingsStorage.GetUserAsync();
                    user?.TokenCache?.Apply(t => t.Value.AccessTokenExpiration = DateTime.UtcNow.Subtract(TimeSpan.FromDays(1)));

                    await _settingsStorage.SetUserAsync(user);
                    await _settingsStorage.SetOrganizationNameAsync(_deepLinkProvider.DeepLinkArgs.OrganizationName);
                }

            }
        }

        /// <summary>
        /// Passed to the plugin manager as PreInitializationAction. Each argument starting with
        /// -installplugin, compared in lower case, names a file after its last '=':
        /// -installplugin=C:\p\X.dll gives C:\p\X.dll, while an argument without '=' yields the
        /// whole argument. Files that do not exist are skipped, and load failures become error
        /// notifications.
        /// </summary>
        private async Task CheckForCommandLinePlugins(IPluginManager pluginManager)
        {
            // Check for cmd line arguments.
            var args = Environment.GetCommandLineArgs();

            // Returns when only the executable path is present.
            if (!args.Any() || args.Length <= 1)
                return;

            // First argument is just the path to the SC.

            foreach (var arg in args)
            {
                // New plugins.
                if (arg.ToLower().StartsWith("-installplugin"))
                {
                    var dll = arg.Split('=').Last();

                    if (File.Exists(dll))
                    {
                        try
                        {
                            await pluginManager.LoadPlugin(dll, true);
                        }
                        catch (Exception e)
                        {
                            // _notificationService is assigned in OnStartup before the plugin
                            // configuration holding this callback is built.
                            _notificationService.AddMessage(new ErrorNotificationViewModel("Can not load plugin: " + dll, e, "CheckForCommandLinePlugins"), true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assemblies Caliburn.Micro searches for views and view models; Distinct drops repeats
        /// when several of the listed types live in the same assembly.
        /// </summary>
        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            return new List<Assembly>
            {
                Assembly.GetExecutingAssembly(),
                typeof(IModule).Assembly, // For commons
                typeof(LoginViewModel).Assembly, // For auth desktop
                typeof(ConfirmingActionPanelViewModel).Assembly, // For desktop common
                typeof(AuthManager).Assembly, // For auth
                typeof(ConfirmationDialogViewModel).Assembly, // For desktop
                typeof(AuthenticationSettingsStorage).Assembly, // For AuthenticationSettingsStorage
                typeof(GroupPrivilegeEvaluator).Assembly, // For Auth
                typeof(JsonEditorViewModel).Assembly, // For JsonEditor
                typeof(ITenantListProvider).Assembly // For Contracts
            }.Distinct();
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            base.OnExit(sender, e);
            // Null when startup never reached the module manager, so teardown is skipped.
            _moduleManager?.TearDown();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the static container shared by all bootstrapper members; the disposing flag is
        /// not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            Container?.Dispose();
        }

        /// <summary>
        /// Reads the stored theme through the settings manager resolved from the container.
        /// </summary>
        private static async Task<WindowsPresentation.Theme> GetConfiguredTheme()
        {
            var settingsManager = IoC.Get<ApplicationSettingsManager>();
            return await settingsManager.GetThemeAsync();
        }

        /// <summary>
        /// The view model is reset and its initialization awaited before the window is shown, and
        /// the same instance is returned for the rest of startup.
        /// </summary>
        private static async Task<LoginWindowViewModel> ShowLogin()
        {
            var login = IoC.Get<LoginWindowViewModel>();
            login.Reset();
            await login.Initialized;
            await IoC.Get<IWindowManager>().ShowWindowAsync(login);
            return login;
        }

        /// <summary>
        /// Clears the stored last selected tab so the restarted application opens without it, then
        /// restarts with the original startup arguments; also called directly with null arguments
        /// after startup failures.
        /// </summary>
        private async void OnLogout(object sender, EventArgs e)
        {
            await _userBlobCache.InsertObject("LastSelectedTab", "");

            // Restart the app.
            IoC.Get<IRestarter>().ShutdownAndRestartApplication(_priorStartupEventArgs);
        }
    }
}
