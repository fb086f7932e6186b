/*
 * Implementers expose a single read-only DeepLinkName string.
 */
namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface IHaveDeepLinkName
{
    string DeepLinkName { get; }
}
