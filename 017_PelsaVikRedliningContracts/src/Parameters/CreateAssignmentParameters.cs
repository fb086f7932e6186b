/*
 * Request body for creating an assignment, with JSON names fixed by attributes and length limits
 * given as data annotations. AssignmentType below holds the string values the assignmentType field
 * is compared against.
 */
using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using Newtonsoft.Json;
using PelsaVik.Redlining.Contracts.Resources;

namespace PelsaVik.Redlining.Contracts.Parameters
{
    public class CreateAssignmentParameters
    {
        [JsonProperty("title")]
        [StringLength(250)]
        public string Title { get; set; }

        [JsonProperty("dueOn")]
        [CanBeNull]
        public DateTimeOffset? DueOn { get; set; }

        [JsonProperty("instructions")]
        [StringLength(512)]
        [CanBeNull]
        public string Instructions { get; set; }

        /// <summary>
        /// A Guid cannot hold null, so an absent value reads as Guid.Empty.
        /// </summary>
        [JsonProperty("associatedRedline")]
        [CanBeNull]
        public Guid AssociatedRedline { get; set; }

        /// <summary>
        /// A free-form string; the AssignmentType constants below list two values for it.
        /// </summary>
        [JsonProperty("assignmentType")]
        public string AssignmentType { get; set; }

        /// <summary>
        /// Refers to a parent by an href string only.
        /// </summary>
        [JsonProperty("parent")]
        public ParentAssignmentResource Parent { get; set; }
    }

    public static class AssignmentType
    {
        public const string FieldAssignment = "FieldAssignment";
        public const string EnterpriseAssignment = "EnterpriseAssignment";
    }
}
