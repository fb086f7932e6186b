namespace PelsaVik.InternetStatus.Contracts
{
    /// <summary>
    /// Watches whether the internet can be reached, from Startup until Shutdown.
    /// </summary>
    public interface IInternetStatusService
    {
        /// <summary>
        /// The result of the latest check; Unknown until the first check ends.
        /// </summary>
        ConnectivityStatus ConnectivityStatus { get; }

        void Startup();

        void Shutdown();
    }
}
