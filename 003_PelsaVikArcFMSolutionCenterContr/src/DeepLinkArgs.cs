/*
 * Holds the parameters of a deep link and converts them through Json.NET. Named properties map to
 * fixed JSON keys, unknown keys land in ExtraParameters, and RawArgs and RawUri stay out of JSON.
 * ToQueryString, ComparableString and Clone each build their result from that JSON form.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using PelsaVik.Client.DeepLinking;
using System.Linq;
using System.Web;
using System;
using System.Collections.Generic;

namespace PelsaVik.ArcFMSolutionCenter.Contracts;

[DebuggerDisplay("{DeepLinkTitle} - {PluginName} - {RequestedTenantId}")]
public class DeepLinkArgs : IDeepLinkArgs
{
    [JsonIgnore] public string[] RawArgs { get; set; }

    [JsonIgnore] public Uri RawUri { get; set; }
    
    [JsonProperty("instanceName")] public string InstanceName { get; set; }

    [JsonProperty("deepLinkTitle")] public string DeepLinkTitle { get; set; }

    [JsonProperty("organizationName")] public string OrganizationName { get; set; }

    [JsonProperty("tenantId")] public string RequestedTenantId { get; set; }

    [JsonProperty("pluginName")] public string PluginName { get; set; }

    [JsonProperty("searchTerm")] public string SearchTerm { get; set; }

    [JsonProperty("useDevTenancyService")] public bool? UseDevTenancyService { get; set; }

    [JsonExtensionData]
    public IDictionary<string, object> ExtraParameters { get; set; } = new Dictionary<string, object>();

    public string ToQueryString()
    {
        // Serializes this object, reads it back as a flat string map and URL-encodes each key and
        // value, so extension data becomes top-level pairs; e.g. pluginName "A B" gives
        // pluginName=A+B.
        var pairs = JsonConvert
            .DeserializeObject<IDictionary<string, string>>(
                JsonConvert.SerializeObject(this))
            .Select(x => $"{HttpUtility.UrlEncode(x.Key)}={HttpUtility.UrlEncode(x.Value)}");
        return string.Join("&",pairs);
    }

    public string ComparableString()
    {
        var json = JObject.FromObject(this);
        // Dropping the title means two links that differ only in title produce identical text.
        json.Remove("deepLinkTitle");
        return json.ToString();
    }


    public DeepLinkArgs Clone()
    {
        // DateTimeOffset parsing keeps the offsets of date strings that round-trip through
        // ExtraParameters.
        var settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
        };
        return JsonConvert.DeserializeObject<DeepLinkArgs>(
            JsonConvert.SerializeObject(this, settings), settings);
    }
}
