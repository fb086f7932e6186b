using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication {
	/// <summary>
	/// This type explicitly states the response for the replica request.
	/// </summary>
	public enum ReplicaResponseType
	{
		/// <summary>
		/// Data, being 0, is the default; each EnumMember string must match the service's response
		/// type text.
		/// </summary>
		[EnumMember(Value = "esriReplicaResponseTypeData")]
		Data,

		[EnumMember(Value = "esriReplicaResponseTypeInfo")]
		Info,

		[EnumMember(Value = "esriReplicaResponseTypeEdits")]
		Edits,

		[EnumMember(Value = "esriReplicaResponseTypeNoEdits")]
		NoEdits,

		[EnumMember(Value = "esriReplicaResponseTypeReplacementData")]
		ReplacementData,

		[EnumMember(Value = "esriReplicaResponseTypeEditsAndData")]
		EditsAndData
	}
}
