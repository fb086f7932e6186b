// Stand-in for an Azure Service Bus namespace (/bus/), part of the stub server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
    /// <summary>
    /// Service bus (in place of an Azure Service Bus namespace; the connection string's Endpoint names
    /// {base}/bus/, its key is not checked): topics with subscriptions, each of which gets a copy of every
    /// message published to its topic. A receiver takes the next message under a lock (its delivery
    /// count going up by one) and completes, abandons or dead-letters it; a lock that runs out frees the
    /// message for the next receiver. Completing an assignment in the redlining area publishes
    /// AssignmentCompletedEvent.
    /// </summary>
    public partial class Program
    {
        /// <summary>The topic of an event is its type's full name in lower case.</summary>
        private const string AssignmentCompletedTopic = "pelsavik.redlining.messages.events.assignmentcompletedevent";

        private sealed class BusSubscription
        {
            /// <summary>
            /// Locks last 30 seconds unless the subscription PUT sets lockDuration, whereas an
            /// Azure Service Bus subscription defaults to one minute.
            /// </summary>
            public TimeSpan LockDuration = TimeSpan.FromSeconds(30);
            public readonly List<JObject> Messages = new List<JObject>();
            public readonly List<JObject> DeadLetters = new List<JObject>();
        }

        static partial void MapBus(WebApplication app, StubState state)
        {
            var topics = new ConcurrentDictionary<string, ConcurrentDictionary<string, BusSubscription>>(StringComparer.OrdinalIgnoreCase);
            // Any topic or subscription name is created on first use, even by a publish. Azure
            // Service Bus instead rejects sends to an entity that does not exist.
            ConcurrentDictionary<string, BusSubscription> Topic(string topic) =>
                topics.GetOrAdd(topic, _ => new ConcurrentDictionary<string, BusSubscription>(StringComparer.OrdinalIgnoreCase));

            void Publish(string topic, JObject message)
            {
                foreach (var subscription in Topic(topic).Values)
                {
                    lock (subscription)
                    {
                        var copy = (JObject)message.DeepClone();
                        copy["deliveryCount"] = 0;
                        copy["lockToken"] = null;
                        copy["enqueuedOn"] = DateTimeOffset.UtcNow.ToString("O");
                        subscription.Messages.Add(copy);
                    }
                }
            }

            AssignmentCompleted += (completedIn, assignment) =>
            {
                if (completedIn == state)
                {
                    Publish(AssignmentCompletedTopic, new JObject
                    {
                        ["messageId"] = Guid.NewGuid().ToString("N"),
                        ["body"] = new JObject
                        {
                            ["AssignmentId"] = assignment["id"],
                            ["AssignmentType"] = assignment["assignmentType"],
                            ["CompletedBy"] = assignment["completedBy"],
                            ["CompletedOn"] = assignment["completedOn"]
                        }.ToString(Newtonsoft.Json.Formatting.None),
                        ["properties"] = new JObject()
                    });
                }
            };

            app.MapPut("/bus/{topic}/subscriptions/{name}", (string topic, string name, int? lockDuration) =>
            {
                var created = false;
                var subscription = Topic(topic).GetOrAdd(name, _ =>
                {
                    created = true;
                    return new BusSubscription();
                });
                if (lockDuration > 0)
                {
                    subscription.LockDuration = TimeSpan.FromSeconds(lockDuration.Value);
                }
                return created ? Results.StatusCode(StatusCodes.Status201Created) : Results.Ok();
            });

            app.MapPost("/bus/{topic}/messages", async (HttpRequest request, string topic) =>
            {
                if (!(await StubState.ReadJson(request) is JObject message) || message["body"] == null)
                {
                    return Results.BadRequest("A message needs a body.");
                }
                message["messageId"] ??= Guid.NewGuid().ToString("N");
                message["properties"] ??= new JObject();
                Publish(topic, message);
                return Results.StatusCode(StatusCodes.Status201Created);
            });

            BusSubscription Subscription(string topic, string name) =>
                topics.TryGetValue(topic, out var subscriptions) && subscriptions.TryGetValue(name, out var subscription) ? subscription : null;

            // Peek-lock: the next message not locked (or whose lock ran out), waiting up to timeout seconds for one.
            app.MapPost("/bus/{topic}/subscriptions/{name}/messages/head", async (HttpContext context, string topic, string name, int? timeout) =>
            {
                var subscription = Subscription(topic, name);
                if (subscription == null)
                {
                    return Results.NotFound();
                }
                var until = DateTimeOffset.UtcNow.AddSeconds(timeout ?? 0);
                while (true)
                {
                    lock (subscription)
                    {
                        var now = DateTimeOffset.UtcNow;
                        var message = subscription.Messages.FirstOrDefault(m => m["lockToken"].Type == JTokenType.Null || (DateTimeOffset)m["lockedUntil"] < now);
                        if (message != null)
                        {
                            // The delivery count only grows here, and nothing moves a message to
                            // the dead letters after many deliveries. Azure Service Bus
                            // dead-letters a message once it passes the subscription's maximum
                            // delivery count.
                            message["deliveryCount"] = (int)message["deliveryCount"] + 1;
                            message["lockToken"] = Guid.NewGuid().ToString("N");
                            message["lockedUntil"] = now + subscription.LockDuration;
                            return StubState.Json(message, StatusCodes.Status201Created);
                        }
                    }
                    if (DateTimeOffset.UtcNow >= until || context.RequestAborted.IsCancellationRequested)
                    {
                        return Results.NoContent();
                    }
                    try
                    {
                        await Task.Delay(50, context.RequestAborted);
                    }
                    catch (OperationCanceledException)
                    {
                        return Results.NoContent();
                    }
                }
            });

            // Settling needs the lock still held: 410 Gone once it ran out or the message was settled.
            IResult Settle(string topic, string name, string messageId, string lockToken, Action<BusSubscription, JObject> settle)
            {
                var subscription = Subscription(topic, name);
                if (subscription == null)
                {
                    return Results.NotFound();
                }
                lock (subscription)
                {
                    var message = subscription.Messages.FirstOrDefault(m => (string)m["messageId"] == messageId && (string)m["lockToken"] == lockToken);
                    if (message == null || (DateTimeOffset)message["lockedUntil"] < DateTimeOffset.UtcNow)
                    {
                        return Results.StatusCode(StatusCodes.Status410Gone);
                    }
                    settle(subscription, message);
                    return Results.Ok();
                }
            }
            const string Locked = "/bus/{topic}/subscriptions/{name}/messages/{messageId}/{lockToken}";
            app.MapDelete(Locked, (string topic, string name, string messageId, string lockToken) =>
                Settle(topic, name, messageId, lockToken, (subscription, message) => subscription.Messages.Remove(message)));
            app.MapPut(Locked, (string topic, string name, string messageId, string lockToken) =>
                Settle(topic, name, messageId, lockToken, (subscription, message) => message["lockToken"] = null));
            app.MapPost(Locked + "/deadletter", async (HttpRequest request, string topic, string name, string messageId, string lockToken) =>
            {
                var properties = (await StubState.ReadJson(request))?["properties"] as JObject;
                return Settle(topic, name, messageId, lockToken, (subscription, message) =>
                {
                    subscription.Messages.Remove(message);
                    message.Remove("lockToken");
                    message.Remove("lockedUntil");
                    ((JObject)message["properties"]).Merge(properties);
                    message["deadLetteredOn"] = DateTimeOffset.UtcNow.ToString("O");
                    subscription.DeadLetters.Add(message);
                });
            });

            app.MapGet("/bus/{topic}/subscriptions/{name}/deadletters", (string topic, string name) =>
            {
                var subscription = Subscription(topic, name);
                if (subscription == null)
                {
                    return Results.NotFound();
                }
                lock (subscription)
                {
                    return StubState.Json(new JObject { ["values"] = new JArray(subscription.DeadLetters.Select(m => m.DeepClone())) });
                }
            });
        }
    }
}
