namespace PelsaVik.ArcFMSolutionCenter.Messaging;

/// <summary>
/// The shortcut (as its display text) was taken off the plugin of the package.
/// </summary>
public class PluginShortcutUnset
{
    public string PackageId { get; set; }

    public string KeyGestureText { get; set; }
}
