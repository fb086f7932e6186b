/*
 * Wires up the redlining add-in when the host loads it. Startup creates the assembly resolver,
 * global exception logging, cache name, connectivity service, sign-on authenticator, auth adapter,
 * service factory and redline manager. It composes them into a MEF container and, if no WPF
 * Application exists yet, creates one holding a bootstrapper over that container. Login, logout
 * and token-refresh events from the auth adapter are passed on to the redline manager. Shutdown
 * undoes the hookups, flushes the blob cache within a time limit and forces a garbage collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Akavache;
using Caliburn.Micro;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using PelsaVik.InternetStatus;
using PelsaVik.InternetStatus.Contracts;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;
using PelsaVik.Redlining.ArcGisDesktop.Authentication;
using PelsaVik.Redlining.ArcGisDesktop.Interfaces;
using PelsaVik.UserAgent.Sdk;
using AppHost = System.ComponentModel.Composition.Hosting;
using Auth = PelsaVik.Redlining.ArcGisDesktop.Authentication;

namespace PelsaVik.Redlining.ArcGisDesktop.AppExtensions
{
    /// <summary>
    /// These COM attributes give the class a fixed CLSID and ProgID so the host can create it, and
    /// ClassInterfaceType.None exposes it only through the interfaces it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A69F570F-83FF-4EAE-8919-1613BD0C63C2")]
    [ProgId("SEGeo.RedliningExtension")]
    [ComVisible(true)]
    [AutomationProxy(true)]
    public class RedliningExtension : IExtension
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private AppHost.CompositionContainer _container;
        private AuthManagerAdapter _authManager;
        private ServiceFactory _serviceFactory;
        private RedlineManager _redlineManager;
        private IApplication _application;
        private IInternetStatusService _internetStatus;
        private AssemblyResolver _assemblyResolver;

        #region Component Category Registration
        /// <summary>
        /// Runs during COM registration and registers this class's CLSID key via MxExtension;
        /// UnregisterFunction removes it. The {0:B} format writes the GUID in braces.
        /// </summary>
        [ComRegisterFunction]
        [ComVisible(false)]
        public static void RegisterFunction(Type registerType)
        {
            MxExtension.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{0:B}", registerType.GUID));
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        public static void UnregisterFunction(Type registerType)
        {
            MxExtension.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{0:B}", registerType.GUID));
        }

        #endregion

        string IExtension.Name => "ArcFM Redlining Extension";

        /// <summary>
        /// The order is fixed: the resolver and exception handlers come first so later loads and
        /// failures are covered, and every field ConfigureMef exports is set before it runs. Any
        /// exception is logged and rethrown to the host.
        /// </summary>
        void IExtension.Startup(ref object initializationData)
        {
            try
            {
                Log.Info("IExtension::Startup");
                _application = initializationData as IApplication;
                _assemblyResolver = new AssemblyResolver(new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    //Remove the following 3 paths from resolution because they don't exist for the net461 framework, results in log spam
                    "Akavache.Mac",
                    "Akavache.Deprecated",
                    "Akavache.Mobile"
                });
                SetupUnhandledExceptionHandlers();

                // Set before any cache access so cached data is stored under this application
                // name.
                BlobCache.ApplicationName = "PelsaVik.Redlining.ArcGisDesktop";
                
                var arcFmHwnd = new IntPtr(_application.hWnd);

                #region Base service initialization
                // Started before the auth adapter is built, because the adapter reads its
                // connectivity status when deciding whether to offer the user-agent install.
                _internetStatus = new InternetStatusService(null);
                _internetStatus.Startup();

                var authenticator = new SSOAuthenticator(x =>
                {
                    x.AppName = "ArcFM Mobile (OIDC)";
                    x.ServicesToLoginTo = new[] { "Access", "TaskServices", "Redlining" };

                    x.MinimumAllowedRoles = new[] { "Admin", "Coordinator", "Analyst" };
                });
                var statusBar = new ArcObjectsStatusBar(_application.StatusBar);

                // The host window handle becomes the owner passed to the login call, and the three
                // subscriptions are undone in Shutdown.
                _authManager = new AuthManagerAdapter(arcFmHwnd, authenticator, _internetStatus, statusBar);
                _authManager.LoggedIn += AuthManagerOnLoggedIn;
                _authManager.LoggedOut += AuthManagerOnLoggedOut;
                _authManager.TokenRefreshed += AuthManagerOnTokenRefreshed;

                _serviceFactory = new ServiceFactory();
                _redlineManager = new RedlineManager(_serviceFactory);
                #endregion

                ConfigureMef();

                // Only one WPF Application may exist per AppDomain, so one is created only when
                // none is present. OnExplicitShutdown keeps it alive when its windows close.
                if (System.Windows.Application.Current == null)
                {
                    var app = new System.Windows.Application()
                    {
                        ShutdownMode = ShutdownMode.OnExplicitShutdown
                    };

                    var bootstrapper = new Bootstrapper(app.Dispatcher, _container);
                    app.Resources.MergedDictionaries.Add(new ResourceDictionary()
                    {
                        Source = new Uri("pack://application:,,,/PelsaVik.WindowsPresentation;component/Themes/Generic.xaml")
                    });

                    // Stores the bootstrapper as an application resource under the key
                    // Bootstrapper.
                    app.Resources.Add("Bootstrapper", bootstrapper);
                }
            }
            catch (Exception e)
            {
                Log.Error("IExtension::Startup failed", e);
                throw;
            }
        }

        private class InternetStatusService : InternetStatusServiceBase
        {
            public InternetStatusService(Common.Logging.ILog log) : base(log)
            {
            }
        }

        private void ConfigureMef()
        {
            var catalogExportProvider = new AppHost.CatalogExportProvider(
                new AppHost.AssemblyCatalog(Assembly.GetExecutingAssembly()));

            _container = new AppHost.CompositionContainer(catalogExportProvider);
            // Pointing the catalog provider back at the container lets parts from this assembly
            // import the values added in the batch below.
            catalogExportProvider.SourceProvider = _container;

            var batch = new AppHost.CompositionBatch();

            batch.AddExportedValue(catalogExportProvider);
            batch.AddExportedValue<IWindowManager>(new WindowManager());
            // The auth adapter is exported twice, as its own type and as ILoginManager, so both
            // contracts resolve to the same instance.
            batch.AddExportedValue(_authManager);
            batch.AddExportedValue(_serviceFactory);
            batch.AddExportedValue(_redlineManager);
            batch.AddExportedValue<ILoginManager>(_authManager);
            batch.AddExportedValue(_application);

            _container.Compose(batch);
        }

        private void SetupUnhandledExceptionHandlers()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
        }

        /// <summary>
        /// SetObserved keeps the task scheduler from escalating the exception after it is logged.
        /// </summary>
        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Error("Unobserved Task Exception", e.Exception);
            e.SetObserved();
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs the exception; it cannot stop the runtime from terminating.
            Log.Error("Unhandled exception (AppDomain)", (Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Expects Startup to have completed, because the auth adapter is used here without a null
        /// check.
        /// </summary>
        void IExtension.Shutdown()
        {
            Log.Info("IExtension::Shutdown");
            _internetStatus?.Shutdown();
            _authManager.LoggedIn -= AuthManagerOnLoggedIn;
            _authManager.LoggedOut -= AuthManagerOnLoggedOut;
            _authManager.TokenRefreshed -= AuthManagerOnTokenRefreshed;

            // flush the cache to disk
            Log.Debug(Task.Run(BlobCache.Shutdown).Wait(TimeSpan.FromSeconds(10))
                ? "BlobCache.Shutdown complete"
                : "BlobCache.Shutdown timeout");

            // Handlers are removed only after the cache flush, which waits up to 10 seconds on the
            // thread pool and continues on timeout, so failures during the flush are still logged.
            TeardownUnhandledExceptionHandlers();

            Log.Info("Shutdown... forcing GC collect");
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void TeardownUnhandledExceptionHandlers()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
        }

        /// <summary>
        /// Initialize receives the tenant info, or null when the user is null, and runs before the
        /// user is set.
        /// </summary>
        private void AuthManagerOnLoggedIn(object sender, UserEventArgs e)
        {
            var user = e.User;
            var redlineManager = _redlineManager;
            
            redlineManager.Initialize(user?.TenantInfo);
            redlineManager.SetAuthenticationInformation(user);
        }

        private void AuthManagerOnLoggedOut(object sender, System.EventArgs e)
        {
            _redlineManager.SetAuthenticationInformation(null);
        }

        /// <summary>
        /// A refresh replaces the user held by the redline manager without calling Initialize
        /// again.
        /// </summary>
        private void AuthManagerOnTokenRefreshed(object sender, UserEventArgs e)
        {
            _redlineManager.SetAuthenticationInformation(e.User);
        }
    }
}
