namespace PelsaVik.ArcFMSolutionCenter.Messaging;

/// <summary>
/// Asks the shell to show the Settings pane.
/// </summary>
public class ShowSettingsPage
{
}
