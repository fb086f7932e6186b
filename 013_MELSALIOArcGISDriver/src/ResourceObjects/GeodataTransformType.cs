namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Specifies the type of transformation method to use.
	/// </summary>
	public enum GeodataTransformType {
		/// <summary>
		/// There is no EnumMember here, so the member names themselves are the string form and
		/// renaming one changes it.
		/// </summary>
		Polynomial,
		Projective,
		Identity
	}
}
