// Stand-in for Clowd.Squirrel's UpdateManager and IUpdateManager. Real work: the install layout
// (<AppDirectory>/Update.exe beside app-<version> folders, packages under <AppDirectory>/packages), reading the
// feed's RELEASES over HTTP, picking the releases newer than the installed version, downloading the chosen
// packages with their size and SHA1 checked, applying (unpacking the newest full package into app-<version>) and
// restarting (starting the executable of the newest app-<version>, then ending this process). The uninstaller
// registry entry belongs to the Windows installer host and is plain here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Squirrel.SimpleSplat;
using Squirrel.Sources;

namespace Squirrel
{
    public interface IUpdateManager : IDisposable
    {
        Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload);

        Task<string> ApplyReleases(UpdateInfo updateInfo);

        Task CreateUninstallerRegistryEntry();
    }

    public class UpdateManager : IUpdateManager
    {
        private readonly string _feedUrl;
        private readonly HttpClientFileDownloader _downloader;
        private readonly IFullLogger _log = Logs.For(typeof(UpdateManager));

        /// <param name="urlOrPath">The release feed (the folder that holds RELEASES).</param>
        /// <param name="appDirectory">The install root; by default the folder above the entry assembly's.</param>
        public UpdateManager(string urlOrPath, string appDirectory = null, HttpClientFileDownloader urlDownloader = null)
        {
            _feedUrl = urlOrPath == null ? null : urlOrPath.TrimEnd('/') + "/";
            _downloader = urlDownloader ?? new HttpClientFileDownloader();
            AppDirectory = appDirectory ?? DefaultAppDirectory();
        }

        public string AppDirectory { get; }

        public bool IsInstalledApp => File.Exists(Path.Combine(AppDirectory, "Update.exe"));

        private string PackageDirectory => Path.Combine(AppDirectory, "packages");

        /// <summary>The newest app-&lt;version&gt; folder of the install, or null when there is none.</summary>
        public SemanticVersion CurrentlyInstalledVersion()
        {
            return InstalledVersions(AppDirectory).Select(v => v.Version).Max();
        }

        /// <summary>The feed's releases newer than the installed version, in the feed's order.</summary>
        public async Task<UpdateInfo> CheckForUpdate()
        {
            if (!IsInstalledApp)
            {
                throw new InvalidOperationException("This is not a Squirrel-installed app: no Update.exe in " + AppDirectory);
            }
            _log?.Info("Checking for updates at " + _feedUrl);
            var releases = ReleaseEntry.ParseReleaseFile(await _downloader.DownloadString(_feedUrl + "RELEASES").ConfigureAwait(false));
            var current = CurrentlyInstalledVersion();
            return UpdateInfo.Create(current, releases.Where(r => r.Version > current), PackageDirectory);
        }

        /// <summary>Downloads each package into the package folder unless a copy with the right SHA1 is there.</summary>
        public async Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload)
        {
            Directory.CreateDirectory(PackageDirectory);
            foreach (var release in releasesToDownload)
            {
                var target = PackageFile(PackageDirectory, release);
                if (File.Exists(target) && Sha1(target) == release.SHA1)
                {
                    continue;
                }
                var url = Uri.IsWellFormedUriString(release.Filename, UriKind.Absolute) ? release.Filename : _feedUrl + release.Filename;
                _log?.Debug("Downloading " + url);
                await _downloader.DownloadFile(url, target).ConfigureAwait(false);
                if (new FileInfo(target).Length != release.Filesize || Sha1(target) != release.SHA1)
                {
                    File.Delete(target);
                    throw new InvalidDataException($"Downloaded {release.Filename} does not match its size or SHA1 in RELEASES");
                }
            }
        }

        /// <summary>Unpacks the newest downloaded full package into app-&lt;version&gt; and returns that folder.</summary>
        public Task<string> ApplyReleases(UpdateInfo updateInfo)
        {
            var full = updateInfo.ReleasesToApply.Where(r => !r.IsDelta).OrderBy(r => r.Version).LastOrDefault()
                       ?? throw new InvalidOperationException("No full package to apply");
            var target = Path.Combine(AppDirectory, "app-" + full.Version);
            if (!Directory.Exists(target))
            {
                ZipFile.ExtractToDirectory(PackageFile(updateInfo.PackageDirectory, full), target);
            }
            _log?.Info("Applied " + full.Filename);
            return Task.FromResult(target);
        }

        public Task CreateUninstallerRegistryEntry()
        {
            return Task.CompletedTask;
        }

        /// <summary>Checks, downloads and applies the newest release; null when there is none.</summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            var updates = await CheckForUpdate().ConfigureAwait(false);
            if (!updates.ReleasesToApply.Any())
            {
                return null;
            }
            await DownloadReleases(updates.ReleasesToApply).ConfigureAwait(false);
            await ApplyReleases(updates).ConfigureAwait(false);
            return updates.ReleasesToApply.OrderBy(r => r.Version).Last();
        }

        /// <summary>Starts the executable from the newest app-&lt;version&gt; folder and ends this process.</summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            var entry = Assembly.GetEntryAssembly().Location;
            var newest = InstalledVersions(DefaultAppDirectory()).OrderBy(v => v.Version).Select(v => v.Folder).LastOrDefault()
                         ?? throw new InvalidOperationException("This is not a Squirrel-installed app");
            var exe = Path.Combine(newest, exeToStart ?? Path.GetFileName(Process.GetCurrentProcess().MainModule?.FileName ?? entry));
            Process.Start(exe, arguments ?? "");
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }

        private static string DefaultAppDirectory()
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? AppContext.BaseDirectory), ".."));
        }

        private static IEnumerable<(SemanticVersion Version, string Folder)> InstalledVersions(string appDirectory)
        {
            if (!Directory.Exists(appDirectory))
            {
                yield break;
            }
            foreach (var folder in Directory.GetDirectories(appDirectory, "app-*"))
            {
                SemanticVersion version = null;
                try
                {
                    version = SemanticVersion.Parse(Path.GetFileName(folder).Substring(4));
                }
                catch (Exception)
                {
                }
                if (version != null)
                {
                    yield return (version, folder);
                }
            }
        }

        /// <summary>Where a release's package lies in the package folder: its file name, without any query.</summary>
        private static string PackageFile(string packageDirectory, ReleaseEntry release)
        {
            return Path.Combine(packageDirectory, Path.GetFileName(release.Filename.Split('?')[0]));
        }

        private static string Sha1(string file)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            using (var stream = File.OpenRead(file))
            {
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
