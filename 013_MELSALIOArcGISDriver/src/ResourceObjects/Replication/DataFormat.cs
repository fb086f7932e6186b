using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication {
	/// <summary>
	/// Defines the supported types of input data that the server accepts.
	/// </summary>
	public enum DataFormat {
		/// <summary>
		/// The input data is a SQLite database file.
		/// </summary>
		[EnumMember(Value = "sqlite")]
		SQLite,

		/// <summary>
		/// The input data is in the form of JSON.
		/// </summary>
		[EnumMember(Value = "json")]
		Json
	}
}
