using System.Threading.Tasks;

namespace MELSALIO.ArcGIS.Driver.Authentication {
	/// <summary>
	/// A token generator for Esri Federated, LDAP or Token-Based authentication scenarios.
	/// </summary>
	public interface IArcGisAuthenticator {
		/// <summary>
		/// Gets a cached token for a given ArcGIS REST API url.
		/// </summary>
		Task<string> GetCachedToken(System.Uri url);

		/// <summary>
		/// Authenticates against a given ArcGIS REST API url.
		/// </summary>
		/// <param name="uri">The feature service's subfolder uri.</param>
		/// <returns>Returns a <see cref="System.Threading.Tasks.Task"/> result token.</returns>
		Task<string> AuthenticateAsync(System.Uri uri);
	}
}
