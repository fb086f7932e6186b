namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// How the output is ordered.
	/// </summary>
	public enum SortDirection {
		/// <summary>
		/// There is no EnumMember, so the names are the string form; Ascending, being 0, is the
		/// default.
		/// </summary>
		Ascending,
		Descending
	}
}
