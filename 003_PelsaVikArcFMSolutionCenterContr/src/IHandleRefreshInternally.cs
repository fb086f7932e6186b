namespace PelsaVik.ArcFMSolutionCenter.Contracts;

/// <summary>
/// For queries that do not use PaneDataProviderAsync
/// </summary>
public interface IHandleRefreshInternally
{
    /// <summary>
    /// Called by the host when it wants the pane to refresh its own data.
    /// </summary>
    Task Refresh();
}
