namespace PelsaVik.ArcFMSolutionCenter.Contracts;

/// <summary>
/// Marks a pane that reports its own navigation (see NavigationPublisherBase), so the host adds no
/// default navigation entry for it.
/// </summary>
public interface IProvideNavigation
{
}
