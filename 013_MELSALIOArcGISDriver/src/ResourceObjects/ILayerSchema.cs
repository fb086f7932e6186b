namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Describes a layer that contains fields, subtypes, a type id field, and a display field.
	/// </summary>
	public interface ILayerSchema {
		/// <summary>
		/// These are get-only, so consumers can read the schema but cannot replace it through this
		/// interface.
		/// </summary>
		Field[] Fields { get; }
		SubType[] SubTypes { get; }
		string TypeIdField { get; }
		string DisplayField { get; }
	}
}
