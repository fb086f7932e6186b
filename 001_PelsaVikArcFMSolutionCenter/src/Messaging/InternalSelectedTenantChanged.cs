using PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;

namespace PelsaVik.ArcFMSolutionCenter.Messaging;

/// <summary>
/// The host's own notice of a tenant switch, handled before plugins hear of it.
/// </summary>
public class InternalSelectedTenantChanged
{
    public InternalSelectedTenantChanged(SelectedTenantChanged message)
    {
        Message = message;
    }

    public SelectedTenantChanged Message { get; }
}
