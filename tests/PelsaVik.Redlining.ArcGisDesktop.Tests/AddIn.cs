using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ESRI.ArcGIS.Framework;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Tests;
using PelsaVik.Redlining.ArcGisDesktop.AppExtensions;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;
using PelsaVik.Redlining.ArcGisDesktop.Authentication;
using PelsaVik.Redlining.ArcGisDesktop.ViewModels;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Tests;
using PelsaVik.UserAgent.Sdk;
using Xunit;
using UserEventArgs = PelsaVik.Redlining.ArcGisDesktop.Authentication.UserEventArgs;

namespace PelsaVik.Redlining.ArcGisDesktop.Tests
{
    /// <summary>
    /// The add-in's parts as RedliningExtension.Startup joins them, with the extension's own sign-in handlers,
    /// on the host's appSettings and UI thread (made in the test method itself, before its first await, so that
    /// the test runs on it); Startup itself cannot run here, as it also creates the WPF application. The sign-in
    /// agent keeps its own settings; only its sign-in page is the test's.
    /// </summary>
    internal sealed class AddIn
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static AddIn()
        {
            // What the host's WPF registers, for the cards' pack URIs; and the cache name Startup sets.
            if (!UriParser.IsKnownScheme("pack"))
            {
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            }
            Akavache.BlobCache.ApplicationName = "PelsaVik.Redlining.ArcGisDesktop.Tests";
            SSOAuthenticator.AgentSignInPage = new PasswordSignInHost();
        }

        public AddIn(StubServer stub, string organization = "acme")
        {
            Configure(stub, organization);
            SynchronizationContext.SetSynchronizationContext(Host);
            var authenticator = new SSOAuthenticator(x =>
            {
                x.AppName = "ArcFM Mobile (OIDC)";
                x.ServicesToLoginTo = new[] { "Access", "TaskServices", "Redlining" };
                x.MinimumAllowedRoles = new[] { "Admin", "Coordinator", "Analyst" };
            });
            Auth = new AuthManagerAdapter(IntPtr.Zero, authenticator, null, new ArcObjectsStatusBar(new ApplicationClass().StatusBar));
            Redlines = new RedlineManager(new ServiceFactory());
            var extension = new RedliningExtension();
            typeof(RedliningExtension).GetField("_redlineManager", Private).SetValue(extension, Redlines);
            Hook(extension, "AuthManagerOnLoggedIn", "AuthManagerOnLoggedOut");
        }

        public HostContext Host { get; } = new HostContext();

        public AuthManagerAdapter Auth { get; }

        public RedlineManager Redlines { get; }

        public RedliningServiceClient Client => Redlines.RedliningClient;

        public User User => Auth.LoggedInUser;

        public static async Task<AddIn> SignedIn(StubServer stub)
        {
            var addIn = new AddIn(stub);
            await addIn.Auth.EnsureLoggedIn();
            return addIn;
        }

        /// <summary>
        /// The pane's view model as RedlinePane takes it from the container, short of the WPF collection
        /// view its importing constructor builds: its list, redline manager and sign-in handlers.
        /// </summary>
        private ShowRedlinesViewModel Pane()
        {
            var pane = new ShowRedlinesViewModel();
            typeof(ShowRedlinesViewModel).GetField("<Items>k__BackingField", Private).SetValue(pane, new BindableCollection<RedlinesViewModel>());
            typeof(ShowRedlinesViewModel).GetField("_redlineManager", Private).SetValue(pane, Redlines);
            Hook(pane, "authManager_LoggedIn", "authManager_LoggedOut");
            return pane;
        }

        /// <summary>
        /// The pane, listing on sign-in; its LoggedIn handler ends at the WPF dispatcher (see RedlinePaneTests).
        /// </summary>
        public async Task<ShowRedlinesViewModel> SignedInPane()
        {
            var pane = Pane();
            await Auth.EnsureLoggedIn();
            Assert.IsType<FileNotFoundException>(Host.Thrown());
            return pane;
        }

        public Task<AssignmentResource> Create(string type = AssignmentType.EnterpriseAssignment, AssignmentResource parent = null) =>
            Client.Assignments.CreateAsync(new CreateAssignmentParameters
            {
                Title = "Check the redline", AssignmentType = type, AssociatedRedline = Guid.NewGuid(),
                Parent = parent == null ? null : new ParentAssignmentResource { HRef = parent.HRef }
            });

        /// <summary>Writes the host's appSettings the add-in reads, as the ArcMap example's App.config on the stub's port.</summary>
        private static void Configure(StubServer stub, string organization)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            settings.Clear();
            settings.Add("TenancyServiceUrl", stub.BaseUrl + "/tenancy/");
            if (organization != null)
            {
                settings.Add("OrganizationName", organization);
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private void Hook(object target, string loggedIn, string loggedOut)
        {
            EventHandler<UserEventArgs> Handler(string method) => (EventHandler<UserEventArgs>)Delegate.CreateDelegate(
                typeof(EventHandler<UserEventArgs>), target, target.GetType().GetMethod(method, Private));
            Auth.LoggedIn += Handler(loggedIn);
            Auth.LoggedOut += Handler(loggedOut);
        }
    }

    /// <summary>
    /// The host's UI thread as the add-in's async void handlers need it: it runs what they post and keeps
    /// what they throw, as ArcMap reports it.
    /// </summary>
    internal sealed class HostContext : SynchronizationContext
    {
        private readonly BlockingCollection<Exception> _thrown = new BlockingCollection<Exception>();

        public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => Send(d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            var outer = Current;
            SetSynchronizationContext(this);
            try
            {
                d(state);
            }
            catch (Exception e)
            {
                _thrown.Add(e);
            }
            finally
            {
                SetSynchronizationContext(outer);
            }
        }

        /// <summary>What a handler threw next, waiting up to ten seconds or the given time.</summary>
        public Exception Thrown(TimeSpan? wait = null) => _thrown.TryTake(out var e, wait ?? TimeSpan.FromSeconds(10)) ? e : null;
    }
}
