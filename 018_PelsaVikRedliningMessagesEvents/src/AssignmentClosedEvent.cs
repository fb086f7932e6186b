/*
 * Bus event recording who closed an assignment and an optional close time.
 */
using System;
using Nimbus.MessageContracts;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Messages.Events
{
    public class AssignmentClosedEvent : IBusEvent
    {
        public Guid AssignmentId { get; set; }
        public string ClosedBy { get; set; }
        public DateTimeOffset? ClosedOn { get; set; }

        /// <summary>
        /// Uses default Guid formatting, so it reads as 36 characters of lowercase hex and hyphens.
        /// </summary>
        [JsonIgnore]
        public string EntityId => AssignmentId.ToString();
		[JsonIgnore]
		public string MessageId { get; set; }
    }
}
