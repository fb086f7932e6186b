/*
 * Names the html, json and image response formats, each with its EnumMember string.
 */
using System.Runtime.Serialization;
namespace MELSALIO.ArcGIS.Driver {
	public enum ResponseFormat {
		[EnumMember(Value = "html")]
		Html,
		
		[EnumMember(Value = "json")]
		Json,

		[EnumMember(Value = "image")]
		Image
	}
}
