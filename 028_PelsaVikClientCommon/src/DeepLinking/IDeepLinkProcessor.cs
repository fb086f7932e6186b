using System.Threading.Tasks;

namespace PelsaVik.Client.DeepLinking
{
    /// <summary>
    /// Acts on the deep link its provider holds.
    /// </summary>
    public interface IDeepLinkProcessor<TDeepLinkArgs> where TDeepLinkArgs : IDeepLinkArgs
    {
        IDeepLinkProvider<TDeepLinkArgs> DeepLinkProvider { get; }

        Task ProcessDeepLink();
    }
}
