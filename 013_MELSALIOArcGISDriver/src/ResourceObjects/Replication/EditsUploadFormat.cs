using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication {
	/// <summary>
	/// The upload format for uploading edits to the server.
	/// </summary>
	public enum EditsUploadFormat {
		/// <summary>
		/// This is the only member, so every value, including the default, is SQLite.
		/// </summary>
		[EnumMember(Value = "sqlite")]
		SQLite
	}
}
