using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Determines the type of popup shown in the application.
	/// </summary>
	public enum HtmlPopupType {
		[EnumMember(Value = "esriServerHTMLPopupTypeNone")]
		None,

		/// <summary>
		/// The wire text spells URL and HTMLText in upper case, unlike the member names.
		/// </summary>
		[EnumMember(Value = "esriServerHTMLPopupTypeAsURL")]
		AsUrl,

		[EnumMember(Value = "esriServerHTMLPopupTypeAsHTMLText")]
		AsHtmlText,
	}
}
