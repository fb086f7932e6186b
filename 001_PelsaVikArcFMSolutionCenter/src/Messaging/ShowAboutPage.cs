namespace PelsaVik.ArcFMSolutionCenter.Messaging;

/// <summary>
/// Asks the shell to show the About pane.
/// </summary>
public class ShowAboutPage
{
}
