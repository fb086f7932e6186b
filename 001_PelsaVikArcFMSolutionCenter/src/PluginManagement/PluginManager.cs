/*
 * Discovers, downloads, extracts and loads plugins, starting the whole sequence from the
 * constructor. The plugin configuration supplies the latest plugin versions. Packages already in
 * the local cache are found, missing ones are downloaded, and each package is unzipped into a
 * per-version install directory that is reused when its saved hash still matches. Each
 * *.SolutionCenter.dll found there is loaded through its own plugin loader that shares the
 * configured host assemblies. Loaded assemblies are added to the assembly source and announced on
 * replay subjects, which buffer past events so late subscribers still receive them. Failures in
 * refresh and install go out as notification messages instead of being thrown.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using McMaster.NETCore.Plugins;
using NuGet.Packaging;
using NuGet.Versioning;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Events;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Utilities;
using PelsaVik.ArcFMSolutionCenter.Properties;
using Serilog;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement;

public class PluginManager : IPluginManager
{
    private readonly string _applicationName;
    private readonly string _pluginCacheDirectory;
    private readonly string _pluginInstallDirectory;
    private readonly bool _isProduction;
    private readonly bool _advancedDebugFeatures;
    private readonly bool _shouldSkipLoadingPlugins;
    private readonly IPluginCache _cache;
    private readonly Func<IPluginManager, Task> _preInitializationAction;
    private readonly IKvStoragePluginConfiguration _pluginConfiguration;
    private readonly IEnumerable<AssemblyName> _sharedAssemblies;
    private readonly IAssemblySource _assemblySource;
    /// <summary>
    /// Package id mapped to the version whose assemblies were loaded; InstallImpl skips any id
    /// already present, so each id is loaded at most once per manager.
    /// </summary>
    private readonly ConcurrentDictionary<string, NuGetVersion> _installedPlugins = new();
    /// <summary>
    /// Built from the latest versions during initialization and searched by IsFromPlugin.
    /// </summary>
    private IEnumerable<PluginIdentity>? _pluginIdentities;
    /// <summary>
    /// Package id mapped to the versions whose package file already exists in the cache directory;
    /// filled once during initialization and read by NotLocallyCached.
    /// </summary>
    private Dictionary<string, List<NuGetVersion>> _locallyCachedPlugins = new();
    /// <summary>
    /// Result of the last successful Versions() call; it keeps its previous value when a refresh
    /// throws.
    /// </summary>
    private List<PluginMetadata>? _latestVersions;
    private IHashProvider? _hash;
    private readonly Action<string, bool, double> _statusUpdate;

    private readonly ConcurrentDictionary<string, PluginIdentity> _availablePlugins = new();
    /// <summary>
    /// The replay subjects buffer every event, so a subscriber that attaches after initialization
    /// still receives earlier installs, uninstalls and notifications.
    /// </summary>
    private readonly ReplaySubject<PluginUninstalledEventArgs> _pluginUninstalled = new();
    private readonly ReplaySubject<PluginInstalledEventArgs> _pluginInstalled = new();
    private readonly ReplaySubject<PluginNotificationMessage> _notifications = new();
    /// <summary>
    /// The scheduler is built from the synchronization context current at construction, or a
    /// default context when there is none, so replays run there.
    /// </summary>
    private readonly ReplaySubject<(string, bool, double)> _updates = new(new SynchronizationContextScheduler(SynchronizationContext.Current ?? new SynchronizationContext()));

    /// <summary>
    /// Derives both directories under ApplicationData and the application name; for an application
    /// name "App", packages go to ApplicationData\App\PluginCache and extracted plugins to
    /// ApplicationData\App\Plugins.
    /// </summary>
    public PluginManager(PluginManagerConfiguration configuration)
    {
        // Both clients are required even when a plugin configuration is supplied, because the
        // downloader always uses KvStorageClient.
        if (configuration.UserInfoProvider == null)
        {
            throw new ArgumentNullException("UserInfoProvider");
        }

        if (configuration.KvStorageClient == null)
        {
            throw new ArgumentNullException("KvStorageClient");
        }

        _cache = configuration.Cache ?? throw new ArgumentNullException("Cache");
        _assemblySource = configuration.AssemblySource ?? throw new ArgumentNullException("AssemblySource");
        _applicationName = configuration.ApplicationName ?? throw new ArgumentNullException("ApplicationName");
        // Copied into a list so each loader configuration reuses the same items instead of
        // re-running the source enumeration.
        _sharedAssemblies = configuration.SharedAssemblies?.ToList() ?? new List<AssemblyName>();
        _isProduction = configuration.IsProduction;
        _advancedDebugFeatures = configuration.IsDebugEnabled;
        _shouldSkipLoadingPlugins = configuration.SkipLoadingPlugins;
        _preInitializationAction = configuration.PreInitializationAction;
        // A no-op default lets initialization report progress without null checks.
        _statusUpdate = configuration.StatusUpdate ?? ((_, _, _) => { });
        // The default configuration shares the cache and the notification subject, so its errors
        // surface through Notifications.
        _pluginConfiguration =
            configuration.PluginConfiguration ??
            new KvStoragePluginConfiguration(
                configuration.KvStorageClient,
                _cache,
                _notifications,
                _isProduction,
                configuration.TenantId,
                configuration.Auth0Apps);
        _pluginCacheDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            _applicationName,
            "PluginCache");
        _pluginInstallDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            _applicationName,
            "Plugins");
        _hash = new HashProvider(_pluginCacheDirectory);
        PluginDownloader = new PluginDownloader(
            configuration.KvStorageClient,
            _notifications,
            configuration.TenantId,
            _advancedDebugFeatures,
            _pluginCacheDirectory);

        // Starts InitializeAsync immediately; callers await InitializationNotifier to know when
        // loading has finished.
        InitializationNotifier = Nito.Mvvm.NotifyTask.Create(InitializeAsync).Task;
    }

    /// <summary>
    /// Searches the plugin cache directory to bootstrap as much as possible from the network
    /// calls to query for plugin version info that occur during initialization.
    /// </summary>
    private static Dictionary<string, List<NuGetVersion>> FindCachedPlugins(
        string pluginCacheDirectory,
        IEnumerable<PluginIdentity> availablePlugins)
    {
        // Expected layout is <cache>/<id>/<version>/, with the package file at
        // PluginIdentity.PluginPath; for example cache/Foo/1.2.0 holding its package yields
        // {"Foo": [1.2.0]}.
        var cachedPlugins = new Dictionary<string, List<NuGetVersion>>();

        if (!Directory.Exists(pluginCacheDirectory))
        {
            return cachedPlugins;
        }

        var pluginDirectories = Directory.GetDirectories(pluginCacheDirectory);
        foreach (var pluginDirectory in pluginDirectories)
        {
            var pluginIdFromDirectoryName = Path.GetFileName(pluginDirectory);

            if (pluginIdFromDirectoryName == null) continue;

            if (!availablePlugins.Any(x => x.Id == pluginIdFromDirectoryName))
            {
                // Ignore any cached plugins not found in the current set of available plugins.
                continue;
            }

            // The entry exists before any version is checked, so an available id with no valid
            // version folders maps to an empty list, which NotLocallyCached treats the same as a
            // missing id.
            cachedPlugins[pluginIdFromDirectoryName] = new List<NuGetVersion>();

            var versionDirectories = Directory.GetDirectories(pluginDirectory);
            foreach (var version in versionDirectories)
            {
                var versionFromDirectoryName = Path.GetFileName(version);
                // Version folders whose names do not parse as NuGet versions, or that lack the
                // package file, are skipped.
                if (NuGetVersion.TryParse(versionFromDirectoryName, out var parsedVersion) &&
                    File.Exists(PluginIdentity.PluginPath(
                        pluginCacheDirectory,
                        pluginIdFromDirectoryName,
                        versionFromDirectoryName)))
                {
                    cachedPlugins[pluginIdFromDirectoryName].Add(parsedVersion);
                }
            }
        }

        return cachedPlugins;
    }

    public PluginDownloader PluginDownloader { get; }

    private async Task<InitializationResults> InitializeAsync()
    {
        // Throttle forwards an update only after 0.33 seconds without a newer one, so rapid
        // per-plugin progress reaches the status callback as one final value per burst.
        _updates.Throttle(TimeSpan.FromSeconds(.33))
            .ObserveOn(SynchronizationContext.Current ?? new SynchronizationContext())
            .Subscribe(progressUpdate => { _statusUpdate.Invoke(progressUpdate.Item1, progressUpdate.Item2, progressUpdate.Item3); });
        using (new LogDuration("InitializeAsync PluginManager"))
        {
            var result = new InitializationResults { SkippedLoadingPlugins = _shouldSkipLoadingPlugins };
            var loadTime = System.Diagnostics.Stopwatch.StartNew();
            // Runs before any network call and receives this manager.
            await _preInitializationAction(this).ConfigureAwait(false);
            EarlyAccessResources = await _pluginConfiguration.EarlyAccess().ConfigureAwait(false);

            // Must run before the cache scan, because FindCachedPlugins keeps only ids present in
            // AvailablePlugins.
            await RefreshAvailablePlugins().ConfigureAwait(false);
            _locallyCachedPlugins = FindCachedPlugins(_pluginCacheDirectory, AvailablePlugins);
            // If no refresh has ever succeeded, _latestVersions is null and no plugins are
            // processed.
            _pluginIdentities = (_latestVersions ?? new List<PluginMetadata>())
                .Select(p => new PluginIdentity(p))
                .ToList();
            if (!_shouldSkipLoadingPlugins)
            {
                var updatesFound = false;
                // Called directly rather than through the throttled subject, so the first message
                // appears at once.
                _statusUpdate(string.Format(Resources.Loading_Plugins, _pluginIdentities.Count()), true, 1);
                // A plugin needs downloading when its exact latest version is not in the cache; an
                // older cached version does not count.
                var needUpdates = _pluginIdentities.Where(NotLocallyCached)
                    .ToList();
                updatesFound = needUpdates.Any();

                await PluginDownloader.DownloadAndCache(needUpdates, false).ConfigureAwait(false);

                // go through all plugins that are installed. If one isn't installed, install it.
                // Install the versioned plug-in
                var pluginsToInstall = _pluginIdentities.Where(PluginShouldBeInstalled)
                    .ToList();
                // A total of zero skips the loop, so the percentage below never divides by zero.
                var total = pluginsToInstall.Count;
                foreach (var plugin in pluginsToInstall)
                {
                    using (new LogDuration($"Install {plugin.Id}"))
                    {
                        await InstallImpl(plugin, false).ConfigureAwait(false);
                    }

                    // The percentage counts loaded ids, not attempts; with 3 of 4 plugins loaded
                    // it reports 75, and a plugin that fails leaves the count unchanged.
                    _updates.OnNext((string.Format(Resources.Loading_Plugins_Status, _installedPlugins.Count, total), false, (double)_installedPlugins.Count / total * 100));
                }

                _updates.OnNext((Resources.Plugins_Updated, true, 100.0));
                result.UpdatesFound = updatesFound;
            }

            result.LoadTime = loadTime.Elapsed.TotalMilliseconds;
            return result;
        }
    }

    /// <summary>
    /// With debug features on, a plugin is installed only if its extracted install directory
    /// already exists; otherwise its cached package file must exist.
    /// </summary>
    private bool PluginShouldBeInstalled(PluginIdentity pi)
    {
        if (_advancedDebugFeatures)
        {
            var directory = pi.InstallLocation(_pluginInstallDirectory);
            // installing from a local directory
            return Directory.Exists(directory);
        }

        return File.Exists(pi.PluginPath(_pluginCacheDirectory));
    }

    private bool NotLocallyCached(PluginIdentity pluginIdentity)
    {
        return !_locallyCachedPlugins.ContainsKey(pluginIdentity.Id) || !_locallyCachedPlugins[pluginIdentity.Id].Contains(pluginIdentity.NugetVersion);
    }

    /// <summary>
    /// The dictionary is cleared first, so a failed Versions() call leaves no available plugins.
    /// Duplicate ids make ToDictionary throw, which is also reported as a notification.
    /// </summary>
    public async Task<IList<PluginIdentity>> RefreshAvailablePlugins()
    {
        try
        {
            _availablePlugins.Clear();
            _latestVersions = await _pluginConfiguration.Versions().ConfigureAwait(false);

            _availablePlugins.AddRange(_latestVersions.ToDictionary(s => s.Id, s => new PluginIdentity(s)));
        }
        catch (Exception e)
        {
            _notifications?.OnNext(new PluginNotificationMessage { Exception = e });
        }

        return AvailablePlugins;
    }

    /// <summary>
    /// Returns a new list sorted by id on every read.
    /// </summary>
    public IList<PluginIdentity> AvailablePlugins => _availablePlugins.Values.OrderBy(s => s.Id).ToList();
    public ICollection<EarlyAccessResource>? EarlyAccessResources { get; private set; }

    /// <summary>
    /// Passes force as true to the download step; initialization passes false.
    /// </summary>
    public async Task<bool> Install(PluginIdentity identity)
    {
        return await InstallImpl(identity, true);
    }

    /// <summary>
    /// Always returns true; a failed download, extraction or load is reported only on
    /// Notifications.
    /// </summary>
    private async Task<bool> InstallImpl(PluginIdentity pluginIdentity, bool force)
    {
        try
        {
            await PluginDownloader.DownloadAndCache(pluginIdentity, force).ConfigureAwait(false);

            string pluginDirectory;

            using (new LogDuration($"ExtractPlugin {pluginIdentity.Id}"))
            {
                pluginDirectory = await ExtractPlugin(pluginIdentity).ConfigureAwait(false);
            }
            // before we can load the assemblies from the versioned plug-in we need to see if a plug-in 
            // with the same PackageID we are trying to load is already loaded. If so, and it's not the same version
            // than we got problems. We can only load a particular PackageID once.
            // Just keep track of the PackageID and the version and know if we tried.
            if (!_installedPlugins.ContainsKey(pluginIdentity.Id))
            {
                // Every matching assembly in the tree is loaded, searching subfolders too. If none
                // is found, the id is never recorded, so a later install tries again.
                var solutionCenterAssemblies = Directory.GetFiles(pluginDirectory, "*.SolutionCenter.dll", SearchOption.AllDirectories);
                foreach (var solutionCenterAssembly in solutionCenterAssemblies)
                {
                    using (new LogDuration($"LoadPlugin {pluginIdentity.Id}"))
                    {
                        await LoadPlugin(solutionCenterAssembly, false).ConfigureAwait(false);
                        _installedPlugins[pluginIdentity.Id] = pluginIdentity.NugetVersion;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _notifications?.OnNext(new PluginNotificationMessage { Exception = ex, Message = pluginIdentity.Id + " failed to load." });
        }

        return true;
    }

    public Task LoadPlugin(string pathToPlugin, bool isLocalPlugin)
    {
        // Extremely simple check to see if the given plugin was already loaded.
        if (_assemblySource.Assemblies.ToList().Any(a => Path.GetFileName(a.Location).Equals(Path.GetFileName(pathToPlugin))))
        {
            return Task.CompletedTask;
        }

        // Each plugin gets its own loader configured by ConfigureLoader; the loaded assembly joins
        // the assembly source before subscribers are told.
        var loader = PluginLoader.CreateFromAssemblyFile(
            pathToPlugin,
            ConfigureLoader);
        var pluginAssembly = loader.LoadDefaultAssembly();
        _assemblySource.Assemblies.Add(pluginAssembly);
        OnPluginInstalled(pluginAssembly, isLocalPlugin);
        return Task.CompletedTask;
    }

    private void ConfigureLoader(PluginConfig config)
    {
        // Shared assemblies are resolved from the host rather than the plugin folder, so types
        // they define are the same on both sides.
        config.SharedAssemblies.AddRange(_sharedAssemblies);
    }

    /// <summary>
    /// Extracts a plugin's content into ArcFM Solution Center plugin directory.
    /// </summary>
    /// <param name="installPlugin">The plugin to install.</param>
    private async Task<string> ExtractPlugin(PluginIdentity installPlugin)
    {
        // An existing install directory whose saved hash matches is reused without unzipping; on a
        // mismatch the whole directory is deleted and rebuilt.
        var destinationDirectoryName = installPlugin.InstallLocation(_pluginInstallDirectory);

        if (Directory.Exists(destinationDirectoryName))
        {
            if (await _hash!.IsEqual(destinationDirectoryName, installPlugin).ConfigureAwait(false))
            {
                return destinationDirectoryName;
            }

            Log.Information("Hash didn't match  " + installPlugin.Id);
            Directory.Delete(destinationDirectoryName, true);
        }

        Directory.CreateDirectory(destinationDirectoryName);
        string sourceArchiveFileName = installPlugin.PluginPath(_pluginCacheDirectory);

        try
        {
            if (!File.Exists(sourceArchiveFileName))
            {
                throw new Exception("Plugin source file not found " + installPlugin.Id);
            }
            // Any exception from signing verification, like a missing or corrupt archive, takes
            // the retry path below.
            _hash!.VerifySigning(installPlugin);
            ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName);
        }
        catch (Exception ex)
        {
            // The retry removes the cached package, renaming it to .old when deletion fails,
            // forces a fresh download, then verifies and extracts again; a second failure
            // propagates to InstallImpl's catch.
            Log.Information("ExtractToDirectory failed trying again  " + installPlugin.Id + "   " + ex.Message);
            try
            {
                if (File.Exists(sourceArchiveFileName))
                {
                    File.Delete(sourceArchiveFileName);
                }
            }
            catch
            {
                File.Move(sourceArchiveFileName, sourceArchiveFileName + ".old");
            }

            await PluginDownloader.DownloadAndCache(installPlugin, true).ConfigureAwait(false);
            _hash!.VerifySigning(installPlugin);

            ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName);
        }

        // Saving the hash lets a later run reuse this directory instead of extracting again.
        await _hash.Save(destinationDirectoryName, installPlugin);
        return destinationDirectoryName;
    }

    /// <summary>
    /// Notifies subscribers that the plugin has been removed.
    /// </summary>
    /// <param name="identity">The plugin to remove</param>
    public Task Uninstall(PluginIdentity identity)
    {
        OnPluginUninstalled(identity.Id);
        return Task.CompletedTask;
    }

    public Task<InitializationResults> InitializationNotifier { get; }

    /// <summary>
    /// Returns null when no assembly for that id has been loaded.
    /// </summary>
    public NuGetVersion? GetInstalledPackageVersion(string packageId)
    {
        _installedPlugins.TryGetValue(packageId, out NuGetVersion? version);

        return version;
    }

    /// <summary>
    /// Returns whether the type's assembly lies in the install location of the named plugin.
    /// </summary>
    /// <param name="packageId">Used to get the assembly location to match against.</param>
    /// <param name="type">The type that we want to test.</param>
    /// <returns>Whether the type is from the named plugin.</returns>
    public bool IsFromPlugin(string packageId, Type type)
    {
        var assemblyLocation = type.Assembly.Location;
        var pluginIdentity = _pluginIdentities.FirstOrDefault(x => x.Id == packageId);
        // Matching is a plain string prefix test of the assembly path against the plugin's install
        // directory.
        return pluginIdentity != null && assemblyLocation.StartsWith(pluginIdentity.InstallLocation(_pluginInstallDirectory));
    }

    /// <summary>
    /// Publishes a loaded plugin assembly to the subscribers of <see cref="PluginInstalled"/>.
    /// </summary>
    /// <param name="installedAssembly">The assembly that was loaded.</param>
    /// <param name="isLocalPlugin">Whether the plugin was loaded from a local path.</param>
    private void OnPluginInstalled(Assembly installedAssembly, bool isLocalPlugin)
    {
        // Subjects created without a scheduler call observers synchronously, so the logged
        // duration includes subscriber handling.
        using var duration = new LogDuration($"On plugin installed {installedAssembly.GetName().Name}");
        _pluginInstalled?.OnNext(new PluginInstalledEventArgs(installedAssembly, isLocalPlugin));
    }

    private void OnPluginUninstalled(string packageId)
    {
        _pluginUninstalled?.OnNext(new PluginUninstalledEventArgs(packageId));
    }

    public IObservable<PluginUninstalledEventArgs> PluginUninstalled => _pluginUninstalled;
    public IObservable<PluginInstalledEventArgs> PluginInstalled => _pluginInstalled;
    public IObservable<PluginNotificationMessage> Notifications => _notifications;
}
