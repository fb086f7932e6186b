/*
 * Exposes three read-only flags: production, PelsaVik and production tenant.
 */
namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface IProductionStatus
{
    public bool IsProduction { get; }
    
    public bool IsPelsaVik { get; }

    public bool IsProductionTenant { get; }
}
