/*
 * Esri helpers on User: a user counts as Esri when the identity connection name starts with
 * "ESRI-Portal" or "ESRI-AGOL". The refresh token is returned only when the tenant also lists a
 * service named after that connection, otherwise null; TenantInfo must be present.
 */
using System.Linq;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Client.Auth.Esri
{
    internal static class UserExtensions
    {
        public static bool IsEsriIdentity(this User user)
        {
            var connection = user.IdProviderInfo?.Connection;
            return !string.IsNullOrEmpty(connection) && (connection.StartsWith("ESRI-Portal") || connection.StartsWith("ESRI-AGOL"));
        }

        public static ServiceResource EsriLoginServiceResource(this User user)
        {
            return user.TenantInfo.Services.FirstOrDefault(s => s.Name == user.IdProviderInfo.Connection);
        }

        public static string LookupRefreshToken(this User user)
        {
            string token = null;
            if (user.IsEsriIdentity() && user.EsriLoginServiceResource() != null) {
                token = user.IdProviderInfo.RefreshToken;
            }
            return token;
        }
    }
}
