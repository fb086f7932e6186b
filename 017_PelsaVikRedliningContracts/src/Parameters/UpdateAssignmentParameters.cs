/*
 * Fields a caller may change on an existing assignment, each with the same JSON names used on
 * creation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Contracts.Parameters
{
    public class UpdateAssignmentParameters
    {
        /// <summary>
        /// The length limit here is 50 characters.
        /// </summary>
        [JsonProperty("title")]
        [StringLength(50)]
        public string Title { get; set; }

        [JsonProperty("dueOn")]
        [CanBeNull]
        public DateTimeOffset? DueOn { get; set; }

        [JsonProperty("instructions")]
        [StringLength(512)]
        [CanBeNull]
        public string Instructions { get; set; }
    }
}
