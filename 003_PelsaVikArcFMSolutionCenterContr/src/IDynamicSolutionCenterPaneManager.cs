/*
 * Adding a pane is synchronous, while removing one is awaited.
 */
namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface IDynamicSolutionCenterPaneManager
{
    void AddPane(ISolutionCenterPaneViewModel paneToAdd);

    Task RemovePane(ISolutionCenterPaneViewModel paneToRemove);
}
