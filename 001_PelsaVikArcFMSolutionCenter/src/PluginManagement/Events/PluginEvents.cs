/*
 * Carries the data of the plugin manager's events: the assembly that was installed and whether it
 * came from a local plugin, the package that was uninstalled, and the messages shown to the user.
 */
using System.Reflection;
using PelsaVik.Client.Common.Notifications;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Events;

public class PluginInstalledEventArgs : EventArgs
{
    public PluginInstalledEventArgs(Assembly installedAssembly, bool isLocalPlugin)
    {
        InstalledAssembly = installedAssembly;
        IsLocalPlugin = isLocalPlugin;
    }

    public Assembly InstalledAssembly { get; }

    public bool IsLocalPlugin { get; }
}

public class PluginUninstalledEventArgs : EventArgs
{
    public PluginUninstalledEventArgs(string packageId)
    {
        PackageId = packageId;
    }

    public string PackageId { get; }
}

/// <summary>
/// A failure (Exception set) or a message from the plugin manager for the user.
/// </summary>
public class PluginNotificationMessage : INotificationMessage
{
    public Exception Exception { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// Information unless the sender sets another type; a failure is marked by Exception, not by
    /// this value.
    /// </summary>
    public NotificationType NotificationType { get; set; } = NotificationType.Information;
}
