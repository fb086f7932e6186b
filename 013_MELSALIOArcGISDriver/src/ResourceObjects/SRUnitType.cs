/*
 * Enumerates linear and angular units by explicit integer code. The StringEnumConverter attribute
 * makes Newtonsoft.Json write each member as its EnumMember string, so Meter is written as
 * "esriSRUnit_Meter" rather than 9001 or "Meter", and reading matches the same strings. Every
 * number is set by hand and the list is not sorted by it, so a new member needs its own code
 * rather than a position.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
	/// <summary>
	/// Represents a list of linear and angular units as described in the WKID list.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SRUnitType
	{
		/// <summary>
		/// No member is 0, so default(SRUnitType) is an unnamed value, and a field left unset will
		/// not serialize as any esriSRUnit string.
		/// </summary>
		[EnumMember(Value = "esriSRUnit_Meter")]
		Meter = 9001,

		[EnumMember(Value = "esriSRUnit_Foot")]
		Foot = 9002,

		[EnumMember(Value = "esriSRUnit_SurveyFoot")]
		SurveyFoot = 9003,

		[EnumMember(Value = "esriSRUnit_ClarkeFoot")]
		ClarkeFoot = 9005,

		[EnumMember(Value = "esriSRUnit_Fathom")]
		Fathom = 9014,

		[EnumMember(Value = "esriSRUnit_NauticalMile")]
		NauticalMile = 9030,

		[EnumMember(Value = "esriSRUnit_GermanMeter")]
		GermanMeter = 9031,

		[EnumMember(Value = "esriSRUnit_SurveyChain")]
		SurveyChain = 9033,

		[EnumMember(Value = "esriSRUnit_SurveyLink")]
		SurveyLink = 9034,

		[EnumMember(Value = "esriSRUnit_SurveyMile")]
		SurveyMile = 9035,

		[EnumMember(Value = "esriSRUnit_Kilometer")]
		Kilometer = 9036,

		[EnumMember(Value = "esriSRUnit_ClarkeYard")]
		ClarkeYard = 9037,

		[EnumMember(Value = "esriSRUnit_ClarkeChain")]
		ClarkeChain = 9038,

		[EnumMember(Value = "esriSRUnit_ClarkeLink")]
		ClarkeLink = 9039,

		[EnumMember(Value = "esriSRUnit_SearsYard")]
		SearsYard = 9040,

		[EnumMember(Value = "esriSRUnit_SearsFoot")]
		SearsFoot = 9041,

		[EnumMember(Value = "esriSRUnit_SearsChain")]
		SearsChain = 9042,

		[EnumMember(Value = "esriSRUnit_SearsLink")]
		SearsLink = 9043,

		[EnumMember(Value = "esriSRUnit_Benoit1895A_Yard")]
		Benoit1895A_Yard = 9050,

		[EnumMember(Value = "esriSRUnit_Benoit1895A_Foot")]
		Benoit1895A_Foot = 9051,

		[EnumMember(Value = "esriSRUnit_Benoit1895A_Chain")]
		Benoit1895A_Chain = 9052,

		[EnumMember(Value = "esriSRUnit_Benoit1895A_Link")]
		Benoit1895A_Link = 9053,

		[EnumMember(Value = "esriSRUnit_Benoit1895B_Yard")]
		Benoit1895B_Yard = 9060,

		[EnumMember(Value = "esriSRUnit_Benoit1895B_Foot")]
		Benoit1895B_Foot = 9061,

		[EnumMember(Value = "esriSRUnit_Benoit1895B_Chain")]
		Benoit1895B_Chain = 9062,

		[EnumMember(Value = "esriSRUnit_Benoit1895B_Link")]
		Benoit1895B_Link = 9063,

		[EnumMember(Value = "esriSRUnit_Foot1865")]
		Foot1865 = 9070,

		[EnumMember(Value = "esriSRUnit_IndianFoot")]
		IndianFoot = 9080,

		[EnumMember(Value = "esriSRUnit_Indian1937Foot")]
		Indian1937Foot = 9081,

		[EnumMember(Value = "esriSRUnit_Indian1962Foot")]
		Indian1962Foot = 9082,

		[EnumMember(Value = "esriSRUnit_Indian1975Foot")]
		Indian1975Foot = 9083,

		[EnumMember(Value = "esriSRUnit_IndianYard")]
		IndianYard = 9084,

		[EnumMember(Value = "esriSRUnit_Indian1937Yard")]
		Indian1937Yard = 9085,

		[EnumMember(Value = "esriSRUnit_Indian1962Yard")]
		Indian1962Yard = 9086,

		[EnumMember(Value = "esriSRUnit_Indian1975Yard")]
		Indian1975Yard = 9087,

		[EnumMember(Value = "esriSRUnit_Radian")]
		Radian = 9101,

		/// <summary>
		/// Degree is 9102, next to Radian at 9101. The angular codes run from 9101 to 9114 with
		/// gaps, so casting an int that falls in a gap gives an unnamed value.
		/// </summary>
		[EnumMember(Value = "esriSRUnit_Degree")]
		Degree = 9102,

		[EnumMember(Value = "esriSRUnit_ArcMinute")]
		ArcMinute = 9103,

		[EnumMember(Value = "esriSRUnit_ArcSecond")]
		ArcSecond = 9104,

		[EnumMember(Value = "esriSRUnit_Grad")]
		Grad = 9105,

		[EnumMember(Value = "esriSRUnit_Gon")]
		Gon = 9106,

		[EnumMember(Value = "esriSRUnit_Microradian")]
		Microradian = 9109,

		[EnumMember(Value = "esriSRUnit_ArcMinuteCentesimal")]
		ArcMinuteCentesimal = 9112,

		[EnumMember(Value = "esriSRUnit_ArcSecondCentesimal")]
		ArcSecondCentesimal = 9113,

		[EnumMember(Value = "esriSRUnit_Mil6400")]
		Mil6400 = 9114,

		/// <summary>
		/// Millimeter and Centimeter have the lowest codes, 1025 and 1033, yet come after the 9100
		/// range, so declaration order says nothing about value.
		/// </summary>
		[EnumMember(Value = "esriSRUnit_Millimeter")]
		Millimeter = 1025,

		[EnumMember(Value = "esriSRUnit_Centimeter")]
		Centimeter = 1033,

		/// <summary>
		/// The 9093 to 9098 codes resume here, below the angular codes that precede them.
		/// </summary>
		[EnumMember(Value = "esriSRUnit_StatuteMile")]
		StatuteMile = 9093,

		[EnumMember(Value = "esriSRUnit_GoldCoastFoot")]
		GoldCoastFoot = 9094,

		[EnumMember(Value = "esriSRUnit_British1936Foot")]
		British1936Foot = 9095,

		[EnumMember(Value = "esriSRUnit_InternationalYard")]
		InternationalYard = 9096,

		[EnumMember(Value = "esriSRUnit_InternationalChain")]
		InternationalChain = 9097,

		[EnumMember(Value = "esriSRUnit_InternationalLink")]
		InternationalLink = 9098,

		/// <summary>
		/// From here on the codes are six digits, 109002 to 109031, still well inside the int range
		/// the enum uses.
		/// </summary>
		[EnumMember(Value = "esriSRUnit_SurveyYard")]
		SurveyYard = 109002,

		[EnumMember(Value = "esriSRUnit_Decimeter")]
		Decimeter = 109005,

		[EnumMember(Value = "esriSRUnit_InternationalInch")]
		InternationalInch = 109008,

		[EnumMember(Value = "esriSRUnit_USsurveyInch")]
		USsurveyInch = 109009,

		[EnumMember(Value = "esriSRUnit_InternationalRod")]
		InternationalRod = 109010,

		[EnumMember(Value = "esriSRUnit_USsurveyRod")]
		USsurveyRod = 109011,

		[EnumMember(Value = "esriSRUnit_USNauticalMile")]
		USNauticalMile = 109012,

		[EnumMember(Value = "esriSRUnit_UKNauticalMile")]
		UKNauticalMile = 109013,

		/// <summary>
		/// C# identifiers cannot start with a digit, so the name moves the number to the end while
		/// the EnumMember string keeps the leading 50.
		/// </summary>
		[EnumMember(Value = "esriSRUnit_50KilometerLength")]
		KilometerLength50 = 109030,

		/// <summary>
		/// This is the largest code, 109031, and the last member. StringEnumConverter matches by
		/// string, so reordering members does not change JSON output.
		/// </summary>
		[EnumMember(Value = "esriSRUnit_150KilometerLength")]
		KilometerLength150 = 109031
	}
}
