/*
 * Maps each geometry kind to a fixed integer and, through EnumMember, to the esriGeometry string
 * that serializers honoring that attribute read and write. The integers are set explicitly and are
 * not in declaration order, so members can be reordered freely, but changing a number changes
 * every value stored or sent as an integer.
 */
using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
	/// <summary>
	/// Geometry Type Defines the geometry of the requested object.
	/// </summary>
	public enum GeometryType
	{
		/// <summary>
		/// Null is 0, the default of the enum, so an unset GeometryType field reads as Null.
		/// </summary>
		[EnumMember(Value = "esriGeometryNull")]
		Null = 0,

		[EnumMember(Value = "esriGeometryPoint")]
		Point = 1,

		[EnumMember(Value = "esriGeometryMultipoint")]
		Multipoint = 2,

		[EnumMember(Value = "esriGeometryLine")]
		Line = 13,

		[EnumMember(Value = "esriGeometryCircularArc")]
		CircularArc = 14,

		[EnumMember(Value = "esriGeometryEllipticArc")]
		EllipticArc = 16,

		[EnumMember(Value = "esriGeometryBezier3Curve")]
		Bezier3Curve = 15,

		[EnumMember(Value = "esriGeometryPath")]
		Path = 6,

		[EnumMember(Value = "esriGeometryPolyline")]
		Polyline = 3,

		[EnumMember(Value = "esriGeometryRing")]
		Ring = 11,

		[EnumMember(Value = "esriGeometryPolygon")]
		Polygon = 4,

		[EnumMember(Value = "esriGeometryEnvelope")]
		Envelope = 5,

		[EnumMember(Value = "esriGeometryAny")]
		Any = 7,

		[EnumMember(Value = "esriGeometryBag")]
		Bag = 17,

		[EnumMember(Value = "esriGeometryMultiPatch")]
		MultiPatch = 9,

		[EnumMember(Value = "esriGeometryTriangleStrip")]
		TriangleStrip = 18,

		[EnumMember(Value = "esriGeometryTriangleFan")]
		TriangleFan = 19,

		[EnumMember(Value = "esriGeometryRay")]
		Ray = 20,

		[EnumMember(Value = "esriGeometrySphere")]
		Sphere = 21,

		[EnumMember(Value = "esriGeometryTriangles")]
		Triangles = 22
	}
}
