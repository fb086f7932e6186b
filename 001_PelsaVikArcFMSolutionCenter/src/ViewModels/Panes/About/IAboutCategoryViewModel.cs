namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.About;

/// <summary>
/// A page of the About pane.
/// </summary>
public interface IAboutCategoryViewModel
{
    object Header { get; }
}
