/*
 * NavigationInfo fixes a navigating flag at construction, and providers expose the current
 * instance.
 */
namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public class NavigationInfo
{
    public NavigationInfo(bool navigating)
    {
        Navigating = navigating;
    }

    public bool Navigating { get; }
}

public interface INavigationInfoProvider
{
    NavigationInfo NavigationInfo { get; }
}
