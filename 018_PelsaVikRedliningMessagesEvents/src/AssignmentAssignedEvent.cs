/*
 * Bus event naming who assigned an assignment, who it went to, and optionally when.
 */
using System;
using Nimbus.MessageContracts;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Messages.Events
{
    public class AssignmentAssignedEvent : IBusEvent
    {
        public Guid AssignmentId { get; set; }

        public string AssignedTo { get; set; }

        public string AssignedBy { get; set; }

        public DateTimeOffset? AssignedOn { get; set; }

        [JsonIgnore]
        public string EntityId => AssignmentId.ToString();
		/// <summary>
		/// Ignored by Newtonsoft.Json, so a value set here is left out of the serialized JSON and
		/// is null after deserializing.
		/// </summary>
		[JsonIgnore]
		public string MessageId { get; set; }
    }
}
