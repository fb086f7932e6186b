/*
 * Exposes whether advanced debugging is switched on, read-only.
 */
namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface IAdvancedDebugging
{
    bool IsEnabled { get; }
}
