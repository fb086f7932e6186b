/*
 * Message carrying the deep link arguments of the item that became active.
 */
namespace PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;

public class ActiveItemChanged
{
    public ActiveItemChanged(DeepLinkArgs deepLinkArgs)
    {
        DeepLinkArgs = deepLinkArgs;
    }

    public DeepLinkArgs DeepLinkArgs { get; }
}
