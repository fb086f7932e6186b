using System;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.Server
{
	/// <summary>
	/// Provides access to request information from ArcGIS Server.
	/// </summary>
	/// <seealso cref="MELSALIO.ArcGIS.Driver.ServiceOperations" />
	public class ServerRootOperations : ServiceOperations
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServerRootOperations"/> class.
		/// </summary>
		/// <param name="client">The client.</param>
		public ServerRootOperations(ArcGisClient client) : base(client)
		{
		}

		/// <summary>
		/// Gets the generic information about a server.
		/// </summary>
		/// <param name="serverUri">The ArcGIS server URI.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">serverUri</exception>
		public virtual async Task<Driver.ResourceObjects.ServerInfo> GetServerInfoAsync(Uri serverUri, Action<GetServerInfoRequest> req = null)
		{
			if (serverUri == null)
			{
				throw new ArgumentNullException("serverUri");
			}

			// The path is put under the server root, so a service address passed in still reaches
			// the server's info resource.
			var uri = serverUri.GetArcGisServerRootUri().AppendPath("info");
			var jo = await GetAsync(uri, req).ConfigureAwait(false);
			return jo.ToObject<ServerInfo>();
		}

		/// <summary>
		/// Gets health information about the server.
		/// </summary>
		/// <param name="serverUri">The ArcGIS server URI.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">serverUri</exception>
		public virtual async Task<ServerHealthInfo> HealthCheckAsync(Uri serverUri, Action<HealthCheckRequest> req = null)
		{
			if (serverUri == null)
			{
				throw new ArgumentNullException("serverUri");
			}

			// Health data sits below the server root info resource.
			var uri = serverUri.GetArcGisServerRootUri().AppendPath("info/healthCheck");
			var jo = await GetAsync(uri, req).ConfigureAwait(false);
			return jo.ToObject<ServerHealthInfo>();
		}
	}
}
