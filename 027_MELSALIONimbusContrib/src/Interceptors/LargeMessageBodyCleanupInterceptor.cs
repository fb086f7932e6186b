using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;
using Nimbus;
using Nimbus.Interceptors.Inbound;

namespace MELSALIO.Nimbus.Contrib.Interceptors
{
	/// <summary>
	/// Deletes a large message's body from the large-message store once the message is handled;
	/// a message that failed keeps its body for the next delivery.
	/// </summary>
	public class LargeMessageBodyCleanupInterceptor : InboundInterceptor
	{
		private readonly ILargeMessageBodyStore _store;

		public LargeMessageBodyCleanupInterceptor(ILargeMessageBodyStore store)
		{
			_store = store;
		}

		public override async Task OnEventHandlerSuccess<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage)
		{
			if (brokeredMessage.Properties.TryGetValue(MessagePropertyKeys.LargeBodyBlobIdentifier, out var blobId))
			{
				await _store.Delete((string)blobId);
			}
		}
	}
}
