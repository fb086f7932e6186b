/*
 * Json.NET shapes for an action, its versions, secrets, dependencies, triggers and errors. Each
 * property is bound to an explicit snake_case JSON key through JsonProperty, so renaming a C#
 * property leaves the wire format unchanged. ActionResource holds the editable fields (name, code,
 * runtime, dependencies, secrets) that the ForUpdate extension copies, plus server-filled state
 * such as status and deployed version. ActionVersion can nest an ActionResource, so one payload
 * may carry an action inside its version.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using System;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    /// <summary>
    /// LinkId is overridden to return Id, so the action's identifier doubles as its link key in the
    /// hypermedia base type.
    /// </summary>
    public class ActionResource : HypermediaResource
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The version currently deployed. Its own Code, Runtime and Dependencies can differ from
        /// the editable top-level fields.
        /// </summary>
        [JsonProperty("deployed_version")]
        public ActionVersion DeployedVersion { get; set; }

        /// <summary>
        /// A non-nullable bool, so a payload without this key reads as false.
        /// </summary>
        [JsonProperty("all_changes_deployed")]
        public bool AllChangesDeployed { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("supported_triggers")]
        public IList<ActionSupportedTrigger> SupportedTriggers { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("dependencies")]
        public IList<ActionDependency> Dependencies { get; set; }

        [JsonProperty("runtime")]
        public string Runtime { get; set; }

        [JsonProperty("secrets")]
        public IList<ActionSecret> Secrets { get; set; }

        public override string LinkId
        {
            get { return Id; }
        }
    }
    
    public class ActionSupportedTrigger
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// A named secret value attached to an action or to one of its versions.
    /// </summary>
    public class ActionSecret
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The setter is private, but Json.NET still fills it on deserialization because the
        /// property carries JsonProperty. Code outside the class can only read it.
        /// </summary>
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; private set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class ActionDependency
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// One numbered snapshot of an action's code, runtime and dependencies, with its deploy state
    /// and any build errors.
    /// </summary>
    public class ActionVersion
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("runtime")]
        public string Runtime { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        /// <summary>
        /// Nullable, so a missing or null "deployed" key stays null and is not read as false.
        /// </summary>
        [JsonProperty("deployed")]
        public bool? Deployed { get; set; }

        [JsonProperty("dependencies")]
        public IList<ActionDependency> Dependencies { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Points back to the owning action type, so the type graph is cyclic when both directions
        /// are filled.
        /// </summary>
        [JsonProperty("action")]
        public ActionResource Action { get; set; }

        [JsonProperty("secrets")]
        public IList<ActionSecret> Secrets { get; set; }

        [JsonProperty("errors")]
        public IList<ActionError> Errors { get; set; }
    }

    public class ActionError
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("msg")]
        public string Message { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
