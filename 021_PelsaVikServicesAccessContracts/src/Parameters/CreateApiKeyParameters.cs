/*
 * Request body for creating an API key; Name and Roles must be present when DataAnnotations
 * validation runs.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateApiKeyParameters
    {
        [Required]
        [JsonProperty("name")]
        public string Name { get; set; }

        [Required]
        [JsonProperty("roles")]
        public string[] Roles { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute, so Newtonsoft.Json serializes it under its
        /// member name, TimeToLive.
        /// </summary>
        public TimeSpan? TimeToLive { get; set; }
    }
}
