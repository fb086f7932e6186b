/*
 * Bus event recording an assignment's completion: its type as free text, who completed it, and an
 * optional time.
 */
using System;
using Nimbus.MessageContracts;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Messages.Events
{
    public class AssignmentCompletedEvent : IBusEvent
    {
        public Guid AssignmentId { get; set; }

        public string AssignmentType { get; set; } 

        public string CompletedBy { get; set; }

        public DateTimeOffset? CompletedOn { get; set; }

        /// <summary>
        /// Derived rather than stored, so it is omitted from the JSON and rebuilt from AssignmentId
        /// after deserializing.
        /// </summary>
        [JsonIgnore]
        public string EntityId => AssignmentId.ToString();
		[JsonIgnore]
		public string MessageId { get; set; }
    }
}
