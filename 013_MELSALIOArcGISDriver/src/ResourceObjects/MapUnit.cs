/*
 * Lists map units with implicit values 0 to 13 in declaration order, each tied by EnumMember to
 * its esri string.
 */
using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Indicates the map units.
	/// </summary>
	public enum MapUnit {
		/// <summary>
		/// As 0, Unknown is what an unset MapUnit field holds.
		/// </summary>
		[EnumMember(Value = "esriUnknownUnits")]
		Unknown,

		[EnumMember(Value = "esriInches")]
		Inches,

		[EnumMember(Value = "esriPoints")]
		Points,

		[EnumMember(Value = "esriFeet")]
		Feet,

		[EnumMember(Value = "esriYards")]
		Yards,

		[EnumMember(Value = "esriMiles")]
		Miles,

		[EnumMember(Value = "esriNauticalMiles")]
		NauticalMiles,

		[EnumMember(Value = "esriMillimeters")]
		Millimeters,

		[EnumMember(Value = "esriCentimeters")]
		Centimeters,

		[EnumMember(Value = "esriMeters")]
		Meters,

		[EnumMember(Value = "esriKilometers")]
		Kilometers,

		[EnumMember(Value = "esriDecimalDegrees")]
		DecimalDegrees,

		[EnumMember(Value = "esriDecimeters")]
		Decimeters,

		/// <summary>
		/// UnitsLast is 13; adding a member anywhere above it renumbers every member after the
		/// insertion.
		/// </summary>
		[EnumMember(Value = "esriUnitsLast")]
		UnitsLast		
	}
}
