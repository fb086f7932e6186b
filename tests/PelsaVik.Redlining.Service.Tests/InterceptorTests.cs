/*
 * Runs two bus interceptors directly on hand-built commands, events and brokered messages, with no
 * bus involved. One gives a command a polling deadline from its own time-to-live and a replaceable
 * clock. The other deletes a large message's stored body after an event handler succeeds, through
 * a store that records each deletion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MELSALIO.Nimbus.Contrib.Interceptors;
using MELSALIO.Nimbus.Contrib.MessageContracts;
using Microsoft.ServiceBus.Messaging;
using Nimbus;
using Nimbus.MessageContracts;
using PelsaVik.Redlining.Messages.Events;
using Xunit;

namespace PelsaVik.Redlining.Service.Tests
{
    public class InterceptorTests
    {
        private class PollCommand : IBusCommand, ISupportsPollingExpiration
        {
            public DateTimeOffset? PollingExpiresOnUtc { get; set; }

            public TimeSpan PollingTimeToLive => TimeSpan.FromMinutes(30);
        }

        /// <summary>
        /// Store and Retrieve throw, so the cleanup test also fails if the interceptor calls
        /// anything but Delete.
        /// </summary>
        private class RecordingStore : ILargeMessageBodyStore
        {
            public readonly List<string> Deleted = new List<string>();

            public Task<string> Store(string messageId, byte[] messageBodyBytes, DateTimeOffset expiresAfter) => throw new NotSupportedException();

            public Task<byte[]> Retrieve(string blobId) => throw new NotSupportedException();

            public Task Delete(string blobId)
            {
                Deleted.Add(blobId);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task The_polling_deadline_is_set_on_the_first_handling_only()
        {
            var now = new DateTimeOffset(2026, 1, 1, 10, 0, 0, TimeSpan.Zero);
            // The clock is a closure over now, so moving now between the two calls also moves the
            // assigner's time.
            var assigner = new PollingExpirationAssigner { UtcNow = () => now };
            var command = new PollCommand();

            await assigner.OnCommandHandlerExecuting(command, new BrokeredMessage("{}"));
            now = now.AddHours(1);
            await assigner.OnCommandHandlerExecuting(command, new BrokeredMessage("{}"));

            // The first handling at 10:00 plus the thirty-minute time-to-live gives 10:30. Had the
            // second handling, at 11:00, overwritten the deadline, it would read 11:30.
            Assert.Equal(new DateTimeOffset(2026, 1, 1, 10, 30, 0, TimeSpan.Zero), command.PollingExpiresOnUtc);
        }

        [Fact]
        public async Task A_handled_large_message_has_its_body_deleted()
        {
            var store = new RecordingStore();
            var interceptor = new LargeMessageBodyCleanupInterceptor(store);
            var large = new BrokeredMessage("") { Properties = { [MessagePropertyKeys.LargeBodyBlobIdentifier] = "blob-1" } };

            await interceptor.OnEventHandlerSuccess(new AssignmentCompletedEvent(), large);
            // This message has no blob identifier property, so Deleted must hold only the first
            // message's blob.
            await interceptor.OnEventHandlerSuccess(new AssignmentCompletedEvent(), new BrokeredMessage("{}"));

            Assert.Equal(new[] { "blob-1" }, store.Deleted);
        }
    }
}
