using System;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using ESRI.ArcGIS.esriSystem;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Tests;
using PelsaVik.Redlining.ArcGisDesktop;
using PelsaVik.Redlining.ArcGisDesktop.AppExtensions;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;
using PelsaVik.Redlining.ArcGisDesktop.Authentication;
using PelsaVik.Redlining.ArcGisDesktop.ViewModels;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Tests;
using PelsaVik.UserAgent.Sdk;
using UserEventArgs = PelsaVik.Redlining.ArcGisDesktop.Authentication.UserEventArgs;

namespace PelsaVik.Redlining.ArcGisDesktop.Tests
{
    /// <summary>
    /// The add-in's parts as RedliningExtension.Startup joins them (its sign-in handlers included),
    /// short of its WPF application; the sign-in agent signs in the stub's seeded user.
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
        }

        public AddIn(StubServer stub)
        {
            var authenticator = new SSOAuthenticator(x =>
            {
                x.AppName = "SolutionCenter";
                x.ServicesToLoginTo = new[] { "Access", "Redlining" };
                x.MinimumAllowedRoles = new[] { "Admin", "Coordinator", "Analyst" };
                x.Settings = new MemorySettingsStorage { OrganizationName = "acme", TenancyServiceUri = stub.BaseUrl + "/tenancy/" };
                x.SignInHost = new PasswordSignInHost();
            });
            Auth = new AuthManagerAdapter(IntPtr.Zero, authenticator, null, new ArcObjectsStatusBar(new StatusBarClass()));
            Redlines = new RedlineManager(new ServiceFactory());
            var extension = new RedliningExtension();
            typeof(RedliningExtension).GetField("_redlineManager", Private).SetValue(extension, Redlines);
            Auth.LoggedIn += Handler(extension, "AuthManagerOnLoggedIn");
            Auth.LoggedOut += Handler(extension, "AuthManagerOnLoggedOut");
        }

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
        /// The pane's view model with what its WPF-bound constructor and LoggedIn handler set (its
        /// list, the user and the redlining client).
        /// </summary>
        public ShowRedlinesViewModel Pane()
        {
            var pane = new ShowRedlinesViewModel();
            typeof(ShowRedlinesViewModel).GetField("<Items>k__BackingField", Private).SetValue(pane, new BindableCollection<RedlinesViewModel>());
            typeof(ShowRedlinesViewModel).GetField("_loggedInUser", Private).SetValue(pane, User);
            typeof(ShowRedlinesViewModel).GetField("_redliningServiceClient", Private).SetValue(pane, Client);
            return pane;
        }

        /// <summary>
        /// A card as the pane lists it: made, filled from its assignment and added.
        /// </summary>
        public async Task<RedlinesViewModel> Card(ShowRedlinesViewModel pane, AssignmentResource assignment)
        {
            var card = new RedlinesViewModel(assignment, User, pane, Client, null, null);
            await card.UpdateFromResource(assignment);
            pane.Items.Add(card);
            return card;
        }

        public Task<AssignmentResource> Create(string type = AssignmentType.EnterpriseAssignment) =>
            Client.Assignments.CreateAsync(new CreateAssignmentParameters { Title = "Check the redline", AssignmentType = type, AssociatedRedline = Guid.NewGuid() });

        public static T Call<T>(object target, string method) => (T)target.GetType().GetMethod(method, Private).Invoke(target, null);

        public static void Set(object target, string field, object value) => target.GetType().GetField(field, Private).SetValue(target, value);

        private static EventHandler<UserEventArgs> Handler(RedliningExtension extension, string method) =>
            (EventHandler<UserEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<UserEventArgs>), extension, typeof(RedliningExtension).GetMethod(method, Private));
    }
}
