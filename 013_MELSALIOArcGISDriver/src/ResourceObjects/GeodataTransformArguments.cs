using System.ComponentModel;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.ResourceObjects.Geometries;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// Every array and the SpatialReference are left out of the JSON when null, so only the
    /// arguments a transform uses are sent. PolynomialOrder uses DefaultValue(0) with
    /// IgnoreAndPopulate: a value of 0 is not written, and when "polynomialOrder" is absent on read
    /// the property is set to 0.
    /// </summary>
    public class GeodataTransformArguments
    {
        /// <summary>
        /// Source points that can be transformed. Each group of four points describe a transformation
        /// </summary>
        [JsonProperty("sourcePoints", NullValueHandling = NullValueHandling.Ignore)]
        public Point2D[] SourcePoints { get; set; }

        /// <summary>
        /// Reference points used to find the transformation.
        /// </summary>
        [JsonProperty("targetPoints", NullValueHandling = NullValueHandling.Ignore)]
        public Point2D[] TargetPoints { get; set; }

        /// <summary>
        /// The set of x-coefficients calculated to represent the transformation.
        /// </summary>
        [JsonProperty("coeffx", NullValueHandling = NullValueHandling.Ignore)]
        public double[] CoeffX { get; set; }

        /// <summary>
        /// The set of y-coefficients calculated to represent the transformation.
        /// </summary>
        [JsonProperty("coeffy", NullValueHandling = NullValueHandling.Ignore)]
        public double[] CoeffY { get; set; }

        /// <summary>
        /// The x-coefficients of the inverse transformation.
        /// </summary>
        [JsonProperty("inverseCoeffx", NullValueHandling = NullValueHandling.Ignore)]
        public double[] InverseCoeffX { get; set; }

        /// <summary>
        /// The y-coefficients of the inverse transformation.
        /// </summary>
        [JsonProperty("inverseCoeffy", NullValueHandling = NullValueHandling.Ignore)]
        public double[] InverseCoeffY { get; set; }

        /// <summary>
        /// The highest polynomial order to use in the transformation (between 0-3).
        /// </summary>
        [DefaultValue(0)]
        [JsonProperty("polynomialOrder", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public int PolynomialOrder { get; set; }

        /// <summary>
        /// Well-known ID (WKID) of the source and target (current and desired) coordinate systems.
        /// </summary>
        [JsonProperty("spatialReference", NullValueHandling = NullValueHandling.Ignore)]
        public SpatialReference SpatialReference { get; set; }
    }
}
