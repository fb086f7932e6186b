/*
 * Generic message that wraps deep link arguments of any IDeepLinkArgs type, given at construction.
 */
using PelsaVik.Client.DeepLinking;

namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public class ReprocessDeepLink<TDeepLinkArgs> where TDeepLinkArgs : IDeepLinkArgs
{
    public ReprocessDeepLink(TDeepLinkArgs deepLinkArgs)
    {
        DeepLinkArgs = deepLinkArgs;
    }

    public TDeepLinkArgs DeepLinkArgs { get; }
}
