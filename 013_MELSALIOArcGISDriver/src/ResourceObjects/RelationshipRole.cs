using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Defines the role of a table or featureclass in a relationship.
	/// </summary>
	public enum RelationshipRole {
		/// <summary>
		/// Origin, being 0, is what an unset value reads as.
		/// </summary>
		[EnumMember(Value = "esriRelRoleOrigin")]
		Origin,

		[EnumMember(Value = "esriRelRoleDestination")]
		Destination
	}
}
