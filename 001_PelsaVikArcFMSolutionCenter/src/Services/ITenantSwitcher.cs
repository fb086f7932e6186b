namespace PelsaVik.ArcFMSolutionCenter.Services
{
    /// <summary>
    /// Switches the active tenant; false when no known tenant has the id.
    /// </summary>
    public interface ITenantSwitcher
    {
        Task<bool> SelectTenant(string tenantId);
    }
}
