using System;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.Server;
using Driver = MELSALIO.ArcGIS.Driver;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using Portal = MELSALIO.ArcGIS.Driver.ResourceObjects.Portal;
using Communities = MELSALIO.ArcGIS.Driver.PortalCommunity;
using MELSALIO.ArcGIS.Driver.ResourceObjects.Portal;
using MELSALIO.ArcGIS.Driver.PortalCommunity;

namespace MELSALIO.ArcGIS.Driver.PortalRoot
{
	/// <summary>
	/// Provides access to request information from ArcGIS Portal Server.
	/// </summary>
	/// <seealso cref="MELSALIO.ArcGIS.Driver.ServiceOperations" />
	public class PortalRootOperations : ServiceOperations
	{
		private readonly Lazy<PortalCommunityOperations> _community;

		/// <summary>
		/// Initializes a new instance of the <see cref="PortalRootOperations"/> class.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <exception cref="System.ArgumentNullException">client</exception>
		public PortalRootOperations(ArcGisClient client) : base(client)
		{
			// Community operations are created on first use through the client.
			_community = client.SetupLazyServiceOperations<PortalCommunityOperations>();
		}

		/// <summary>
		/// Gets the ArcGIS Portal community service operations.
		/// </summary>
		public PortalCommunityOperations Community => _community.Value;

		/// <summary>
		/// Gets information about the portal.
		/// </summary>
		/// <param name="portalUri">The ArcGIS portal site URI.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">portalUri</exception>
		public virtual async Task<PortalRootInfo> GetRootInfoAsync(Uri portalUri, Action<GetRootInfoRequest> req = null)
		{
			if (portalUri == null)
			{
				throw new ArgumentNullException(nameof(portalUri));
			}

			// The portal root itself is requested, with no further path appended.
			var uri = portalUri.GetArcGisPortalRootUri();
			var jo = await GetAsync(uri, req).ConfigureAwait(false);
			return jo.ToObject<PortalRootInfo>();
		}

		/// <summary>
		/// Generates an access token for Maps, Apps and Portal REST API resources.
		/// </summary>
		/// <param name="portalUri">The ArcGIS portal site URI.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">portalUri</exception>
		public virtual async Task<AuthenticationToken> GenerateTokenAsync(Uri portalUri, Action<GenerateTokenRequest> req = null)
		{
			if (portalUri == null)
			{
				throw new ArgumentNullException(nameof(portalUri));
			}

			// Sent as a POST so the username and password travel in the form body, not in the
			// address.
			var uri = portalUri.GetArcGisPortalRootUri().AppendPath("generateToken");
			var jo = await PostAsync(uri, req).ConfigureAwait(false);
			return jo.ToObject<AuthenticationToken>();
		}
	}
}
