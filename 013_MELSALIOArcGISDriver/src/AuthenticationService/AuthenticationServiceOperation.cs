using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.Server;

namespace MELSALIO.ArcGIS.Driver.AuthenticationService
{
    /// <summary>
    /// Server information for the authenticators (superseded by <see cref="ServerRootOperations"/>).
    /// </summary>
    public class AuthenticationServiceOperation : ServiceOperations
    {
        public AuthenticationServiceOperation(ArcGisClient client) : base(client)
        {
        }

        /// <summary>
        /// Gets the raw information ({rest}/info) of the server that holds the given address. It is
        /// asked anonymously, since the authenticators call it while getting a token.
        /// </summary>
        public virtual Task<JToken> GetServerInfoAsync(string url)
        {
            var uri = new Uri(url).GetArcGisServerRootUri().AppendPath("info");
            return GetAsync<GetServerInfoRequest>(uri, req => req.DisableAuthentication());
        }
    }
}
