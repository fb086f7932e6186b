/*
 * Bus event recording who started an assignment and when, handling EntityId and MessageId the same
 * way as the other assignment events.
 */
using System;
using Nimbus.MessageContracts;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Messages.Events
{
    public class AssignmentStartedEvent : IBusEvent
    {
        public Guid AssignmentId { get; set; }
        public string StartedBy { get; set; }
        public DateTimeOffset? StartedOn { get; set; }

        [JsonIgnore]
        public string EntityId => AssignmentId.ToString();
		[JsonIgnore]
		public string MessageId { get; set; }
    }
}
