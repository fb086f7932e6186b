using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Describes how the geodata transformation will be applied.
	/// </summary>
	public enum GeodataTransformApplyMethod {
		/// <summary>
		/// EnumMember strings are the wire values and must match exactly; Append, being 0, is the
		/// default.
		/// </summary>
		[EnumMember(Value = "esriGeodataTransformApplyAppend")]
		Append,

		[EnumMember(Value = "esriGeodataTransformApplyReplace")]
		Replace,

		[EnumMember(Value = "esriGeodataTransformApplyOverwrite")]
		Overwrite
	}
}
