/*
 * Maps relationship cardinalities, valued 0 to 2, to their esriRelCardinality strings through
 * EnumMember.
 */
using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	public enum RelationshipCardinality {
		[EnumMember(Value = "esriRelCardinalityOneToOne")]
		OneToOne,

		[EnumMember(Value = "esriRelCardinalityOneToMany")]
		OneToMany,

		[EnumMember(Value = "esriRelCardinalityManyToMany")]
		ManyToMany
	}
}
