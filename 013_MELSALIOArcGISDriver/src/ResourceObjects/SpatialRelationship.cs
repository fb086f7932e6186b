/*
 * Lists query spatial relationships with implicit values 0 to 9 in declaration order, each paired
 * by EnumMember with its esriSpatialRel string.
 */
using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
	/// <summary>
	/// The spatial relationship to be applied on the input geometry while performing the query.
	/// </summary>
	public enum SpatialRelationship {
		/// <summary>
		/// Undefined is 0, the value an unset field holds.
		/// </summary>
		[EnumMember(Value = "esriSpatialRelUndefined")]
		Undefined,

		[EnumMember(Value = "esriSpatialRelIntersects")]
		Intersects,

		[EnumMember(Value = "esriSpatialRelEnvelopeIntersects")]
		EnvelopeIntersects,

		[EnumMember(Value = "esriSpatialRelIndexIntersects")]
		IndexIntersects,

		[EnumMember(Value = "esriSpatialRelTouches")]
		Touches,

		[EnumMember(Value = "esriSpatialRelOverlaps")]
		Overlaps,

		[EnumMember(Value = "esriSpatialRelCrosses")]
		Crosses,

		[EnumMember(Value = "esriSpatialRelWithin")]
		Within,

		[EnumMember(Value = "esriSpatialRelContains")]
		Contains,

		/// <summary>
		/// Relation is 9, the last value; a member inserted above it shifts it to 10.
		/// </summary>
		[EnumMember(Value = "esriSpatialRelRelation")]
		Relation		
	}
}
