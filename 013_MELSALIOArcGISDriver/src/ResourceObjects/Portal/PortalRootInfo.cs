/*
 * Holds the portal's currentVersion as unparsed text.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalRootInfo
    {
        [JsonProperty("currentVersion")]
        public string CurrentVersion { get; set; }
    }
}
