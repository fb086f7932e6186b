namespace PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident.ResourceObjects;

/// <summary>
/// An incident's state, sent and read by member name.
/// </summary>
public enum IncidentStatus
{
    Active,
    Closed
}
