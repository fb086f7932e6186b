// Stand-in for Microsoft.ApplicationInsights.Channel.PersistenceChannel (package not served): a
// plain channel that buffers telemetry in memory and sends it like the SDK's InMemoryChannel; it
// keeps nothing on disk between runs.
namespace Microsoft.ApplicationInsights.Channel
{
    public class PersistenceChannel : InMemoryChannel
    {
    }
}
