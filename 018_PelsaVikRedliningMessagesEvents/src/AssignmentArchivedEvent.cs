/*
 * Bus event recording who archived an assignment and when; the timestamp may be null.
 */
using System;
using Nimbus.MessageContracts;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Messages.Events
{
    public class AssignmentArchivedEvent : IBusEvent
    {
        public Guid AssignmentId { get; set; }
        public string ArchivedBy { get; set; }
        public DateTimeOffset? ArchivedOn { get; set; }

        /// <summary>
        /// Recomputed from AssignmentId on each read, so it is never written into Newtonsoft.Json
        /// output.
        /// </summary>
        [JsonIgnore]
        public string EntityId => AssignmentId.ToString();
		[JsonIgnore]
		public string MessageId { get; set; }
    }
}
