using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication {
	/// <summary>
	/// Defines the direction of the attachment synchronization. When syncing changes back to the server, you can either choose not to sync
	/// the attachment, upload the attachment, or upload the attachment and download the attachment.
	/// </summary>
	public enum AttachmentsSyncDirection {
		/// <summary>
		/// No synchronization of attachments.
		/// </summary>
		[EnumMember(Value = "none")]
		None,

		/// <summary>
		/// Bidirectional attachment synchronization.
		/// </summary>
		[EnumMember(Value = "bidirectional")]
		BiDirectional,

		/// <summary>
		/// Unidirectional attachment synchronization of the attachment from the client to the server.
		/// </summary>
		[EnumMember(Value = "upload")]
		Upload
	}
}
