/*
 * Bus event recording who declined an assignment and an optional decline time.
 */
using System;
using Nimbus.MessageContracts;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Messages.Events
{
    public class AssignmentDeclinedEvent : IBusEvent
    {
        public Guid AssignmentId { get; set; }
        public string DeclinedBy { get; set; }
        public DateTimeOffset? DeclinedOn { get; set; }

        [JsonIgnore]
        public string EntityId => AssignmentId.ToString();
		/// <summary>
		/// Kept out of the JSON payload by JsonIgnore, like EntityId above.
		/// </summary>
		[JsonIgnore]
		public string MessageId { get; set; }
    }
}
