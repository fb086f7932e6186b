/*
 * Runs PluginManager against key-value storage feeds and package attachments on the stub server.
 * xUnit builds a new instance for each test, so each test gets its own _root, which holds the
 * SQLite plugin cache, the PluginCache package folder and the extracted Plugins folder; Dispose
 * deletes it afterwards. Each test builds a manager with Manager and awaits InitializationNotifier
 * before it reads AvailablePlugins. Only then does it install, uninstall or load. Publish writes a
 * package attachment and a feed entry naming its key, so a published plugin shows up in the
 * pelsavik tenant's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Akavache.Sqlite3;
using Newtonsoft.Json.Linq;
using NuGet.Versioning;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Events;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.ArcFMSolutionCenter.Tests
{
    /// <summary>
    /// The plugin manager on the key-value storage feeds and package attachments of the stub server.
    /// </summary>
    public sealed class PluginTests : StubServerTests, IDisposable
    {
        /// <summary>
        /// Feeds declare a contracts version as "&lt;major&gt;.0.0". Entries built with this major
        /// are listed, and one built with Major + 1 is left out. That is why 2.0.0 loses to
        /// 1.1.0-beta in the first test.
        /// </summary>
        private static readonly int Major = PluginMetaDataExtensions.SCMajorVersion;
        /// <summary>
        /// Created per instance, so no test sees another test's cache or installs.
        /// </summary>
        private readonly string _root = TestServices.TempDirectory();

        /// <summary>
        /// The base class keeps the StubServer passed in here as Stub.
        /// </summary>
        public PluginTests(StubServer stub) : base(stub)
        {
        }

        /// <summary>
        /// Recursive delete of everything the managers wrote under _root, run after each test.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>A manager kept under the test's own folder (the application name is rooted there).</summary>
        private PluginManager Manager(KvStorageClient client, string tenantId, bool skipLoading,
            Func<IPluginManager, Task> preInitialization = null, List<Assembly> assemblies = null) =>
            new PluginManager(new PluginManagerConfiguration
            {
                ApplicationName = Path.Combine(_root, "app"),
                IsProduction = true,
                SkipLoadingPlugins = skipLoading,
                KvStorageClient = client,
                UserInfoProvider = new TestUser(TestServices.Tenant(Stub, tenantId)),
                AssemblySource = new TestAssemblySource { Assemblies = assemblies ?? new List<Assembly>() },
                Cache = new PluginCache(new SQLitePersistentBlobCache(Path.Combine(_root, "cache.json"))),
                PreInitializationAction = preInitialization ?? (_ => Task.CompletedTask),
                Auth0Apps = TestServices.Tenant(Stub, tenantId).Auth0Apps,
                // The product's list (SharedTypesProvider) names WPF assemblies, whose references McMaster's
                // loader walks: here the plugin shares NuGet.Versioning, as the host adds it to that list.
                SharedAssemblies = new[] { typeof(NuGetVersion).Assembly.GetName() },
                TenantId = tenantId
            });

        /// <summary>
        /// The manager adds the plugin assemblies it loads to Assemblies. The install and
        /// command-line tests read that list back to see what was loaded.
        /// </summary>
        private sealed class TestAssemblySource : IAssemblySource
        {
            public ICollection<Assembly> Assemblies { get; set; }
        }

        /// <summary>Publishes a new plugin package (signed unless asked) in the pelsavik tenant's feed and returns its id.</summary>
        private async Task<string> Publish(string version, bool signed = true)
        {
            // A fresh id per call keeps feeds from different tests apart on the shared server.
            var id = TestServices.NewId("Plugin");
            var kv = KvStorageClients.Client(Stub).Kv;
            // This key gets the package as its "package" attachment, and the feed entry's path
            // field names it, so the manager can find the download.
            var path = $"Packages/{id}/{version}";
            // The attachment is stored before the feed entry that points at it is written.
            await kv.PutKeyWithAttachmentAsync(path, "package", TestServices.Attachment(await TestServices.PluginPackage(id, version, signed)));
            // The feed is restricted to the "Solution Center (OIDC)" app, which is the app the
            // manager's Auth0Apps lists.
            await kv.PutKeyAsync("SolutionCenter/" + id, TestServices.Feed(new[] { "Solution Center (OIDC)" }, TestServices.Plugin(version, path, Major)));
            return id;
        }

        [Fact]
        public async Task Feeds_list_the_tenants_apps_newest_compatible_versions_with_early_access_and_fall_back_to_the_cache()
        {
            // This client has only a base URL and no user, so the feeds cannot be read. With the
            // cache under _root still empty, the list stays empty.
            var nothingCached = Manager(new KvStorageClient(new Config { BaseUrl = Stub.BaseUrl + "/kv/" }), "acme", skipLoading: true);
            await nothingCached.InitializationNotifier;
            Assert.Empty(nothingCached.AvailablePlugins);

            // A client signed in as a user of the acme tenant, writing to its Kv, Global and My
            // stores.
            var user = KvStorageClients.Client(Stub, "ada@acme.example");
            var (mine, editors, global) = (TestServices.NewId("Mine"), TestServices.NewId("Editors"), TestServices.NewId("Global"));
            // Traced: 1.0.0 and 1.1.0-beta are at Major, and 2.0.0 is at Major + 1, so it is
            // dropped. With early access enabled for this id, the prerelease 1.1.0-beta is the
            // newest compatible version.
            await user.Kv.PutKeyAsync("SolutionCenter/" + mine, TestServices.Feed(new[] { "Solution Center (OIDC)" },
                TestServices.Plugin("1.0.0", "a", Major), TestServices.Plugin("1.1.0-beta", "b", Major), TestServices.Plugin("2.0.0", "c", Major + 1)));
            // Only the "Editor (OIDC)" app may use this feed, so the Solution Center manager does
            // not list it.
            await user.Kv.PutKeyAsync("SolutionCenter/" + editors, TestServices.Feed(new[] { "Editor (OIDC)" }, TestServices.Plugin("1.0.0", "d", Major)));
            // Written to the Global store, which the manager marks with Metadata.IsGlobalPlugin.
            await user.Global.PutKeyAsync("SolutionCenter/" + global, TestServices.Feed(new[] { "Solution Center (OIDC)" }, TestServices.Plugin("3.0.0", "e", Major)));
            // The early-access record under the user's My store is what lets the prerelease win
            // for this id.
            await user.My.PutKeyAsync("SolutionCenter/Plugins/EarlyAccess/" + mine, new JObject { ["packageId"] = mine, ["enabled"] = true });

            var manager = Manager(user, "acme", skipLoading: true);
            // The initialization results report skipped loading, a positive load time and no
            // updates.
            var results = await manager.InitializationNotifier;

            var available = manager.AvailablePlugins.ToDictionary(p => p.Id);
            Assert.Equal("1.1.0-beta", available[mine].Version);
            Assert.False(available.ContainsKey(editors));
            Assert.True(available[global].Metadata.IsGlobalPlugin);
            Assert.Contains(manager.EarlyAccessResources, e => e.PackageId == mine && e.Enabled);
            Assert.True(results.SkippedLoadingPlugins);
            Assert.True(results.LoadTime > 0);
            Assert.False(results.UpdatesFound);

            // Same unreadable client as before, but the cache file under _root now holds what the
            // signed-in manager read, so the list comes from the cache.
            var offline = Manager(new KvStorageClient(new Config { BaseUrl = Stub.BaseUrl + "/kv/" }), "acme", skipLoading: true);
            await offline.InitializationNotifier;
            Assert.Equal("1.1.0-beta", offline.AvailablePlugins.Single(p => p.Id == mine).Version);
        }

        [Fact]
        public async Task A_plugin_is_downloaded_checked_extracted_and_loaded_with_the_shared_assemblies()
        {
            var id = await Publish("1.2.0");
            var assemblies = new List<Assembly>();
            // The assemblies list is shared with the manager, so the loaded plugin can be found in
            // it after Install.
            var manager = Manager(KvStorageClients.Client(Stub), "pelsavik", skipLoading: true, assemblies: assemblies);
            await manager.InitializationNotifier;
            var installed = new List<PluginInstalledEventArgs>();
            var notifications = new List<PluginNotificationMessage>();
            // Both subscriptions are made before Install so its events are collected.
            using var installs = manager.PluginInstalled.Subscribe(installed.Add);
            using var errors = manager.Notifications.Subscribe(notifications.Add);

            Assert.True(await manager.Install(manager.AvailablePlugins.Single(p => p.Id == id)));

            // Notifications without an exception are progress messages; only one carrying an
            // exception means the install failed.
            Assert.Empty(notifications.Where(n => n.Exception != null));
            var plugin = Assert.Single(installed).InstalledAssembly;
            Assert.Contains(plugin, assemblies);
            // TestPane's Version returns a NuGetVersion. The package carries its own
            // NuGet.Versioning, but SharedAssemblies names the host's, so the type must be the
            // host's for IsType to pass.
            dynamic pane = Activator.CreateInstance(plugin.GetType("PelsaVik.TestPlugin.SolutionCenter.TestPane"));
            Assert.IsType<NuGetVersion>((object)pane.Version);
            Assert.Equal("1.2.0", manager.GetInstalledPackageVersion(id).ToString());
            // The downloaded package is kept under PluginCache/<id>/<version>/<id>.nupkg below the
            // application folder.
            Assert.True(File.Exists(Path.Combine(_root, "app", "PluginCache", id, "1.2.0", id + ".nupkg")));

            var uninstalled = new List<string>();
            using var removals = manager.PluginUninstalled.Subscribe(u => uninstalled.Add(u.PackageId));
            // Uninstall should raise PluginUninstalled exactly once, with the package id.
            await manager.Uninstall(manager.AvailablePlugins.Single(p => p.Id == id));
            Assert.Equal(new[] { id }, uninstalled);
        }

        [Fact]
        public async Task A_package_whose_signature_does_not_verify_is_refused()
        {
            // Publishes a package with no signature, to be refused on install.
            var id = await Publish("1.0.0", signed: false);
            var manager = Manager(KvStorageClients.Client(Stub), "pelsavik", skipLoading: true);
            await manager.InitializationNotifier;
            var notifications = new List<PluginNotificationMessage>();
            using var errors = manager.Notifications.Subscribe(notifications.Add);

            await manager.Install(manager.AvailablePlugins.Single(p => p.Id == id));

            // The failure reaches subscribers as an InvalidPackageSignature notification rather
            // than an exception from Install.
            Assert.Contains(notifications, n => n.Exception is InvalidPackageSignature);
            // No installed version is recorded for the refused package.
            Assert.Null(manager.GetInstalledPackageVersion(id));
        }

        /// <summary>
        /// Through Install: at start-up (SkipLoadingPlugins false) InitializeAsync does the same per plugin, but it
        /// first reads Properties.Resources, whose ResourceManager fails here: the WPF build marks the 001 assembly
        /// with AssemblyAssociatedContentFile attributes (PresentationCore) for WebView2Loader.dll.
        /// </summary>
        [Fact]
        public async Task An_install_is_reused_only_while_its_hash_matches()
        {
            var id = await Publish("1.0.0");
            // Each call builds a new manager on the same _root and installs again, as a new
            // session would.
            async Task<PluginManager> Installed()
            {
                var manager = Manager(KvStorageClients.Client(Stub), "pelsavik", skipLoading: true);
                await manager.InitializationNotifier;
                await manager.Install(manager.AvailablePlugins.Single(p => p.Id == id));
                return manager;
            }
            Assert.Equal("1.0.0", (await Installed()).GetInstalledPackageVersion(id)?.ToString());
            // The cached package and the extracted install folder that the next two steps tamper
            // with.
            var package = Path.Combine(_root, "app", "PluginCache", id, "1.0.0", id + ".nupkg");
            // The plugin's extracted folder, whose hash decides whether the install is reused.
            var install = Path.Combine(_root, "app", "Plugins", id);

            // An unchanged install is used as it is: the cached package (now unsigned) is not looked at.
            File.WriteAllBytes(package, await TestServices.PluginPackage(id, "1.0.0", signed: false));
            // Still 1.0.0 although the cached package is now unsigned, so the untouched install
            // was used without opening the package.
            Assert.Equal("1.0.0", (await Installed()).GetInstalledPackageVersion(id)?.ToString());

            // A changed install is extracted again, from a fresh download once the cached package fails its check.
            File.WriteAllText(Path.Combine(install, "extra.txt"), "changed");
            Assert.Equal("1.0.0", (await Installed()).GetInstalledPackageVersion(id)?.ToString());
            // Gone because the folder was extracted anew from the package.
            Assert.False(File.Exists(Path.Combine(install, "extra.txt")));
        }

        [Fact]
        public async Task A_plugin_named_on_the_command_line_is_loaded_as_a_local_plugin_before_the_feeds()
        {
            // A copy outside any feed or cache, so its Location shows where the manager loaded it
            // from.
            var dll = Path.Combine(_root, "local", "PelsaVik.TestPlugin.SolutionCenter.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(dll));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "PelsaVik.TestPlugin.SolutionCenter.dll"), dll);
            var assemblies = new List<Assembly>();

            // As the bootstrapper's PreInitializationAction does for "-installplugin=<dll>".
            var manager = Manager(KvStorageClients.Client(Stub), "pelsavik", skipLoading: true, assemblies: assemblies,
                preInitialization: m => m.LoadPlugin(dll, true));
            await manager.InitializationNotifier;

            // Waits for the install event of the local load.
            var installed = await manager.PluginInstalled.FirstAsync();
            Assert.True(installed.IsLocalPlugin);
            // Exactly one assembly was loaded, and it came from the copied path.
            Assert.Equal(dll, Assert.Single(assemblies).Location);
        }
    }
}
