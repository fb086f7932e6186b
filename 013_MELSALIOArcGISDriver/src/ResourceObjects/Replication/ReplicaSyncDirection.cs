using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication {
	/// <summary>
	/// Defines the direction of the replica synchronization. When syncing changes back to the server, you can either choose not to sync
	/// at all, upload changes, download changes, or sync bidirectionally. When syncing a replica for the first time, you can download
	/// the replica.
	/// </summary>
	public enum ReplicaSyncDirection {
		/// <summary>
		/// No synchronization (neither upload nor download).
		/// </summary>
		[EnumMember(Value = "none")]
		None,

		/// <summary>
		/// Bidirectional synchronization (both upload and download).
		/// </summary>
		[EnumMember(Value = "bidirectional")]
		Bidirectional,

		/// <summary>
		/// Unidirectional synchronization of changes from the client to the server.
		/// </summary>
		[EnumMember(Value = "upload")]
		Upload,

		/// <summary>
		/// Unidirectional synchronization of changes from the server to the client.
		/// </summary>
		[EnumMember(Value = "download")]
		Download,

		/// <summary>
		/// Snapshot replica for a different version.
		/// </summary>
		[EnumMember(Value = "snapshot")]
		Snapshot
	}
}
