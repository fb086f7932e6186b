using Newtonsoft.Json;
using System.Collections.Generic;

namespace MELSALIO.ArcGIS.Driver.Shared.ResourceObjects {
	/// <summary>
	/// Describes a collection of layers found in a map service.
	/// </summary>
	public interface ILayerCollection<TLayer> {
		/// <summary>
		/// A null Layers is left out of the JSON rather than written as null.
		/// </summary>
		[JsonProperty("layers", NullValueHandling = NullValueHandling.Ignore)]
		IReadOnlyCollection<TLayer> Layers { get; set; }
	}
}
