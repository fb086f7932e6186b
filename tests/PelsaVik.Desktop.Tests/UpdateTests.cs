/*
 * Runs the update steps against release feeds on the server behind Stub. Feed uploads packages
 * under a fresh folder name, Installed lays out an install root in the temp folder and records it
 * so Dispose can delete it, and Update builds an AppUpdate from faked settings while capturing the
 * feed address it logs. The download test chains CheckForUpdate, ConfigureUpdateInfo,
 * ShouldUpdateApp and DownloadReleases in that order. Tests that swap Log.Logger or
 * ErrorHandlingExtensions.DefaultLogger restore the previous logger in finally, since both are
 * process-wide.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.Tests;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Update;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Tests;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Squirrel;
using Xunit;

namespace PelsaVik.Desktop.Tests
{
    /// <summary>
    /// The Solution Center's AppUpdate (its feed address and installed version) and the self-update
    /// steps as AppUpdateBase joins them (its CheckStatusAndUpdate touches the WPF Application, so it
    /// doesn't run here): the update manager on a release feed of the stub server,
    /// ConfiguredUpdateFactory, UpdateVerification and the logging downloader.
    /// </summary>
    public sealed class UpdateTests : StubServerTests, IDisposable
    {
        /// <summary>
        /// Install roots created by Installed; xUnit makes a new instance per test, so Dispose
        /// deletes each test's roots recursively when that test ends.
        /// </summary>
        private readonly List<string> _installs = new List<string>();

        public UpdateTests(StubServer stub) : base(stub)
        {
        }

        public void Dispose()
        {
            _installs.ForEach(d => Directory.Delete(d, true));
        }

        /// <summary>A new feed holding the packages in the order given, each of size bytes.</summary>
        private async Task<string> Feed(params (string File, int Size)[] packages)
        {
            // A random folder name gives each test its own feed, so packages from other tests do
            // not mix in.
            var feed = Guid.NewGuid().ToString("N");
            using var client = new HttpClient();
            foreach (var (file, size) in packages)
            {
                // Each byte is offset by the file name's length, so equal-sized packages with
                // different names differ in content; the array length is the size later checked
                // after download.
                var content = new ByteArrayContent(Enumerable.Range(0, size).Select(i => (byte)(i + file.Length)).ToArray());
                (await client.PutAsync(Stub.Url($"releases/{feed}/{file}"), content)).EnsureSuccessStatusCode();
            }
            return Stub.BaseUrl + "/releases/" + feed;
        }

        /// <summary>An installed app (Update.exe beside app-&lt;version&gt;) that updates from the feed.</summary>
        private UpdateManager Installed(string feedUrl, string version, Func<DelegatingHandler> handler = null)
        {
            var root = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
            // The installed version is given by this folder's name; Update.exe is written empty
            // because the tests only need it to be present.
            Directory.CreateDirectory(Path.Combine(root, "app-" + version));
            File.WriteAllText(Path.Combine(root, "Update.exe"), "");
            _installs.Add(root);
            // The optional handler factory is passed to the logging downloader, which lets a test
            // see each request it sends.
            return new UpdateManager(feedUrl, root, new HttpClientFileDownloaderWithLogging(handler));
        }

        /// <summary>
        /// 001's AppUpdate for a user whose settings hold the given tenancy address and tenant, with the
        /// feed address it logs.
        /// </summary>
        private static (AppUpdate Update, string Url) Update(string tenancyUri, TenantInfoResource tenant)
        {
            // Fake values are keyed by member name and returned as completed tasks, so the tenancy
            // address and tenant are available at once when AppUpdate is built.
            var (storage, fake) = Fake<IAuthenticationSettingsStorage>.Create();
            fake.Values[nameof(IAuthenticationSettingsStorage.GetTenancyServiceUri)] = Task.FromResult(tenancyUri);
            fake.Values[nameof(IAuthenticationSettingsStorage.GetTenantInfoAsync)] = Task.FromResult(tenant);
            var events = new List<LogEvent>();
            var previous = Log.Logger;
            // The logger is swapped before construction because AppUpdate logs its feed address
            // with the "Update Url:" prefix while being built; the address is then cut after that
            // prefix.
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(new ListSink(events)).CreateLogger();
            try
            {
                var update = new AppUpdate(storage, null, null);
                // Single fails if construction logs the address zero times or more than once.
                return (update, events.Select(e => e.RenderMessage()).Single(m => m.StartsWith("Update Url:")).Substring("Update Url:".Length));
            }
            finally
            {
                Log.Logger = previous;
            }
        }

        /// <summary>
        /// Turns the releases to apply into version strings such as "1.1.0" for comparing
        /// configured results.
        /// </summary>
        private static string[] Versions(UpdateInfo updates) => updates.ReleasesToApply.Select(r => r.Version.ToString()).ToArray();

        [Fact]
        public void Updates_come_from_the_tenants_apps_service_else_from_the_fixed_address()
        {
            var tenant = new TenantInfoResource { Services = new List<ServiceResource> { new ServiceResource { Name = "Apps", Url = new Uri(Stub.BaseUrl + "/releases/") } } };

            // A tenancy address on the test server gives the tenant's Apps service with develop,
            // another tenancy host gives master, and a tenant without an Apps service falls back
            // to the fixed develop address.
            Assert.Equal(Stub.BaseUrl + "/releases/geo-solutioncenter/develop/", Update(Stub.BaseUrl + "/tenancy/", tenant).Url);
            Assert.Equal(Stub.BaseUrl + "/releases/geo-solutioncenter/master/", Update("https://tenancy.geoplatform.example", tenant).Url);
            Assert.Equal("https://apps-westus-01-dev.geoplatform.example/apps/geo-solutioncenter/develop/",
                Update(Stub.BaseUrl + "/tenancy/", new TenantInfoResource { Services = new List<ServiceResource>() }).Url);
        }

        [Fact]
        public async Task The_configured_releases_are_downloaded_through_the_logging_handler()
        {
            var requests = new ConcurrentQueue<string>();
            // Two full packages of 11 and 13 bytes; the install is at 1.0.0, so both are newer.
            using var manager = Installed(await Feed(("App-1.1.0-full.nupkg", 11), ("App-1.2.0-full.nupkg", 13)), "1.0.0",
                () => new RecordingHandler(requests));

            var updates = await manager.CheckForUpdate();
            // Asking for version 1.1 keeps only the 1.1.0 package, so the 13-byte 1.2.0 package is
            // not fetched.
            var configured = ConfiguredUpdateFactory.ConfigureUpdateInfo(updates, new Version(1, 1));
            Assert.True(UpdateVerification.ShouldUpdateApp(updates, configured, new Version(1, 1)));
            await manager.DownloadReleases(configured.ReleasesToApply);

            var package = Assert.Single(Directory.GetFiles(Path.Combine(manager.AppDirectory, "packages")));
            Assert.Equal("App-1.1.0-full.nupkg", Path.GetFileName(package));
            Assert.Equal(11, new FileInfo(package).Length);
            // The handler saw the RELEASES index read by CheckForUpdate and then the one package,
            // so both requests went through it.
            Assert.Equal(new[] { "RELEASES", "App-1.1.0-full.nupkg" }, requests.Select(r => r.Split('/').Last()));
        }

        [Fact]
        public async Task The_configured_update_does_not_depend_on_the_order_of_the_feed()
        {
            // No full release fits 1.2, so the 20-byte delta is weighed against the newest full one.
            var releases = new[] { ("App-1.4.0-full.nupkg", 50), ("App-1.2.0-delta.nupkg", 20), ("App-1.3.0-full.nupkg", 10) };
            // The same releases are published once in the given order and once sorted by file
            // name, and each install reads its own feed.
            using var shuffled = Installed(await Feed(releases), "1.0.0");
            using var ordered = Installed(await Feed(releases.OrderBy(r => r.Item1).ToArray()), "1.0.0");

            var fromShuffled = ConfiguredUpdateFactory.ConfigureUpdateInfo(await shuffled.CheckForUpdate(), new Version(1, 2));
            var fromOrdered = ConfiguredUpdateFactory.ConfigureUpdateInfo(await ordered.CheckForUpdate(), new Version(1, 2));

            // Sorting the versions first compares only which releases were chosen; the sorted feed
            // must then give exactly the 1.2.0 delta.
            Assert.Equal(Versions(fromOrdered).OrderBy(v => v), Versions(fromShuffled).OrderBy(v => v));
            Assert.Equal(new[] { "1.2.0" }, Versions(fromOrdered));
        }

        [Fact]
        public void An_unreadable_install_falls_back_to_the_assembly_version_and_logs_the_error_with_its_exception()
        {
            var events = new List<LogEvent>();
            // CurrentVersion reports its error through ErrorHandlingExtensions.DefaultLogger, so
            // this logger, not Log.Logger, is the one captured.
            var previous = ErrorHandlingExtensions.DefaultLogger;
            ErrorHandlingExtensions.DefaultLogger = new LoggerConfiguration().WriteTo.Sink(new ListSink(events)).CreateLogger();
            var update = Update(Stub.BaseUrl + "/tenancy/", new TenantInfoResource()).Update;
            // Update.exe one folder above the entry assembly, but no app-<version> folder beside it.
            var updateExe = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..", "Update.exe");
            // Writing Update.exe in the entry assembly's parent folder makes the install look
            // update-managed, but its version cannot be read.
            File.WriteAllText(updateExe, "");
            try
            {
                var version = update.CurrentVersion();

                // On that failure the version falls back to the entry assembly's version as a
                // SemanticVersion string, the exception is kept in LastException, and the same
                // exception object is on the single error event.
                Assert.Equal(new SemanticVersion(Assembly.GetEntryAssembly().GetName().Version).ToString(), version);
                Assert.NotNull(update.LastException);
                Assert.Same(update.LastException, Assert.Single(events, e => e.Level == LogEventLevel.Error).Exception);
            }
            finally
            {
                File.Delete(updateExe);
                ErrorHandlingExtensions.DefaultLogger = previous;
            }
        }

        /// <summary>
        /// Records each request's path, in the order sent, and passes the request on unchanged.
        /// </summary>
        private sealed class RecordingHandler : DelegatingHandler
        {
            private readonly ConcurrentQueue<string> _requests;

            public RecordingHandler(ConcurrentQueue<string> requests)
            {
                _requests = requests;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                _requests.Enqueue(request.RequestUri.AbsolutePath);
                return base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// Collects log events in memory; the lock guards the list in case events arrive from other
        /// threads.
        /// </summary>
        private sealed class ListSink : ILogEventSink
        {
            private readonly List<LogEvent> _events;

            public ListSink(List<LogEvent> events)
            {
                _events = events;
            }

            public void Emit(LogEvent logEvent)
            {
                lock (_events)
                {
                    _events.Add(logEvent);
                }
            }
        }
    }
}
