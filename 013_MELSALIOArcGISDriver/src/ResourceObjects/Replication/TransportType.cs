using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication {
	/// <summary>
	/// Determines what format and method that data is delivered back to the client.
	/// </summary>
	public enum TransportType {
		/// <summary>
		/// The data will be delivered in a URL.
		/// </summary>
		[EnumMember(Value = "esriTransportTypeUrl")]
		Url,

		/// <summary>
		/// The data will be delivered using the standard HTTP response.
		/// </summary>
		[EnumMember(Value = "esriTransportTypeEmbedded")]
		Embedded
	}
}
