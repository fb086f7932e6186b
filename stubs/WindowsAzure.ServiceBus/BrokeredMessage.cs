// Stand-in for WindowsAzure.ServiceBus (Microsoft.ServiceBus): a message with its properties and
// delivery count; one received under a lock is settled (complete, abandon, dead-letter) over HTTP
// at the stub bus that delivered it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.ServiceBus.Messaging
{
    public class BrokeredMessage
    {
        private Uri _lockUri;

        public BrokeredMessage(string body)
        {
            Body = body;
        }

        public string MessageId { get; set; } = Guid.NewGuid().ToString("N");

        public string Body { get; }

        /// <summary>1 on the first delivery, one more on each later one.</summary>
        public int DeliveryCount { get; private set; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>Removes the message from its subscription.</summary>
        public Task CompleteAsync() => SettleAsync(HttpMethod.Delete, "", null);

        /// <summary>Gives the lock up, so the message is delivered again.</summary>
        public Task AbandonAsync() => SettleAsync(HttpMethod.Put, "", null);

        /// <summary>Moves the message to its subscription's dead-letter list, with the given properties added.</summary>
        public Task DeadLetterAsync(IDictionary<string, object> propertiesToModify) =>
            SettleAsync(HttpMethod.Post, "/deadletter", new JObject { ["properties"] = JObject.FromObject(propertiesToModify) });

        private async Task SettleAsync(HttpMethod method, string path, JObject body)
        {
            var lockUri = _lockUri ?? throw new InvalidOperationException("The message was not received under a lock, or is settled already.");
            _lockUri = null;
            var request = new HttpRequestMessage(method, lockUri + path);
            if (body != null)
            {
                request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            }
            (await MessagingFactory.Http.SendAsync(request).ConfigureAwait(false)).EnsureSuccessStatusCode();
        }

        internal JObject ToJson() => new JObject
        {
            ["messageId"] = MessageId,
            ["body"] = Body,
            ["properties"] = JObject.FromObject(Properties)
        };

        internal static BrokeredMessage FromJson(JObject json, string subscriptionUri)
        {
            var message = new BrokeredMessage((string)json["body"])
            {
                MessageId = (string)json["messageId"],
                DeliveryCount = (int)json["deliveryCount"],
                _lockUri = new Uri($"{subscriptionUri}/messages/{json["messageId"]}/{json["lockToken"]}")
            };
            foreach (var property in ((JObject)json["properties"]).Properties())
            {
                message.Properties[property.Name] = ((JValue)property.Value).Value;
            }
            return message;
        }
    }
}
