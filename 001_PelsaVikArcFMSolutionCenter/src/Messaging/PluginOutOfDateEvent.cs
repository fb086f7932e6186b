namespace PelsaVik.ArcFMSolutionCenter.Messaging;

/// <summary>
/// A newer version of the installed package is available.
/// </summary>
public class PluginOutOfDateEvent
{
    public PluginOutOfDateEvent(string packageId)
    {
        PackageId = packageId;
    }

    public string PackageId { get; }
}
