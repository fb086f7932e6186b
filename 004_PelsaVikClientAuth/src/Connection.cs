/*
 * Holds one connection's name, strategy, status flag and domain, each read from and written to the
 * lowercase JSON key on its attribute.
 */
using Newtonsoft.Json;

namespace PelsaVik.Client.Auth
{
    public class Connection
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("strategy")]
        public string Strategy { get; set; }

        [JsonProperty("status")]
        public bool Status { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }
    }
}
