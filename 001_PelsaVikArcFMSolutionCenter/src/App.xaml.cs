/*
 * Sets up telemetry and Serilog logging, reads any deep link from the command line, and derives
 * the instance name, pipe service URI and a per-session mutex name from it. The named mutex
 * decides whether this process runs at all: a second launch with the same name forwards its deep
 * link to the running copy over a named pipe and exits after two seconds. The first launch keeps
 * the mutex handle open for its whole life, registers its icons and puts a Bootstrapper into the
 * application resources. Restart, exit and dispatcher-exception paths each dispose the handle so a
 * later launch can become the first copy.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Akavache;
using Caliburn.Micro;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.Client.DeepLinking;
using PelsaVik.Desktop.Common.DeepLinking;
using PelsaVik.WindowsPresentation;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.ApplicationInsights.TelemetryConverters;
using Serilog.Sinks.SystemConsole.Themes;
using Squirrel;

namespace PelsaVik.ArcFMSolutionCenter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Pipe name a second launch connects to when it hands its deep link to the running copy.
        /// </summary>
        internal const string PipeName = "SolutionCenter";

        /// <summary>
        /// Open for the life of the running copy; the mutex's existence, not its ownership, is what
        /// other launches test for.
        /// </summary>
        private static Mutex _m;

        /// <summary>
        /// Disposes the handle before relaunching, so the new process, started after the two-second
        /// delay, finds no mutex and starts as the first copy. If Squirrel's RestartApp throws, the
        /// app shuts down on the UI thread and starts its own executable with the same arguments.
        /// </summary>
        public static void RestartApplication(string arguments)
        {
            _m?.Dispose();

            Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(t =>
            {
                try
                {
                    UpdateManager.RestartApp(null, arguments);
                }
                catch (Exception)
                {
                    Current.Dispatcher.Invoke(() => Current.Shutdown());
                    Process.Start(ResourceAssembly.Location, arguments);
                }
            });
        }

        public App()
        {
            // Loads App.xaml first, so its resources are in place before the ones added below (the
            // call Main makes after construction then does nothing).
            InitializeComponent();

            TelemetryConfiguration.Active.InstrumentationKey = ApplicationInsightsApiKey.GetApiKey();
            TelemetryConfiguration.Active.TelemetryChannel = new PersistenceChannel();

            Log.Logger = new LoggerConfiguration()
                .ReadFrom.AppSettings() // from app.config
                .WriteTo.Console(LogEventLevel.Verbose, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                theme: AnsiConsoleTheme.Code)
                .WriteTo.ApplicationInsights(TelemetryConfiguration.Active, new TraceTelemetryConverter()) // to application insights
                .CreateLogger();

            Common.Logging.LogManager.Adapter = new LoggerFactoryFactoryAdapter(Log.Logger);

            var deepLinkProvider = new DeepLinkProvider<DeepLinkArgs>();
            deepLinkProvider.ProcessDeepLinkArgs(Environment.GetCommandLineArgs());

            var instanceName = DetermineInstanceNameFromCommandLine(deepLinkProvider);

            // For example, instance name "Dev" gives "ArcFMSolutionCenter-Dev"; null, empty or
            // blank gives plain "ArcFMSolutionCenter".
            InstanceName = !string.IsNullOrWhiteSpace(instanceName)
                ? "ArcFMSolutionCenter-" + instanceName
                : "ArcFMSolutionCenter";

            ServiceUri = $"net.pipe://localhost/geospatialSC{instanceName?.ToLower()}";

            DispatcherUnhandledException += Current_DispatcherUnhandledException;

            AppDomain.CurrentDomain.UnhandledException += UnhandledException;

            var processSession = Process.GetCurrentProcess().SessionId;

            // The session id lets each Windows session run its own copy; "Dev" in session 1 gives
            // "arcfmsolutioncenter-devMutex-1".
            var mutexName = $"{InstanceName.ToLower()}Mutex-{processSession}";
            // canOpen is true only when this call created the mutex, which makes this the first
            // copy.
            _m = new Mutex(true, mutexName, out var canOpen);

            //allow multiple instances if there's a requested instance name
            if (!canOpen)
            {
                Log.Information("App is already running. exiting.");

                // From here on only the running copy's handle keeps the mutex in being.
                _m.Dispose();

                if (deepLinkProvider.DeepLinkRequested)
                {
                    // A second launch hands its deep link to the running copy over the named pipe
                    // instead of opening a window. The running copy listens only once signed in,
                    // so this waits as long as that copy holds its mutex.
                    var client = DeepLinkNamedPipeFactory.EstablishChannelToNamedPipe(PipeName);

                    client.SendStartupArgs(new SendStartupArgsParameters
                    {
                        StartupArgs = { deepLinkProvider.DeepLinkArgs.RawArgs }
                    }, () =>
                    {
                        // The handle opened for the check is disposed at once, so the check itself
                        // does not keep the mutex alive.
                        if (!Mutex.TryOpenExisting(mutexName, out var running))
                        {
                            return false;
                        }

                        running.Dispose();
                        return true;
                    });
                }

                // The return skips the rest of the constructor, so no Bootstrapper is created and
                // no window appears before the process exits.
                Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(_ => { Environment.Exit(0); });

                return;
            }

            // Ownership is given up, but the handle stays open, so later launches still find the
            // mutex.
            _m.ReleaseMutex();

            Exit += Current_Exit;


            //Register this app's icons
            ElementResourcesManager.Register(new AssemblyIconResource(GetType().Assembly, "Icons.xaml"));

            var bootstrapper = new Bootstrapper(Dispatcher, deepLinkProvider, InstanceName);
            Resources.Add("Bootstrapper", bootstrapper);

            Log.Debug("App starting - yay!");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Kept in a static property so other code can read the startup arguments.
            StartupArgs = e;
            base.OnStartup(e);
        }

        private void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Error(e.ExceptionObject as Exception, "Application exception.");
        }

        private void Current_Exit(Object sender, ExitEventArgs e)
        {
            _m?.Dispose();
            // the shutdown process isn't 100%, so this it to force a kill of the process when closed
            Environment.Exit(0);
        }

        private void Current_DispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Error(e.Exception, "Application exception.");
            _m?.Dispose();
            // Rethrowing lets the exception end the app after it is logged; the handle is disposed
            // first so a new launch is not turned away.
            throw e.Exception;
        }

        /// <summary>
        /// A deep link's own InstanceName wins. Otherwise the text after the first '-' in the URI
        /// scheme is used, so scheme "arcfm-dev" gives "dev". Without a deep link, the first
        /// argument starting "-instancename" (any case) and holding '=' gives its part after the
        /// last '=': "-instanceName=Dev" gives "Dev". A result of null or blank leaves the app on
        /// its default name.
        /// </summary>
        private static string DetermineInstanceNameFromCommandLine(DeepLinkProvider<DeepLinkArgs> deepLinkProvider)
        {
            string instanceName = null;
            if (deepLinkProvider.DeepLinkRequested)
            {
                if (!string.IsNullOrEmpty(deepLinkProvider.DeepLinkArgs.InstanceName))
                {
                    instanceName = deepLinkProvider.DeepLinkArgs.InstanceName;
                }
                else
                {
                    var idx = deepLinkProvider.DeepLinkArgs.RawUri.Scheme.IndexOf('-');
                    if (idx != -1 && deepLinkProvider.DeepLinkArgs.RawUri.Scheme.Length > idx)
                    {
                        instanceName = deepLinkProvider.DeepLinkArgs.RawUri.Scheme.Substring(idx + 1);
                    }
                }
            }
            else
            {
                instanceName = Environment.GetCommandLineArgs()
                    .FirstOrDefault(arg => arg.ToLower().StartsWith("-instancename") && arg.Contains('='))
                    ?.Split('=').Last();
            }

            return instanceName;
        }

        public static StartupEventArgs StartupArgs { get; private set; }
        public static string ServiceUri { get; private set; }
        public static string InstanceName { get; private set; }
    }
}
