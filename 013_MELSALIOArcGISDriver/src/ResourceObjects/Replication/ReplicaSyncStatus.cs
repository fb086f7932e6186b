namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication {
	/// <summary>
	/// The status type explicitly stating the current status code.
	/// </summary>
	public enum ReplicaSyncStatus {
		/// <summary>
		/// Groups start at 10, 20, 30 and 40, and members count up within them: CompletedWithErrors
		/// is 41 and Failed is 42.
		/// </summary>
		Unknown,
		Pending,
		InProgress,
		ExportAttachments = 10,
		ExportChanges,
		ExportingData,
		ExportingSnapshot,
		ImportChanges = 20,
		ImportAttachments,
		ProvisioningGeodatabase = 30,
		UnregisteringGeodatabase,
		Completed = 40,
		CompletedWithErrors,
		Failed
	}
}
