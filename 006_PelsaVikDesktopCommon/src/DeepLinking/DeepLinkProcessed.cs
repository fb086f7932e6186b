using PelsaVik.Client.DeepLinking;

namespace PelsaVik.Desktop.Common.DeepLinking
{
    /// <summary>
    /// An instance of this class is sent on the application's event aggregator after processing a deep link.
    /// </summary>
    /// <typeparam name="TDeepLinkArgs"></typeparam>
    public class DeepLinkProcessed<TDeepLinkArgs> where TDeepLinkArgs : IDeepLinkArgs
    {
        /// <summary>
        /// The <see cref="IDeepLinkArgs"/> used to perform the deep link action.
        /// </summary>
        public TDeepLinkArgs DeepLinkArgs { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deepLinkArgs">The <see cref="IDeepLinkArgs"/> used to perform the deep link action</param>
        public DeepLinkProcessed(TDeepLinkArgs deepLinkArgs)
        {
            // Subscribers get the same args the action used, so they can tell which link was
            // handled.
            DeepLinkArgs = deepLinkArgs;
        }
    }
}
