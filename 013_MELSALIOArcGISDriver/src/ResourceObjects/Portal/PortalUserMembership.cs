/*
 * Describes a user's membership in a group: the user name, the member type as a PortalMemberType
 * constant, and an integer applications count.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Portal
{
    public class PortalUserMembership
    {
        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("memberType")]
        public PortalMemberType MemberType { get; set; }

        [JsonProperty("applications")]
        public int Applications { get; set; }
    }
}
