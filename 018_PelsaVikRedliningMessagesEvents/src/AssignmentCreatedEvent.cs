/*
 * Bus event announcing a new assignment by its Guid, with its type as a string; it carries no
 * actor or timestamp.
 */
using System;
using Nimbus.MessageContracts;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Messages.Events
{
    public class AssignmentCreatedEvent : IBusEvent
    {
        public Guid AssignmentId { get; set; }
        public string AssignmentType { get; set; }

        [JsonIgnore]
        public string EntityId => AssignmentId.ToString();
		[JsonIgnore]
		public string MessageId { get; set; }
    }
}
