/*
 * Assignment as returned by the service: identity, type, status, the people and times for each
 * step of its handling, notes, a linked redline and an optional parent. Every timestamp goes
 * through UtcDateTimeConverter, so times are written as UTC round-trip strings and read back in
 * UTC whatever offset the sender used. Status travels as the enum member name, and LinkId gives
 * the identifier used for its hypermedia link.
 */
using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PelsaVik.Redlining.Contracts.Converters;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Redlining.Contracts.Resources
{
    public class AssignmentResource : HypermediaResource
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("assignmentType")]
        public string AssignmentType { get; set; }

        /// <summary>
        /// Written as names such as "InProgress" rather than numbers such as 2. On reading, either
        /// form is accepted by the converter.
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AssignmentStatus Status { get; set; }

        [JsonProperty("title")]
        [StringLength(250)]
        public string Title { get; set; }

        [JsonProperty("createdBy")]
        [StringLength(128)]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Non-nullable, so a JSON null here makes the converter throw. A string with no offset is
        /// parsed with the local offset.
        /// </summary>
        [JsonProperty("createdOn")]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTimeOffset CreatedOn { get; set; }

        /// <summary>
        /// Nullable, so a JSON null or an empty string reads as null. The same holds for each
        /// optional date below.
        /// </summary>
        [JsonProperty("dueOn")]
        [CanBeNull]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTimeOffset? DueOn { get; set; }

        [JsonProperty("assignedBy")]
        [StringLength(128)]
        [CanBeNull]
        public string AssignedBy { get; set; }

        [JsonProperty("assignedTo")]
        [StringLength(128)]
        [CanBeNull]
        public string AssignedTo { get; set; }

        [JsonProperty("assignedOn")]
        [CanBeNull]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTimeOffset? AssignedOn { get; set; }

        [JsonProperty("declinedOn")]
        [CanBeNull]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTimeOffset? DeclinedOn { get; set; }

        [JsonProperty("declinedBy")]
        [StringLength(128)]
        [CanBeNull]
        public string DeclinedBy { get; set; }

        [JsonProperty("startedOn")]
        [CanBeNull]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTimeOffset? StartedOn { get; set; }

        [JsonProperty("completedOn")]
        [CanBeNull]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTimeOffset? CompletedOn { get; set; }

        [JsonProperty("completedBy")]
        [StringLength(128)]
        [CanBeNull]
        public string CompletedBy { get; set; }

        [JsonProperty("closedOn")]
        [CanBeNull]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTimeOffset? ClosedOn { get; set; }

        [JsonProperty("archivedOn")]
        [CanBeNull]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTimeOffset? ArchivedOn { get; set; }

        [JsonProperty("instructions")]
        [StringLength(512)]
        [CanBeNull]
        public string Instructions { get; set; }

        [JsonProperty("workNotes")]
        [StringLength(512)]
        [CanBeNull]
        public string WorkNotes { get; set; }

        /// <summary>
        /// A Guid cannot hold null, so an absent value reads as Guid.Empty.
        /// </summary>
        [JsonProperty("associatedRedline")]
        [CanBeNull]
        public Guid AssociatedRedline { get; set; }

        [JsonProperty("parent")]
        [CanBeNull]
        public ParentAssignmentResource Parent { get; set; }

        /// <summary>
        /// The Guid's default string form, 36 characters with hyphens.
        /// </summary>
        public override string LinkId
        {
            get
            {
                return Id.ToString();
            }
        }
    }
}
