using System.Windows.Input;

namespace PelsaVik.ArcFMSolutionCenter.Messaging;

/// <summary>
/// A keyboard shortcut was bound to the plugin of the package.
/// </summary>
public class PluginShortcutSet
{
    public string PackageId { get; set; }

    public KeyGesture KeyGesture { get; set; }
}
