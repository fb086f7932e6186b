// Stand-in for Auth0.AuthenticationApi.Models.UserInfo (package not served): the profile the
// sign-in service's userinfo endpoint answers, with the claims it does not name kept aside.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Auth0.AuthenticationApi.Models
{
    public class UserInfo
    {
        [JsonProperty("sub")]
        public string UserId { get; set; }

        [JsonProperty("name")]
        public string FullName { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalClaims { get; set; } = new Dictionary<string, JToken>();
    }
}
