// Stand-in for WindowsAzure.ServiceBus (Microsoft.ServiceBus): the connection to a namespace, named by
// the connection string's Endpoint (the stub server's /bus/), with its topics and subscriptions.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.ServiceBus.Messaging
{
    public class MessagingFactory
    {
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };

        private readonly string _endpoint;

        private MessagingFactory(string endpoint)
        {
            _endpoint = endpoint.TrimEnd('/');
        }

        /// <summary>Reads Endpoint from "Key=Value;..." pairs; the other keys are not checked.</summary>
        public static MessagingFactory CreateFromConnectionString(string connectionString)
        {
            var endpoint = (connectionString ?? "").Split(';')
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .FirstOrDefault(pair => pair.Length == 2 && pair[0].Trim().Equals("Endpoint", StringComparison.OrdinalIgnoreCase));
            if (endpoint == null)
            {
                throw new ArgumentException("The connection string has no Endpoint.", nameof(connectionString));
            }
            return new MessagingFactory(endpoint[1].Trim());
        }

        /// <summary>Creates the subscription (and its topic) unless it is there already.</summary>
        public async Task CreateSubscriptionAsync(string topicPath, string name, TimeSpan lockDuration)
        {
            var uri = $"{SubscriptionUri(topicPath, name)}?lockDuration={(int)lockDuration.TotalSeconds}";
            (await Http.PutAsync(uri, null).ConfigureAwait(false)).EnsureSuccessStatusCode();
        }

        /// <summary>Publishes to the topic: each of its subscriptions gets a copy.</summary>
        public async Task SendAsync(string topicPath, BrokeredMessage message)
        {
            var content = new StringContent(message.ToJson().ToString(), Encoding.UTF8, "application/json");
            (await Http.PostAsync($"{_endpoint}/{Uri.EscapeDataString(topicPath)}/messages", content).ConfigureAwait(false)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Takes the next message under a lock, waiting up to serverWaitTime for one; null when none came.
        /// </summary>
        public async Task<BrokeredMessage> ReceiveAsync(string topicPath, string name, TimeSpan serverWaitTime, CancellationToken cancellationToken)
        {
            var subscriptionUri = SubscriptionUri(topicPath, name);
            var response = await Http.PostAsync($"{subscriptionUri}/messages/head?timeout={(int)serverWaitTime.TotalSeconds}", null, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return response.StatusCode == HttpStatusCode.NoContent
                ? null
                : BrokeredMessage.FromJson(JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false)), subscriptionUri);
        }

        private string SubscriptionUri(string topicPath, string name) =>
            $"{_endpoint}/{Uri.EscapeDataString(topicPath)}/subscriptions/{Uri.EscapeDataString(name)}";
    }
}
