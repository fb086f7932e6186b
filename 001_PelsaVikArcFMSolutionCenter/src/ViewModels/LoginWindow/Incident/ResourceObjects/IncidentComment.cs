/*
 * Holds one incident comment read from JSON: its text, last-update time and author, under
 * camel-case names.
 */
using System;
using Newtonsoft.Json;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident.ResourceObjects;

public class IncidentComment
{
    [JsonProperty("comment")]
    public string? Comment { get; set; }

    [JsonProperty("lastUpdated")]
    public DateTimeOffset LastUpdated { get; set; }

    [JsonProperty("createdBy")]
    public string? CreatedBy { get; set; }
}
