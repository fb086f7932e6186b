using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication {
	/// <summary>
	/// Specifies a synchronization model of the geodatabase replica under replication (or the synchronization option for
	/// disconnected editing).
	/// </summary>
	public enum SyncModel {
		/// <summary>
		/// Synchronize in one operation.
		/// </summary>
		[EnumMember(Value = "perReplica")]
		PerReplica,

		/// <summary>
		/// Synchronize per type basis (feature layer or table).
		/// </summary>
		[EnumMember(Value = "perLayer")]
		PerLayer
	}
}
