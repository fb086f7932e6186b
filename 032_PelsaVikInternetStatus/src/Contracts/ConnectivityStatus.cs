namespace PelsaVik.InternetStatus.Contracts
{
    public enum ConnectivityStatus
    {
        Unknown,
        Offline,
        Online
    }

    public static class ConnectivityStatusExtensions
    {
        /// <summary>
        /// Only a check that reached the internet counts; Unknown (not checked yet) does not.
        /// </summary>
        public static bool CanConnect(this ConnectivityStatus status)
        {
            return status == ConnectivityStatus.Online;
        }
    }
}
