using System;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.PortalRoot;
using MELSALIO.ArcGIS.Driver.ResourceObjects.Portal;

namespace MELSALIO.ArcGIS.Driver.PortalCommunity
{
	/// <summary>
	/// Provides access to request information from a ArcGIS Portal Server site's communities resources.
	/// </summary>
	/// <seealso cref="MELSALIO.ArcGIS.Driver.ServiceOperations" />
	public class PortalCommunityOperations : ServiceOperations
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PortalCommunityOperations" /> class.
		/// </summary>
		/// <param name="client">The client.</param>
		public PortalCommunityOperations(ArcGisClient client) : base(client)
		{
		}

		/// <summary>
		/// Gets information about the current user's identity.
		/// </summary>
		/// <param name="portalUri">The portal URI.</param>
		/// <param name="req">Additional request options.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">portalUri</exception>
		public virtual async Task<PortalUser> GetSelfAsync(Uri portalUri, Action<GetRootInfoRequest> req = null)
		{
			if (portalUri == null)
			{
				throw new ArgumentNullException(nameof(portalUri));
			}

			// The current user is found from the request's token, so with no authenticator or
			// token the portal's anonymous response is read.
			var uri = portalUri.GetArcGisPortalRootUri().AppendPath("community/self");
			var jo = await GetAsync(uri, req).ConfigureAwait(false);
			return jo.ToObject<PortalUser>();
		}
	}
}
