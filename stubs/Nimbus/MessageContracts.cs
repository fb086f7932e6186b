// Stand-in for Nimbus (package not served): the message contract marker interfaces,
// written from their callers (018's events, 027's log extensions).
namespace Nimbus.MessageContracts
{
    /// <summary>An event published to every subscribing service.</summary>
    public interface IBusEvent
    {
    }

    /// <summary>A command sent to one handler.</summary>
    public interface IBusCommand
    {
    }

    public interface IBusResponse
    {
    }

    public interface IBusMulticastResponse
    {
    }

    public interface IBusRequest<TRequest, TResponse>
    {
    }

    public interface IBusMulticastRequest<TRequest, TResponse>
    {
    }
}
