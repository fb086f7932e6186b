using System.Reflection;
using NuGet.Versioning;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Events;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement;

/// <summary>
/// Finds, downloads, installs and loads the plugins of the signed-in tenant.
/// </summary>
public interface IPluginManager
{
    /// <summary>
    /// Plugin packages are NuGet packages.
    /// </summary>
    const string PluginExtension = ".nupkg";

    Task<InitializationResults> InitializationNotifier { get; }

    IList<PluginIdentity> AvailablePlugins { get; }

    ICollection<EarlyAccessResource>? EarlyAccessResources { get; }

    IObservable<PluginUninstalledEventArgs> PluginUninstalled { get; }

    IObservable<PluginInstalledEventArgs> PluginInstalled { get; }

    IObservable<PluginNotificationMessage> Notifications { get; }

    Task<IList<PluginIdentity>> RefreshAvailablePlugins();

    Task<bool> Install(PluginIdentity identity);

    Task Uninstall(PluginIdentity identity);

    Task LoadPlugin(string pathToPlugin, bool isLocalPlugin);

    NuGetVersion? GetInstalledPackageVersion(string packageId);

    bool IsFromPlugin(string packageId, Type type);
}

/// <summary>
/// Where loaded plugin assemblies are registered, so their views and view models can be found.
/// </summary>
public interface IAssemblySource
{
    ICollection<Assembly> Assemblies { get; }
}

/// <summary>
/// Keeps the last plugin feed so it can stand in when the service can't be reached.
/// </summary>
public interface IPluginCache
{
    Task Insert<T>(string key, T latestVersions);

    Task<T> Get<T>(string key);
}

/// <summary>
/// The plugin versions offered to this tenant and the user's early access choices.
/// </summary>
public interface IKvStoragePluginConfiguration
{
    Task<List<PluginMetadata>> Versions();

    Task<ICollection<EarlyAccessResource>> EarlyAccess();
}

/// <summary>
/// Checks a plugin package's signature and whether an install directory still holds what was
/// extracted into it.
/// </summary>
public interface IHashProvider
{
    Task<bool> IsEqual(string directory, PluginIdentity pluginIdentity);

    Task Save(string directory, PluginIdentity pluginIdentity);

    void VerifySigning(PluginIdentity pluginIdentity);
}

public class InitializationResults
{
    public bool UpdatesFound { get; set; }

    public bool SkippedLoadingPlugins { get; set; }

    public double LoadTime { get; set; }
}
