namespace PelsaVik.Client.DeepLinking
{
    /// <summary>
    /// Parses startup arguments (the deep link is the second one) into deep-link arguments.
    /// </summary>
    public interface IDeepLinkProvider<TDeepLinkArgs> where TDeepLinkArgs : IDeepLinkArgs
    {
        void ProcessDeepLinkArgs(string[] startupArgs);

        bool DeepLinkRequested { get; }

        TDeepLinkArgs DeepLinkArgs { get; }
    }
}
