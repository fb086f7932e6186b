// Stand-in for WindowsAzure.ServiceBus (Microsoft.ServiceBus): the process-wide connectivity mode.
// The stub bus speaks HTTP only, so the mode is kept but changes nothing.
namespace Microsoft.ServiceBus
{
    public enum ConnectivityMode
    {
        Tcp,
        Http,
        AutoDetect
    }

    public class ConnectivitySettings
    {
        public ConnectivityMode Mode { get; set; }
    }

    public static class ServiceBusEnvironment
    {
        public static ConnectivitySettings SystemConnectivity { get; } = new ConnectivitySettings();
    }
}
