/*
 * Maps one incident from the service's JSON onto typed properties. Status and severity are read as
 * enum names through StringEnumConverter, and a missing end time stays null. IncidentCardViewModel
 * reads these properties to build its display fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident.ResourceObjects;

public class IncidentResource : HypermediaResource
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("timeCreated")]
    public DateTimeOffset TimeCreated { get; set; }

    [JsonProperty("title")]
    public string? Title { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("startDateTime")]
    public DateTimeOffset StartDateTime { get; set; }

    /// <summary>
    /// Null means the incident has no end, which the card shows as an empty resolved label.
    /// </summary>
    [JsonProperty("endDateTime")]
    public DateTimeOffset? EndDateTime { get; set; }

    /// <summary>
    /// Read from its name, not its number, so the JSON text must match an IncidentStatus member.
    /// </summary>
    [JsonProperty("status")]
    [JsonConverter(typeof(StringEnumConverter))]
    public IncidentStatus Status { get; set; }

    [JsonProperty("severity")]
    [JsonConverter(typeof(StringEnumConverter))]
    public IncidentSeverity Severity { get; set; }

    [JsonProperty("lastUpdated")]
    public DateTimeOffset LastUpdated { get; set; }

    [JsonProperty("comments")]
    public IEnumerable<IncidentComment>? Comments { get; set; }
    
    [JsonProperty("tenantIds")]
    public IEnumerable<string>? TenantIds { get; set; }

    /// <inheritdoc/>
    public override string LinkId => Id.ToString();
}
