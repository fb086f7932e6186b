namespace PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident.ResourceObjects;

/// <summary>
/// Ordered from least to most severe: the worst active incident is the Max.
/// </summary>
public enum IncidentSeverity
{
    Low,
    Medium,
    High,
    Critical
}
