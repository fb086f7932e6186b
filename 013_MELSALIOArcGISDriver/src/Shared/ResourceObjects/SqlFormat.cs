using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.Shared.ResourceObjects
{
	/// <summary>
	/// Indicates the SQL format.
	/// </summary>
	public enum SqlFormat
	{
		/// <summary>
		/// The lowercase EnumMember text is what gets sent; None, being 0, is the default.
		/// </summary>
		[EnumMember(Value = "none")]
		None,

		[EnumMember(Value = "standard")]
		Standard,

		[EnumMember(Value = "native")]
		Native
	}
}
