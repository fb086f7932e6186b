/*
 * Lists time units from milliseconds to centuries with implicit values 0 to 10, each paired by
 * EnumMember with its esriTimeUnits string.
 */
using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Indicates the time units.
	/// </summary>
	public enum TimeUnit {
		/// <summary>
		/// Unknown is 0, so an unset TimeUnit reads as Unknown.
		/// </summary>
		[EnumMember(Value = "esriTimeUnitsUnknown")]
		Unknown,

		[EnumMember(Value = "esriTimeUnitsMilliseconds")]
		Milliseconds,

		[EnumMember(Value = "esriTimeUnitsSeconds")]
		Seconds,

		[EnumMember(Value = "esriTimeUnitsMinutes")]
		Minutes,

		[EnumMember(Value = "esriTimeUnitsHours")]
		Hours,

		[EnumMember(Value = "esriTimeUnitsDays")]
		Days,

		[EnumMember(Value = "esriTimeUnitsWeeks")]
		Weeks,

		[EnumMember(Value = "esriTimeUnitsMonths")]
		Months,

		[EnumMember(Value = "esriTimeUnitsYears")]
		Years,

		[EnumMember(Value = "esriTimeUnitsDecades")]
		Decades,

		/// <summary>
		/// Centuries is 10, the highest value.
		/// </summary>
		[EnumMember(Value = "esriTimeUnitsCenturies")]
		Centuries
	}
}
