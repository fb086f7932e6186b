namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Identifies a layer in a collection of layers in a service.
	/// </summary>
	public interface IServiceLayerIdentifier {
		/// <summary>
		/// Only getters are required; implementations decide how Id and Name get set.
		/// </summary>
		int Id { get; }
		string Name { get; }
	}
}
